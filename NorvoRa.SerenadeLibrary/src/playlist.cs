using System;

namespace NorvoRa.SerenadeLibrary
{
	/// <summary>
	/// Summary description for playlist.
	/// </summary>
	[Serializable]
	public class Playlist
	{
		#region Private Variables

		private TrackCollection			mTracks; // tracks on this playlist
		private string					mName;
		private bool					mIsSmart;
		private bool					mIsUser;
		
		// the playlist ID as given to us by iPod or iTunes during synch
		private int						m_SirenPlaylistID = 0;

		// the playlist ID as given to us by the Serenade server during playlist publication
		private int						m_SerenadePlaylistID = 0;
		/// <summary>
		/// These flags and the source ID start at false and 0 under both constructors.
		/// </summary>
		private bool					deleted = false;
		private bool					shared = false;
		private bool					published = false;
		private int						sourceID = 0;
        #endregion

		/// <summary>
		/// Constructor for the Playlist object.
		/// </summary>
		public Playlist()
		{
			mTracks = new TrackCollection();
			mIsSmart = false;
			mIsUser = false;
			mName = "";
			deleted = false;
		}

		/// <summary>
		/// Constructor for the Playlist object.
		/// </summary>
		public Playlist(string Name, bool IsSmart, bool IsUser)
		{
			mTracks  = new TrackCollection();
			mIsSmart = IsSmart;
			mIsUser  = IsUser;
			// Name is stored as given, so it can be null here, unlike the empty default of the
			// parameterless constructor.
			mName = Name;
		}
	
		
		/// <summary>
		/// Gets the tracks on this playlist.
		/// </summary>
		public TrackCollection Tracks
		{
			get
			{
				return this.mTracks;
			}
		}

		/// <summary>
		/// Gets or sets the name of the playlist.
		/// </summary>
		public string Name
		{
			get
			{
				return this.mName;
			}

			set
			{
				this.mName = value;
			}
		}
		
		/// <summary>
		/// Gets or sets a value indicating whether this playlist is smart.
		/// </summary>
		public bool IsSmart
		{
			get
			{
				return this.mIsSmart;
			}

			set
			{
				this.mIsSmart = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this playlist is user defines.
		/// </summary>
		public bool IsUser
		{
			get
			{
				return this.mIsUser;
			}

			set
			{
				this.mIsUser = value;
			}
		}

		public bool IsEditable
		{
			get
			{
				// True only for user playlists that are not smart.
				return (this.IsUser && !this.IsSmart);
			}
		}

		public bool Shared
		{
			get {
				return this.shared;
			}
			set {
				this.shared = value;
			}
		}

		public bool Published
		{
			get {
				return this.published;
			}
			set {
				this.published = value;
			}
		}

		public int SourceID
		{
			get {
				return this.sourceID;
			}
			set {
				this.sourceID = value;
			}
		}

		public bool Deleted
		{
			get {
				return this.deleted;
			}
			set {
				this.deleted = value;
			}
		}

		/// <summary>
		/// Gets or sets the sirenPlaylistID attribute
		/// </summary>
		public int SirenPlaylistID
		{
			get { return m_SirenPlaylistID; }
			set { m_SirenPlaylistID = value; }
		}


		/// <summary>
		/// Gets or sets the serenadePlaylistID attribute
		/// </summary>
		public int SerenadePlaylistID
		{
			get { return m_SerenadePlaylistID; }
			set { m_SerenadePlaylistID = value; }
		}

		/// <summary>
		/// Deterministically dispose of the parent object
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			// After an explicit Dispose the finalizer no longer runs.
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Dispose the parent object.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if ( disposing )
			{
				if (this.mTracks != null)
				{
					// Clearing before dropping the reference empties the collection for any other
					// holder of the same TrackCollection too.
					this.mTracks.Clear();
				}
				
				// After disposal Tracks returns null, so callers must not use it afterwards.
				this.mTracks = null;
			}
		}
		
		/// <summary>
		/// Destructor.
		/// </summary>
		~Playlist()
		{
			// Passing false skips the track cleanup, so finalization never touches the collection.
			Dispose( false );
		}
	}
}
