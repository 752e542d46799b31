/*
 * Holds one library: its tracks, rating tracks, playlists, and published tracks and playlists. It
 * writes and reads them as a fixed-order binary stream through NullTypeBinaryWriter and
 * NullTypeBinaryReader. The main collections and the published ones go to separate files, and each
 * is written to a temporary .bi_ file that then replaces the target. Load reads the version string
 * first and compares it with UPGRADE_CYNOLOR_BIN to decide whether published data follows and how
 * published playlists are read. Read-only properties scan Tracks to count match states. Static
 * Encryptor and Decryptor hand out DES transforms that StringClass uses.
 */
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using System.Xml.Serialization;
using System.Drawing;
using System.Drawing.Imaging;

namespace NorvoRa.SerenadeLibrary
{
	/// <summary>
	/// Serializable object containing a collection of tracks and playlists.
	/// </summary>
	[Serializable]
	public class DocLibrary
	{
		#region static symmetricKey
        private const string symmetricKeyStringChars = "CHANGEME";
        #endregion

		/// <summary>
		/// Threshold version for Load and LoadPubPlaylist; versionCompare needs it to have four
		/// dot-separated integers.
		/// </summary>
		public const string UPGRADE_CYNOLOR_BIN = "1.21.16.0";

		private TrackCollection			tracks;
		private TrackCollection			ratingTracks;
		private DocPlaylistCollection	playlists;
		private TrackCollection			publishedTracks;
		private DocPublishedPlaylistCollection publishedPlaylists;
		private int						srcID = 0;
		private string					name = "";
		/// <summary>
		/// Null until assigned. Both loaders pass it to versionCompare, which calls Split on it, so
		/// a version must be read or set before LoadPubPlaylist runs.
		/// </summary>
		private string					version;
        
        /// <summary>
        /// Neither binary-formatter nor XML serialization stores this field, and Save does not
        /// write it either.
        /// </summary>
        [NonSerialized]
        [field: XmlIgnoreAttribute()]
        public DocLibraryCollection SharedLibraries = new DocLibraryCollection();

        #region Encryption static Variables
        /// <summary>
        /// DES takes an 8-byte key, so these UTF-8 bytes must come to exactly 8 or creating a
        /// transform throws.
        /// </summary>
        private static readonly byte[] symmetricKey = System.Text.Encoding.UTF8.GetBytes(symmetricKeyStringChars);
        private static readonly byte[] initializationVector = new byte[8] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        private static readonly DESCryptoServiceProvider service = new DESCryptoServiceProvider();

        // A fresh transform per use: a shared one carries its chain from call to call on Mono.
        public static ICryptoTransform Encryptor
        {
            // Each read builds a new transform under the lock on the shared provider. The caller
            // owns the transform and uses it for one stream.
            get { lock (service) return service.CreateEncryptor(symmetricKey,initializationVector); }
        }

        public static ICryptoTransform Decryptor
        {
            get { lock (service) return service.CreateDecryptor(symmetricKey,initializationVector); }
        }
        #endregion

		/// <summary>
		/// Serializable object containing a collection of tracks and playlists.
		/// </summary>
		public DocLibrary()
		{
			// All five collections start non-null, so Save and SavePubPlaylist can call Save on
			// them directly. Load replaces them with what it reads.
			playlists			= new DocPlaylistCollection();
			tracks				= new TrackCollection();
			ratingTracks		= new TrackCollection();
			publishedTracks		= new TrackCollection();
			publishedPlaylists	= new DocPublishedPlaylistCollection();
		}

		public string Version
		{
			get
			{
				return this.version;
			}
			set
			{
				this.version = value;
			}
		}

		public int SourceID
		{
			get 
			{
				return this.srcID;
			}
			set 
			{
				this.srcID = value;
			}
		}

		public string Name
		{
			get 
			{
				return this.name;
			}
			set 
			{
				this.name = value;
			}
		}

		public TrackCollection Tracks
		{
			get 
			{
				return this.tracks;
			}
			set 
			{
				this.tracks = value;
			}
		}

		public TrackCollection RatingTracks
		{
			get 
			{
				return this.ratingTracks;
			}
			set 
			{
				this.ratingTracks = value;
			}
		}

		public DocPlaylistCollection Playlists
		{
			get 
			{
				return this.playlists;
			}
			set 
			{
				this.playlists = value;
			}
		}

		public TrackCollection PublishedTracks
		{
			get 
			{
				return this.publishedTracks;
			}
			set 
			{
				this.publishedTracks = value;
			}
		}

		public DocPublishedPlaylistCollection PublishedPlaylists
		{
			get 
			{
				return this.publishedPlaylists;
			}
			set 
			{
				this.publishedPlaylists = value;
			}
		}

		/// <summary>
		/// Saves the object to disk, in binary format.
		/// </summary>
		/// <param name="sFileName">Filename to save to.</param>
		public void SaveToBinary(string sFileName)
		{
			// For example, "lib.bin" is written first as "lib.bi_". If writing throws, the target
			// file is left untouched.
			string tempFileName = Path.ChangeExtension(sFileName,".bi_");

			using (FileStream fs = File.OpenWrite(tempFileName))
			{
				NullTypeBinaryWriter bw = new NullTypeBinaryWriter(fs);
				Save(bw);
			}

			// File.Move throws when the destination exists, so the old file is deleted first.
			// Delete does nothing if the file is missing.
			File.Delete(sFileName);
			File.Move(tempFileName, sFileName);		
		}

		/// <summary>
		/// Saves the published playlists to disk, in binary format.
		/// </summary>
		/// <param name="sFileName">Filename to save to.</param>
		public void SavePubPlaylistToBinary(string sFileName)
		{
			string tempFileName = Path.ChangeExtension(sFileName,".bi_");

			using (FileStream fs = File.OpenWrite(tempFileName))
			{
				NullTypeBinaryWriter bw = new NullTypeBinaryWriter(fs);
				SavePubPlaylist(bw);
			}

			File.Delete(sFileName);
			File.Move(tempFileName, sFileName);		
		}

		/// <summary>
		/// The read order must mirror Save: source ID, name, version, tracks, rating tracks,
		/// playlists. Published sections follow only under the version test below.
		/// </summary>
		public static DocLibrary Load(NullTypeBinaryReader br)
		{
			DocLibrary dl = new DocLibrary();
			dl.srcID = br.ReadInt32();
			dl.name = br.ReadString();
			dl.version = br.ReadString();

			bool old = (DocLibrary.versionCompare(dl.version, DocLibrary.UPGRADE_CYNOLOR_BIN) != -1);

			dl.tracks			= TrackCollection.Load(br);
			dl.ratingTracks		= TrackCollection.Load(br);
			dl.playlists		= DocPlaylistCollection.Load(br);

			if (versionCompare(dl.version, UPGRADE_CYNOLOR_BIN) == 1)
			{
				dl.publishedTracks		= TrackCollection.Load(br);
				dl.publishedPlaylists	= DocPublishedPlaylistCollection.Load(br, old);
			}

			return dl;
		}

		/// <summary>
		/// Returns 1 when the second argument is newer, -1 when the first is newer, and 0 when they
		/// are equal. Fewer than four parts, or a non-numeric part, throws. Because Split stops at
		/// four pieces, a fifth part stays joined to the fourth and int.Parse fails on it.
		/// </summary>
		public static int versionCompare(string oldVersion, string currentVersion)
		{
			int oldMajor, oldMinor, oldBuild, oldRevision, newMajor, newMinor, newBuild, newRevision;
			string[] oldVersions = oldVersion.Split(new char[1] {'.'},4);
			oldMajor = int.Parse(oldVersions[0]);
			oldMinor = int.Parse(oldVersions[1]);
			oldBuild = int.Parse(oldVersions[2]);
			oldRevision = int.Parse(oldVersions[3]);
			
			string[] newVersions = currentVersion.Split(new char[1] {'.'},4);
			newMajor = int.Parse(newVersions[0]);
			newMinor = int.Parse(newVersions[1]);
			newBuild = int.Parse(newVersions[2]);
			newRevision = int.Parse(newVersions[3]);
			return newerVersion(oldMajor,oldMinor,oldBuild,oldRevision,newMajor,newMinor,newBuild,newRevision);
		}

		/// <summary>
		/// Compares major, then minor, build and revision, and the first level that differs
		/// decides. For (1,21,15,0) against (1,21,16,0), major and minor match and build 15 &lt; 16
		/// gives 1.
		/// </summary>
		public static int newerVersion(int oldMajor, int oldMinor, int oldBuild, int oldRevision, int newMajor, int newMinor, int newBuild, int newRevision)
		{
			if(oldMajor > newMajor)
				return -1;
			else if(oldMajor < newMajor)
				return 1;
			else if(oldMajor == newMajor)
			{
				if(oldMinor > newMinor)
					return -1;
				else if(oldMinor < newMinor)
					return 1;
				else if(oldMinor == newMinor)
				{
					if(oldBuild > newBuild)
						return -1;
					else if(oldBuild < newBuild)
						return 1;
					else if(oldBuild == newBuild)
					{
						if(oldRevision > newRevision)
							return -1;
						else if(oldRevision < newRevision)
							return 1;
						else if(oldRevision == newRevision)
							return 0;
					}
				}
			}
			return 0;
		}

		/// <summary>
		/// Reads the published tracks and playlists from their own stream into an existing library.
		/// dl.version must already hold a four-part version because it picks the playlist format.
		/// </summary>
		public static void LoadPubPlaylist(DocLibrary dl,NullTypeBinaryReader br)
		{
			dl.publishedTracks		= TrackCollection.Load(br);

			bool old = (DocLibrary.versionCompare(dl.version, DocLibrary.UPGRADE_CYNOLOR_BIN) != -1);
			dl.publishedPlaylists	= DocPublishedPlaylistCollection.Load(br,old);
		}

		/// <summary>
		/// Writes only the header and the three main collections. Published data is written
		/// separately by SavePubPlaylist, in the order LoadPubPlaylist reads it.
		/// </summary>
		public void Save(NullTypeBinaryWriter bw)
		{
			bw.Write(srcID);
			bw.Write(name);
			bw.Write(version);

			tracks.Save(bw);
			ratingTracks.Save(bw);
			playlists.Save(bw);
		}

		public void SavePubPlaylist(NullTypeBinaryWriter bw)
		{
			publishedTracks.Save(bw);
			publishedPlaylists.Save(bw);
		}

		/// <summary>
		/// Loads and deserializes an object from disk.
		/// </summary>
		/// <param name="sFileName">Filename to load from.</param>
		/// <returns>The deserialized object.</returns>
		public static DocLibrary LoadFromBinary(string sFileName)
		{
			// A missing file gives null rather than an exception, so callers must check the
			// result.
			if (!File.Exists(sFileName)) return null;

			using (FileStream fs = File.OpenRead(sFileName))
			{
				NullTypeBinaryReader br = new NullTypeBinaryReader(fs);
				DocLibrary docLibrary = DocLibrary.Load(br);
				return docLibrary;
			}
		}

		/// <summary>
		/// Loads the published playlists from disk into the given library.
		/// </summary>
		/// <param name="sFileName">Filename to load from.</param>
		public static void LoadPubPlaylistFromBinary(DocLibrary dl,string sFileName)
		{
			// A missing file leaves dl's published collections unchanged.
			if (!File.Exists(sFileName)) return;

			using (FileStream fs = File.OpenRead(sFileName))
			{
				NullTypeBinaryReader br = new NullTypeBinaryReader(fs);
				LoadPubPlaylist(dl,br);
			}
		}

		/// <summary>
		/// Returns the first playlist whose name matches exactly and that is not flagged deleted. A
		/// deleted playlist never shadows a live one with the same name.
		/// </summary>
		public DocPlaylist FindDocPlaylist(string mediaPlayerPlaylist)
		{
			foreach (DocPlaylist pl in this.Playlists)
			{
				if (pl.Name == mediaPlayerPlaylist && !pl.Deleted)
					return pl;
			}
			return null;
		}

		public DocPublishedPlaylist FindPubPlaylist(string playlistName)
		{
			foreach (DocPublishedPlaylist pl in this.PublishedPlaylists)
			{
				if (pl.Name == playlistName && !pl.Deleted)
					return pl;
			}
			return null;
		}

		/// <summary>
		/// Any exception during lookup or scanning is reported as false, the same as not found.
		/// </summary>
		public bool IsInDocPlaylist(int trackId, string playlistName)
		{
			try
			{
				DocPlaylist thisList = FindDocPlaylist(playlistName);
				if (thisList == null) return false;

				foreach(DocTrackEntry dte in thisList.Tracks)
				{
					if (dte.TrackId == trackId) return true;
				}
				return false;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Collects up to 5 tracks: first those on the seed's album, then fills from the same
		/// artist's other albums. The artist fallback also needs a positive seed AlbumID, so a seed
		/// with only an ArtistID returns an empty collection.
		/// </summary>
		public TrackCollection GetAlbumArtistTracks(TrackEntry seedTrack)
		{
			TrackCollection newTracks = new TrackCollection();
			TrackCollection artistAlbums = new TrackCollection();

			if(seedTrack.AlbumID > 0 || seedTrack.ArtistID > 0)
			{
				foreach(TrackEntry te in this.tracks)
				{
					if(seedTrack.AlbumID > 0 && seedTrack.AlbumID == te.AlbumID)
					{
						newTracks.Add(te);
					}
					if(artistAlbums.Count < 5  && seedTrack.ArtistID > 0 && seedTrack.ArtistID == te.ArtistID && seedTrack.AlbumID > 0 && seedTrack.AlbumID != te.AlbumID)
					{
						artistAlbums.Add(te);
					}
					// Stops scanning once 5 album tracks are found. For example, 3 album tracks
					// plus the first 2 gathered artist tracks make 5.
					if(newTracks.Count >= 5)
						break;
				}
				int i = 0;
				for(int j = newTracks.Count; j < 5; j++)
				{
					if(i >= artistAlbums.Count)
						break;

					newTracks.Add((TrackEntry)artistAlbums[i++]);
				}
			}
			return newTracks;
		}

		/// <summary>
		/// Gets value indicating whether a new playlist was generated.
		/// </summary>
		/// <param name="refTracks">A TrackCollection of reference tracks</param>
		/// <param name="newTracks">A TrackCollection of new tracks</param>
		/// <returns>true if new playlist was generated, false if it is the same as previous playlist</returns>
		public bool IsTrackListNew(TrackCollection refTracks, TrackCollection newTracks)
		{
			// Returns true when the lists differ, and then refills refTracks with copies of
			// newTracks. A null or empty refTracks always counts as new.
			bool retVal = false;

			if (refTracks != null && refTracks.Count > 0)
			{
				if (newTracks.Count != refTracks.Count)
				{
					retVal = true;
				}
				else
				{
					// Counts new tracks that have some match in refTracks. Matching uses SirenID
					// when it is positive, and otherwise size, date added and name together.
					int numCompTracks = 0;
					// check if the tracks are different
					for (int i = 0; i < newTracks.Count; i++)
					{
						for (int j = 0; j < refTracks.Count; j++)
						{
							// A positive SirenID is compared only by ID, with no fallback to the
							// metadata test, even when the reference track has no ID.
							if (newTracks[i].SirenID > 0)
							{
								if (newTracks[i].SirenID == refTracks[j].SirenID)
								{
									numCompTracks++;
									break;
								}
							}
							else if ( (newTracks[i].Size == refTracks[j].Size) && 
								(newTracks[i].DateAdded == refTracks[j].DateAdded) && 
								(newTracks[i].Name == refTracks[j].Name) )
							{
								numCompTracks++;
								break;
							}
						}
					}
						
					if (numCompTracks != newTracks.Count)
					{
						retVal = true;
					}
				}
			}
			else
			{
				retVal = true;
			}

			// replace old tracks with new tracks
			if (retVal && refTracks != null)
			{
				// Stores the results of Copy rather than the newTracks objects themselves. When
				// refTracks is null, nothing is kept and true is still returned.
				refTracks.Clear();
				foreach (TrackEntry newTrack in newTracks)
				{
					TrackEntry copiedTrack = (TrackEntry)newTrack.Copy();
					refTracks.Add(copiedTrack, false);
				}
			}
            
			return retVal;
		}


		/// <summary>
		/// Counts tracks with a positive SirenID and IDType Siren, and returns -1 if enumeration
		/// throws.
		/// </summary>
		public int MatchedCount
		{
			get
			{
				try
				{
					int curResult = 0;
					foreach(TrackEntry track in this.tracks)
					{
						if(track.SirenID > 0 && track.IDType == TrackCollection.TrackIDType.Siren)
						{
							curResult ++;
						}
					}
					return curResult;
				}
				catch(Exception)
				{
					return -1;
				}
			}
		}

		/// <summary>
		/// True as soon as one unmatched track (SirenID -1) has neither verified field, or has both
		/// but a LastMatchAttempt of MinValue. This is the same test RemainingToBackgroundScan
		/// counts, and any exception reports true.
		/// </summary>
		public bool MatchInProgess
		{
			get
			{
				try
				{
					bool curResult = false;
					foreach(TrackEntry track in this.tracks)
					{
						if(track.SirenID == -1)
						{
							if((track.VerifiedName == null && track.VerifiedArtist == null) || (track.VerifiedArtist != null && track.VerifiedName != null && track.LastMatchAttempt == DateTime.MinValue))
							{
								curResult = true;
								break;
							}
						}
					}
					return curResult;
				}
				catch(Exception)
				{
					return true;
				}
			}
		}

		/// <summary>
		/// Counts unmatched tracks whose last match attempt falls on MinValue's date. If
		/// enumeration throws, the count so far is returned.
		/// </summary>
		public int RemainingToQuickScan
		{
			get
			{
				int curResult = 0;
				try
				{
					foreach(TrackEntry track in this.tracks)
					{
						if(track.SirenID == -1)
						{
							if(track.LastMatchAttempt.Date == DateTime.MinValue.Date)
							{
								curResult ++;
							}
						}
					}
				}
				catch(Exception)
				{
				}
				return curResult;
			}
		}

		/// <summary>
		/// If enumeration throws, the partial count is returned rather than an error value.
		/// </summary>
		public int RemainingToBackgroundScan
		{
			get
			{
				int curResult = 0;
				try
				{
					foreach(TrackEntry track in this.tracks)
					{
						if(track.SirenID == -1)
						{
							if((track.VerifiedName == null && track.VerifiedArtist == null) || (track.VerifiedArtist != null && track.VerifiedName != null && track.LastMatchAttempt == DateTime.MinValue))
							{
								curResult ++;
							}
						}
					}
				}
				catch(Exception)
				{
				}
				return curResult;
			}
		}

		// Fingerprint identified
		public int FingerprintIdentified
		{
			// Counts Siren-identified tracks with a positive ID that also have a verified name.
			get
			{
				int curResult = 0;
				try
				{
					foreach(TrackEntry track in this.tracks)
					{
						if(track.SirenID > 0 && track.IDType == TrackCollection.TrackIDType.Siren)
						{
							if(track.VerifiedName != null)
								curResult ++;
						}
					}
				}
				catch(Exception)
				{
				}
				return curResult;
			}
		}
	}
}
