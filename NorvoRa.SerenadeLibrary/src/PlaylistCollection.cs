using System;
using System.Collections;

namespace NorvoRa.SerenadeLibrary
{
	/// <summary>
	/// Summary description for PlaylistCollection.
	/// </summary>
	[Serializable]
	public class PlaylistCollection : CollectionBase
	{
		/// <summary>
		/// ctor for PlaylistCollection
		/// </summary>
		public PlaylistCollection() : base()
		{
		}

		/// <summary>
		/// Add
		/// </summary>
		public void Add(Playlist playlist) 
		{
			List.Add(playlist);
		}
		/// <summary>
		/// Indexer
		/// </summary>
		public Playlist this[int index] 
		{ 
			// Read-only indexer; a null added through Add comes back as null here, and a bad index
			// throws.
			get { return (Playlist)List[index]; }
		}
	}
}
