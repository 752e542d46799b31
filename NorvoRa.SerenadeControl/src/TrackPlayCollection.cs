/*
 * Stores TrackPlay items in CollectionBase's inner list, appending with Add and reading them back
 * by zero-based position.
 */
using System.Collections;

namespace NorvoRa.SerenadeControl
{
    public class TrackPlayCollection : CollectionBase
    {
        public TrackPlayCollection()
        {
            
        }

        public void Add(TrackPlay trackPlay)
        {
            List.Add(trackPlay);
        }

        /// <summary>
        /// Read-only; an out-of-range index throws, and the cast throws if a non-TrackPlay item
        /// entered through IList.
        /// </summary>
        public TrackPlay this [int index]
        {
            get { return( (TrackPlay) List[index] ); }
        }

    }
}
