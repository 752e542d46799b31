/*
 * Holds track collections, stored playlists and published playlists in memory, and writes them to
 * and reads them from a binary stream. The CollectionBase subclasses wrap an untyped list with
 * typed Add, InsertAt, an indexer and linear ID lookups, and the *Array classes hold groups of
 * those collections keyed by their own CollectionID. DocPlaylist and DocPublishedPlaylist each own
 * a track collection: Save writes their fields and then their tracks through a
 * NullTypeBinaryWriter, and Load reads them back in the same order, so each Save and Load pair
 * must change together. ConvertToPlaylist resolves stored track references against a DocLibrary,
 * and DocPublishedPlaylistCollection prunes a shared published-track collection as playlists go
 * away.
 */
using System;

namespace NorvoRa.SerenadeLibrary
{
    /// <summary>
    /// Ordered list of TrackCollection items that carries its own CollectionID and Existing flag,
    /// so an instance can itself be an element of a TrackCollectionArray. Lookups scan linearly and
    /// compare each element's CollectionID, so the first match wins and nothing here stops two
    /// elements from sharing an ID.
    /// </summary>
    [Serializable]
    public class TrackCollections : System.Collections.CollectionBase
    {
        private int _CollectionID;
        /// <summary>
        /// Starts false. TrackCollectionArray.FindByID sets it to true on a group it creates and
        /// appends, so a group built any other way keeps false unless a caller sets it.
        /// </summary>
        private bool _Existing = false;

        public TrackCollections()
        {
        }

        public bool Existing
        {
            get
            {
                return this._Existing;
            }
            set
            {
                this._Existing = value;
            }
        }

        public int CollectionID
        {
            get
            {
                return this._CollectionID;
            }
            set
            {
                this._CollectionID = value;
            }
        }

       
        public void Add(TrackCollection tracks)
        {
            List.Add(tracks);
        }

        /// <summary>
        /// The item comes first and the index second, the reverse of IList.Insert. An index equal
        /// to Count appends, and an index outside 0..Count makes the underlying list throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public void InsertAt(TrackCollection tracks, int index)
        {
            List.Insert(index, tracks);
        }

        public TrackCollection this[int index]
        {
            get
            {
                // The cast throws InvalidCastException if another type reached the list, for
                // example through the IList interface that CollectionBase exposes.
                return (TrackCollection)List[index];
            }
        }

        /// <summary>
        /// Returns the first element whose CollectionID matches. On a miss it returns a new
        /// TrackCollection with that ID and Existing set to false, but it does not add it to the
        /// list, so changes to the result are lost unless the caller adds it. The method does not
        /// return null for a miss.
        /// </summary>
        public TrackCollection FindByID(int collectionID)
        {
            for (int i = 0; i < this.List.Count; i++)
            {
                if (((TrackCollection)this.List[i]).CollectionID == collectionID)
                {
                    return (TrackCollection)this.List[i];
                }
            }

            // if it doesn't find it, then create a new one.
            TrackCollection tc = new TrackCollection();
            tc.CollectionID = collectionID;
            tc.Existing = false;
            return tc;
        }

        /// <summary>
        /// Removes only the first element with a matching ID and returns at once, so the loop never
        /// steps past an index that RemoveAt has just shifted. A missing ID changes nothing.
        /// </summary>
        public void RemoveByID(int collectionID)
        {
            for (int i = 0; i < this.List.Count; i++)
            {
                if (((TrackCollection)this.List[i]).CollectionID == collectionID)
                {
                    this.List.RemoveAt(i);
                    return;
                }
            }
        }

        /// <summary>
        /// Returns the larger of -1 and every stored CollectionID. For IDs 3, 7 and 5 the running
        /// value goes -1, 3, 7, 7, and 7 is returned. Because the result is at least the real
        /// maximum, highest + 1 is larger than every stored ID unless an ID equals int.MaxValue,
        /// where the addition overflows.
        /// </summary>
        public int HighestCollectionID
        {
            get
            {
                int highest = -1;
                for (int i = 0; i < this.List.Count; i++)
                {
                    if (((TrackCollection)this.List[i]).CollectionID > highest)
                    {
                        highest = ((TrackCollection)this.List[i]).CollectionID;
                    }
                }
                return highest;
            }
        }

        /// <summary>
        /// Goes through List, so the CollectionBase OnClear and OnClearComplete hooks run, the same
        /// as with the inherited Clear.
        /// </summary>
        public void RemoveAll()
        {
            this.List.Clear();
        }
    }

    /// <summary>
    /// Top-level list of TrackCollections groups, each found by the CollectionID stored on the
    /// group itself.
    /// </summary>
    [Serializable]
    public class TrackCollectionArray : System.Collections.CollectionBase
    {
        public TrackCollectionArray()
        {
        }

        public void Add(TrackCollections trackCollections)
        {
            List.Add(trackCollections);
        }

        public void InsertAt(TrackCollections trackCollections, int index)
        {
            List.Insert(index, trackCollections);
        }

        public TrackCollections this[int index]
        {
            get
            {
                return (TrackCollections)List[index];
            }
        }

        /// <summary>
        /// With addCollection true, a miss creates a group, marks it Existing, appends it and
        /// returns it, so a second call with the same ID returns that same instance. With
        /// addCollection false, the new group is returned detached, with Existing left at its
        /// default of false.
        /// </summary>
        public TrackCollections FindByID(int collectionID, bool addCollection)
        {
            for (int i = 0; i < this.List.Count; i++)
            {
                if (((TrackCollections)this.List[i]).CollectionID == collectionID)
                {
                    return (TrackCollections)this.List[i];
                }
            }

            // if it doesn't find it, then create a new one.
            TrackCollections tc = new TrackCollections();
            tc.CollectionID = collectionID;
            if (addCollection)
            {
                tc.Existing = true;
                this.List.Add(tc);
            }
            return tc;
        }
        /// <summary>
        /// Same scan as the two-argument overload called with addCollection false. A miss yields a
        /// detached group that is not added and whose Existing stays false.
        /// </summary>
        public TrackCollections FindByID(int collectionID)
        {
            for (int i = 0; i < this.List.Count; i++)
            {
                if (((TrackCollections)this.List[i]).CollectionID == collectionID)
                {
                    return (TrackCollections)this.List[i];
                }
            }

            // if it doesn't find it, then create a new one.
            TrackCollections tc = new TrackCollections();
            tc.CollectionID = collectionID;
            return tc;
        }

        /// <summary>
        /// Removes the first group whose CollectionID matches and stops, so any later group with
        /// the same ID stays. A missing ID changes nothing.
        /// </summary>
        public void RemoveAll(int collectionID)
        {
            for (int i = 0; i < this.List.Count; i++)
            {
                if (((TrackCollections)this.List[i]).CollectionID == collectionID)
                {
                    this.List.RemoveAt(i);
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Same shape as TrackCollections but holds PlaystreamObjects items and matches them on the
    /// CollectionID each item exposes. FindByID, RemoveByID and HighestCollectionID follow the same
    /// rules on miss, duplicates and an empty list.
    /// </summary>
    [Serializable]
    public class PlaystreamObjectsColl : System.Collections.CollectionBase
    {
        private int _CollectionID;
        private bool _Existing = false;

        public PlaystreamObjectsColl()
        {
        }

        public bool Existing
        {
            get
            {
                return this._Existing;
            }
            set
            {
                this._Existing = value;
            }
        }

        public int CollectionID
        {
            get
            {
                return this._CollectionID;
            }
            set
            {
                this._CollectionID = value;
            }
        }

        public void Add(PlaystreamObjects pObjects)
        {
            List.Add(pObjects);
        }

        public void InsertAt(PlaystreamObjects pObjects, int index)
        {
            List.Insert(index, pObjects);
        }

        public PlaystreamObjects this[int index]
        {
            get
            {
                return (PlaystreamObjects)List[index];
            }
        }

        /// <summary>
        /// A miss returns a new PlaystreamObjects with the requested ID and Existing set to false,
        /// without adding it to this list.
        /// </summary>
        public PlaystreamObjects FindByID(int collectionID)
        {
            for (int i = 0; i < this.List.Count; i++)
            {
                if (((PlaystreamObjects)this.List[i]).CollectionID == collectionID)
                {
                    return (PlaystreamObjects)this.List[i];
                }
            }

            // if it doesn't find it, then create a new one.
            PlaystreamObjects tc = new PlaystreamObjects();
            tc.CollectionID = collectionID;
            tc.Existing = false;
            return tc;
        }

        public void RemoveByID(int collectionID)
        {
            for (int i = 0; i < this.List.Count; i++)
            {
                if (((PlaystreamObjects)this.List[i]).CollectionID == collectionID)
                {
                    this.List.RemoveAt(i);
                    return;
                }
            }
        }

        /// <summary>
        /// Returns -1 for an empty list. Otherwise it returns the larger of -1 and the greatest
        /// item ID, so the result plus one is unused unless an ID is int.MaxValue.
        /// </summary>
        public int HighestCollectionID
        {
            get
            {
                int highest = -1;
                for (int i = 0; i < this.List.Count; i++)
                {
                    if (((PlaystreamObjects)this.List[i]).CollectionID > highest)
                    {
                        highest = ((PlaystreamObjects)this.List[i]).CollectionID;
                    }
                }
                return highest;
            }
        }

        public void RemoveAll()
        {
            this.List.Clear();
        }
    }

    /// <summary>
    /// Top-level list of PlaystreamObjectsColl groups, found by the CollectionID stored on each
    /// group.
    /// </summary>
    [Serializable]
    public class PlaystreamObjectsArray : System.Collections.CollectionBase
    {
        public PlaystreamObjectsArray()
        {
        }

        public void Add(PlaystreamObjectsColl objectCollections)
        {
            List.Add(objectCollections);
        }

        public void InsertAt(PlaystreamObjectsColl objectCollections, int index)
        {
            List.Insert(index, objectCollections);
        }

        public PlaystreamObjectsColl this[int index]
        {
            get
            {
                return (PlaystreamObjectsColl)List[index];
            }
        }

        /// <summary>
        /// With addCollection true, a miss appends a new group marked Existing and returns it, so
        /// repeated calls share it. With addCollection false, the new group is returned detached,
        /// with Existing false.
        /// </summary>
        public PlaystreamObjectsColl FindByID(int collectionID, bool addCollection)
        {
            for (int i = 0; i < this.List.Count; i++)
            {
                if (((PlaystreamObjectsColl)this.List[i]).CollectionID == collectionID)
                {
                    return (PlaystreamObjectsColl)this.List[i];
                }
            }

            // if it doesn't find it, then create a new one.
            PlaystreamObjectsColl tc = new PlaystreamObjectsColl();
            tc.CollectionID = collectionID;
            if (addCollection)
            {
                tc.Existing = true;
                this.List.Add(tc);
            }
            return tc;
        }

        /// <summary>
        /// A miss returns a detached group with the requested ID. It is not added, and Existing
        /// stays false.
        /// </summary>
        public PlaystreamObjectsColl FindByID(int collectionID)
        {
            for (int i = 0; i < this.List.Count; i++)
            {
                if (((PlaystreamObjectsColl)this.List[i]).CollectionID == collectionID)
                {
                    return (PlaystreamObjectsColl)this.List[i];
                }
            }

            // if it doesn't find it, then create a new one.
            PlaystreamObjectsColl tc = new PlaystreamObjectsColl();
            tc.CollectionID = collectionID;
            return tc;
        }

        /// <summary>
        /// Removes only the first matching group and then returns.
        /// </summary>
        public void RemoveAll(int collectionID)
        {
            for (int i = 0; i < this.List.Count; i++)
            {
                if (((PlaystreamObjectsColl)this.List[i]).CollectionID == collectionID)
                {
                    this.List.RemoveAt(i);
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Stored reference to a library track: a numeric TrackId and an optional PersistentId, moved
    /// as an Int32 followed by a string.
    /// </summary>
    [Serializable]
    public class DocTrackEntry
    {
        private int _TrackId;
        private string _PersistentId;

        public DocTrackEntry()
        {
        }

        public int TrackId
        {
            get
            {
                return this._TrackId;
            }
            set
            {
                this._TrackId = value;
            }
        }

        public string PersistentId
        {
            get
            {
                return this._PersistentId;
            }
            set
            {
                this._PersistentId = value;
            }
        }

        /// <summary>
        /// Reads exactly what Save writes, in the same order. Changing one without the other leaves
        /// every later record in the stream read out of step.
        /// </summary>
        public static DocTrackEntry Load(NullTypeBinaryReader br)
        {
            DocTrackEntry te = new DocTrackEntry();
            te.TrackId = br.ReadInt32();
            te.PersistentId = br.ReadString();
            return te;
        }

        public void Save(NullTypeBinaryWriter bw)
        {
            bw.Write(this._TrackId);
            bw.Write(this._PersistentId);
        }

    }

    /// <summary>
    /// Track reference list of a DocPlaylist, serialized as a count followed by each entry.
    /// </summary>
    [Serializable]
    public class DocTrackCollection : System.Collections.CollectionBase
    {
        public DocTrackCollection()
        {
        }

        public void Add(DocTrackEntry track)
        {
            List.Add(track);
        }

        public DocTrackEntry this[int index]
        {
            get
            {
                return (DocTrackEntry)List[index];
            }
        }

        /// <summary>
        /// Makes a new entry for each source entry but copies only TrackId, so PersistentId in the
        /// copy is null even where the source had one.
        /// </summary>
        public DocTrackCollection Copy()
        {
            DocTrackCollection tc = new DocTrackCollection();
            for (int i = 0; i < this.List.Count; i++)
            {
                DocTrackEntry te = (DocTrackEntry)this.List[i];
                DocTrackEntry copy = new DocTrackEntry();
                copy.TrackId = te.TrackId;
                tc.Add(copy);
            }
            return tc;
        }

        /// <summary>
        /// Takes each copy's PersistentId from the library, not from the source entry. Each TrackId
        /// is looked up with findTrackID, and a hit supplies its PersistentID. An unmatched TrackId
        /// leaves PersistentId null, so the copy reflects the current library.
        /// </summary>
        public DocTrackCollection Copy(DocLibrary mediaPlayerLibrary)
        {
            DocTrackCollection tc = new DocTrackCollection();
            for (int i = 0; i < this.List.Count; i++)
            {
                DocTrackEntry te = (DocTrackEntry)this.List[i];

                DocTrackEntry copy = new DocTrackEntry();
                copy.TrackId = te.TrackId;
                TrackEntry trackEntry = mediaPlayerLibrary.Tracks.findTrackID(te.TrackId);
                if (trackEntry != null)
                {
                    copy.PersistentId = trackEntry.PersistentID;
                }
                tc.Add(copy);
            }
            return tc;
        }

        /// <summary>
        /// Reads an Int32 count and then that many entries. A count of zero or below reads no
        /// entries and yields an empty collection.
        /// </summary>
        public static DocTrackCollection Load(NullTypeBinaryReader br)
        {
            int count = br.ReadInt32();
            DocTrackCollection col = new DocTrackCollection();
            for (int i = 0; i < count; i++)
            {
                col.List.Add(DocTrackEntry.Load(br));
            }
            return col;
        }

        /// <summary>
        /// Writes the count first so that Load knows how many entries follow.
        /// </summary>
        public void Save(NullTypeBinaryWriter bw)
        {
            bw.Write(this.List.Count);

            for (int i = 0; i < this.List.Count; i++)
            {
                DocTrackEntry te = (DocTrackEntry)this.List[i];
                te.Save(bw);
            }
        }
    }

    /// <summary>
    /// Stored playlist: name, IDs, upload state, flags, a DocTrackCollection of track references,
    /// and a nested DocPlaylistCollection that is never persisted.
    /// </summary>
    [Serializable]
    public class DocPlaylist
    {
        private string _Name = "";
        private string _PersistentId = "";
        /// <summary>
        /// An int rather than a bool. It starts at 1 and is saved and loaded as an Int32.
        /// </summary>
        private int _NeedsUploading = 1;
        private bool _IsMaster = false;
        private bool _IsSmart = false;
        private bool _Deleted = false;
        private int _SourceID = -1;
        private DocTrackCollection _Tracks;
        private int _PlaylistId;
        /// <summary>
        /// NonSerialized keeps the nested playlists out of runtime serialization, and Save and Load
        /// skip the field as well, so a loaded DocPlaylist gets the empty collection the
        /// constructor made.
        /// </summary>
        [NonSerialized]
        private DocPlaylistCollection _playlists;
        /// <summary>
        /// Persisted as its Ticks only. Kind is not written, so Load rebuilds a DateTime whose Kind
        /// is Unspecified.
        /// </summary>
        private DateTime _lastUpload;
        private int _sirenPlaylistID;
        private bool _Shared = false;
		private bool _IsMusic = false;
        /// <summary>
        /// Save does not write this field and XML serialization ignores the property, so a binary
        /// Load starts it at false.
        /// </summary>
        private bool _Synched = false;

        public DocPlaylist()
        {
            this._Tracks = new DocTrackCollection();
            this._playlists = new DocPlaylistCollection();
        }

        /// <summary>
        /// Clears both owned collections and drops them, then suppresses the finalizer. Afterwards
        /// Tracks and Playlists return null, so Save or ConvertToPlaylist on this instance throws
        /// NullReferenceException.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the disposing path touches the collections. The finalizer passes false because
        /// other managed objects may already have been finalized by then.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
				if (_Tracks != null)
				{
					_Tracks.Clear();
				}
            _Tracks = null;
				if (_playlists != null)
				{
					_playlists.Clear();
				}
            _playlists = null;
            }
        }

        ~DocPlaylist()
        {
            Dispose(false);
        }


        public string Name
        {
            get
            {
                return this._Name;
            }
            set
            {
                this._Name = value;
            }
        }

        public string PersistentId
        {
            get
            {
                return this._PersistentId;
            }
            set
            {
                this._PersistentId = value;
            }
        }

        /// <summary>
        /// Backed by _PlaylistId, which Save writes second and which
        /// DocPlaylistCollection.RemoveByID matches on.
        /// </summary>
        public int SerenadePlaylistId
        {
            get
            {
                return this._PlaylistId;
            }
            set
            {
                this._PlaylistId = value;
            }
        }

        public int NeedsUploading
        {
            get
            {
                return this._NeedsUploading;
            }
            set
            {
                this._NeedsUploading = value;
            }
        }

        public DateTime LastUpload
        {
            get {
                return this._lastUpload;            }
            set {
                this._lastUpload = value;            }
        }

        public bool Deleted
        {
            get
            {
                return this._Deleted;
            }
            set
            {
                this._Deleted = value;
            }
        }

        public bool IsMaster
        {
            get
            {
                return this._IsMaster;
            }
            set
            {
                this._IsMaster = value;
            }
        }

        public bool IsSmart
        {
            get
            {
                return this._IsSmart;
            }
            set
            {
                this._IsSmart = value;
            }
        }
		public bool IsMusic
		{
			get
			{
				return this._IsMusic;			}
			set
			{
				this._IsMusic = value;			}
		}

	    public int SourceID
        {
            get
            {
                return this._SourceID;
            }
            set
            {
                this._SourceID = value;
            }
        }

        public bool Shared
        {
            get
            {
                return this._Shared;
            }
            set
            {
                this._Shared = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]		public bool Synched
		{			get			{				return _Synched;			}			set			{				_Synched = value;			}		}

        public DocTrackCollection Tracks
        {
            get
            {
                return this._Tracks;
            }
            set
            {
                this._Tracks = value;
            }
        }

        /// <summary>
        /// Not written by Save and not serialized, so a loaded or copied playlist starts with an
        /// empty collection.
        /// </summary>
        public DocPlaylistCollection Playlists
        {
            get
            {
                return _playlists;
            }
            set
            {
                this._playlists = value;
            }
        }

        public int SirenPlaylistID
        {
            get
            {
                return this._sirenPlaylistID;
            }
            set
            {
                this._sirenPlaylistID = value;
            }
        }

        /// <summary>
        /// Copies Name, both IDs, PersistentId, Deleted and the tracks through
        /// DocTrackCollection.Copy, which keeps only each TrackId. NeedsUploading, LastUpload,
        /// IsMaster, IsSmart, IsMusic, SourceID, Shared and Synched come from the field
        /// initialisers, not from this instance.
        /// </summary>
        public DocPlaylist Copy()
        {
            DocPlaylist pl = new DocPlaylist();
            pl.Name = this.Name;
            pl.SerenadePlaylistId = this.SerenadePlaylistId;
            pl.PersistentId = this.PersistentId;
            pl.Tracks = this.Tracks.Copy();
            pl.SirenPlaylistID = this.SirenPlaylistID;
            pl.Deleted = this.Deleted;
            return pl;
        }

        /// <summary>
        /// Copies the same fields as Copy(), but the tracks go through Copy(library), so the copy's
        /// PersistentIds come from the given library.
        /// </summary>
        public DocPlaylist Copy(DocLibrary mediaPlayerLibrary)
        {
            DocPlaylist pl = new DocPlaylist();
            pl.Name = this.Name;
            pl.SerenadePlaylistId = this.SerenadePlaylistId;
            pl.PersistentId = this.PersistentId;
            pl.Tracks = this.Tracks.Copy(mediaPlayerLibrary);
            pl.SirenPlaylistID = this.SirenPlaylistID;
            pl.Deleted = this.Deleted;
            return pl;
        }

        /// <summary>
        /// Builds a runtime Playlist from the stored references. A resolved track is added if its
        /// SirenID is above 0, and every resolved track is added if doNotClear is true. With
        /// doNotClear false, the first resolved track with SirenID exactly -1 empties the playlist
        /// and ends the loop. Entries that don't resolve, and tracks with SirenID 0 or below other
        /// than -1, are skipped. Example with doNotClear false and SirenIDs 5, 0, -1, 8: 5 is
        /// added, 0 is skipped, -1 clears and returns an empty list, and 8 is never looked at.
        /// </summary>
        public Playlist ConvertToPlaylist(DocLibrary library, bool doNotClear)
        {
            Playlist pl = new Playlist(this.Name, this.IsSmart, false);
            pl.SirenPlaylistID = this.SirenPlaylistID;
            pl.SerenadePlaylistID = this.SerenadePlaylistId;
            pl.Deleted = this.Deleted;
            
            //try to find tracks for this playlist			
            foreach (DocTrackEntry te in this.Tracks)
            {
                TrackEntry track = null;
                // A null or empty PersistentId falls back to the numeric TrackId. A PersistentId
                // that is set but not found gives null, and the TrackId is not tried.
                if (te.PersistentId != null && te.PersistentId.Length > 0)
                {
                    track = library.Tracks.findPersistentID(te.PersistentId);
                }
                else
                {
                    track = library.Tracks.findTrackID(te.TrackId);
                }

                if (track != null)
                {
                    if (track.SirenID > 0 || doNotClear)
                    {
                        pl.Tracks.Add(track);
                        continue;
                    }
                }

                //if we do not have the track, the the playlist might be orphaned, and we don't need to parse the rest
                if (track != null && track.SirenID == -1 && !doNotClear)
                {
                    // The playlist comes back empty rather than null, so the caller still gets its
                    // name, IDs and Deleted flag.
                    pl.Tracks.Clear();
                    return pl;
                }
            }

            return pl;
        }

        /// <summary>
        /// This order is the stored layout: name, playlist ID, persistent ID, NeedsUploading,
        /// LastUpload ticks, IsMaster, IsSmart, IsMusic, siren ID, Deleted, SourceID, Shared, then
        /// the tracks. Adding a field here without the matching read in Load shifts every later
        /// value. Writing _Tracks requires it to be non-null, which Dispose or assigning null
        /// through the setter breaks.
        /// </summary>
        public void Save(NullTypeBinaryWriter bw)
        {
            bw.Write(this._Name);
            bw.Write(this._PlaylistId);
            bw.Write(this._PersistentId);
            bw.Write(this._NeedsUploading);
            bw.Write(this._lastUpload.Ticks);
            bw.Write(this._IsMaster);
            bw.Write(this._IsSmart);
			bw.Write(this._IsMusic);
            bw.Write(this._sirenPlaylistID);
            bw.Write(this._Deleted);
            bw.Write(this._SourceID);
            bw.Write(this._Shared);
            this._Tracks.Save(bw);
        }

        public static DocPlaylist Load(NullTypeBinaryReader br)
        {
            DocPlaylist pl = new DocPlaylist();
            // The read order must match Save.
            pl._Name = br.ReadString();
            pl._PlaylistId = br.ReadInt32();
            pl._PersistentId = br.ReadString();
            pl._NeedsUploading = br.ReadInt32();
            // Rebuilds LastUpload from the Int64 tick count that Save wrote.
            pl._lastUpload = new DateTime(br.ReadInt64());
            pl._IsMaster = br.ReadBoolean();
            pl._IsSmart = br.ReadBoolean();
            pl._IsMusic = br.ReadBoolean();
            pl._sirenPlaylistID = br.ReadInt32();
            pl._Deleted = br.ReadBoolean();
            pl._SourceID = br.ReadInt32();
            pl._Shared = br.ReadBoolean();
            // Replaces the empty collection made by the constructor with the one read from the
            // stream. Playlists stays the constructor's empty collection.
            pl._Tracks = DocTrackCollection.Load(br);
            return pl;
        }

    }

    /// <summary>
    /// List of DocPlaylist, saved as a count followed by each playlist in list order.
    /// </summary>
    [Serializable]
    public class DocPlaylistCollection : System.Collections.CollectionBase
    {
        public DocPlaylistCollection()
        {
        }

        public void Add(DocPlaylist playlist)
        {
            List.Add(playlist);
        }

        public DocPlaylist this[int index]
        {
            get
            {
                return (DocPlaylist)List[index];
            }
        }

        /// <summary>
        /// Matches on SerenadePlaylistId and removes only the first match. A missing ID changes
        /// nothing.
        /// </summary>
        public void RemoveByID(int playlistID)
        {
            for (int i = 0; i < this.List.Count; i++)
            {
                if (((DocPlaylist)this.List[i]).SerenadePlaylistId == playlistID)
                {
                    this.List.RemoveAt(i);
                    return;
                }
            }
        }

        /// <summary>
        /// Reads the count and then each playlist through DocPlaylist.Load. Errors from the reader,
        /// including one on the count, reach the caller.
        /// </summary>
        public static DocPlaylistCollection Load(NullTypeBinaryReader br)
        {
            int count = br.ReadInt32();
            DocPlaylistCollection pl = new DocPlaylistCollection();
            for (int i = 0; i < count; i++)
            {
                pl.List.Add(DocPlaylist.Load(br));
            }
            return pl;
        }

        public void Save(NullTypeBinaryWriter bw)
        {
            bw.Write(this.List.Count);

            for (int i = 0; i < this.List.Count; i++)
            {
                DocPlaylist pl = (DocPlaylist)this.List[i];
                pl.Save(bw);
            }
        }

    }

    /// <summary>
    /// Reference to a published track by numeric ID plus an ID type, with an optional description.
    /// The old layout has only TrackID and IDType, and the current layout adds TrackDescription.
    /// </summary>
    [Serializable]
    public class DocPublishedTrackEntry
    {
        private int _TrackID;
        private TrackCollection.TrackIDType _IDType;
        private string _TrackDescription;

        public DocPublishedTrackEntry()
        {
        }

        public int TrackID
        {
            get
            {
                return _TrackID;
            }
            set
            {
                this._TrackID = value;
            }
        }

        public TrackCollection.TrackIDType IDType
        {
            get
            {
                return _IDType;
            }
            set
            {
                this._IDType = value;
            }
        }

        public string TrackDescription
        {
            get
            {
                return _TrackDescription;
            }
            set
            {
                _TrackDescription = value;
            }
        }

        public static DocPublishedTrackEntry Load(NullTypeBinaryReader br, bool oldFormat)
        {
            DocPublishedTrackEntry te = new DocPublishedTrackEntry();
            te.TrackID = br.ReadInt32();
            // IDType is stored as a 16-bit value and cast back to the enum, so a value Save wrote
            // comes back unchanged as long as it fits in Int16.
            te.IDType = (TrackCollection.TrackIDType)br.ReadInt16();
            // With oldFormat true, only the two-field layout is read and TrackDescription stays
            // null.
            if (oldFormat == false)
            {
                te.TrackDescription = br.ReadString();
            }   
            return te;
        }

        /// <summary>
        /// Writes the three-field layout whatever format the entry was loaded from, so data read
        /// with oldFormat true is written back in the current layout.
        /// </summary>
        public void Save(NullTypeBinaryWriter bw)
        {
            bw.Write(this._TrackID);
            bw.Write((short)this._IDType);
            bw.Write(this._TrackDescription);
        }

    }
    [Serializable]
    public class DocPublishedTrackCollection : System.Collections.CollectionBase
    {
        public DocPublishedTrackCollection()
        {
        }

        public void Add(DocPublishedTrackEntry track)
        {
            List.Add(track);
        }

        public DocPublishedTrackEntry this[int index]
        {
            get
            {
                return (DocPublishedTrackEntry)List[index];
            }
        }

        /// <summary>
        /// Copies TrackID and IDType. TrackDescription is left null in the copy.
        /// </summary>
        public DocPublishedTrackCollection Copy()
        {
            DocPublishedTrackCollection tc = new DocPublishedTrackCollection();
            for (int i = 0; i < this.List.Count; i++)
            {
                DocPublishedTrackEntry te = (DocPublishedTrackEntry)this.List[i];
                DocPublishedTrackEntry copy = new DocPublishedTrackEntry();
                copy.TrackID = te.TrackID;
                copy.IDType = te.IDType;
                tc.Add(copy);
            }
            return tc;
        }

        /// <summary>
        /// The format flag is passed to every entry, so one stream section is read wholly in one
        /// layout.
        /// </summary>
        public static DocPublishedTrackCollection Load(NullTypeBinaryReader br, bool oldFormat)
        {
            int count = br.ReadInt32();
            DocPublishedTrackCollection col = new DocPublishedTrackCollection();
            for (int i = 0; i < count; i++)
            {
                col.List.Add(DocPublishedTrackEntry.Load(br, oldFormat));
            }
            return col;
        }

        public void Save(NullTypeBinaryWriter bw)
        {
            bw.Write(this.List.Count);

            for (int i = 0; i < this.List.Count; i++)
            {
                DocPublishedTrackEntry te = (DocPublishedTrackEntry)this.List[i];
                te.Save(bw);
            }
        }
    }

    /// <summary>
    /// Published playlist with author, dedication, description, image URL, owner and creation date.
    /// Its DocPublishedTrackEntry references resolve by siren ID and ID type, and its static
    /// methods fetch and cache a playlist image on disk.
    /// </summary>
    [Serializable]
    public class DocPublishedPlaylist
    {
        /// <summary>
        /// Folder under TrackEntry.userAppDataPath where LoadImage and LoadImageFromWeb keep each
        /// image as the playlist ID followed by .jpg.
        /// </summary>
        public const string USER_IMAGE_DIR = "PlaylistImages";
        /// <summary>
        /// LoadImage treats a cached file of exactly this many bytes as having no image.
        /// </summary>
        public const long BAD_ALBUMCOVER_FILESIZE = 631;

        private string _Name = string.Empty;
        private string _Author = string.Empty;
        private string _Dedication = string.Empty;
        private string _Description = string.Empty;
        private DocPublishedTrackCollection _Tracks;
        private int _SirenPlaylistID;
        private bool _Deleted = false;
        /// <summary>
        /// Neither serialized nor written by Save, so a loaded playlist gets the empty collection
        /// the constructor made.
        /// </summary>
        [NonSerialized]
        private DocPlaylistCollection _playlists;
        private string _userImageURL = string.Empty;
        /// <summary>
        /// Set by Load only for the current layout. An old-format load leaves -1 here and the
        /// default DateTime in _dateCreated.
        /// </summary>
        private int _userID = -1;
        private DateTime _dateCreated;

        public DocPublishedPlaylist()
        {
            this._Tracks = new DocPublishedTrackCollection();
            this._playlists = new DocPlaylistCollection();
        }

        /// <summary>
        /// Clears and drops both collections and suppresses the finalizer. Tracks is null
        /// afterwards, so Save, Copy and ConvertToPlaylist then throw NullReferenceException.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
				if (_Tracks != null)
				{
					_Tracks.Clear();
				}
            _Tracks = null;
				if (_playlists != null)
				{
					_playlists.Clear();
				}
            _playlists = null;
            }
        }

        ~DocPublishedPlaylist()
        {
            Dispose(false);
        }


        public string Name
        {
            get
            {
                return this._Name;
            }
            set
            {
                this._Name = value;
            }
        }

        public string Author
        {
            get
            {
                return this._Author;
            }
            set
            {
                this._Author = value;
            }
        }

        public string Dedication
        {
            get
            {
                return this._Dedication;
            }
            set
            {
                this._Dedication = value;
            }
        }

        public string Description
        {
            get
            {
                return this._Description;
            }
            set
            {
                this._Description = value;
            }
        }

        public string UserImageURL
        {
            get
            {
                return this._userImageURL;
            }
            set
            {
                this._userImageURL = value;
            }
        }

        public bool Deleted
        {
            get
            {
                return this._Deleted;
            }
            set
            {
                this._Deleted = value;
            }
        }

        public DateTime DateCreated
        {
            get
            {
                return this._dateCreated;
            }
            set
            {
                this._dateCreated = value;
            }
        }

        public int UserID
        {
            get
            {
                return this._userID;
            }
            set
            {
                this._userID = value;
            }
        }

        public DocPublishedTrackCollection Tracks
        {
            get
            {
                return this._Tracks;
            }
            set
            {
                this._Tracks = value;
            }
        }

        public DocPlaylistCollection Playlists
        {
            get
            {
                return _playlists;
            }
            set
            {
                this._playlists = value;
            }
        }

        public int SirenPlaylistID
        {
            get
            {
                return this._SirenPlaylistID;
            }
            set
            {
                this._SirenPlaylistID = value;
            }
        }

        /// <summary>
        /// Copies every field that Save writes. The tracks go through
        /// DocPublishedTrackCollection.Copy, which leaves TrackDescription null.
        /// </summary>
        public DocPublishedPlaylist Copy()
        {
            DocPublishedPlaylist pl = new DocPublishedPlaylist();
            pl.Name = this.Name;
            pl.Author = this.Author;
            pl.Dedication = this.Dedication;
            pl.Description = this.Description;
            pl.Tracks = this.Tracks.Copy();
            pl.SirenPlaylistID = this.SirenPlaylistID;
            pl.Deleted = this.Deleted;
            pl.UserImageURL = this.UserImageURL;
            pl.DateCreated = this.DateCreated;
            pl.UserID = this.UserID;
            return pl;
        }

        /// <summary>
        /// Layout: four strings, siren ID, Deleted, image URL, then (current layout only) a
        /// creation-date string and the user ID, then the tracks. readOldFormat must match the
        /// layout of the stream, and Save writes the current one.
        /// </summary>
        public static DocPublishedPlaylist Load(NullTypeBinaryReader br, bool readOldFormat)
        {
            DocPublishedPlaylist pl = new DocPublishedPlaylist();
            pl.Name = br.ReadString();
            pl.Author = br.ReadString();
            pl.Dedication = br.ReadString();
            pl.Description = br.ReadString();
            pl.SirenPlaylistID = br.ReadInt32();
            pl.Deleted = br.ReadBoolean();
            pl.UserImageURL = br.ReadString();
            if (readOldFormat == false)
            {
              // The text Save wrote holds only month, day and year, so DateCreated reloads at
              // midnight and the time of day is lost.
              pl.DateCreated = DateTime.Parse(br.ReadString());
              pl.UserID = br.ReadInt32();
            }
            // Null strings read from the stream become empty for these four fields only, which
            // matches the empty-string initialisers. UserImageURL gets no such check.
            if (pl.Name == null)
            {
                pl.Name = string.Empty;
            }
            if (pl.Author == null)
            {
                pl.Author = string.Empty;
            }
            if (pl.Dedication == null)
            {
                pl.Dedication = string.Empty;
            }
            if (pl.Description == null)
            {
                pl.Description = string.Empty;
            }

            pl.Tracks = DocPublishedTrackCollection.Load(br,readOldFormat);
            return pl;
        }

        /// <summary>
        /// Writes the current layout unconditionally, in the order Load reads when readOldFormat is
        /// false. The date goes out as "MMM dd, yyyy" text, not as ticks.
        /// </summary>
        public void Save(NullTypeBinaryWriter bw)
        {
            bw.Write(this._Name);
            bw.Write(this._Author);
            bw.Write(this._Dedication);
            bw.Write(this._Description);
            bw.Write(this._SirenPlaylistID);
            bw.Write(this._Deleted);
            bw.Write(this._userImageURL);
            bw.Write(this._dateCreated.ToString("MMM dd, yyyy"));
            bw.Write(this._userID);
            this._Tracks.Save(bw);
        }

        public override string ToString()
        {
            return this.Name;
        }

        /// <summary>
        /// Same keep and clear rules as DocPlaylist.ConvertToPlaylist: a resolved track is kept if
        /// its SirenID is above 0 or doNotClear is set, and a resolved SirenID of -1 without
        /// doNotClear empties the list and stops. Tracks are looked up by siren ID and ID type, and
        /// SerenadePlaylistID is set to -1.
        /// </summary>
        public Playlist ConvertToPlaylist(DocLibrary library, bool doNotClear)
        {
            Playlist pl = new Playlist(this.Name, false, false);
            pl.SirenPlaylistID = (int)this.SirenPlaylistID;
            pl.SerenadePlaylistID = (int)(-1);
            //try to find tracks for this playlist			
            foreach (DocPublishedTrackEntry te in this.Tracks)
            {
                TrackEntry track = null;
                // Looks in library.Tracks first and falls back to library.PublishedTracks only
                // when that lookup gives null.
                track = library.Tracks.findSirenID(te.TrackID, te.IDType);
                if (track == null)
                    track = library.PublishedTracks.findSirenID(te.TrackID, te.IDType);

                if (track != null)
                {
                    if (track.SirenID > 0 || doNotClear)
                    {
                        pl.Tracks.Add(track);
                        continue;
                    }
                }

                //if we do not have the track, the the playlist might be orphaned, and we don't need to parse the rest
                if (track != null && track.SirenID == -1 && !doNotClear)
                {
                    pl.Tracks.Clear();
                    return pl;
                }
            }

            return pl;
        }

        /// <summary>
        /// Returns the cached image for playlistID resized to newSize, or null. A cached file
        /// counts unless its size equals BAD_ALBUMCOVER_FILESIZE, and a missing file is downloaded
        /// first only when fetch is true. With returnImage false the method still creates the
        /// folder and may download, but returns null. An empty URL returns null, and every
        /// exception inside is swallowed and also yields null.
        /// </summary>
        public static System.Drawing.Image LoadImage(string trackUserImageURL, int playlistID, System.Drawing.Size newSize, bool fetch, bool returnImage)
        {
            System.Drawing.Image image = null;
            System.Drawing.Bitmap bmp = null;
            try
            {
                bool gotImage = false;
                string userImage = String.Empty;
                if (trackUserImageURL.Length > 0)
                {
                    try
                    {
                        // A failure to create the folder is ignored here. Any later file access
                        // that needs it fails and is caught by the outer handler.
                        if (!System.IO.Directory.Exists(System.IO.Path.Combine(TrackEntry.userAppDataPath, USER_IMAGE_DIR)))
                        {
                            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(TrackEntry.userAppDataPath, USER_IMAGE_DIR));
                        }
                    }
                    catch
                    {
                    }
                    // Built with literal backslashes in the same form as in LoadImageFromWeb. Both
                    // methods depend on this to reach the same file.
                    userImage = TrackEntry.userAppDataPath + @"\" + USER_IMAGE_DIR + @"\" + playlistID + ".jpg";
                    if (!System.IO.File.Exists(userImage))
                    {
                        if (fetch)
                        {
                            // A downloaded file is also checked against the rejected size. A
                            // rejected file stays on disk, so the next call finds it, skips the
                            // download and rejects it again.
                            gotImage = LoadImageFromWeb(trackUserImageURL, playlistID);
                            if (gotImage)
                            {
                                System.IO.FileInfo fi = new System.IO.FileInfo(userImage);
                                gotImage = (fi.Length != BAD_ALBUMCOVER_FILESIZE);
                            }
                        }
                    }
                    else
                    {
                        System.IO.FileInfo fi = new System.IO.FileInfo(userImage);
                        if (fi.Length != BAD_ALBUMCOVER_FILESIZE)
                        {
                            gotImage = true;
                        }
                    }
                }
                if (gotImage && returnImage != false)
                {
                    if (bmp == null)
                    {
                        bmp = new System.Drawing.Bitmap(userImage);
                    }
                    // The resized copy is a new Bitmap handed to the caller, who owns it from then
                    // on.
                    image = new System.Drawing.Bitmap(bmp, newSize);
                }
                else
                {
                }
            }
            catch (Exception)
            {
            }
            return image;
        }

        /// <summary>
        /// Downloads the URL, decodes the response as an image and saves it as JPEG at the cache
        /// path, returning true on success. It returns false for an empty URL, when the file
        /// already exists, or when every attempt ends in a WebException. Each attempt waits up to
        /// 2000 ms. Other exceptions, such as a response that cannot be decoded as an image, reach
        /// the caller.
        /// </summary>
        public static bool LoadImageFromWeb(string trackUserImageURL, int playlistID)
        {
            int attempt = 0; //2 attempts only, then assume image is bad
            string userImage;

            if (trackUserImageURL.Length > 0)
            {
                userImage = TrackEntry.userAppDataPath + @"\" + USER_IMAGE_DIR + @"\" + playlistID + ".jpg";
                if (!System.IO.File.Exists(userImage))
                {
                    // attempt goes from 0 to 1 after the first WebException, and a second one
                    // makes it 2, which ends the loop.
                    while (attempt <= 1)
                    {
                        System.Net.WebRequest wr = System.Net.WebRequest.Create(trackUserImageURL);
                        wr.Timeout = 2000;
                        try
                        {
                            using (System.Net.WebResponse wrs = wr.GetResponse())
                            {
                                using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(wrs.GetResponseStream()))
                                {
                                    // Re-encodes whatever format the server sent as JPEG, so the
                                    // content matches the .jpg name LoadImage opens.
                                    bitmap.Save(userImage, System.Drawing.Imaging.ImageFormat.Jpeg);
                                    return true;
                                }
                            }
                        }
                        catch (System.Net.WebException)
                        {
                            attempt = attempt + 1;
                        }
                    }
                }
            }
            return false;
        }
    }

    /// <summary>
    /// List of DocPublishedPlaylist keyed by SirenPlaylistID. It also maintains a separate
    /// collection of full published tracks shared among these playlists.
    /// </summary>
    [Serializable]
    public class DocPublishedPlaylistCollection : System.Collections.CollectionBase
    {
        public DocPublishedPlaylistCollection()
        {
        }

        public void Add(DocPublishedPlaylist playlist)
        {
            List.Add(playlist);
        }

        public DocPublishedPlaylist this[int index]
        {
            get
            {
                return (DocPublishedPlaylist)List[index];
            }
        }

        /// <summary>
        /// Matches on SirenPlaylistID and removes only the first match.
        /// </summary>
        public void RemoveByID(int playlistID)
        {
            for (int i = 0; i < this.List.Count; i++)
            {
                if (((DocPublishedPlaylist)this.List[i]).SirenPlaylistID == playlistID)
                {
                    this.List.RemoveAt(i);
                    return;
                }
            }
        }

        /// <summary>
        /// Finds the first playlist with this siren ID. For each of its tracks, it removes the
        /// entry that findSirenID returns from publishedFullTracks, unless another playlist here
        /// lists the same TrackID and IDType. It then removes the playlist itself. Example: with
        /// playlists A {1, 2} and B {2}, deleting A removes track 1 and keeps track 2. A missing ID
        /// changes nothing.
        /// </summary>
        public void DeletePlaylist(int playlistID, TrackCollection publishedFullTracks)
        {
            for (int i = 0; i < this.List.Count; i++)
            {
                if (((DocPublishedPlaylist)this.List[i]).SirenPlaylistID == playlistID)
                {
                    DocPublishedPlaylist pList = (DocPublishedPlaylist)this.List[i];
                    foreach (DocPublishedTrackEntry te in pList.Tracks)
                    {
                        bool sharedTrack = false;

                        // check if anyone else has this track....
                        for (int j = 0; j < this.List.Count; j++)
                        {
                            // Skipping index i means repeats inside the playlist being deleted do
                            // not count as sharing. Only another playlist keeps a track.
                            if (j != i)
                            {
                                DocPublishedPlaylist pList2 = (DocPublishedPlaylist)this.List[j];
                                foreach (DocPublishedTrackEntry te2 in pList2.Tracks)
                                {
                                    if (te2.TrackID == te.TrackID && te2.IDType == te.IDType)
                                    {
                                        //someone else has it, we should not delete it from PublishedTracks
                                        sharedTrack = true;
                                        break;
                                    }
                                }
                            }

                            // Ends the search of the other playlists as soon as one of them shares
                            // the track.
                            if (sharedTrack)
                            {
                                break;
                            }
                        }



                        if (!sharedTrack)
                        {
                          TrackEntry tObj = publishedFullTracks.findSirenID(te.TrackID, te.IDType);
                          if (tObj != null)
                          {
                              publishedFullTracks.Remove(tObj);
                          }
                        }
                    }
                    // Scans again from the start and removes the first match. That is the playlist
                    // at index i, because this loop also stopped at the first match.
                    RemoveByID(playlistID);
                    return;
                }
            }
        }

        /// <summary>
        /// If reading the count throws EndOfStreamException, the method returns an empty
        /// collection, so a stream that ends where this section would begin loads as no published
        /// playlists. Reader errors after the count are not caught and reach the caller.
        /// </summary>
        public static DocPublishedPlaylistCollection Load(NullTypeBinaryReader br, bool readOldFormat)
        {
            DocPublishedPlaylistCollection pl = new DocPublishedPlaylistCollection();
            int count = 0;
            try
            {
                count = br.ReadInt32();
            }
            catch (System.IO.EndOfStreamException)
            {
                return pl;
            }
            catch (Exception exc)
            {
                throw exc;
            }
            for (int i = 0; i < count; i++)
            {
                pl.List.Add(DocPublishedPlaylist.Load(br, readOldFormat));
            }
            return pl;
        }

        /// <summary>
        /// Writes the count and then each playlist, always in the current layout, so a collection
        /// loaded with readOldFormat true is written back in the new layout.
        /// </summary>
        public void Save(NullTypeBinaryWriter bw)
        {
            bw.Write(this.List.Count);

            for (int i = 0; i < this.List.Count; i++)
            {
                DocPublishedPlaylist pl = (DocPublishedPlaylist)this.List[i];
                pl.Save(bw);
            }
        }

        /// <summary>
        /// Unlike the FindByID methods of the collection classes above, a miss here returns null
        /// rather than a new object.
        /// </summary>
        public DocPublishedPlaylist FindByID(int sirenPlaylistID)
        {
            for (int i = 0; i < this.List.Count; i++)
            {
                if (((DocPublishedPlaylist)this.List[i]).SirenPlaylistID == sirenPlaylistID)
                {
                    return (DocPublishedPlaylist)this.List[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Removes each entry of publishedFullTracks whose SirenID and IDType pair appears in no
        /// playlist here. It walks from the last index down so that RemoveAt(i) does not shift
        /// entries not yet visited. With no playlists at all, every entry is removed.
        /// </summary>
        public void CleanUpOrphanedPubTracks(TrackCollection publishedFullTracks)
        {
            for (int i = publishedFullTracks.Count - 1; i >= 0; i--)
            {
                TrackEntry trackEntry = publishedFullTracks[i];
                bool foundTrack = false;

                // check if anyone else has this track....
                for (int j = 0; j < this.List.Count; j++)
                {
                    {
                        DocPublishedPlaylist playlist = (DocPublishedPlaylist)this.List[j];
                        foreach (DocPublishedTrackEntry dpte2 in playlist.Tracks)
                        {
                            // A track matches on both parts. The stored TrackID is compared with
                            // the entry's SirenID, and an equal ID with a different IDType counts
                            // as a different track.
                            if (dpte2.TrackID == trackEntry.SirenID && dpte2.IDType == trackEntry.IDType)
                            {
                                //someone else has it, we should not delete it from PublishedTracks
                                foundTrack = true;
                                break;
                            }
                        }
                    }

                    if (foundTrack)
                    {
                        break;
                    }
                }

                if (!foundTrack)
                {
                    publishedFullTracks.RemoveAt(i);
                }
            }
        }
    }
}
