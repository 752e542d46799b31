using System;
using System.Collections;

namespace NorvoRa.SerenadeLibrary
{
    /// <summary>
    /// A collection of DocLibraryes that are used when syncing Playlists.
    /// </summary>
    [Serializable]
    public class DocLibraryCollection : CollectionBase
    {
        /// <summary>
        /// ctor for DocLibrarCollection
        /// </summary>
        public DocLibraryCollection()
        {
        }

        /// <summary>
        /// Add a DocLibrary to the Collection.
        /// </summary>
        public void Add(DocLibrary library)
        {
            List.Add(library);
        }

        /// <summary>
        /// The DocLibrary object at the specified location
        /// indexer.
        /// </summary>
        public DocLibrary this[int index]
        {
            // An index outside 0..Count-1 throws ArgumentOutOfRangeException.
            get { return (DocLibrary)List[index]; }
        }

        public void RemoveBySourceID(int sourceID)
        {
            // Only the first library with this source ID is removed; the return right after
            // RemoveAt means the shifted entries are never walked.
            for (int i = 0; i < this.List.Count; i++)
            {
                if (((DocLibrary)this.List[i]).SourceID == sourceID)
                {
                    this.List.RemoveAt(i);
                    return;
                }
            }
        }
    }
}
