/*
 * Keeps a saved music library in step with a media player's XML library export, and prepares its
 * tracks, ratings and playlists for web matching and upload. Initialize parses the export into
 * mediaPlayerLibrary and then loads or rebuilds the saved library. For a loaded or resynched
 * library, cleanupAll removes saved tracks and playlists that vanished or changed and adds or
 * refreshes the rest; the indexes are then rebuilt and mediaPlayerLibrary is released. Matching
 * depends on Synched flags: one side's flags are cleared and the partner is marked when a pair is
 * made, so no entry pairs twice. Methods that change entries raise IsDirty to tell the caller a
 * save is due.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;

namespace NorvoRa.SerenadeLibrary
{
	public class xmlMediaPlayerLibrary
	{
		/// <summary>
		/// Raised by the methods below when saved tracks, playlists or ratings change. The class
		/// itself only ever sets it to true, so the caller resets it through the setter after
		/// saving.
		/// </summary>
		public bool IsDirty 
		{
			get {return this.isDirty;}
			set {this.isDirty = value;}
		}

		private bool isDirty = false;

		/// <summary>
		/// Minimum age of a track's LastMatchAttempt before GetUnmatchedTracks offers the track
		/// again. getUnmatched treats a never-tried track as one day older than this, so it always
		/// qualifies.
		/// </summary>
		public const int DAYS_BETWEEN_MATCH_ATTEMPTS = 7;
		public const int DAYS_BETWEEN_UPLOADS = 7;

		/// <summary>
		/// Key and element names. The ones compared with the player's plist keys must match its
		/// spelling exactly, spaces included. NAME_NODENAME and PLAYLISTNAME_NODENAME share the
		/// same value.
		/// </summary>
		public const string NAME_NODENAME = "Name";
		public const string ARTIST_NODENAME = "Artist";
		public const string ALBUM_NODENAME = "Album";
		public const string LASTMATCHATTEMPT_NODENAME = "LastMatchAttempt";
		public const string SIRENID_NODENAME = "SirenId";
		public const string RATING_NODENAME = "Rating";
		public const string RATINGTYPE_NODENAME = "RatingType";
		public const string LASTUPLOAD_NODENAME = "LastUpload";
		public const string DATEADDED_NODENAME = "Date Added";
		public const string SIZE_NODENAME = "Size";
		public const string COMMENT_NODENAME = "Comments";       
		public const string TOTALTIME_NODENAME = "Total Time";
		public const string LOCATION_NODENAME = "Location";
		public const string TRACKID_NODENAME = "Track ID";
		public const string PLAYLIST_PERSISTENTID_NODENAME = "Playlist Persistent ID";
		public const string PLAYLISTID_NODENAME = "Playlist ID";
		public const string PLAYLISTNAME_NODENAME = "Name";
		public const string SMARTINFO_NODENAME = "Smart Info";
		public const string NEEDSUPLOADING_NODENAME = "NeedsUploading";

		public const int MAX_GET_SIRENID_COUNT = 20000;

		/// <summary>
		/// getUnmatched leaves out any track whose location starts with either of these two
		/// prefixes, so such tracks are never sent for matching.
		/// </summary>
		public const string MUZE_CLIP_URL = "http://mfile.akamai.com/";
		public const string DEFAULT_URL = "http://www.cynolor.com/";
		public const string DUMMY_TRACK = "http://testfordbconnection/";
		public const string MUZE_PREFIX = "($) - ";

		/// <summary>
		/// Values of TrackEntry.RatingType. getRating copies only PERSONAL_RATING ratings, and
		/// setRating and updateTrackInfo store ratings with that type.
		/// </summary>
		public const int PERSONAL_RATING = 0;
		public const int TRUSTED_RATING = 1;
		public const int PUBLIC_RATING = 2;

		/// <summary>
		/// The working library that the lookup, rating and upload methods read. Initialize either
		/// loads it from the saved binary or takes over the freshly parsed player library.
		/// </summary>
		public DocLibrary library;
		/// <summary>
		/// Player library parsed from the export. The stream playlist parser and
		/// addDocPlaylistTracks look up track IDs in this field, so it must hold the parsed tracks
		/// while playlists are read. Initialize sets it to null when it is done.
		/// </summary>
		public DocLibrary mediaPlayerLibrary;
		public Hashtable hshSerenadeNames;
		public Hashtable hshSerenadeTrackIDs;
		public Hashtable hshSerenadeSirenIDs;
		private string m_dateFormat;

		#region public xmlMediaPlayerLibrary()
		public xmlMediaPlayerLibrary()
		{
		}
		#endregion

		#region public bool Initialize(string serenadeFileLocation, string pubPlaylistFileLocation, string iTunesFileLocation, ref DateTime lastGetSongPrintIds, ref bool exitApp, string appVersion, bool reSynching, TrackCollection identifyTracks, ref string errorMessage)
		/// <summary>
		/// The main Initialize. Use this to initialize the library object.
		/// </summary>
		/// <param name="serenadeFileLocation">The location of the saved Serenade library.</param>
		/// <param name="pubPlaylistFileLocation">The location of the saved published playlists.</param>
		/// <param name="iTunesFileLocation">The location of the itunes xml.</param>
		/// <returns>returns true if the saved library did not exist but was recreated</returns>
		public bool Initialize(string serenadeFileLocation, string pubPlaylistFileLocation, string iTunesFileLocation, ref DateTime lastGetSongPrintIds, ref bool exitApp, string appVersion, bool reSynching, TrackCollection identifyTracks, ref string errorMessage)
		{
			// Stays true until a saved library loads. True means the library is rebuilt from the
			// export and cleanup is skipped.
			bool returnValue = true;
			StreamReader sr = null;
			try
			{
				int count = 0;
				// Opening is tried up to three times, with a three-second sleep after each
				// failure, so about nine seconds at worst. After the third failure sr stays null
				// and the method exits below.
				while(count < 3)
				{
					try
					{
						sr = new StreamReader(iTunesFileLocation);
						break;
					}
					catch(Exception)
					{
						count++;
						System.Threading.Thread.Sleep(3000);
					}
				}

				if(sr != null)
				{
					// Tracks are parsed before playlists in the same pass. The playlist parser
					// resolves each item's persistent ID through this field.
					mediaPlayerLibrary = new DocLibrary();
					this.createSerenadeObject(this.mediaPlayerLibrary, sr, true);
				}
				else
				{
					// Without the export there is nothing to compare against, so exitApp is set
					// and false is returned.
					exitApp = true;
					return false;
				}
			}
			catch(Exception)
			{
				exitApp = true;
				return false;
			}
			finally
			{
				// The finally block also runs on the early returns above, so the reader is closed
				// on every path.
				if(sr != null)
					sr.Close();
			}

			// During a resynch the library already in memory is kept and compared against the
			// newly parsed export further down.
			if(!reSynching)
			{
				if(File.Exists(serenadeFileLocation))
				{
					try
					{
						// A successful load clears returnValue, which sends the library through
						// cleanupAll below. isDirty is raised so the cleaned result gets saved.
						library = DocLibrary.LoadFromBinary(serenadeFileLocation);
						if(library != null)
						{
							returnValue = false;
							this.isDirty = true;
						}
					}
					catch(System.Threading.ThreadAbortException)
					{
					}
					catch(Exception e)
					{
						// A read error leaves returnValue true, so the code below falls back to
						// rebuilding from the export. The message carries the exception text and
						// stack trace for the caller to report.
						errorMessage = "There was an error reading in Cynolor.bin.\r\nError: " + e.Message + " StackTrace: " + e.StackTrace;;
					}
				}
				if(returnValue)
				{
					//since loading the saved library failed we need to intialize it through the iTunes Xml
					//this also means that we cannot try matching the songs because they have never been matched
					//either because this is a first time install or the user's saved library was deleted

					m_dateFormat = DateTime.Now.ToUniversalTime().ToString("u").Replace(" ", "T");
					// The parsed export becomes the saved library itself, so there is nothing to
					// clean up. lastGetSongPrintIds is reset to MinValue through the ref
					// parameter.
					library = this.mediaPlayerLibrary;
					this.isDirty = true;
					library.Version = appVersion;
					lastGetSongPrintIds = DateTime.MinValue;
				}

				if(File.Exists(pubPlaylistFileLocation))
				{
					try
					{																		    
						// Published playlists are attached to whichever library was chosen above.
						// A failed load is ignored, and the empty collections created below take
						// its place.
						DocLibrary.LoadPubPlaylistFromBinary(library, pubPlaylistFileLocation);
					}
					catch(Exception)
					{
					}
				}

				// After these two checks both collections are non-null, which
				// CleanUpOrphanedPubTracks below relies on.
				if(this.library.PublishedPlaylists == null )
					this.library.PublishedPlaylists = new DocPublishedPlaylistCollection();

				if(this.library.PublishedTracks == null)
					this.library.PublishedTracks = new TrackCollection();
			}
			else
				returnValue = false;

			// Shared libraries are not restored here; every initialize starts with an empty
			// collection.
			this.library.SharedLibraries = new DocLibraryCollection();
			
			//we need to clean up any leftover dirt from our library
			bool boolReturnValue = false;
			try
			{
				// Both sides are sorted by persistent ID because deleteTracks and addTracks find
				// partners with the binary search in getMatchingMediaPlayerTrackByPersistentID,
				// which needs sorted input.
				if(!reSynching)
					this.library.Tracks.SortByPersistentID();

				this.mediaPlayerLibrary.Tracks.SortByPersistentID();

				// Cleanup only runs for a loaded or resynched library. A library rebuilt from the
				// export is already identical to it.
				if(!returnValue)
					boolReturnValue = this.cleanupAll(this.library, this.mediaPlayerLibrary, reSynching, identifyTracks);

				// The indexes are rebuilt after cleanup because tracks were removed, added and
				// renamed. The whole block swallows exceptions, so a failure here is not reported.
				this.library.Tracks.ReIndexSirenIds();
				this.library.Tracks.ReIndexLocations();
				this.library.Tracks.ReIndexTrackIds();
				this.library.Tracks.ReIndexTrackMeta();

				this.library.PublishedPlaylists.CleanUpOrphanedPubTracks(this.library.PublishedTracks);
			}			
			catch(Exception)
			{
			}

			// Releases the parsed export. Any later call that depends on mediaPlayerLibrary needs
			// the field set again.
			this.mediaPlayerLibrary = null;

			// Returns true when the library was rebuilt. Otherwise it returns cleanupAll's result,
			// which is true when some saved track's TrackID changed.
			if(!returnValue)
				return boolReturnValue;
			else
				return true;
		}

		/// <summary>
		/// Same flow as Initialize, except nothing is parsed here: the caller must already have set
		/// mediaPlayerLibrary, because its Tracks are sorted and compared directly. A saved file
		/// that loads as null or throws is deleted, so a later start rebuilds from the player.
		/// Unlike Initialize, no published playlists are loaded and exceptions from cleanup reach
		/// the caller.
		/// </summary>
		public bool InitializeWMP(string serenadeFileLocation, ref DateTime lastGetSongPrintIds, ref bool exitApp, string appVersion, bool reSynching)
		{
			bool returnValue = true;
			if(!reSynching)
			{
				if(File.Exists(serenadeFileLocation))
				{
					try
					{
						library = DocLibrary.LoadFromBinary(serenadeFileLocation);
						if(library == null)
						{
							File.Delete(serenadeFileLocation);
						}
						else
						{
							returnValue = false;
						}
					}
					catch(System.Threading.ThreadAbortException)
					{
					}
					catch(Exception)
					{
						File.Delete(serenadeFileLocation);
					}
				}
				if(returnValue)
				{
					//since loading the saved library failed we need to intialize it through the media player library
					//this also means that we cannot try matching the songs because they have never been matched
					//either because this is a first time install or the user's saved library was deleted

					m_dateFormat = DateTime.Now.ToUniversalTime().ToString("u").Replace(" ", "T");
					library = this.mediaPlayerLibrary;
					this.isDirty = true;
					library.Version = appVersion;
					lastGetSongPrintIds = DateTime.MinValue;
				}
			}
			else
				returnValue = false;

			this.library.SharedLibraries = new DocLibraryCollection();

			if(!reSynching)
				this.library.Tracks.SortByPersistentID();

			this.mediaPlayerLibrary.Tracks.SortByPersistentID();

			bool boolReturnValue = false;

			if(!returnValue)
				boolReturnValue = this.cleanupAll(this.library, this.mediaPlayerLibrary, reSynching, new TrackCollection());

			this.mediaPlayerLibrary = null;

			if(!returnValue)
				return boolReturnValue;
			else
				return true;
		}
		#endregion

		#region createSerenadeObject
		/// <summary>
		/// Pull-parses a plist. Each key element whose text is Tracks or Playlists hands the
		/// reader, now positioned inside the following dict or array, to the matching loader. Other
		/// keys are passed over.
		/// </summary>
		public void createSerenadeObject(DocLibrary library, XmlTextReader xtr)
		{
			while(xtr.Read()) 
			{
				if("key" == xtr.Name && xtr.NodeType == XmlNodeType.Element) 
				{
					xtr.Read();
					if("Tracks" == xtr.Value)
					{
						xtr.Read();
						this.addTracksToLibrary(library, xtr);
					}
					else if("Playlists" == xtr.Value)
					{
						xtr.Read();
						this.addPlaylistsToLibrary(library, xtr);
					}
				}
			}
		}

		/// <summary>
		/// Line-based parser that depends on the export's exact indentation: the first line equal
		/// to a tab plus &lt;dict&gt; opens the tracks dictionary. Any exception ends parsing and
		/// is written to the console, and the library keeps whatever was added up to that point.
		/// </summary>
		public void createSerenadeObject(DocLibrary library, StreamReader sr, bool addPlaylists)
		{
			string str;
			try
			{
				while((str = sr.ReadLine()) != null)
				{
					if(str == "\t<dict>")
					{
						this.addTracksToLibrary(library, sr);
						sr.ReadLine(); //skip two lines /<play string
						sr.ReadLine(); //skip two lines /array string
						
						// GetFavorites passes false, so only tracks are read there and the
						// mediaPlayerLibrary field is not consulted.
						if(addPlaylists)
							this.addPlaylistsToLibrary(library, sr);		
					}
				}
			}
			catch(Exception e)
			{
				Console.WriteLine(e.ToString());
			}
		}

		public void addTracksToLibrary(DocLibrary library, StreamReader sr)
		{
			TrackEntry tmpTrack;
			// iTunesTrack returns null on the line that closes the tracks dictionary, which ends
			// this loop.
			while((tmpTrack = iTunesTrack(sr)) != null)
			{
				library.Tracks.Add(tmpTrack, true);
			}
		}

		public void addPlaylistsToLibrary(DocLibrary library, StreamReader sr)
		{
			DocPlaylist tmpPlaylist;
			// iTunesPlaylist returns null at the line closing the playlists array.
			while((tmpPlaylist = iTunesPlaylist(sr)) != null)
			{
				library.Playlists.Add(tmpPlaylist);
			}
		}

		public void addTracksToLibrary(DocLibrary library, XmlTextReader xtr)
		{
			TrackEntry tmpTrack;
			// Stops at the end tag of the enclosing dict. Each track's own opening dict tag is
			// skipped, and every track is parsed with full conversion, which includes size, date,
			// time, location and rating.
			while(xtr.Read() && !(xtr.Name == "dict" && xtr.NodeType == XmlNodeType.EndElement))
			{
				if(xtr.Name == "dict")
					continue;
				
				tmpTrack = iTunesTrack(xtr, true);
				if(tmpTrack != null)
					library.Tracks.Add(tmpTrack, true);
			}
		}

		public void addPlaylistsToLibrary(DocLibrary library, XmlTextReader xtr)
		{
			DocPlaylist tmpPlaylist;
			// Each playlist is parsed up to its own closing dict tag. Unlike the track loop there
			// is no null check, since iTunesPlaylist always returns an object.
			while(xtr.Read() && !(xtr.Name == "dict" && xtr.NodeType == XmlNodeType.EndElement))
			{
				if(xtr.Name == "dict")
					continue;

				tmpPlaylist = iTunesPlaylist(xtr);
				library.Playlists.Add(tmpPlaylist);
			}
		}
		#endregion

		#region public void GetFavorites(string iTunesFileLocation, out int artistID, out int trackID) 
		/// <summary>
		/// Reads play counts from a fresh parse of the export. trackID gets the SirenID of the most
		/// played track. artistID gets the artist with the most summed plays. Only tracks whose
		/// saved twin, found by persistent ID in library, has a positive SirenID of type Track are
		/// counted. Example: 10 and 4 plays for artist 5 and 12 plays for artist 7 give the 12-play
		/// track but artist 5, with 14 plays.
		/// </summary>
		public void GetFavorites(string iTunesFileLocation, out int artistID, out int trackID) 
		{
			artistID = -1;
			trackID = -1;

			StreamReader sr = null;
			int count = 0;
			// Uses the same three-try open as Initialize. If every try fails, the method returns
			// with both outputs still at -1.
			while(count < 3)
			{
				try
				{
					sr = new StreamReader(iTunesFileLocation);
				}
				catch(Exception)
				{
					count++;
					System.Threading.Thread.Sleep(3000);
					continue;
				}
				break;
			}

			DocLibrary mediaPlayerLibrary = null;
			if(sr != null)
			{
				mediaPlayerLibrary = new DocLibrary();
				// The local mediaPlayerLibrary hides the field, and playlists are not parsed, so
				// the field is neither read nor changed here.
				this.createSerenadeObject(mediaPlayerLibrary, sr, false);
				sr.Close();
			}

			if(mediaPlayerLibrary == null)
				return;

			Hashtable htArtistNames = new Hashtable();
	 
			int maxTrackPlays = -1;
			int maxArtistPlays = -1;

			foreach(TrackEntry mpTrack in mediaPlayerLibrary.Tracks)
			{
				TrackEntry newTrack = this.library.Tracks.findPersistentID(mpTrack.PersistentID);
				if(newTrack == null || newTrack.SirenID <= 0 || newTrack.IDType != TrackCollection.TrackIDType.Track)
					continue;

				// The comparison is strict, so on a tie in play count the first track seen keeps
				// the title.
				if(maxTrackPlays < mpTrack.PlayedCount)
				{
					maxTrackPlays = mpTrack.PlayedCount;
					trackID = newTrack.SirenID;
				}
					
				if(newTrack.ArtistID > 0)
				{
					if(htArtistNames.ContainsKey(newTrack.ArtistID))
						htArtistNames[newTrack.ArtistID] = (int)htArtistNames[newTrack.ArtistID] + mpTrack.PlayedCount;
					else
						htArtistNames[newTrack.ArtistID] = mpTrack.PlayedCount;
					
					// The running maximum is updated each time an artist's total grows, so it ends
					// at the largest total.
					if(maxArtistPlays < (int)htArtistNames[newTrack.ArtistID])
						maxArtistPlays = (int)htArtistNames[newTrack.ArtistID];
				}
			}	

			// Hashtable order is unspecified, so when two artists tie for the maximum either one
			// may be returned.
			foreach(object key in htArtistNames.Keys)
			{
				if((int)htArtistNames[key] == maxArtistPlays)
				{
					artistID = (int)key;
					break;
				}					
			}
		}
		#endregion

		#region public bool cleanupAll(DocLibrary library, DocLibrary mediaPlayerLibrary, bool resynching, TrackCollection identifyTracks)
		/// <summary>
		/// Deletions run before additions, so addTracks and addPlaylists only see saved entries
		/// that survived. deletePlaylists also resets the saved playlists' Synched flags, which
		/// addPlaylists relies on. The result is addToSerenade's; an exception stops the pass and
		/// returns false.
		/// </summary>
		public bool cleanupAll(DocLibrary library, DocLibrary mediaPlayerLibrary, bool resynching, TrackCollection identifyTracks) 
		{
			bool returnValue = false;
			try
			{
				returnValue = this.deleteFromSerenade(library, mediaPlayerLibrary);
				returnValue = this.addToSerenade(mediaPlayerLibrary, library, resynching, identifyTracks);
			}
			catch(Exception)
			{
			}
			return returnValue;
		}
		#endregion

		#region public bool addToSerenade(DocLibrary mediaPlayerLibrary, DocLibrary library, bool resynching, TrackCollection identifyTracks)
		/// <summary>
		/// Adds any tracks and playlists to Serenade that are found
		/// in iTunes but not Serenade.
		/// </summary>
		/// <param name="library">The Serenade library.</param>
		/// <param name="mediaPlayerLibrary">The iTunes library.</param>
		public bool addToSerenade(DocLibrary mediaPlayerLibrary, DocLibrary library, bool resynching, TrackCollection identifyTracks) 
		{
			// Tracks are handled before playlists, and the result is the one from addTracks.
			bool returnValue = false;
			returnValue = this.addTracks(mediaPlayerLibrary, library, resynching, identifyTracks);
			this.addPlaylists(mediaPlayerLibrary, library);
			return returnValue;
		}
		#endregion

		#region public bool deleteFromSerenade(DocLibrary library, DocLibrary mediaPlayerLibrary)
		/// <summary>
		/// Deletes any tracks and playlists from Serenade that are 
		/// no longer found in iTunes.
		/// </summary>
		/// <param name="library">The Serenade library.</param>
		/// <param name="mediaPlayerLibrary">The iTunes library.</param>
		public bool deleteFromSerenade(DocLibrary library, DocLibrary mediaPlayerLibrary)
		{
			bool returnValue = false;
			// Tracks are removed before playlists, and the result is the one from deleteTracks.
			returnValue = this.deleteTracks(mediaPlayerLibrary, library);
			this.deletePlaylists(mediaPlayerLibrary, library);
			return returnValue;
		}
		#endregion
		
		#region public bool addTracks(DocLibrary mediaPlayerLibrary, DocLibrary library, bool resynching, TrackCollection identifyTracks)
		/// <summary>
		/// Walks through both libraries, and adds any tracks are are found
		/// in the specified iTunes library, but are not in the Serenade library.
		/// </summary>
		/// <param name="mediaPlayerLibrary">The specified iTunes library</param>
		/// <param name="library">The Serenade library</param>
		public bool addTracks(DocLibrary mediaPlayerLibrary, DocLibrary library, bool resynching, TrackCollection identifyTracks)
		{
			// Clearing Synched on every saved track lets the persistent-ID search give each saved
			// track to at most one player track in this pass.
			bool returnValue = false;
			for(int i = 0; i < library.Tracks.Count; i++)
				library.Tracks[i].Synched = false;
			
			foreach(TrackEntry mpTrack in mediaPlayerLibrary.Tracks)
			{
				// Needs library.Tracks sorted by persistent ID. A saved track already claimed
				// earlier in this loop comes back as null, so a second player track with the same
				// persistent ID is added as a new track.
				TrackEntry matchingMPTrack = this.getMatchingMediaPlayerTrackByPersistentID(mpTrack, library);

				if(matchingMPTrack == null)
				{
					// Do a deep copy so the ReIndexesTrackMeta will pick it up
					TrackEntry addTrack = (TrackEntry)mpTrack.Copy();
					library.Tracks.Add(addTrack, true);
					isDirty = true;
					// During a resynch a separate copy is also collected in identifyTracks for the
					// caller.
					if(resynching)
						identifyTracks.Add((TrackEntry)mpTrack.Copy());						
				}					
				else
				{
					matchingMPTrack.Synched = true;
					// When the same persistent ID carries a different TrackID in the export,
					// playlist entries are repointed first. The saved track then takes the new
					// number, and true is returned.
					if(matchingMPTrack.TrackID != mpTrack.TrackID)
					{
						this.updatePlaylistTrackIds(mpTrack.TrackID, matchingMPTrack.TrackID, mpTrack.PersistentID, matchingMPTrack.PersistentID);
						
						matchingMPTrack.TrackID = mpTrack.TrackID;

						isDirty = true;
						returnValue = true;
					}
					
					// Applies metadata, play and rating changes. Its return value is not used
					// here.
					this.updateTrackInfo(matchingMPTrack, mpTrack);
				}
			}
			return returnValue;
		}
		
		/// <summary>
		/// Works on the library field, not on a parameter. In each playlist only the first entry
		/// with oldPersistentID is changed: it receives newTrackId and newPersistentID. oldTrackId
		/// is never read.
		/// </summary>
		public void updatePlaylistTrackIds(int newTrackId, int oldTrackId, string newPersistentID, string oldPersistentID)
		{
			foreach(DocPlaylist playlist in library.Playlists)
			{
				foreach(DocTrackEntry track in playlist.Tracks)
				{
					if(track.PersistentId == oldPersistentID)
					{
						track.TrackId = newTrackId;
						track.PersistentId = newPersistentID;
						break;
					}
				}
			}
		}

		/// <summary>
		/// Returns the first shared library with the given source ID, or null if there is none.
		/// </summary>
		public DocLibrary getMatchingSharedLibrary(DocLibrary library, int sourceID)
		{
			foreach(DocLibrary sharedLibrary in library.SharedLibraries)
			{
				if(sharedLibrary.SourceID == sourceID)
					return sharedLibrary;
			}
			return null;
		}

		/// <summary>
		/// Merges one incoming track into library, or into the shared library for sourceID. Shared
		/// tracks are matched by TrackID, others by location. trackIsNew is true when there is no
		/// match, or when artist, album, name or size changed. For a non-shared match the result
		/// comes from updateTrackInfo; in every other case it is false.
		/// </summary>
		public bool addTrack(TrackEntry addTrack, DocLibrary library, bool matchById, bool shared, int sourceID, out bool trackIsNew, bool doNotAddNew)
		{
			bool returnValue = false;
			addTrack.sourceID = sourceID;

			TrackEntry matchingTrack;								
			if(shared)
				matchingTrack = this.getMatchingSerenadeTrack(addTrack, library, true, true, sourceID);
			else
				matchingTrack = this.getMatchingSerenadeTrackByLocation(addTrack, library, shared, sourceID);
			
			if(matchingTrack == null)
			{
				trackIsNew = true;
				// Do a deep copy so the ReIndexesTrackMeta will pick it up
				TrackEntry tmpAddTrack = (TrackEntry)addTrack.Copy();
				if(shared)
				{
					DocLibrary sLib = this.getMatchingSharedLibrary(library, sourceID);
					// If no shared library has this source ID, the new track is not stored
					// anywhere.
					if(sLib != null)
						sLib.Tracks.Add(tmpAddTrack, true);						
				}
				else
				{
					// With doNotAddNew set, a new non-shared track is reported through trackIsNew
					// but not stored, and isDirty is still raised.
					if(doNotAddNew == false)
						library.Tracks.Add(tmpAddTrack, true);
				}
				this.isDirty = true;
			}
			else
			{
				trackIsNew = false;

				// if the track info actually changes we need to reset song print info so we can
				// keep track of this song and update the track print info

				bool resetSongPrint = false;			
				// These fields are taken over from the incoming track without counting as a
				// change.
				matchingTrack.TrackID = addTrack.TrackID;
				matchingTrack.itTrackId = addTrack.itTrackId;
				matchingTrack.PlaylistID = addTrack.PlaylistID;
				matchingTrack.sourceID = sourceID;
				matchingTrack.Enabled = addTrack.Enabled;
 				
				// Each differing field is copied and flags both a re-index and an identification
				// reset. Equals is called on the stored value, so the stored Artist, Album and
				// Name must be non-null.
				if(!matchingTrack.Artist.Equals(addTrack.Artist))
				{
					matchingTrack.Artist = addTrack.Artist;
					resetSongPrint = true;
					trackIsNew = true;
				}

				if(!matchingTrack.Album.Equals(addTrack.Album))
				{
					matchingTrack.Album = addTrack.Album;
					resetSongPrint = true;
					trackIsNew = true;
				}

				if(!matchingTrack.Name.Equals(addTrack.Name) ) 
				{
					matchingTrack.Name = addTrack.Name;
					resetSongPrint = true;
					trackIsNew = true;
				}

				if(!matchingTrack.Size.Equals(addTrack.Size))
				{
					matchingTrack.Size = addTrack.Size;
					resetSongPrint = true;
					trackIsNew = true;
				}

				// Only a changed name, artist, album or size triggers re-indexing, and the shared
				// flag selects which collection's metadata index is updated.
				if(trackIsNew)
				{
					if(shared)
					{
						DocLibrary sLib = this.getMatchingSharedLibrary(library, sourceID);
						if(sLib != null)
							sLib.Tracks.ReIndexTrackMetaSingle(matchingTrack, true);
					}
					else
					{
						library.Tracks.ReIndexTrackMetaSingle(matchingTrack, false);
					}
				}

				// Clearing the SirenID, match time and verified fields makes getUnmatched offer
				// the track again, since a never-tried time always passes its age check.
				if(resetSongPrint == true)
				{
					matchingTrack.SirenID = -1;
					matchingTrack.LastMatchAttempt = DateTime.MinValue;

					matchingTrack.VerifiedName = null;
					matchingTrack.VerifiedArtist = null;
				}

				// Passes an identification that survived back to the caller's object.
				if(matchingTrack.SirenID > 0)
				{
					addTrack.SirenID = matchingTrack.SirenID;
					addTrack.IDType = matchingTrack.IDType;
				}


				if(!shared)
					returnValue = this.updateTrackInfo(matchingTrack, addTrack);

				this.isDirty = true;
			}
			return returnValue;
		}

		/// <summary>
		/// Adds an entry by TrackID only when the playlist lacks one; the new entry carries no
		/// persistent ID. A duplicate leaves the playlist unchanged and not marked for upload.
		/// </summary>
		public void addTrackToPlaylist(int trackId, DocPlaylist existingPlaylist)
		{
			bool tmpBool = false;
			foreach(DocTrackEntry tmpTE in existingPlaylist.Tracks)
			{
				if(tmpTE.TrackId == trackId)
				{
					tmpBool = true;
					break;
				}

			}
			if(!tmpBool)
			{
				DocTrackEntry tmpDoc = new DocTrackEntry();
				tmpDoc.TrackId = trackId;
				existingPlaylist.Tracks.Add(tmpDoc);
				existingPlaylist.NeedsUploading = 1;
				isDirty = true;
			}

		}

		/// <summary>
		/// Without forceAdd, a playlist whose name and SerenadePlaylistId both match has its tracks
		/// reloaded. If there is no match, or the match is Deleted, a copy is appended and the
		/// deleted one stays in the list. With forceAdd the given object itself is added, to the
		/// first shared library with sourceID when shared; isDirty is raised even if no such
		/// library exists.
		/// </summary>
		public void addPlaylist(DocPlaylist addPlaylist, DocLibrary library, bool forceAdd, bool shared, int sourceID)
		{
			if(!forceAdd)
			{
				DocPlaylist matchingdPlaylist = this.getMatchingPlaylist(library, addPlaylist.Name, addPlaylist.SerenadePlaylistId);			
				if(matchingdPlaylist == null || matchingdPlaylist.Deleted)
				{				
					// Do a deep copy so the ReIndexesTrackMeta will pick it up
					DocPlaylist tmpAddPlaylist = addPlaylist.Copy();
					library.Playlists.Add(tmpAddPlaylist);
					isDirty = true;
				}			
				else
				{
					this.reloadPlaylistTracks(addPlaylist, matchingdPlaylist, library);
				}
			}
			else
			{
				if(shared)
				{
					foreach(DocLibrary lib in library.SharedLibraries)
					{
						if(lib.SourceID == sourceID)
						{
							lib.Playlists.Add(addPlaylist);
							break;
						}
					}
				}
				else
				{
					library.Playlists.Add(addPlaylist);
				}
				isDirty = true;
			}
		}
		#endregion

		#region addPlaylists(DocLibrary mediaPlayerLibrary, DocLibrary library)
		/// <summary>
		/// Relies on deletePlaylists having cleared Synched on the saved playlists. Each saved
		/// playlist pairs once, by ID or by name, then takes the player's ID and name before its
		/// tracks are compared.
		/// </summary>
		public void addPlaylists(DocLibrary mediaPlayerLibrary, DocLibrary library)
		{			
			foreach(DocPlaylist mpPlaylist in mediaPlayerLibrary.Playlists)
			{
				DocPlaylist matchingdPlaylist = this.getMatchingPlaylist(mpPlaylist, library);
				
				if(matchingdPlaylist == null || matchingdPlaylist.Deleted)
				{
					DocPlaylist addPlaylist = mpPlaylist.Copy(mediaPlayerLibrary);
					library.Playlists.Add(addPlaylist);
					isDirty = true;
				}
				else
				{
					matchingdPlaylist.Synched = true;
					matchingdPlaylist.SerenadePlaylistId = mpPlaylist.SerenadePlaylistId;
					matchingdPlaylist.Name = mpPlaylist.Name;
					this.reloadPlaylistTracks(mpPlaylist, matchingdPlaylist, mediaPlayerLibrary);
				}
			}	
		}
		#endregion

		#region public void reloadPlaylistTracks(DocPlaylist mediaPlayerPlaylist, DocPlaylist serenadePlaylist, DocLibrary mediaPlayerLibrary)
		/// <summary>
		/// Replaces the tracks in the Serenade playlist with the tracks in the 
		/// specified iTunes playlist if the playlists are different.
		/// </summary>
		/// <param name="mediaPlayerPlaylist">The specified iTunes playlist</param>
		/// <param name="serenadePlaylist">The Serenade playlist</param>
		public void reloadPlaylistTracks(DocPlaylist mediaPlayerPlaylist, DocPlaylist serenadePlaylist, DocLibrary mediaPlayerLibrary)
		{
			// Tracks are replaced when the counts differ or when any position differs by
			// persistent ID. A null or empty saved persistent ID also forces a reload, which
			// refreshes entries that addTrackToPlaylist created by TrackID alone. Example: saved
			// [a,b] against player [b,a] have equal counts but differ at position 0, so the
			// playlist is reloaded and marked for upload.
			bool reload = false;
			try
			{
				if(mediaPlayerPlaylist.Tracks.Count != serenadePlaylist.Tracks.Count)
				{
					reload = true;
				}
				else
				{					
					for(int i = 0; i < serenadePlaylist.Tracks.Count; i++)
					{
						DocTrackEntry mediaPlayerTrackEntry = (DocTrackEntry)mediaPlayerPlaylist.Tracks[i];
						DocTrackEntry serenadeTrackEntry = (DocTrackEntry)serenadePlaylist.Tracks[i];
						
						if(mediaPlayerTrackEntry.PersistentId != serenadeTrackEntry.PersistentId ||
							serenadeTrackEntry.PersistentId == null || (serenadeTrackEntry.PersistentId != null && serenadeTrackEntry.PersistentId.Length == 0))
						{
							reload = true;
							break;
						}
					}
				}

				if(reload)
				{
					serenadePlaylist.Tracks.Clear();
					// The cleared list is replaced by a copy built against the player library.
					serenadePlaylist.Tracks = mediaPlayerPlaylist.Tracks.Copy(mediaPlayerLibrary);
					serenadePlaylist.SerenadePlaylistId = mediaPlayerPlaylist.SerenadePlaylistId;
					serenadePlaylist.NeedsUploading = 1;
					isDirty = true;					
				}
			}
			catch
			{
			}
		}
		#endregion

		#region public void deleteTracks(DocLibrary mediaPlayerLibrary, DocLibrary library)
		/// <summary>
		/// Walks throught the specified iTunes library, deleting any tracks from
		/// Serenade that are no longer in iTunes.
		/// </summary>
		/// <param name="mediaPlayerLibrary">The specified iTunes library</param>
		/// <param name="library">The Serenade library</param>
		public bool deleteTracks(DocLibrary mediaPlayerLibrary, DocLibrary library)
		{
			// Walks backwards so that RemoveAt never shifts entries not yet visited. A saved track
			// is removed when it has no persistent ID, has no unclaimed partner in the sorted
			// player library, or differs from its partner in artist, album or name. addTracks then
			// adds the player's version back as a new track.
			bool returnValue = false;
			for(int i = library.Tracks.Count-1; i >= 0; i--)
			{
				TrackEntry library_track = library.Tracks[i];																						
				
				TrackEntry itunes_track = null;					
				if(library_track.PersistentID != null && library_track.PersistentID.Length > 0)
					itunes_track = this.getMatchingMediaPlayerTrackByPersistentID(library_track, mediaPlayerLibrary);				

				// Matched player tracks are marked Synched here. A second saved track with the
				// same persistent ID therefore finds no partner and is removed.
				if(itunes_track == null || (itunes_track != null &&
					(itunes_track.Artist.CompareTo(library_track.Artist) != 0 || 
					itunes_track.Album.CompareTo(library_track.Album) != 0 ||
					itunes_track.Name.CompareTo(library_track.Name) != 0)))
				{										
					library.Tracks.RemoveAt(i);
					this.isDirty = true;
				}
				else
					itunes_track.Synched = true;
			}	
			return returnValue;
		}

		/// <summary>
		/// Scanning from the end and stopping at the first hit removes only the last saved track
		/// with this TrackID.
		/// </summary>
		public void deleteTrackById(int trackId, DocLibrary library)
		{
			for(int i = library.Tracks.Count-1; i >= 0; i--)
			{
				TrackEntry libraryTrack = library.Tracks[i];																													
				if(libraryTrack.TrackID == trackId)
				{
					library.Tracks.RemoveAt(i);
					isDirty = true;
					break;
				}
			}	
		}

		/// <summary>
		/// Only the first entry with this TrackID is removed from the non-shared playlist with
		/// playlistId. Nothing happens when that playlist does not exist.
		/// </summary>
		public void deleteTrackFromPlaylist(int trackId, int playlistId, DocLibrary library)
		{
			DocPlaylist tmpDocPlaylist = this.getMatchingPlaylistById(library, playlistId, false, 0);

			if(tmpDocPlaylist != null)
			{
				for(int i = 0; i < tmpDocPlaylist.Tracks.Count; i++)
				{
					DocTrackEntry tmpTE = (DocTrackEntry)tmpDocPlaylist.Tracks[i];
					if(tmpTE.TrackId == trackId)
					{
						tmpDocPlaylist.Tracks.RemoveAt(i);
						tmpDocPlaylist.NeedsUploading = 1;
						isDirty = true;
						break;
					}
				}
			}
		}
		#endregion

		#region public DocPlaylist getMatchingPlaylist(DocLibrary library, string playlistPersistentId)
		/// <summary>
		/// Playlists with an empty persistent ID never match, so an empty argument always returns
		/// null.
		/// </summary>
		public DocPlaylist getMatchingPlaylist(DocLibrary library, string playlistPersistentId)
		{
			foreach(DocPlaylist playlist in library.Playlists)
			{
				if(playlist.PersistentId.Length > 0 && playlist.PersistentId == playlistPersistentId)
				{
					return playlist;
				}
			}
			return null;
		}

		/// <summary>
		/// Both the ID and the exact name must agree, and the first such playlist is returned.
		/// </summary>
		public DocPlaylist getMatchingPlaylist(DocLibrary library, string playlistName, int playlistID)
		{
			foreach(DocPlaylist playlist in library.Playlists)
			{
				// big change for 1.1 - playlist can have same name as long as they have different IDs
				if(playlistID == playlist.SerenadePlaylistId && playlist.Name == playlistName)
				{
					return playlist;
				}
			}
			return null;
		}

		/// <summary>
		/// In shared mode only the first shared library with sourceID is searched. If that library
		/// lacks the playlist, null is returned without trying the others.
		/// </summary>
		public DocPlaylist getMatchingPlaylistById(DocLibrary library, int playlistID, bool shared, int sourceID)
		{	
			if(shared)
			{
				foreach(DocLibrary lib in library.SharedLibraries)
				{
					if(lib.SourceID == sourceID)
					{
						foreach(DocPlaylist playlist in lib.Playlists)
						{
							if(playlist.SerenadePlaylistId == playlistID)
							{
								return playlist;
							}				
						}
						break;
					}
				}
			}
			else
			{
				foreach(DocPlaylist playlist in library.Playlists)
				{
					if(playlist.SerenadePlaylistId == playlistID)
					{
						return playlist;
					}				
				}
			}
			return null;
		}

		public DocPlaylist getMatchingPlaylistByName(DocLibrary library, string playlistName)
		{	
			foreach(DocPlaylist playlist in library.Playlists)
			{
				if(playlist.Name == playlistName)
				{
					return playlist;
				}				
			}
			return null;
		}

		/// <summary>
		/// Returns the first playlist in library that is not yet Synched and whose ID or name
		/// equals the given one's. Either match is enough, so a renamed playlist still pairs by ID
		/// and a renumbered one by name. The caller marks the result Synched.
		/// </summary>
		public DocPlaylist getMatchingPlaylist(DocPlaylist playlist, DocLibrary library)
		{
			foreach(DocPlaylist mpPlaylist in library.Playlists)
			{
				if(mpPlaylist.Synched)
					continue;
				
				if(mpPlaylist.SerenadePlaylistId == playlist.SerenadePlaylistId ||
					mpPlaylist.Name.Equals(playlist.Name))
					return mpPlaylist;				
			}
			return null;
		}
		#endregion

		#region public TrackEntry getMatchingSerenadeTrackByLocation(TrackEntry track)
		/// <summary>
		/// Converts the given location to a local path through Uri and returns the first unsynched
		/// saved track whose Location equals it exactly. A relative or malformed location makes the
		/// Uri constructor throw.
		/// </summary>
		public TrackEntry getMatchingSerenadeTrackByLocation(TrackEntry track)
		{
			Uri uri = new Uri(track.Location);
			for(int n = 0; n < this.library.Tracks.Count; n++)
			{
				if(uri.LocalPath == (this.library.Tracks[n]).Location && !(this.library.Tracks[n]).Synched)
				{
					return (TrackEntry)(this.library.Tracks[n]);
				}
			}

			return null;
		}

		/// <summary>
		/// An empty location returns null without parsing. Otherwise the local path is looked up
		/// with findLocation in the main or the shared library.
		/// </summary>
		public TrackEntry getMatchingSerenadeTrackByLocation(TrackEntry track, DocLibrary matchLibrary, bool shared, int sourceID)
		{
			if(track.Location.Length > 0)
			{
				Uri uri = new Uri(track.Location);

				DocLibrary myLib = null;
				if(shared)
				{
					myLib = this.getMatchingSharedLibrary(matchLibrary, sourceID);
					if(myLib == null)
						return null;
				}
				else
				{	
					myLib = matchLibrary;
				}

				return myLib.Tracks.findLocation(uri.LocalPath);
			}

			return null;
		}

		/// <summary>
		/// matchById chooses between a TrackID lookup and a lookup by raw Location. A missing
		/// shared library or an empty track collection gives null.
		/// </summary>
		public TrackEntry getMatchingSerenadeTrack(TrackEntry track, DocLibrary matchLibrary, bool matchById, bool shared, int sourceID)
		{
			DocLibrary myLib = null;
			if(shared)
			{
				myLib = this.getMatchingSharedLibrary(matchLibrary, sourceID);
				if(myLib == null)
					return null;
			}
			else
			{	
				myLib = matchLibrary;
			}

			if(myLib.Tracks.Count == 0)
				return null;

			if(matchById)
			{
				return myLib.Tracks.findTrackID(track.TrackID);
			}
			else
			{
				return myLib.Tracks.findLocation(track.Location);
			}
		}

		/// <summary>
		/// Binary search by persistent ID over library.Tracks, which must be sorted in the order
		/// CompareTo uses. An ID above the last entry returns null at once. A found entry that is
		/// already Synched also gives null, so each entry pairs only once. Example with five
		/// entries and a target above entries 2 and 3: middle runs 2, then 3, then jumps to 4,
		/// where it either matches or hits a bound and returns null.
		/// </summary>
		public TrackEntry getMatchingMediaPlayerTrackByPersistentID(TrackEntry track, DocLibrary library)
		{
			if(library.Tracks.Count == 0)
				return null;
			
			TrackEntry n;
			int start = 0;
			int end = library.Tracks.Count - 1;
			int middle = (end) / 2;
			n = library.Tracks[end];
			if(track.PersistentID.CompareTo(n.PersistentID) > 0)
				return null;

            while(true)
            {
				n = library.Tracks[middle];
				if(track.PersistentID == n.PersistentID)
				{
					if(n.Synched == false)
						return n;
					else
						return null;
				}
				else if(track.PersistentID.CompareTo(n.PersistentID) < 0)
				{
					if(start == middle)
						return null;
					else
					{
						end = middle;
						middle = ((end - start)/2) + start;

					}
				}
				else
				{
					if(middle == end)
						return null;
					else
					{
						start = middle;
						middle = ((end - start)/2) + start;
						// When halving can no longer move past start, the search jumps to end.
						// That way the last candidate is still examined and the loop never repeats
						// the same middle.
						if(middle == start)
						{
							middle = end;
							start = middle;
						}
					}
				}
			}
		}

		/// <summary>
		/// With matchById this is the same binary search on TrackID, so library.Tracks must be
		/// sorted by TrackID. Otherwise it is a linear scan for the first unsynched track whose
		/// location matches, ignoring case.
		/// </summary>
		public TrackEntry getMatchingiTunesTrack(TrackEntry track, DocLibrary library, bool matchById) 
		{
			if(matchById) 
			{
				if(library.Tracks.Count == 0)
					return null;
			
				TrackEntry n;
				int start = 0;
				int end = library.Tracks.Count - 1;
				int middle = (end) / 2;
				n = library.Tracks[end];
				if(track.TrackID > n.TrackID)
					return null;

				while(true)
				{
					n = library.Tracks[middle];
					if(track.TrackID == n.TrackID)
						return n;
					else if(track.TrackID < n.TrackID)
					{
						if(start == middle)
							return null;
						else
						{
							end = middle;
							middle = ((end - start)/2) + start;

						}
					}
					else
					{
						if(middle == end)
							return null;
						else
						{
							start = middle;
							middle = ((end - start)/2) + start;
							if(middle == start)
							{
								middle = end;
								start = middle;
							}
						}
					}
				}
			}
			else 
			{
				foreach(TrackEntry libTrack in library.Tracks) 
				{
					if(libTrack.Location.ToLower() == track.Location.ToLower()  && !libTrack.Synched) 
					{
						return libTrack;
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Same rule as the location branch above: the locations are equal ignoring case and
		/// libTrack is not yet Synched.
		/// </summary>
		public bool isMatchingTrack(TrackEntry track, TrackEntry libTrack) 
		{
			if(libTrack.Location.ToLower() == track.Location.ToLower() && !libTrack.Synched)
				return true;
			else
				return false;
		}
	
		/// <summary>
		/// Searches the main library first, then each shared library in order when checkShared is
		/// set, and returns the first hit or null.
		/// </summary>
		public TrackEntry getSirenIdMatch(int sirenId, TrackCollection.TrackIDType idType, bool checkShared)
		{
			TrackEntry returnVal = this.library.Tracks.findSirenID(sirenId, idType);

			if(returnVal == null)
			{
				if(checkShared)
				{
					foreach(DocLibrary lib in this.library.SharedLibraries)
					{
						returnVal = lib.Tracks.findSirenID(sirenId, idType);
						if(returnVal != null)
							break;
					}
				}
			}

			return returnVal;
		}

		/// <summary>
		/// Linear search of RatingTracks for the first entry with the same SirenID and ID type.
		/// </summary>
		public TrackEntry getSirenIdRatingTrackMatch(int sirenId, TrackCollection.TrackIDType idType)
		{
			foreach(TrackEntry test in this.library.RatingTracks) 
			{
				if(test.SirenID == sirenId && test.IDType == idType) 
				{
					return test;
				}
			}
			return null;
		}

		/// <summary>
		/// Looks in the main tracks first and then in RatingTracks. A rating is copied only when
		/// the match holds a personal rating; otherwise track is left unchanged.
		/// </summary>
		public void getRating(ref TrackEntry track)
		{
			TrackEntry tmpTrack = this.library.Tracks.findSirenID(track.SirenID, track.IDType);
			if(tmpTrack == null)
				tmpTrack = this.library.RatingTracks.findSirenID(track.SirenID, track.IDType);

			if(tmpTrack != null && tmpTrack.RatingType == PERSONAL_RATING)
			{
				track.Rating = tmpTrack.Rating;
				track.RatingType = tmpTrack.RatingType;
			}
		}

		/// <summary>
		/// Linear scan by TrackID that returns the first match or null; it does not depend on any
		/// sort order.
		/// </summary>
		public TrackEntry getTrackIdMatch(int trackId) 
		{
			foreach(TrackEntry test in this.library.Tracks) 
			{
				if(test.TrackID == trackId) 
				{
					return test;
				}
			}
			return null;
		}

		/// <summary>
		/// Same linear scan over RatingTracks, where setRating stores ratings for tracks missing
		/// from the main list.
		/// </summary>
		public TrackEntry getTrackIdRatingTrackMatch(int trackId) 
		{
			foreach(TrackEntry test in this.library.RatingTracks) 
			{
				if(test.TrackID == trackId) 
				{
					return test;
				}
			}
			return null;
		}
		#endregion

		#region public void deletePlaylists(DocLibrary mediaPlayerLibrary, DocLibrary library)
		/// <summary>
		/// Walks throught the specified iTunes library, deleting any playlists from
		/// Serenade that are no longer in iTunes.
		/// </summary>
		/// <param name="mediaPlayerLibrary">The specified iTunes library</param>
		/// <param name="library">The Serenade library</param>
		public void deletePlaylists(DocLibrary mediaPlayerLibrary, DocLibrary library)
		{
			// Clears Synched on the saved playlists so that addPlaylists, which runs later in
			// cleanupAll, can pair each of them once.
			for(int i = 0; i < library.Playlists.Count; i++)
				library.Playlists[i].Synched = false;

			// Walks backwards so removals skip nothing. A saved playlist with no player partner is
			// removed unless it is marked Shared, and a found partner is marked Synched so it
			// pairs only once.
			for(int i = library.Playlists.Count-1; i >= 0; i--)
			{
				DocPlaylist lib_playlist = library.Playlists[i];								
				DocPlaylist itunes_playlist = this.getMatchingPlaylist(lib_playlist, mediaPlayerLibrary);				
				if(itunes_playlist == null && !lib_playlist.Shared)
				{
					library.Playlists.RemoveAt(i);
					this.isDirty = true;
				}
				else if(itunes_playlist != null)
					itunes_playlist.Synched = true;
			}	
		}

		/// <summary>
		/// Removes only the first playlist with this ID.
		/// </summary>
		public void deletePlaylist(int playlistId, DocLibrary library)
		{
			for(int i = 0; i < library.Playlists.Count; i++)
			{
				DocPlaylist lib_playlist = library.Playlists[i];					
				if(lib_playlist.SerenadePlaylistId == playlistId)
				{
					this.isDirty = true;
					library.Playlists.RemoveAt(i);
					return;
				}
			}
		}

		/// <summary>
		/// Returns -1 when no playlist carries the flag. IsMaster is set by the parsers from the
		/// export's Master key.
		/// </summary>
		public int GetMasterPlaylistId()
		{
			foreach(DocPlaylist playlist in this.library.Playlists)
			{
				if(playlist.IsMaster)
					return playlist.SerenadePlaylistId;
			}

			return -1;
		}

		/// <summary>
		/// Returns -1 when no playlist has IsMusic, which only the stream playlist parser sets.
		/// </summary>
		public int GetMusicPlaylistId()
		{
			foreach(DocPlaylist playlist in this.library.Playlists)
			{
				if(playlist.IsMusic)
					return playlist.SerenadePlaylistId;
			}

			return -1;
		}
		#endregion

		#region public bool updateTrackInfo(TrackEntry serenadeTrack, TrackEntry mediaPlayerTrack)
		/// <summary>
		/// Updates the metadata(name/artist/etc) for the specified serenade
		/// track. Also updates the rating if it changed.
		/// </summary>
		/// <param name="serenadeTrack">serenade TrackEntry</param>
		/// <param name="mediaPlayerTrack">media player TrackEntry</param>
		public bool updateTrackInfo(TrackEntry serenadeTrack, TrackEntry mediaPlayerTrack)
		{
			// A change to name, album or artist resets identification and re-indexes the track.
			// Size, location and date changes only raise isDirty. Enabled, play date and play
			// count are copied on every call without raising isDirty. The result is true only when
			// a rating was applied.
			bool returnValue = false;
			bool songUpdated = false;
			bool resetReIndex = false;
			if(serenadeTrack.Name != mediaPlayerTrack.Name)
			{
				serenadeTrack.Name = mediaPlayerTrack.Name;
				this.isDirty = true;
				songUpdated = true;
 				resetReIndex = true;
			}
			if(serenadeTrack.Album != mediaPlayerTrack.Album)
			{
				serenadeTrack.Album = mediaPlayerTrack.Album;
				this.isDirty = true;
				songUpdated = true;
 				resetReIndex = true;
			}			
			if(serenadeTrack.Artist != mediaPlayerTrack.Artist)
			{
				serenadeTrack.Artist = mediaPlayerTrack.Artist;
				this.isDirty = true;
				songUpdated = true;
				resetReIndex = true;
			}
			if(serenadeTrack.Size != mediaPlayerTrack.Size)
			{
				serenadeTrack.Size= mediaPlayerTrack.Size;
				this.isDirty = true;
			}
			if(serenadeTrack.Location != mediaPlayerTrack.Location)
			{
				serenadeTrack.Location = mediaPlayerTrack.Location;
				this.isDirty = true;
			}
			// Each copy has its own empty catch, so a failure in one does not stop the others.
			try
			{
				if(serenadeTrack.DateAdded != mediaPlayerTrack.DateAdded)
				{
					serenadeTrack.DateAdded = mediaPlayerTrack.DateAdded;
					this.isDirty = true;
				}
			}
			catch{}
			try
			{
				serenadeTrack.Enabled = mediaPlayerTrack.Enabled;
			}
			catch{}
			try
			{
				serenadeTrack.PlayedDate = mediaPlayerTrack.PlayedDate;
				serenadeTrack.PlayedCount = mediaPlayerTrack.PlayedCount;
			}
			catch{}

			// Only a positive player rating is applied, so an unrated track in the player never
			// clears a stored rating. It overwrites any non-personal rating, and a positive
			// personal rating that differs from the player value converted as below. A personal rating
			// of 0 or below is kept.
			if(mediaPlayerTrack.Rating > 0)
			{
				// Example: a stored personal 3 against a player value of 4 (a raw 80 already
				// divided by the parser) differ, so the track becomes 4 and is queued for upload.
				// A stored rating of another type is replaced even when equal.
				if(serenadeTrack.RatingType != PERSONAL_RATING || (serenadeTrack.RatingType == PERSONAL_RATING && serenadeTrack.Rating > 0 && serenadeTrack.Rating != (mediaPlayerTrack.Rating >= 20 ?  (float)(mediaPlayerTrack.Rating / 20) : (float) mediaPlayerTrack.Rating)) )
				{
					serenadeTrack.Rating = mediaPlayerTrack.Rating >= 20 ?  (float)(mediaPlayerTrack.Rating / 20) : (float) mediaPlayerTrack.Rating;
					serenadeTrack.RatingType = PERSONAL_RATING;
					serenadeTrack.NeedsUploading = 1;
					returnValue = true;
					this.isDirty = true;
				}
			}
			// Refreshes serenadeTrack's metadata index entry in the library field's tracks.
			if(resetReIndex)
				library.Tracks.ReIndexTrackMetaSingle(serenadeTrack, false);

			// Clearing identification lets getUnmatched offer the track for matching again.
			if(songUpdated == true)
			{
				serenadeTrack.SirenID = -1;
				serenadeTrack.LastMatchAttempt = DateTime.MinValue;

				serenadeTrack.VerifiedName = null;
				serenadeTrack.VerifiedArtist = null;
			}
			
			return returnValue;
		}

		public void updatePlaylist(DocPlaylist existingPlaylist, DocPlaylist changedPlaylist)
		{
			existingPlaylist.Name = changedPlaylist.Name;
			existingPlaylist.SerenadePlaylistId = changedPlaylist.SerenadePlaylistId;
		}
		#endregion

		#region public void getSirenIdFromLocationOrTrackId(DocLibrary library, ref TrackEntry findTrack)
		/// <summary>
		/// Looks up by Location when findTrack has one, otherwise by TrackID. A hit copies the web
		/// data, the shared flag and the persistent ID into findTrack. A null library or no hit
		/// leaves findTrack unchanged, and exceptions are swallowed.
		/// </summary>
		public void getSirenIdFromLocationOrTrackId(DocLibrary library, ref TrackEntry findTrack)
		{	
			TrackEntry tmpTrack = null;
			
			try
			{
				if(library != null)
				{
					if(findTrack.Location != null && findTrack.Location.Length > 0)
					{												
						tmpTrack = library.Tracks.findLocation(findTrack.Location);
					}
					else
					{						
						tmpTrack = library.Tracks.findTrackID(findTrack.TrackID);
					}
				

					if(tmpTrack != null)
					{
						findTrack.CopyWebData(tmpTrack);
						findTrack.shared = tmpTrack.shared;
						findTrack.PersistentID = tmpTrack.PersistentID;
					}
				}
			}
			catch{}
		}

		/// <summary>
		/// Same lookup, keyed by persistent ID. An empty ID skips the lookup, and the persistent ID
		/// is not copied back since it was the key.
		/// </summary>
		public void getSirenIdFromPersistentID(DocLibrary library, ref TrackEntry findTrack)
		{	
			TrackEntry tmpTrack = null;
			
			try
			{
				if(library != null)
				{
					if(findTrack.PersistentID.Length > 0)
					{												
						tmpTrack = library.Tracks.findPersistentID(findTrack.PersistentID);
					}

					if(tmpTrack != null)
					{
						findTrack.CopyWebData(tmpTrack);
						findTrack.shared = tmpTrack.shared;
					}
				}
			}
			catch{}
		}

		#endregion

		#region public void updateNode(XmlNode node, string name, string newValue)
		/// <summary>
		/// Walks through the specified node, and updates the child node
		/// that has a corresponding name with the newValue.
		/// </summary>
		/// <param name="node">The specified node</param>
		/// <param name="name">The specified name</param>
		/// <param name="newValue">The specified newValue</param>
		public void updateNode(XmlNode node, string name, string newValue)
		{
			// Children alternate between key and value nodes. Assigning pair to child makes the
			// loop's NextSibling step land on the next key. Only the first matching key is
			// updated, and isDirty is raised only in that case.
			for (XmlNode child = node.ChildNodes[0]; child!=null; child=child.NextSibling) 
			{
				if ("key" == child.Name)
				{
					XmlNode pair = child.NextSibling;
					if(name == child.InnerText) 
					{
						pair.InnerText = newValue;
						this.isDirty = true;
						return;
					}
					child = pair;
				}
			}
		}
		#endregion

		#region public void updateMatchingTrack(TrackEntry matchingTrack, TrackEntry track, DateTime lastMatchAttempt, ref int muzeTrackId)
		/// <summary>
		/// Update the matching track.
		/// </summary>
		/// <param name="matchingTrack">The matching track.</param>
		/// <param name="track">The track.</param>
		/// <param name="lastMatchAttempt">The last match attempt.</param>
		public void updateMatchingTrack(TrackEntry matchingTrack, TrackEntry track, DateTime lastMatchAttempt, ref int muzeTrackId)
		{
			// Records when matching was attempted and copies the web results. A negative Rating or
			// RatingType in track means no value and keeps the stored one.
			if(matchingTrack != null)
			{
				matchingTrack.LastMatchAttempt = lastMatchAttempt;				
				matchingTrack.CopyWebData(track); 

				this.isDirty = true;

				if(track.Rating >= 0)
				{
					matchingTrack.Rating = track.Rating;
					this.isDirty = true;
				}

				if(track.RatingType >= 0)
				{
					matchingTrack.RatingType = track.RatingType;
					this.isDirty = true;
				}
			}
		}

		/// <summary>
		/// A saved track found by TrackID gets the personal rating, and its itTrackId is returned.
		/// Otherwise the rating goes into RatingTracks, updating an entry with the same SirenID and
		/// type or adding a copy, and -1 is returned. In both cases the entry is queued for upload.
		/// </summary>
		public int setRating(TrackEntry track)
		{	
			int iTunesTrackID = -1;

			TrackEntry serenadeTrack = library.Tracks.findTrackID(track.TrackID);
			if(serenadeTrack != null)
			{			
				serenadeTrack.Rating = track.Rating;
				serenadeTrack.RatingType = PERSONAL_RATING;
				serenadeTrack.NeedsUploading = 1;
				iTunesTrackID = serenadeTrack.itTrackId;
				this.IsDirty = true;
			}
			else
			{
				serenadeTrack = library.RatingTracks.findSirenID(track.SirenID, track.IDType);
				if(serenadeTrack != null)
				{
					serenadeTrack.Rating = track.Rating;
					serenadeTrack.RatingType = PERSONAL_RATING;
					serenadeTrack.NeedsUploading = 1;
				}
				else
				{
					TrackEntry tmpNewRating = (TrackEntry)track.Copy();
					tmpNewRating.NeedsUploading = 1;
					library.RatingTracks.Add(tmpNewRating, true);
				}
				this.IsDirty = true;
			}			

			return iTunesTrackID;
		}

		/// <summary>
		/// Removes RatingTracks entries whose NeedsUploading is 0, which updateLastUploadedRatings
		/// sets. Walking backwards keeps RemoveAt from skipping entries.
		/// </summary>
		public void clearUploadedRatings()
		{
			if(library != null)
			{				
				for(int i = library.RatingTracks.Count-1; i >= 0; i--)
				{
					TrackEntry ratingTrack = library.RatingTracks[i];																													
					
					if(ratingTrack.NeedsUploading == 0)
					{										
						library.RatingTracks.RemoveAt(i);
						this.isDirty = true;
					}
				}	
			}
		}


		/// <summary>
		/// Marks the specified playlists as uploaded.
		/// </summary>
		/// <param name="playlists">The uploaded playlists.</param>
		public void updateLastUploadedPlaylists(DocPlaylistCollection playlists)
		{
			// One timestamp serves the whole batch. A Deleted playlist is removed once its upload
			// is confirmed; any other takes the returned SirenPlaylistID and leaves the upload
			// queue.
			DateTime lastUploadDate = DateTime.Now;
			foreach(DocPlaylist playlist in playlists)
			{
				DocPlaylist matchingPlaylist = this.getMatchingPlaylistById(library, playlist.SerenadePlaylistId, false, 0);
				if(matchingPlaylist != null)
				{
					if(matchingPlaylist.Deleted)
					{
						library.Playlists.RemoveByID(matchingPlaylist.SerenadePlaylistId);
					}
					else
					{
						matchingPlaylist.SirenPlaylistID = playlist.SirenPlaylistID;
						matchingPlaylist.LastUpload = lastUploadDate;
						matchingPlaylist.NeedsUploading = 0;
					}
					this.isDirty = true;
				}
			}
		}

		/// <summary>
		/// Update the last Upload Rating Date
		/// </summary>
		/// <param name="tracks">The tracks whose ratings were uploaded.</param>
		public void updateLastUploadedRatings(TrackCollection tracks)
		{
			// Each uploaded track is looked up by TrackID in both the main tracks and
			// RatingTracks, so a rating stored in either place leaves the queue. Both lookups are
			// linear.
			DateTime lastUploadDate = DateTime.Now;
			foreach(TrackEntry track in tracks)
			{
				TrackEntry match = this.getTrackIdMatch(track.TrackID);
				if(match != null)
				{
					match.LastUpload = lastUploadDate;
					match.NeedsUploading = 0;
					this.isDirty = true;
				}
			}
			foreach(TrackEntry track in tracks)
			{
				TrackEntry match = this.getTrackIdRatingTrackMatch(track.TrackID);
				if(match != null)
				{
					match.LastUpload = lastUploadDate;
					match.NeedsUploading = 0;
					this.isDirty = true;
				}
			}
		}
		#endregion

		#region iTunes Tracks and Playlists
		#region public TrackEntry iTunesTrack(XmlTextReader xtr, bool fullConversion)
		/// <summary>
		/// Create an iTunes track from the specified reader.
		/// </summary>
		/// <param name="xtr">The specified XmlTextReader</param>
		/// <returns>The TrackEntry created</returns>
		public TrackEntry iTunesTrack(XmlTextReader xtr, bool fullConversion)
		{
			// Reads tokens until this track's closing dict. Each known key is followed by three
			// Reads, past the key's end tag and the value's start tag, to the value text, and a
			// fourth Read to the value's end tag. The track is created on the first token, so a
			// dict that closes at once gives null. Without fullConversion only ID, name, artist,
			// album and persistent ID are kept.
			string tmpString;
			TrackEntry track = null;
			while(xtr.Read() && !(xtr.Name == "dict" && xtr.NodeType == XmlNodeType.EndElement))
			{
				if(track == null)
					track = new TrackEntry();

				switch(xtr.Value)
				{						
					case TRACKID_NODENAME:
						xtr.Read();
						xtr.Read();
						xtr.Read();
						track.TrackID = XmlConvert.ToInt32(xtr.Value);
						xtr.Read();
						break;
					case NAME_NODENAME:
						xtr.Read();
						xtr.Read();
						xtr.Read();
						track.Name = xtr.Value;
						xtr.Read();
						break;
					case ARTIST_NODENAME:
						xtr.Read();
						xtr.Read();
						xtr.Read();
						track.Artist = xtr.Value;
						xtr.Read();
						break;
					case ALBUM_NODENAME:
						xtr.Read();
						xtr.Read();
						xtr.Read();
						track.Album = xtr.Value;
						xtr.Read();
						break;
					case "Persistent ID":
						xtr.Read();
						xtr.Read();
						xtr.Read();
						track.PersistentID = xtr.Value;
						xtr.Read();
						break;
					default:
						if(fullConversion == true)
						{
							switch(xtr.Value)
							{
								case SIZE_NODENAME:
									xtr.Read();
									xtr.Read();
									xtr.Read();
									track.Size = XmlConvert.ToInt32(xtr.Value);
									xtr.Read();
									break;
								case DATEADDED_NODENAME:
									xtr.Read();
									xtr.Read();
									xtr.Read();
									track.DateAdded = xtr.Value;
									xtr.Read();
									break;
								case TOTALTIME_NODENAME:
									xtr.Read();
									xtr.Read();
									xtr.Read();
									track.TotalTime = XmlConvert.ToInt32(xtr.Value);
									xtr.Read();
									break;
								case LOCATION_NODENAME:
									xtr.Read();
									xtr.Read();
									xtr.Read();
									
									//Need to have this fail safe
									//some people's iTunes string all messed up
									tmpString = xtr.Value;
									if(tmpString.StartsWith("file://localhost"))
										tmpString = tmpString.Remove(5, 11);
									
									Uri uri = new Uri(tmpString);
									track.Location = uri.LocalPath;

									xtr.Read();
									break;
								// Two Reads reach the element after the key, whose name is "true"
								// or "false"; only "true" disables the track.
								case "Disabled":
									xtr.Read();
									xtr.Read();
									track.Enabled = xtr.Name == "true" ? false : true;
									break;
								case RATING_NODENAME:
									xtr.Read();
									xtr.Read();
									xtr.Read();
									// Integer division: 100 becomes 5 and 60 becomes 3, while 50
									// truncates to 2. RatingType 0 is PERSONAL_RATING.
									track.Rating = XmlConvert.ToInt32(xtr.Value) / 20;
									track.RatingType = 0;
									xtr.Read();
									break;
							}
						}
						break;
				}
			}
			return track;
		}

		/// <summary>
		/// Replaces the numeric character references for &amp;, &lt;, &gt;, ' and " with those
		/// characters. A string without "&amp;#" is returned as is, and any other reference stays
		/// encoded.
		/// </summary>
		string PercentDecode(string s)
		{
			if (s.IndexOf("&#") < 0)
				return s;

			return s.Replace("&#38;", "&").Replace("&#60;", "<").Replace("&#62;", ">").Replace("&#39;", "'").Replace("&#34;", "\"");
		}

		/// <summary>
		/// Returns the value of one hex digit in either case, so 'b' gives 11. Any other character
		/// gives -1.
		/// </summary>
		int HexToChar(char h)
		{
			if (h >= '0' && h <= '9')
			{
				return h - '0';
			}
			if (h >= 'a' && h <= 'f')
			{
				return h - 'a' + 10;
			}
			if (h >= 'A' && h <= 'F')
			{
				return h - 'A' + 10;
			}

			return -1;
		}

		/// <summary>
		/// Turns %XX escapes into bytes decoded as UTF-8 and every '/' into the machine's separator.
		/// "C:/My%20Music/a.mp3" gives "C:\My Music\a.mp3" on Windows, and "%C3%A9" is decoded as one two-byte
		/// character. A byte buffer of half the length is enough because each escape spends three
		/// characters on one byte.
		/// </summary>
		string UrlDecode(string s)
		{
			int l = s.Length;
			char[] chars = new char[l];
			// Escaped bytes collect in bytes and are decoded together when a plain character
			// arrives or the input ends, so a multi-byte UTF-8 sequence is never split. The output
			// is never longer than the input, so chars of length l is enough.
			byte[] bytes = new byte[l >> 1];
			char c;
			int i, j, h, ch, cl;
			for (i = j = h = 0; i < l; i++)
			{
				c = s[i];
				// A '%' in the last two positions cannot be followed by two hex digits, so it
				// falls to the else branch and is copied as a plain character.
				if (c == '%' && i < l - 2)
				{
					ch = HexToChar(s[i + 1]);
					cl = HexToChar(s[i + 2]);
					if (ch >= 0 && cl >= 0)
					{
						bytes[h++] = (byte)((ch << 4) | cl);
						i += 2;
					}
				}
				else
				{
					if (h > 0)
					{
						j += System.Text.Encoding.UTF8.GetChars(bytes, 0, h, chars, j);
						h = 0;
					}
					if (c == '/')
						c = Path.DirectorySeparatorChar;
					chars[j++] = c;
				}
			}
			if (h > 0)
			{
				j += System.Text.Encoding.UTF8.GetChars(bytes, 0, h, chars, j);
				h = 0;
			}
			return new string(chars, 0, j);
		}

		/// <summary>
		/// Fixed-layout parser for one track dictionary. The first line read is the track's key
		/// line; if it is a tab plus &lt;/dict&gt; instead, the tracks section has ended and null
		/// is returned. Each field line is identified by its first 19 characters and its value is
		/// cut from a fixed column, so the export's exact tab indentation and one-line key/value
		/// layout are required.
		/// </summary>
		public TrackEntry iTunesTrack(StreamReader sr)
		{
			int index;
			string s1 = sr.ReadLine();
			if (s1 == "\t</dict>")
				return null;

			string s2;

			TrackEntry track = new TrackEntry();
			sr.ReadLine(); //skip first dict string
			while((s1 = sr.ReadLine()) != "\t\t</dict>")
			{
				// A line shorter than 19 characters throws here, which ends the whole parse in
				// createSerenadeObject.
				string strTemp = s1.Substring(0, 19);
				switch (strTemp)
				{
					case "\t\t\t<key>Track ID</k":
						// If the closing tag is not on this line, the following lines are read and
						// discarded up to the one holding it. The value is then cut from this
						// line, ending one character before its end.
						index = s1.IndexOf("</i");
						if(index < 0)
						{
							index = s1.Length - 1;
							s2 = string.Empty;
							while(s2.IndexOf("</i") < 0)
							{
								s2 = sr.ReadLine();
							}
						}							
						// Three tabs, <key>Track ID</key> and <integer> take 31 characters, so the
						// line "\t\t\t<key>Track ID</key><integer>42</integer>" yields 42.
						track.TrackID = int.Parse(s1.Substring(31, index - 31));
						break;
					case "\t\t\t<key>Name</key><":
						index = s1.IndexOf("</s");
						if(index < 0)
						{
							index = s1.Length - 1;
							s2 = string.Empty;
							while(s2.IndexOf("</s") < 0)
							{
								s2 = sr.ReadLine();
							}
						}
						// The name text starts at column 26, after three tabs, <key>Name</key> and
						// <string>; character references are decoded.
						track.Name = PercentDecode(s1.Substring(26, index - 26));
						break;
					case "\t\t\t<key>Artist</key":
						index = s1.IndexOf("</s");
						if(index < 0)
						{
							index = s1.Length - 1;
							s2 = string.Empty;
							while(s2.IndexOf("</s") < 0)
							{
								s2 = sr.ReadLine();
							}
						}
						// The artist starts at column 28, two more than Name because the key is
						// two letters longer.
						track.Artist = PercentDecode(s1.Substring(28, index - 28));
						break;
					case "\t\t\t<key>Album</key>":
						index = s1.IndexOf("</s");
						if(index < 0)
						{
							index = s1.Length - 1;
							s2 = string.Empty;
							while(s2.IndexOf("</s") < 0)
							{
								s2 = sr.ReadLine();
							}
						}
						// The album starts at column 27, one letter longer than Name.
						track.Album = PercentDecode(s1.Substring(27, index - 27));
						break;
					case "\t\t\t<key>Size</key><":
						index = s1.IndexOf("</i");
						if(index < 0)
						{
							index = s1.Length - 1;
							s2 = string.Empty;
							while(s2.IndexOf("</i") < 0)
							{
								s2 = sr.ReadLine();
							}
						}
						// The size starts at column 27: a four-letter key like Name, but the value
						// tag is <integer>, one character longer than <string>.
						track.Size = int.Parse(s1.Substring(27, index - 27));
						break;
					case "\t\t\t<key>Total Time<":
						index = s1.IndexOf("</i");
						if(index < 0)
						{
							index = s1.Length - 1;
							s2 = string.Empty;
							while(s2.IndexOf("</i") < 0)
							{
								s2 = sr.ReadLine();
							}
						}
						try
						{
							// The value starts at column 33, after the ten-character key and
							// <integer>. A parse failure stores 0.
							track.TotalTime = int.Parse(s1.Substring(33, index - 33));
						}
						catch
						{
							track.TotalTime = 0;
						}
						break;
					case "\t\t\t<key>Date Added<":
						index = s1.IndexOf("</d");
						if(index < 0)
						{
							index = s1.Length - 1;
							s2 = string.Empty;
							while(s2.IndexOf("</d") < 0)
							{
								s2 = sr.ReadLine();
							}
						}
						track.DateAdded = s1.Substring(44, 5);
						break;
					case "\t\t\t<key>Play Date U":						
						index = s1.IndexOf("</d");
						if(index < 0)
						{
							index = s1.Length - 1;
							s2 = string.Empty;
							while(s2.IndexOf("</d") < 0)
							{
								s2 = sr.ReadLine();
							}
						}
						try
						{
							// The date value starts at column 33 after this key. Only its first
							// ten characters, the calendar date, are parsed, and a failed parse
							// leaves PlayedDate unchanged.
							track.PlayedDate = DateTime.Parse(s1.Substring(33, 10));
						}
						catch
						{
						}
						break;
					case "\t\t\t<key>Play Count<":
						index = s1.IndexOf("</i");
						if(index < 0)
						{
							index = s1.Length - 1;
							s2 = string.Empty;
							while(s2.IndexOf("</i") < 0)
							{
								s2 = sr.ReadLine();
							}
						}
						try
						{
							// The value starts at column 33, like Total Time, whose key is the
							// same length. A parse failure stores 0.
							track.PlayedCount = int.Parse(s1.Substring(33, index - 33));
						}
						catch
						{
							track.PlayedCount = 0;
						}
						break;
					case "\t\t\t<key>Comments</k":						
						// Comment text is not stored. Lines are skipped up to the one that closes
						// the string, so a comment spanning several lines does not disturb the
						// field loop.
						while(s1.IndexOf("</s") < 0)
						{
							s1 = sr.ReadLine();
						}			
					break;
					case "\t\t\t<key>Rating</key":
						index = s1.IndexOf("</i");
						if(index < 0)
						{
							index = s1.Length - 1;
							s2 = string.Empty;
							while(s2.IndexOf("</i") < 0)
							{
								s2 = sr.ReadLine();
							}
						}
						// The value starts at column 29 and is divided by 20 like the XML path, so
						// 80 becomes 4.
						track.Rating = int.Parse(s1.Substring(29, index-29)) / 20;
						track.RatingType = 0;
						break;
					case "\t\t\t<key>Persistent ":
						index = s1.IndexOf("</s");
						if(index < 0)
						{
							index = s1.Length - 1;
							s2 = string.Empty;
							while(s2.IndexOf("</s") < 0)
							{
								s2 = sr.ReadLine();
							}
						}
						// The value starts at column 35, after the 13-character key and <string>.
						track.PersistentID = s1.Substring(35, index - 35);
						break;
					case "\t\t\t<key>Disabled</k":
						// A Disabled line containing <true/> disables the track. Tracks without
						// this key keep the default that TrackEntry gives them.
						track.Enabled = s1.IndexOf("<true/>") >= 0 ? false : true;
						break;
					case "\t\t\t<key>Location</k":						
						index = s1.IndexOf("</s");
						if(index < 0)
						{
							index = s1.Length - 1;
							s2 = string.Empty;
							while(s2.IndexOf("</s") < 0)
							{
								s2 = sr.ReadLine();
							}
						}
						//Need to have this fail safe
						//some people's iTunes string all messed up
						string s = PercentDecode(s1.Substring(30, index - 30));
						
						s = s.Replace("file://localhost", "");
						//a drive letter comes after an extra "/" ("/C:/...")
						if(s.StartsWith("/") && s.Length > 2 && s[2] == ':')
							s = s.Substring(1);

						track.Location = this.UrlDecode(s);
					break;
				}
			}
			return track;
		}

		/// <summary>
		/// Create a Serenade iTunes playlist out of the 
		/// specified reader.
		/// </summary>
		/// <param name="xtr">The specified XmlTextReader</param>
		/// <returns>The Serenade iTunes playlist created</returns>
		public DocPlaylist iTunesPlaylist(XmlTextReader xtr)
		{
			// Parses one playlist dictionary up to its closing dict tag, using the same
			// three-then-one Read pattern as the track parser. It never returns null.
			DocPlaylist playlist = new DocPlaylist();
			while(xtr.Read() && !(xtr.Name == "dict" && xtr.NodeType == XmlNodeType.EndElement))
			{
				switch(xtr.Value)
				{						
					case PLAYLISTID_NODENAME:
						xtr.Read();
						xtr.Read();
						xtr.Read();
						playlist.SerenadePlaylistId = XmlConvert.ToInt32(xtr.Value);
						xtr.Read();
						break;
					case NAME_NODENAME:
						xtr.Read();
						xtr.Read();
						xtr.Read();
						playlist.Name = xtr.Value;
						xtr.Read();
						break;
					case PLAYLIST_PERSISTENTID_NODENAME:
						xtr.Read();
						xtr.Read();
						xtr.Read();
						playlist.PersistentId = xtr.Value;
						xtr.Read();
						break;
					case "Master":
						xtr.Read();
						xtr.Read();
						// The Reads land on the element after the key, whose name is "true" or
						// "false".
						playlist.IsMaster = xtr.Name == "true" ? true : false;								
						xtr.Read();
						break;
					case SMARTINFO_NODENAME:							
						xtr.Read();
						xtr.Read();
						xtr.Read();
						// Only the presence of Smart Info matters; its data value is skipped.
						playlist.IsSmart = true;
						xtr.Read();
						break;
					case "Playlist Items":
						xtr.Read();
						// Moves onto the array start so that addDocPlaylistTracks reads the items
						// up to the array's end tag.
						this.addDocPlaylistTracks(xtr, playlist);
						break;
				}
			}
			return playlist;
		}

		/// <summary>
		/// Parses one playlist; a line with a tab plus &lt;/array&gt; ends the playlists section
		/// and returns null. Header lines are scanned until the items array, or until the closing
		/// dict for a playlist without items. Value columns follow from the key lengths, for
		/// example 34 after &lt;key&gt;Playlist ID&lt;/key&gt;&lt;integer&gt; and 44 after
		/// &lt;key&gt;Playlist Persistent ID&lt;/key&gt;&lt;string&gt;.
		/// </summary>
		public DocPlaylist iTunesPlaylist(StreamReader sr)
		{
			int index;
			string s1 = sr.ReadLine();
			if (s1 == "\t</array>")
				return null;

			DocPlaylist playlist = new DocPlaylist();

			s1 = sr.ReadLine(); //skip first dict string

			while(s1 != "\t\t\t<array>" && s1 != "\t\t</dict>")
			{
				if (s1.Length >= 19)
				{
					string strTemp = s1.Substring(0, 19);
					switch (strTemp)
					{
						case "\t\t\t<key>Name</key><":
							index = s1.IndexOf("</s");
							playlist.Name = PercentDecode(s1.Substring(26, index - 26));
							break;
						case "\t\t\t<key>Master</key":
							// Master's value starts at column 20 and Music's at 19, since Music is
							// one letter shorter. The rest of the line must be exactly <true/>.
							playlist.IsMaster = s1.Substring(20) == "<true/>";
							break;
						case "\t\t\t<key>Playlist ID":
							index = s1.IndexOf("</i");
							playlist.SerenadePlaylistId = int.Parse(s1.Substring(34, index - 34));
							break;
						case "\t\t\t<key>Playlist Pe":
							index = s1.IndexOf("</s");
							playlist.PersistentId = s1.Substring(44, index - 44);
							break;
						case "\t\t\t<key>Smart Info<":
							playlist.IsSmart = true;
							break;
						case "\t\t\t<key>Music</key>":
							playlist.IsMusic = s1.Substring(19) == "<true/>";
							break;
					}
				}
				s1 = sr.ReadLine();

			}
			if (s1 == "\t\t\t<array>")
			{

				while((s1 = sr.ReadLine()) != "\t\t\t</array>")
					{
						// Item lines are indented by five tabs and the track ID starts at column
						// 33. The persistent ID is looked up in the mediaPlayerLibrary field and
						// stays unset when that track is unknown.
						if (s1.Length >= 5 && s1.Substring(0, 5) == "\t\t\t\t\t")
						{
							DocTrackEntry docTrack = new DocTrackEntry();
							index = s1.IndexOf("</i");
							docTrack.TrackId = int.Parse(s1.Substring(33, index - 33));
							if (mediaPlayerLibrary.Tracks.findTrackID(docTrack.TrackId) != null)
								docTrack.PersistentId = mediaPlayerLibrary.Tracks.findTrackID(docTrack.TrackId).PersistentID;
							playlist.Tracks.Add(docTrack);
						}
					}

					// Consumes the playlist's closing dict, which the header loop did not reach on
					// this path.
					sr.ReadLine();
			}
			return playlist;
		}

		/// <summary>
		/// Adds document playlist tracks into the specified playlist.
		/// </summary>
		/// <param name="xtr">The specified XmlTextReader</param>
		/// <param name="playlist">The specified DocPlaylist</param>
		public void addDocPlaylistTracks(XmlTextReader xtr, DocPlaylist playlist)
		{
			// Each integer element is a track ID. Its persistent ID comes from the
			// mediaPlayerLibrary field, which must already hold the parsed tracks.
			while(xtr.Read() && !(xtr.Name == "array" && xtr.NodeType == XmlNodeType.EndElement))
			{
				if(xtr.Name == "integer" && xtr.NodeType == XmlNodeType.Element)
				{
					DocTrackEntry docTrack = new DocTrackEntry();
					xtr.Read();
					docTrack.TrackId = XmlConvert.ToInt32(xtr.Value);
					TrackEntry tmpTrack = mediaPlayerLibrary.Tracks.findTrackID(docTrack.TrackId);
					if(tmpTrack != null)
						docTrack.PersistentId = tmpTrack.PersistentID;
					playlist.Tracks.Add(docTrack);
					xtr.Read();
				}
			}
		}

		/// <summary>
		/// Create an iTunes track from the specified node.
		/// </summary>
		/// <param name="node">The specified XmlNode</param>
		/// <returns>The TrackEntry created</returns>
		public TrackEntry iTunesTrack(XmlNode node, bool fullConversion)
		{
			// Walks key/value sibling pairs; setting child to pair makes the loop step to the next
			// key. Location is stored raw, without the URI conversion the reader parsers apply,
			// and unknown keys are ignored.
			TrackEntry returnVal = new TrackEntry();
			for (XmlNode child = node.ChildNodes[0]; child!=null; child=child.NextSibling) 
			{
				if ("key" == child.Name)
				{
					XmlNode pair = child.NextSibling;
					if(TRACKID_NODENAME == child.InnerText) 
					{
						returnVal.TrackID = int.Parse(pair.InnerText);
					}
					else if("Name" == child.InnerText) 
					{
						returnVal.Name = pair.InnerText;
					}				
					else if(ARTIST_NODENAME == child.InnerText) 
					{
						returnVal.Artist = pair.InnerText;
					}
					else if(ALBUM_NODENAME == child.InnerText) 
					{
						returnVal.Album = pair.InnerText;
					}	
					else if(SIZE_NODENAME == child.InnerText && fullConversion != false) 
					{
						returnVal.Size = int.Parse(pair.InnerText);
					}	
					else if(DATEADDED_NODENAME == child.InnerText && fullConversion != false) 
					{
						returnVal.DateAdded = pair.InnerText;
					}
					else if(TOTALTIME_NODENAME == child.InnerText && fullConversion != false) 
					{
						returnVal.TotalTime = int.Parse(pair.InnerText);
					}
					else if(LOCATION_NODENAME == child.InnerText && fullConversion != false) 
					{
						returnVal.Location = pair.InnerText;
					}
					else if(RATING_NODENAME == child.InnerText)
					{
						if(fullConversion)
						{
							returnVal.Rating = int.Parse(pair.InnerText) / 20;
							returnVal.RatingType = 0;
						}
					}
					child = pair;
				}
			}
			return returnVal;
		}

		/// <summary>
		/// Create a Serenade iTunes playlist out of the 
		/// specified xmlNode.
		/// </summary>
		/// <param name="node">The specified xmlNode</param>
		/// <returns>The Serenade iTunes playlist created</returns>
		public DocPlaylist iTunesPlaylist(XmlNode node)
		{
			// Same pair walk for a playlist; the Master flag is taken from the name of the value
			// element.
			DocPlaylist returnVal = new DocPlaylist();
			for (XmlNode child = node.ChildNodes[0]; child!=null; child=child.NextSibling) 
			{
				if ("key" == child.Name)
				{
					XmlNode pair = child.NextSibling;
					if(PLAYLISTID_NODENAME == child.InnerText) 
					{
						returnVal.SerenadePlaylistId = int.Parse(pair.InnerText);
					}
					else if(NAME_NODENAME == child.InnerText) 
					{
						returnVal.Name = pair.InnerText;
					}
					else if(PLAYLIST_PERSISTENTID_NODENAME == child.InnerText) 
					{
						returnVal.PersistentId = pair.InnerText;
					}
					else if("Master" == child.InnerText) 
					{
                        returnVal.IsMaster = pair.Name == "true" ? true : false;
					}
					else if (SMARTINFO_NODENAME == child.InnerText)
					{
						returnVal.IsSmart = true;
					}
					else if("Playlist Items" == child.InnerText) 
					{
						this.addDocPlaylistTracks(pair, returnVal);
					}
					child = pair;
				}
			}
			return returnVal;
		}

		/// <summary>
		/// Adds document playlist tracks into the specified playlist.
		/// </summary>
		/// <param name="arrayNode">The specified array node</param>
		/// <param name="playlist">The specified DocPlaylist</param>
		public void addDocPlaylistTracks(XmlNode arrayNode, DocPlaylist playlist)
		{
			// The second child of each item dict, the value after its key, is parsed as the track
			// ID. No persistent IDs are set on this path.
			foreach(XmlNode dictNode in arrayNode)
			{
				DocTrackEntry docTrack = new DocTrackEntry();
				docTrack.TrackId = int.Parse(dictNode.ChildNodes[1].InnerText);
				playlist.Tracks.Add(docTrack);
			}
		}
		#endregion
		#endregion

		#region GetRec Conversion Functions
		/// <summary>
		/// This function creates a web track node that acts
		/// as its serialized version. Used for web matching.
		/// </summary>
		/// <param name="track">The TrackEntry</param>
		/// <param name="trackCollection">The track collection node</param>
		/// <param name="tracks">The XmlDocument</param>
		public void webMatchTrack(TrackEntry track, XmlNode trackCollection, XmlDocument tracks)
		{						
			// Appends a TrackEntry element with TrackId, Song, Artist and Album children to
			// trackCollection. The nodes are created with an empty namespace URI.
			XmlNode newNode = tracks.CreateNode(XmlNodeType.Element, "TrackEntry", "");
			XmlNode trackId = tracks.CreateNode(XmlNodeType.Element, "TrackId", "");
			trackId.InnerText = track.TrackID.ToString();
			newNode.AppendChild(trackId);
			XmlNode element = tracks.CreateNode(XmlNodeType.Element, "Song", "");
			element.InnerText = track.Name;
			newNode.AppendChild(element);
			element = tracks.CreateNode(XmlNodeType.Element, ARTIST_NODENAME, "");
			element.InnerText = track.Artist;
			newNode.AppendChild(element);
			element = tracks.CreateNode(XmlNodeType.Element, ALBUM_NODENAME, "");
			element.InnerText = track.Album;
			newNode.AppendChild(element);
			trackCollection.AppendChild(newNode);
		}

		/// <summary>
		/// This function create a web track node based on an
		/// iTunes track node.
		/// </summary>
		/// <param name="node">The iTunes track node</param>
		/// <param name="trackCollection">The track collection node</param>
		/// <param name="tracks">The XmlDocument</param>
		public void webMatchTrack(XmlNode node, XmlNode trackCollection, XmlDocument tracks)
		{
			// Builds the same element shape from a plist track node's key/value pairs. Only those
			// four keys are copied, in the order they appear in the node.
			XmlNode newNode= tracks.CreateNode(XmlNodeType.Element, "TrackEntry", "");
			for (XmlNode child = node.ChildNodes[0]; child!=null; child=child.NextSibling) 
			{
				if ("key" == child.Name)
				{
					XmlNode pair = child.NextSibling;
					if(TRACKID_NODENAME == child.InnerText) 
					{					
						XmlNode element = tracks.CreateNode(XmlNodeType.Element, "TrackId", "");
						element.InnerText = pair.InnerText;
						newNode.AppendChild(element);
					}
					else if("Name" == child.InnerText) 
					{		
						XmlNode element = tracks.CreateNode(XmlNodeType.Element, "Song", "");
						element.InnerText = pair.InnerText;
						newNode.AppendChild(element);
					}				
					else if(ARTIST_NODENAME == child.InnerText) 
					{
						XmlNode element = tracks.CreateNode(XmlNodeType.Element, ARTIST_NODENAME, "");
						element.InnerText = pair.InnerText;
						newNode.AppendChild(element);
					}
					else if(ALBUM_NODENAME == child.InnerText) 
					{
						XmlNode element = tracks.CreateNode(XmlNodeType.Element, ALBUM_NODENAME, "");
						element.InnerText = pair.InnerText;
						newNode.AppendChild(element);
					}
					child = pair;
				}
			}		
			trackCollection.AppendChild(newNode);
		}

		public void webGetRecTrack(TrackEntry track, XmlNode xmlTrackCollection, XmlDocument xmlTracks, bool ratings )
		{
			XmlNode newNode = xmlTracks.CreateNode(XmlNodeType.Element, "TrackEntry", "");
			XmlNode element;

			// A track with SirenID 0 or above sends only its IDs, the numeric IDType and, if
			// asked, its rating. Any other track sends its metadata for matching. TotalTime is in
			// milliseconds and is sent in whole seconds, so 245700 becomes 245.
			if(track.SirenID >= 0)
			{
				element = xmlTracks.CreateNode(XmlNodeType.Element, SIRENID_NODENAME, "");
				element.InnerText = track.SirenID.ToString();
				newNode.AppendChild(element);
				element = xmlTracks.CreateNode(XmlNodeType.Element, "TrackId", "");
				element.InnerText = track.TrackID.ToString();
				newNode.AppendChild(element);
				element = xmlTracks.CreateNode(XmlNodeType.Element, "TrackIDType", "");				
				element.InnerText = ( (int) track.IDType).ToString();
				newNode.AppendChild(element);

				if(ratings)
				{
					element = xmlTracks.CreateNode(XmlNodeType.Element, RATING_NODENAME, "");
					element.InnerText = track.Rating.ToString();
					newNode.AppendChild(element);
				}

				xmlTrackCollection.AppendChild(newNode);
			}
			else
			{
				element = xmlTracks.CreateNode(XmlNodeType.Element, "TrackId", "");
				element.InnerText = track.TrackID.ToString();
				newNode.AppendChild(element);
				element = xmlTracks.CreateNode(XmlNodeType.Element, "Song", "");
				element.InnerText = track.Name;
				newNode.AppendChild(element);
				element = xmlTracks.CreateNode(XmlNodeType.Element, ARTIST_NODENAME, "");
				element.InnerText = track.Artist;
				newNode.AppendChild(element);
				element = xmlTracks.CreateNode(XmlNodeType.Element, ALBUM_NODENAME, "");
				element.InnerText = track.Album;
				newNode.AppendChild(element);
				element = xmlTracks.CreateNode(XmlNodeType.Element, "TotalTime", "");
				int songLengthInSec = track.TotalTime / 1000;
				element.InnerText = songLengthInSec.ToString();
				newNode.AppendChild(element);
				element = xmlTracks.CreateNode(XmlNodeType.Element, "TrackIndex", "");
				element.InnerText = track.TrackIndex.ToString();
				newNode.AppendChild(element);
				xmlTrackCollection.AppendChild(newNode);
			}					
		}

		public XmlDocument ConvertTracksToGetRecXml(TrackCollection tracks, bool ratings)
		{
			// The empty TrackCollection root is loaded through a parser context whose default
			// namespace is urn:Serenade. webGetRecTrack then appends one child per track.
			XmlDocument xmlTracks = new XmlDocument();
			try
			{	
				NameTable nt = new NameTable();
				XmlNamespaceManager nsmgr = new XmlNamespaceManager(nt);
				nsmgr.AddNamespace(string.Empty, "urn:Serenade"); 

				XmlParserContext ctx = new XmlParserContext(null, nsmgr, null, XmlSpace.None); 
				XmlTextReader xtr = new XmlTextReader("<?xml version=\"1.0\" encoding=\"utf-8\"?>" + 
					"<TrackCollection/>", XmlNodeType.Element, ctx);

				try 
				{
					xmlTracks.Load(xtr);
				}
				catch (Exception e)
				{
					throw e;
				}

				foreach(TrackEntry track in tracks)
				{
					this.webGetRecTrack(track, xmlTracks.DocumentElement, xmlTracks, ratings);
				}
			}
			catch(Exception ex)
			{
				throw ex;
			}
			return xmlTracks;
		}
		#endregion

		#region public TrackCollection getUnmatched(TimeSpan timeSpan, DocLibrary library, bool firstTime)
		/// <summary>
		/// Gets any tracks that have currently not been matched and
		/// have not been tried matching within the last week
		/// </summary>
		/// <returns>The TrackCollection of tracks</returns>
		public TrackCollection GetUnmatchedTracks(bool firstTime)
		{
			// The constant becomes a seven-day TimeSpan, so tracks tried within the past week are
			// left out.
			return this.getUnmatched(new TimeSpan(DAYS_BETWEEN_MATCH_ATTEMPTS, 0, 0, 0, 0), library, firstTime);
		}

		public TrackCollection getUnmatched(TimeSpan timeSpan, DocLibrary library, bool firstTime)
		{	
			TrackCollection returnCollection = new TrackCollection();
			foreach(TrackEntry track in library.Tracks)
			{
				// Only unidentified tracks, with SirenID 0 or less, whose location starts with
				// neither URL constant are candidates.
				if(track.SirenID <= 0 && !track.Location.StartsWith(MUZE_CLIP_URL) && !track.Location.StartsWith(DEFAULT_URL))
				{
					TimeSpan time;
					// A never-tried track gets DAYS_BETWEEN_MATCH_ATTEMPTS + 1 days, so it always
					// passes the check below. Otherwise the stored time is converted to local time
					// before it is subtracted from DateTime.Now. Example: a try three days ago
					// gives three days, which is under seven, so the track is left out.
					if(track.LastMatchAttempt == System.DateTime.MinValue)
						time = new TimeSpan(DAYS_BETWEEN_MATCH_ATTEMPTS + 1, 0, 0, 0, 0);
					else
						time = DateTime.Now - track.LastMatchAttempt.ToLocalTime();					

					if(time >= timeSpan)
						returnCollection.Add(track, false);
				}
			}	
			return returnCollection;
		}
		#endregion

		#region public PlaylistCollection getUploadablePlaylists()
		/// <summary>
		/// Returns any playlists that need to be uploaded.
		/// This is used in web uploading.
		/// </summary>
		/// <returns>The playlists to upload</returns>
		public PlaylistCollection getUploadablePlaylists()
		{
			PlaylistCollection returnValue = new PlaylistCollection();
			Playlist existingPlaylist = null;
			foreach(DocPlaylist playlist in library.Playlists)
			{	
				// Leaves out smart and master playlists, a fixed list of reserved names, playlists
				// not queued for upload and empty ones. If conversion still yields no tracks, the
				// playlist is left out too.
				if(!playlist.IsSmart && !playlist.IsMaster && 
					playlist.Name != "Party Shuffle" && playlist.Name != "Podcasts" && playlist.Name != "Videos" && playlist.Name != "Library" && playlist.Name != "90's Music" &&
					playlist.Name != "Serenade Selected" && playlist.Name != "Serenade Currently Playing" &&
					playlist.Name != "Serenade Recently Played" && playlist.Name != "Serenade Recently Added" &&
					playlist.NeedsUploading == 1 && playlist.Tracks.Count > 0)				
				{
					existingPlaylist = playlist.ConvertToPlaylist(this.library, false);
					if(existingPlaylist.Tracks.Count > 0)
						returnValue.Add(existingPlaylist);
				}
			}
			return returnValue;
		}

		/// <summary>
		/// Builds one DocPlaylist per child node, in document order.
		/// </summary>
		public DocPlaylistCollection ConvertXmlPlaylistsToDoc(XmlNode xmlPlaylists)
		{
			DocPlaylistCollection returnValue = new DocPlaylistCollection();
			foreach(XmlNode playlistNode in xmlPlaylists.ChildNodes)
			{
				DocPlaylist tmpPlaylist = this.convertXmlPlaylistToDoc(playlistNode);
				returnValue.Add(tmpPlaylist);
			}

			return returnValue;
		}

		/// <summary>
		/// Reads the Name, SerenadePlaylistID and SirenPlaylistID child elements and ignores the
		/// rest. A non-numeric ID throws.
		/// </summary>
		public DocPlaylist convertXmlPlaylistToDoc(XmlNode playlist)
		{
			DocPlaylist returnValue = new DocPlaylist();
			for (XmlNode child = playlist.ChildNodes[0]; child!=null; child=child.NextSibling) 
			{
				if ("Name" == child.Name)
				{
					returnValue.Name = child.InnerText;
				}
				else if("SerenadePlaylistID" == child.Name)
				{
					returnValue.SerenadePlaylistId = int.Parse(child.InnerText);
				}
				else if("SirenPlaylistID" == child.Name)
				{
					returnValue.SirenPlaylistID = int.Parse(child.InnerText);
				}				
			}
			return returnValue;
		}

		/// <summary>
		/// The first playlist with this ID decides the result: it is returned if editable, and null
		/// comes back if it is smart, master or has one of two reserved names.
		/// </summary>
		public DocPlaylist isPlaylistModifiable(int playlistId)
		{
			DocPlaylist tmpPlaylist = null;
			foreach(DocPlaylist playlist in library.Playlists)
			{
				if(playlist.SerenadePlaylistId == playlistId)
				{
					if(!playlist.IsSmart && !playlist.IsMaster && 
						playlist.Name != "Party Shuffle" && playlist.Name != "Podcasts")				
					{
						tmpPlaylist = playlist;
						break;
					}
					tmpPlaylist = null;
					break;
				}
			}

			return tmpPlaylist;
		}
		
		/// <summary>
		/// Returns any ratings that are to be uploaded
		/// </summary>
		/// <returns>The rated tracks to upload</returns>
		public TrackCollection getUploadableRatings()
		{
			TrackCollection returnValue = new TrackCollection();
			TrackEntry existingTrack = null;

			// Main tracks queued for upload with a Rating above -1 are copied into the result.
			// Queued tracks without such a rating are taken off the queue here. Queued
			// RatingTracks entries are copied but never cleared by this method.
			foreach(TrackEntry track in library.Tracks)
			{
				if(track.NeedsUploading == 1 && track.Rating > -1)
				{
					existingTrack = (TrackEntry)track.Copy();
					returnValue.Add(existingTrack);
				}
				else if(track.NeedsUploading == 1)
				{
					track.NeedsUploading = 0;
				}
			}
			
			foreach(TrackEntry track in library.RatingTracks)
			{
				if(track.NeedsUploading == 1 && track.Rating > -1)
				{
					existingTrack = (TrackEntry)track.Copy();
					returnValue.Add(existingTrack);
				}
			}
			
			return returnValue;
		}
		#endregion
	}
}
