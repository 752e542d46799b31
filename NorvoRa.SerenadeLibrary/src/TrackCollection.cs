/*
 * Holds an ordered list of TrackEntry objects and keeps four hash indexes beside it, so tracks can
 * be found by SirenID plus ID type, by TrackID, by lowercased location, and, for playlist-type
 * tracks, by artist, album, name, size and date added. Every Add overload writes the list entry
 * first and then the indexes. Remove and the Remove* helpers take tracks out of the list and out
 * of some or all indexes, while the ReIndex* methods rebuild indexes from the list after bulk
 * loads, deserialization or direct list edits. The Resequence and reSequence* methods reorder
 * tracks, either by setting SortPosition and sorting or by swapping slots, to keep same-artist
 * tracks apart. Save and Load write and read the list as a count followed by each track, and the
 * two Xml methods render it as XmlDocuments.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Drawing;

namespace NorvoRa.SerenadeLibrary
{
	/// <summary>
	/// Binary-serializable, but the four indexes are NonSerialized, so OnDeserialization (from
	/// IDeserializationCallback) rebuilds them after the list has been restored.
	/// </summary>
	[Serializable()]
	public class TrackCollection : System.Collections.CollectionBase, IDeserializationCallback
	{
		/// <summary>
		/// Creates the four empty indexes. numTrackIDTypes is set by its field initializer, which
		/// runs for new instances but not during binary deserialization.
		/// </summary>
		public TrackCollection()
		{
			trackIDHash = new Hashtable();
			trackLocationHash = new Hashtable();
			trackIDNumHash = new Hashtable();
			trackMetaHash = new Hashtable();
		}
		/// <summary>
		/// These four properties are plain storage and all are NonSerialized, so binary
		/// deserialization leaves them at zero or false; Copy carries over all of them except
		/// Existing.
		/// </summary>
		public int GotMoreRecs { get { return gotMoreRecs; } set { gotMoreRecs = value; } }
		public int ReceivedMoreRecs { get { return receivedMoreRecs; } set { receivedMoreRecs = value; } }
		public bool ForcedFullFlavor { get { return forcedFullFlavor; } set { forcedFullFlavor = value; } }
		public bool Existing { get { return existing; } set { existing = value; } }
		/// <summary>
		/// Linear scan that stops at the first track whose ClipVendorId equals MUZE_VENDORID by
		/// string equality; an empty collection gives false.
		/// </summary>
		public bool HasMuzeClips
		{
			get
			{
				bool hasMuzeClips = false;
				for(int i = 0; i < this.Count; i++)
				{
					if (this[i].ClipVendorId == MUZE_VENDORID)
					{
						hasMuzeClips = true;
						break;
					}
				}
				return hasMuzeClips;
			}
		}

		public const string AMAZON_ALBUM_PURCHASE_URL1 = "http://www.amazon.com/exec/obidos/ASIN/";
		public const string AMAZON_ALBUM_PURCHASE_URL2 = "/ASSOCIATE-TAG-20?dev-t=DEVELOPER_TOKEN%26camp=2025%26link_code=xm2";
		public const string MUZE_CLIP_URL = "http://mfile.akamai.com/12847/wm2/muze.download.akamai.com/2890/";
		public const string LOUDEYE_CLIP_URL = "http://http.content.loudeye.com/600166/";
		public const string AMAZON_ALBUM_COVER_URL1 = "http://images.amazon.com/images/P/";
		public const string AMAZON_ALBUM_COVER_URL2 = ".01.MZZZZZZZ.jpg";

		//Vendor values.
		public const string CDBABY_VENDORID_STRING = "7";
		/// <summary>
		/// Most vendor numbers are ints, but MUZE_VENDORID and CDBABY_VENDORID_STRING are strings;
		/// HasMuzeClips compares the string one with ClipVendorId.
		/// </summary>
		public const int CDBABY_VENDORID = 7;
		public const int AMAZON_VENDORID = 13;
		public const string MUZE_VENDORID = "14";
		public const int LOUDEYE_VENDORID = 19;
		public const int IODA_VENDORID = 20;
		public const int GETFOUND_VENDORID = 21;

		/// <summary>
		/// Appends the track, then indexes it: by SirenID when SirenID &gt; 0, by TrackID when it
		/// is 0 or more, by lowercased Location when that is non-empty, and by a MetaDataLookup key
		/// for Playlist, SharedPlaylist and PublishedPlaylistOwned tracks with a non-empty
		/// DateAdded. A later track with the same key replaces the earlier one in that index, but
		/// both stay in the list. Any exception is swallowed, so a failure part way leaves the
		/// track listed with only the indexes written before the failure.
		/// </summary>
		public void Add(TrackEntry track)
		{
			try
			{
				base.List.Add(track);

				if (track.SirenID > 0)
				{
					// Composite key: SirenID times the number of TrackIDType names, plus the ID
					// type value, so one SirenID can be indexed once per ID type. With 12 names,
					// SirenID 5 and IDType Play (2) give 5 * 12 + 2 = 62.
					trackIDHash[((track.SirenID * numTrackIDTypes) + (int)track.IDType)] = track;
				}
				if (track.TrackID >= 0)
				{
					trackIDNumHash[track.TrackID] = track;
				}
				if ((track.Location != null) && (track.Location.Length > 0))
				{
					// Lowercasing the key is what makes findLocation case-insensitive; ToLower
					// uses the current culture.
					trackLocationHash[track.Location.ToLower()] = track;
				}

				if (track.TrackType == TrackType.Playlist || track.TrackType == TrackType.SharedPlaylist || track.TrackType == TrackType.PublishedPlaylistOwned)
				{
					if (track.DateAdded != null && track.DateAdded.Length > 0)
					{
						// Shared entries are stored under the fixed date "00:00" instead of
						// DateAdded, which is how findArtistAlbumTrackNameSize finds them without
						// knowing the date.
						if  (track.TrackType == TrackType.SharedPlaylist || track.shared)
							trackMetaHash[new MetaDataLookup(track.Artist, track.Album, track.Name, track.Size, "00:00")] = track;
						else
							trackMetaHash[new MetaDataLookup(track.Artist, track.Album, track.Name, track.Size, track.DateAdded)] = track;
					}
				}
			}
			catch (Exception)
			{ 
			}

		}
		/// <summary>
		/// Overwrites the track's TrackType before indexing, so the type passed here decides
		/// whether the track gets a metadata entry.
		/// </summary>
		public void Add(TrackEntry track, TrackType trackType)
		{
			track.TrackType = trackType;

			Add(track);
		}

		/// <summary>
		/// Inserts at the given index instead of appending, then indexes the track as Add(track)
		/// does, but without the try/catch. An out-of-range index throws from Insert before any
		/// index is touched.
		/// </summary>
		public void Add(TrackEntry track, int index)
		{
			base.List.Insert(index, track);
			if (track.SirenID > 0)
			{
				trackIDHash[((track.SirenID * numTrackIDTypes) + (int)track.IDType)] = track;
			}
			if ((track.Location != null) && (track.Location.Length > 0) )
			{
				trackLocationHash[track.Location.ToLower()] = track;
			}
			if (track.TrackID >= 0)
			{
				trackIDNumHash[track.TrackID] = track;
			}

			if (track.TrackType == TrackType.Playlist || track.TrackType == TrackType.SharedPlaylist || track.TrackType == TrackType.PublishedPlaylistOwned)
			{
				if (track.DateAdded != null && track.DateAdded.Length > 0)
				{
					if  (track.TrackType == TrackType.SharedPlaylist || track.shared)
						trackMetaHash[new MetaDataLookup(track.Artist, track.Album, track.Name, track.Size, "00:00")] = track;
					else
						trackMetaHash[new MetaDataLookup(track.Artist, track.Album, track.Name, track.Size, track.DateAdded)] = track;
				}
			}
		}

		public int CollectionID { get { return _collectionID; } set { _collectionID = value; } }

		/// <summary>
		/// When doInsert is true, the list is assumed to be sorted by PersistentID, and the track
		/// goes at the position findNextPersistentIDIndex reports; a result of -1, or an empty
		/// list, means append. A track with an empty PersistentID goes to index 0 in a non-empty
		/// list, because index keeps its starting value.
		/// </summary>
		public void Add(TrackEntry track, bool doInsert)
		{
			int index = 0;

			if (doInsert)
			{
				if (List.Count != 0 && track.PersistentID.Length > 0)
				{
					index = findNextPersistentIDIndex(track.PersistentID);
				}

				if (List.Count == 0 || index == -1)
				{
					List.Add(track);
				}
				else
				{
					List.Insert(index, track);	
				}
			}
			else
			{
				List.Add(track);
			}

			if (track.SirenID > 0)
			{
				trackIDHash[((track.SirenID * numTrackIDTypes) + (int)track.IDType)] = track;
			}
			if ((track.Location != null) && (track.Location.Length > 0) )
			{
				trackLocationHash[track.Location.ToLower()] = track;
			}
			if (track.TrackID >= 0)
			{
				trackIDNumHash[track.TrackID] = track;
			}

			if (track.TrackType == TrackType.Playlist || track.TrackType == TrackType.SharedPlaylist || track.TrackType == TrackType.PublishedPlaylistOwned)
			{
				if (track.DateAdded != null && track.DateAdded.Length > 0)
				{
					if  (track.TrackType == TrackType.SharedPlaylist || track.shared)
						trackMetaHash[new MetaDataLookup(track.Artist, track.Album, track.Name, track.Size, "00:00")] = track;
					else
						trackMetaHash[new MetaDataLookup(track.Artist, track.Album, track.Name, track.Size, track.DateAdded)] = track;
				}
			}
		}

		/// <summary>
		/// Key for the metadata index. Null parts become empty strings, so a null argument and an
		/// empty one find the same entry. Equality is the default struct comparison of all five
		/// fields.
		/// </summary>
		public struct MetaDataLookup
		{
			public string Artist;
			public string Album;
			public string TrackName;
			public int Size;
			public string DateAdded;
			public MetaDataLookup(string artist, string album, string trackName, int size, string dateAdded)
			{
				Artist = (artist == null ? string.Empty : artist);
				Album = (album == null ? string.Empty : album);
				TrackName = (trackName == null ? string.Empty : trackName);
				Size = size;
				DateAdded = (dateAdded == null ? string.Empty : dateAdded);
			}
			/// <summary>
			/// Only Size and DateAdded feed the hash, so tracks that differ only by artist, album
			/// or name share a hash value but stay separate keys. Equal keys always have equal Size
			/// and DateAdded, so the hash agrees with Equals.
			/// </summary>
			public override int GetHashCode()
			{
				return this.Size.GetHashCode() ^ this.DateAdded.GetHashCode();
			}
		}

		public TrackCollection Copy()
		{
			return Copy(this.Count);
		}

		/// <summary>
		/// Builds a new collection from copies of the first copyCount tracks: all of them if
		/// copyCount exceeds Count, none if it is zero or negative. If copying throws, the partial
		/// result is dropped and the copy starts over, up to 10 attempts; after a tenth failure the
		/// last partial collection is returned. CollectionID, ForcedFullFlavor, GotMoreRecs and
		/// ReceivedMoreRecs are carried over.
		/// </summary>
		public TrackCollection Copy(int copyCount)
		{
			TrackCollection rv = null;
			for (int ciRetry = 0; ciRetry < 10; )
			{
				rv = new TrackCollection();
				try
				{
					for(int i = 0; i < copyCount && i < base.Count; i++)
					{
						TrackEntry track = (TrackEntry)((TrackEntry)base.List[i]).Copy();
						rv.Add(track);
					}

					// A clean pass jumps the counter to 10 to end the loop; only failures
					// increment it.
					ciRetry = 10;
				}
				catch
				{
					ciRetry++;
				}
			}

			rv.CollectionID = CollectionID;
			rv.ForcedFullFlavor = ForcedFullFlavor;
			rv.GotMoreRecs = GotMoreRecs;
			rv.ReceivedMoreRecs = ReceivedMoreRecs;

			return rv;
		}

		/// <summary>
		/// reSequenceSpreadArtists uses this to place a second reference to a track before it
		/// removes the original slot.
		/// </summary>
		public void InsertAt(TrackEntry track, int insertIndex)
		{
			Add(track, insertIndex);
		}

		/// <summary>
		/// Binary search for where persistentID belongs in a list sorted ascending by PersistentID
		/// using string.CompareTo. It returns the index of an exact match, otherwise the index of
		/// the first larger entry, or -1 when the ID sorts after the last entry, which callers
		/// treat as append. The list must be non-empty, because the first probe reads index 0 even
		/// when there are no entries.
		/// </summary>
		public int findNextPersistentIDIndex(string persistentID)
		{
			IPlaystreamObject testObject = null;
			int hiIndex;
			int loIndex = 0;
			int tryIndex;

			hiIndex = List.Count - 1;
			tryIndex = hiIndex / 2;
			while (true)
			{
				testObject = (IPlaystreamObject)(List[tryIndex]);

				if (persistentID == testObject.PersistentID)
				{
					return tryIndex;
				}

				if (persistentID.CompareTo(testObject.PersistentID) < 0)
				{
					if (loIndex == tryIndex)
					{
						// We've failed to exactly match
						return tryIndex;
					}

					hiIndex = tryIndex;
					tryIndex = (hiIndex - loIndex) / 2 + loIndex;
				}
				else
				{
					// if you're here, persistentId.CompareToI(testObject.PersistentID) > 0 so it is after the current spot
					if (tryIndex == hiIndex)
					{
						if (hiIndex == List.Count - 1) // treat the end of the list specially because it is valid
						{
							// if you're here, this object will be the last one in the collection
							return -1;			// so flag that the Insert will be at the end.  -1 is false success.
						}
						return tryIndex;
					}

					loIndex = tryIndex;
					tryIndex = (hiIndex - loIndex) / 2 + loIndex;

					// When the half step rounds back onto loIndex, the search jumps straight to
					// hiIndex so it cannot stall. Example with IDs [B, D, F] and "E": probe 1 (D)
					// sends the search right, the midpoint rounds back to 1, so the next probe is
					// 2 (F), and "E" < "F" with loIndex 2 returns 2, inserting before F.
					if (tryIndex == loIndex)
					{
						tryIndex = hiIndex;
						loIndex = tryIndex;
					}
				}
			}
		}

		/// <summary>
		/// Same search as findNextPersistentIDIndex, but it returns the matching track or null; an
		/// empty list returns null before any probe.
		/// </summary>
		public TrackEntry findPersistentID(string persistentID)
		{
			IPlaystreamObject testObject = null;
			int hiIndex;
			int loIndex = 0;
			int tryIndex;

			if (List.Count == 0)
				return null;

			hiIndex = List.Count - 1;
			tryIndex = hiIndex / 2;
			while (true)
			{
				testObject = (IPlaystreamObject)(List[tryIndex]);

				if (persistentID == testObject.PersistentID)
				{
					return (TrackEntry)testObject;
				}

				if (persistentID.CompareTo(testObject.PersistentID) < 0)
				{
					if (loIndex == tryIndex)
					{
						// We've failed to exactly match
						return null;
					}

					hiIndex = tryIndex;
					tryIndex = (hiIndex - loIndex) / 2 + loIndex;
				}
				else
				{
					// if you're here, persistentId.CompareToI(testObject.PersistentID) > 0 so it is after the current spot
					if (tryIndex == hiIndex)
					{
						if (hiIndex == List.Count - 1) // treat the end of the list specially because it is valid
						{
							return null;
						}
						return null;
					}

					loIndex = tryIndex;
					tryIndex = (hiIndex - loIndex) / 2 + loIndex;

					if (tryIndex == loIndex)
					{
						tryIndex = hiIndex;
						loIndex = tryIndex;
					}
				}
			}
		}

		/// <summary>
		/// Hash lookup with the same composite key Add builds; returns null when nothing is indexed
		/// under it.
		/// </summary>
		public TrackEntry findSirenID(int sirenID, TrackIDType idType)
		{
			return (TrackEntry)trackIDHash[(sirenID * numTrackIDTypes) + (int)idType];
		}

		/// <summary>
		/// Hash lookup by TrackID; returns null if absent. It sees only tracks indexed by Add or
		/// ReIndexTrackIds.
		/// </summary>
		public TrackEntry findTrackID(int trackID)
		{
			return (TrackEntry)trackIDNumHash[trackID];
		}

		/// <summary>
		/// Case-insensitive through the lowercased key; a null or empty location returns null
		/// without a lookup.
		/// </summary>
		public TrackEntry findLocation(string location)
		{
			if (location != null && location.Length > 0)
				return (TrackEntry)trackLocationHash[location.ToLower()];
			else
				return null;
		}

		/// <summary>
		/// Takes the track out of each index and then out of the list. Keys are recomputed from the
		/// track's current field values, so if its SirenID, IDType, Location, TrackID or metadata
		/// changed after it was indexed, the old entries stay. Removing by key also drops an entry
		/// that points at a different track with the same key.
		/// </summary>
		public void Remove(TrackEntry track)
		{
			if (track.SirenID > 0)
			{
				trackIDHash.Remove((track.SirenID * numTrackIDTypes) + (int)track.IDType);
			}
			if ((track.Location != null) && (track.Location.Length > 0) )
			{
				trackLocationHash.Remove(track.Location.ToLower());
			}
			if (track.TrackID >= 0)
			{
				trackIDNumHash.Remove(track.TrackID);
			}
			if (track.TrackType == TrackType.Playlist || track.TrackType == TrackType.SharedPlaylist || track.TrackType == TrackType.PublishedPlaylistOwned)
			{
				if (track.DateAdded != null && track.DateAdded.Length > 0)
				{
					if  (track.TrackType == TrackType.SharedPlaylist || track.shared)
						trackMetaHash.Remove(new MetaDataLookup(track.Artist, track.Album, track.Name, track.Size, "00:00"));
					else
						trackMetaHash.Remove(new MetaDataLookup(track.Artist, track.Album, track.Name, track.Size, track.DateAdded));
				}
			}

			// remove all references from the list
			List.Remove(track);
		}

		/// <summary>
		/// Needs an exact match on all five parts. Entries for shared tracks carry "00:00" as their
		/// date, so this finds them only when "00:00" is passed.
		/// </summary>
		public TrackEntry findArtistAlbumTrackNameSizeDateAdded(string artist, string album, string trackName, int size, string dateAdded)
		{
			return (TrackEntry)trackMetaHash[new MetaDataLookup(artist, album, trackName, size, dateAdded)];
		}

		/// <summary>
		/// Looks up the "00:00" date that the indexing code stores for SharedPlaylist or shared
		/// tracks, so only those entries are found here.
		/// </summary>
		public TrackEntry findArtistAlbumTrackNameSize(string artist, string album, string trackName, int size)
		{
			return (TrackEntry)trackMetaHash[new MetaDataLookup(artist, album, trackName, size, "00:00")];
		}

		/// <summary>
		/// Scans every metadata key for an exact, case-sensitive match on artist and track name,
		/// ignoring album, size and date. A null argument matches nothing, because stored parts are
		/// never null.
		/// </summary>
		public TrackCollection.MetaDataLookup[] findKeys(string artist, string trackName)
		{
			ArrayList lookups = new ArrayList();
			foreach (TrackCollection.MetaDataLookup lookup in trackMetaHash.Keys)
			{
				if (lookup.Artist == artist && lookup.TrackName == trackName)
					lookups.Add(lookup);
			}
			return (TrackCollection.MetaDataLookup[])lookups.ToArray(typeof(TrackCollection.MetaDataLookup));
		}

		/// <summary>
		/// Linear scan that returns the TrackID of the first track with this PlayOrderIndex, or -1
		/// if none has it.
		/// </summary>
		public int findPlayOrderIndex(int playOrderIndex)
		{
			foreach (TrackEntry track in this.List)
			{
				if (track.PlayOrderIndex == playOrderIndex)
					return track.TrackID;
			}

			return -1;
		}

		/// <summary>
		/// Same scan as findPlayOrderIndex, but it returns the track itself or null.
		/// </summary>
		public TrackEntry getPlayOrderIndexTrack(int playOrderIndex)
		{
			foreach (TrackEntry track in this.List)
			{
				if (track.PlayOrderIndex == playOrderIndex)
					return track;
			}

			return null;
		}

		/// <summary>
		/// Comma-separated TrackID:SirenID pairs in list order. Tracks (12, 340) and (7, -1) give
		/// "12:340,7:-1", and an empty collection gives an empty string.
		/// </summary>
		public string WebPlaylistTrackString
		{
			get
			{
				StringBuilder sb = new StringBuilder(2048);
				string comma = "";
				foreach (IPlaystreamObject track in this.List)
				{
					sb.Append(comma + track.TrackID.ToString() + ":" + track.SirenID.ToString());
						comma = ",";
				}

				return sb.ToString();
			}
		}

		/// <summary>
		/// Read-only typed access. An index at or past Count returns null instead of throwing,
		/// while a negative index still throws from the underlying list.
		/// </summary>
		public TrackEntry this[int index]
		{
			get
			{
				if (index < List.Count)
					return (TrackEntry)List[index];

				return null;
			}
		}

		/// <summary>
		/// An estimate only: three minutes per track regardless of track lengths, so 5 tracks give
		/// 15 minutes.
		/// </summary>
		public TimeSpan PlayLength
		{
			get
			{
				return new TimeSpan(0, List.Count * 3, 0);
			}
		}

		/// <summary>
		/// Serializes the collection with XmlSerializer into memory, then parses the resulting text
		/// back into an XmlDocument.
		/// </summary>
		public XmlDocument ConvertToXml()
		{
			MemoryStream stream = new MemoryStream();
			StreamWriter writer = null;

			try
			{
				writer = new StreamWriter(stream);
				XmlSerializer serializer = new XmlSerializer(this.GetType());
				serializer.Serialize(writer, this);
			}
			finally
			{
				// Closing flushes the writer's buffer into the stream. ToArray still works on a
				// closed MemoryStream, so the bytes are read afterwards.
				if (writer != null)
					writer.Close();
			}

			XmlDocument doc = new XmlDocument();
			// The bytes are decoded as UTF-8, the default encoding of a StreamWriter created
			// without one.
			doc.LoadXml(Encoding.UTF8.GetString(stream.ToArray()));
			return doc;
		}

		/// <summary>
		/// Builds a TrackCollection root in the default namespace urn:Serenade, then adds one
		/// TrackEntry element per track with its IDs, names and timing. Returns null if the root
		/// cannot be loaded.
		/// </summary>
		public XmlDocument ConvertToGetSirenIDXml()
		{
			XmlDocument doc = new XmlDocument();
			NameTable nameTable = new NameTable();
			XmlNamespaceManager nsManager = new XmlNamespaceManager(nameTable);
			nsManager.AddNamespace(string.Empty, "urn:Serenade");
			XmlParserContext context = new XmlParserContext(null, nsManager, null, XmlSpace.None);
			XmlTextReader reader = new XmlTextReader("<?xml version=\"1.0\" encoding=\"utf-8\"?><TrackCollection/>", XmlNodeType.Element, context);

			try
			{
				doc.Load(reader);
			}
			catch (Exception)
			{
				return null;
			}

			XmlNode trackNode;
			XmlNode valueNode;
			foreach (TrackEntry track in this.List)
			{
				// Child elements are created with an empty namespace URI, so they do not inherit
				// the root's urn:Serenade namespace.
				trackNode = doc.CreateNode(XmlNodeType.Element, "TrackEntry", "");

				valueNode = doc.CreateNode(XmlNodeType.Element, "TrackId", "");
				valueNode.InnerText = track.TrackID.ToString();
				trackNode.AppendChild(valueNode);

				valueNode = doc.CreateNode(XmlNodeType.Element, "Artist", "");
				valueNode.InnerText = track.Artist;
				trackNode.AppendChild(valueNode);

				valueNode = doc.CreateNode(XmlNodeType.Element, "Album", "");
				valueNode.InnerText = track.Album;
				trackNode.AppendChild(valueNode);

				valueNode = doc.CreateNode(XmlNodeType.Element, "Song", "");
				valueNode.InnerText = track.Name;
				trackNode.AppendChild(valueNode);

				if (track.VerifiedArtist != null)
				{
					valueNode = doc.CreateNode(XmlNodeType.Element, "VerifiedArtist", "");
					valueNode.InnerText = track.VerifiedArtist;
					trackNode.AppendChild(valueNode);
				}

				if (track.VerifiedName != null)
				{
					valueNode = doc.CreateNode(XmlNodeType.Element, "VerifiedName", "");
					valueNode.InnerText = track.VerifiedName;
					trackNode.AppendChild(valueNode);
				}

				// track length is sent in seconds
				valueNode = doc.CreateNode(XmlNodeType.Element, "TrackLength", "");
				// Integer division truncates, so a TotalTime of 215900 is written as "215".
				valueNode.InnerText = (track.TotalTime / 1000).ToString();
				trackNode.AppendChild(valueNode);

				valueNode = doc.CreateNode(XmlNodeType.Element, "TrackIndex", "");
				valueNode.InnerText = track.TrackIndex.ToString();
				trackNode.AppendChild(valueNode);

				doc.DocumentElement.AppendChild(trackNode);
			}

			return doc;
		}

		/// <summary>
		/// Reads a track count and then that many TrackEntry records, the layout Save writes. Only
		/// an EndOfStreamException on the count is caught, and it yields an empty collection.
		/// Tracks go straight into the list, bypassing Add, so the four ReIndex calls afterwards
		/// build every index in one pass.
		/// </summary>
		public static TrackCollection Load(NullTypeBinaryReader br)
		{
			TrackCollection tracks = new TrackCollection();
			int trackCount = 0;

			try
			{
				trackCount = br.ReadInt32();
			}
			catch (EndOfStreamException)
			{
				return tracks;
			}

			for (int i = 0; i < trackCount; i++)
			{
				tracks.List.Add(TrackEntry.Load(br));
			}

			tracks.ReIndexSirenIds();
			tracks.ReIndexLocations();
			tracks.ReIndexTrackIds();
			tracks.ReIndexTrackMeta();

			return tracks;
		}

		/// <summary>
		/// Writes the count first and then each track in list order; Load depends on this exact
		/// layout.
		/// </summary>
		public void Save(NullTypeBinaryWriter bw)
		{
			bw.Write(List.Count);
			for (int i = 0; i < List.Count; i++)
			{
				TrackEntry track = (TrackEntry)List[i];
				track.Save(bw);
			}
		}

		/// <summary>
		/// Binary deserialization skips field initializers and leaves NonSerialized fields at their
		/// defaults, so numTrackIDTypes would be 0 and the indexes null. numTrackIDTypes is
		/// recomputed first because ReIndexSirenIds builds its keys from it; then all four indexes
		/// are rebuilt. CollectionID comes back as 0, not -1.
		/// </summary>
		public void OnDeserialization(object sender)
		{
			numTrackIDTypes = Enum.GetNames(typeof(TrackIDType)).Length;

			ReIndexSirenIds();
			ReIndexLocations();
			ReIndexTrackIds();
			ReIndexTrackMeta();
		}

		/// <summary>
		/// Several names are aliases for one value; for example, Img, ADVERT and WebLink are all
		/// Generic.
		/// </summary>
		public enum AdvertType { None = 0, Generic = 1, Song = 2, Ticket = 3, Sponsor = 4, FreeSong = 5, Img = Generic, RandomAdvert = 6, DocPublished = 7, DiaryEvent = 8,
			NONE_SELECTED = None, ADVERT = Generic, WebLink = Generic, FREETRACK = FreeSong, WebLinkForFreeSong = FreeSong};
		/// <summary>
		/// ARTIST has Tagged's value, so AttribCount and the attribute sort treat it as Tagged.
		/// </summary>
		public enum AttributesType { Tagged = 0, Collaborative = 1, Backstop = 2, ARTIST = Tagged}
		public enum DownloadState { NotDownloaded = 0, InProgress = 1, Finished = 2}
		public enum RatingTypes { RATING_PERSONAL = 0, RATING_TRUSTED = 1, RATING_PUBLIC = 2}
		/// <summary>
		/// Many names alias VBTrack (0). numTrackIDTypes counts all 12 names, aliases included,
		/// which keeps the SirenID key multiplier above the largest value, 4, so two ID types of
		/// one SirenID never collide.
		/// </summary>
		public enum TrackIDType { VBTrack = 0, Unidentified = 1, Siren = VBTrack, Track = VBTrack, DatabaseRef = VBTrack, Vbid = VBTrack, sirenID = VBTrack, Standard = VBTrack, SERENADE = VBTrack, Play = 2, Normal = 3, Streaming = 4 };
		/// <summary>
		/// Aliases share values, so a check against Playlist, SharedPlaylist or
		/// PublishedPlaylistOwned in the indexing code also matches NORMAL, PublishedPlaylist and
		/// PUBLISHED_LIBRARY.
		/// </summary>
		public enum TrackType { None = 0, Owned = 1, SharedOwned = 2, World = 3, Playlist = 4, SharedPlaylist = 5, PlaceHolderOwned = 6, PlaceHolderWorld = 7, PlaceHolderPlaylist = 8, FullFlavorAnimation = 9, EndOfPlaylist = 10, PublishedPlaylistOwned = 11, PublishedPlaylistWorld = 12,
			// the names the controls (NorvoRa.SerenadeControl) and the forms (NorvoRa.Serenade) use: the same kinds under other names, then kinds of their own
			Empty = None, EMPTY = None, Default = None, Recommendation = Owned, Shared = SharedOwned, SharedRecommendation = SharedOwned, LockedRecommendation = World,
			Dummy = PlaceHolderOwned, LockedDummy = PlaceHolderWorld, undefined = EndOfPlaylist, PLAYLIST_END = EndOfPlaylist, PublishedPlaylist = PublishedPlaylistOwned, PublishedPlaylistOnly = PublishedPlaylistWorld,
			NORMAL = Playlist, PUBLISHED_LIBRARY = PublishedPlaylistOwned, PUBLISHED_CATALOG = PublishedPlaylistWorld, FullFlavorizer = FullFlavorAnimation,
			/// <summary>
			/// PlaceHolderFullFlav and PlaceHolderAdvert alias the Owned and World placeholders, so
			/// AvailableTracks excludes them; PlaceHolder aliases PlaceHolderPlaylist, which it
			/// does not exclude.
			/// </summary>
			PlaceHolder = PlaceHolderPlaylist, PlaceHolderFullFlav = PlaceHolderOwned, PlaceHolderAdvert = PlaceHolderWorld,
			Advert = 13, ShopAdvert = 14, DocPublished = 15, DocPublishedAdvert = 16, DocPublishedPlaylist = 17, Song = 18, ScheduleVenue = 19, Profile = 20, ERROR = 21,
			// a song the local recommender picked, before it takes a place in the playstream
			Local = 22,
			Clip = 23, SerenitySignOff = 24, AutomaticDJMessage = 25, GapMessage = 26, MediaPlayerError = 27, GroupMessageForUserPlaylist = 28, SEEDED = 29, INTRO_OUTRO = 30,
			Video = 31, BonusCD = 32, BonusBlended = 33, SubLicensedCD = 34 }
		/// <summary>
		/// SirenID index, keyed by SirenID * numTrackIDTypes + IDType.
		/// </summary>
		[NonSerialized]
		Hashtable trackIDHash;
		/// <summary>
		/// Location index, keyed by the lowercased Location.
		/// </summary>
		[NonSerialized]
		Hashtable trackLocationHash;
		/// <summary>
		/// TrackID index.
		/// </summary>
		[NonSerialized]
		Hashtable trackIDNumHash;

		/// <summary>
		/// Metadata index, keyed by MetaDataLookup and holding playlist-type tracks only.
		/// </summary>
		[NonSerialized]
		Hashtable trackMetaHash;

		/// <summary>
		/// -1 for new collections; Copy passes it on.
		/// </summary>
		[NonSerialized]
		int _collectionID = -1;

		/// <summary>
		/// Multiplier in the SirenID key. It must be set before any SirenID key is built, which is
		/// why OnDeserialization recomputes it first.
		/// </summary>
		[NonSerialized]
		int numTrackIDTypes = Enum.GetNames(typeof(TrackIDType)).Length;

		[NonSerialized]
		int gotMoreRecs = 0;
		[NonSerialized]
		int receivedMoreRecs = 0;
		[NonSerialized]
		private bool existing = false;
		[NonSerialized]
		private bool forcedFullFlavor = false;

		public const string AMAZONS3_BUCKET_PREFIX = "AS3:";

		/// <summary>
		/// Shuffles, then spreads same-artist tracks by ArtistID at distances 5, 4, 3 and 2. It
		/// stops after the first pass that leaves fewer than 5 tracks or leaves the last two tracks
		/// with different ArtistIDs. If no pass stops the loop, i ends at 1 and the collection is
		/// shuffled again, dropping the spread. The spread method's return value is not consulted.
		/// </summary>
		public void Resequence(bool dropRecs)
		{
			//sort randomly then do a few passes with decreasing constraints
			reSequenceRecommendationsRandomize();
			int i = 5;
			for(; i > 1; i--)
			{
				reSequenceRecommendationsSpreadArtistAlbumCombosByLocation(i, true);

				// in case this Trackcollection caught the very end of a Flavor Animation, we need to adjust the new sequence so that artist collisions don't happen
				if (this.Count < 5 || this[this.Count - 1].ArtistID != this[this.Count - 2].ArtistID)
					break;
			}
			
			if (i < 2) 	//failed
				reSequenceRecommendationsRandomize();
		}

		/// <summary>
		/// Tries spreading at decreasing distances, starting at Count - 1 capped at 40 and stepping
		/// down by 10 while above 10, then by 1. It shuffles before each retry and stops at the
		/// first success. With 60 tracks the distances are 40, 30, 20, 10, 9 and so on down to 2,
		/// and a final failure leaves the list freshly shuffled. With 41 tracks or fewer, the first
		/// distance is Count - 1, which the spread method accepts at once without moving anything.
		/// </summary>
		public void ResequenceForMakePlaylist(bool useArtistID)
		{
			int initialDistance = this.Count - 1;
			if (initialDistance > 40)
				initialDistance = 40;

			for(int i = initialDistance; i > 1; )
			{
				if (reSequenceRecommendationsSpreadArtistAlbumCombosByLocation(i, useArtistID))
					break;

				if (i > 10)
					i -= 10;
				else
					i--;
				reSequenceRecommendationsRandomize();
			}
		}

		#region reSequence methods
		/// <summary>
		/// Gives each track a random SortPosition from 1 to Int32.MaxValue - 1 and sorts by it. The
		/// generator is seeded with the current millisecond, so calls in the same millisecond on
		/// equal-length collections draw the same positions.
		/// </summary>
		public void reSequenceRecommendationsRandomize()
		{
			// randomize sorting
			Random random = new Random(DateTime.Now.Millisecond);
			int i;

			for(i = 0; i < this.Count; i++)
			{
				this[i].SortPosition = random.Next(1, Int32.MaxValue);
			}
			this.SortByPosition();

		}

		/// <summary>
		/// Walks backwards so RemoveAt does not shift tracks not yet visited. It removes
		/// SharedOwned and SharedPlaylist tracks from every index they can be in. The metadata key
		/// uses "00:00" to match how SharedPlaylist tracks are indexed, and SharedOwned tracks
		/// never enter that index.
		/// </summary>
		public void RemoveSharedTracks()
		{
			for(int i = this.Count - 1; i >= 0 && i < this.Count; i--)
			{
				if (this[i].TrackType == TrackType.SharedOwned || this[i].TrackType == TrackType.SharedPlaylist)
				{
					if ((this[i].Location != null) && (this[i].Location.Length > 0))
						trackLocationHash.Remove(this[i].Location.ToLower());
					if (this[i].TrackID >= 0)
						trackIDNumHash.Remove(this[i].TrackID);
					if (this[i].TrackType == TrackType.SharedPlaylist && this[i].DateAdded != null && this[i].DateAdded.Length > 0)
						trackMetaHash.Remove(new MetaDataLookup(this[i].Artist, this[i].Album, this[i].Name, this[i].Size, "00:00"));
					if (this[i].SirenID > 0)
					{
						trackIDHash.Remove((this[i].SirenID * numTrackIDTypes) + (int)this[i].IDType);
					}
					this.RemoveAt(i);
				}
			}
		}

		/// <summary>
		/// Walks backwards, removing every track whose Enabled is false. Only the SirenID index is
		/// updated, so TrackID, location and metadata lookups can still return a removed track
		/// until the matching ReIndex method runs.
		/// </summary>
		public void RemoveDisabledTracks()
		{
			for(int i = this.Count - 1; i >= 0 && i < this.Count; i--)
			{
				if (this[i].Enabled == false)
				{
					if (this[i].SirenID > 0)
					{
						trackIDHash.Remove((this[i].SirenID * numTrackIDTypes) + (int)this[i].IDType);
					}
					this.RemoveAt(i);
				}
			}
		}

		/// <summary>
		/// Removes at most one track: the first with the same positive SirenID, or, for an entry
		/// whose SirenID is -1, the first with the same TrackID. Only the SirenID index is updated.
		/// </summary>
		public void RemoveDuplicate(TrackEntry track)
		{
			for(int i = 0; i < this.Count; i++)
			{
				if ((this[i].SirenID > 0 && this[i].SirenID == track.SirenID) || (this[i].SirenID == -1 && this[i].TrackID == track.TrackID))
				{
					if (this[i].SirenID > 0)
					{
						trackIDHash.Remove((this[i].SirenID * numTrackIDTypes) + (int)this[i].IDType);
					}
					this.RemoveAt(i);
					break;
				}
			}
		}

		/// <summary>
		/// One call removes only the first track with RatingType 0 and Rating 0, then stops. Only
		/// the SirenID index is updated.
		/// </summary>
		public void RemoveZeroRatingTracks()
		{
			for(int i = 0; i < this.Count; i++)
			{
				if (this[i].RatingType == 0 && this[i].Rating == 0.0F)
				{
					if (this[i].SirenID > 0)
					{
						trackIDHash.Remove((this[i].SirenID * numTrackIDTypes) + (int)this[i].IDType);
					}
					this.RemoveAt(i);
					break;
				}
			}
		}

		/// <summary>
		/// Shuffles only within consecutive bands of Count / 5 positions: each track gets its
		/// band's start plus a random offset below the band size, and the list is then sorted by
		/// that value. With 10 tracks the bands are 2 wide, so tracks 0-1 get 0 or 1, tracks 2-3
		/// get 2 or 3, and so on. With fewer than 5 tracks the band size is 0, every position is 0,
		/// and the order is left to the sort.
		/// </summary>
		public void reSequenceRecommendationsJiggleWithinRelevancySets()
		{
			// jiggle sorting
			Random random = new Random(DateTime.Now.Millisecond);
			int batchSize = this.Count / 5;
			int topIndex = batchSize;
			int i;
			TrackEntry track;

			for(i = 0; i < this.Count; i++)
			{
				track = (TrackEntry)List[i];
				if (i >= topIndex)
					topIndex += batchSize;
				track.SortPosition = topIndex - batchSize + random.Next(0, batchSize);
			}
			this.SortByPosition();

		}

		/// <summary>
		/// Sorts by attribute type (Tagged, Collaborative, then Backstop), with higher relevancy
		/// first inside each type. It then jiggles each section in bands of a fifth of its size,
		/// offset by the section's start so the sections keep their order. Section bounds come from
		/// AttribCount, which assumes every track has one of these three types.
		/// </summary>
		public void reSequenceRecommendationsJiggleWithinAttributeTypes()
		{
			// jiggle sorting
			Random random = new Random(DateTime.Now.Millisecond);
			
			this.SortByAttributesTypeAndRelevancy();

			// Tagged section
			int taggedCount = this.AttribCount(AttributesType.Tagged);
			int batchSize = taggedCount / 5;
			int topIndex = batchSize;
			int i;
			TrackEntry track;

			for(i = 0; i < taggedCount; i++)
			{
				track = (TrackEntry)List[i];
				if (i >= topIndex)
					topIndex += batchSize;
				track.SortPosition = topIndex - batchSize + random.Next(0, batchSize);
			}

			// Collaborative section
			int collaborativeCount = this.AttribCount(AttributesType.Collaborative);
			batchSize = collaborativeCount / 5;
			topIndex = taggedCount + batchSize;
			TrackEntry track2;

			for(i = taggedCount; i < (taggedCount + collaborativeCount); i++)
			{
				track2 = (TrackEntry)List[i];
				if (i >= topIndex)
					topIndex += batchSize;
				track2.SortPosition = topIndex - batchSize + random.Next(0, batchSize);
			}

			// Backstop section
			int backstopCount = this.AttribCount(AttributesType.Backstop);
			batchSize = backstopCount / 5;
			topIndex = taggedCount + collaborativeCount + batchSize;
			TrackEntry track3;

			for(i = taggedCount + collaborativeCount; i < (taggedCount + collaborativeCount + backstopCount); i++)
			{
				track3 = (TrackEntry)List[i];
				if (i >= topIndex)
					topIndex += batchSize;
				track3.SortPosition = topIndex - batchSize + random.Next(0, batchSize);
			}
			
			this.SortByPosition();
		}

		// rearrange tracks to prevent first artist (the one with most entries) from having less than an
		// even distribution over the number of artists represented by tracks in the collection

		// don't call this if we aren't Flavor animations
		public void reSequenceSpreadArtists()
		{
			// Shuffles, then repeatedly finds the artist (positive ArtistID) with the most tracks
			// and deletes that artist's tracks from the end. It stops when that artist holds no
			// more than Count / 3 of the collection, or Count / 2 with two artists, or Count with
			// one, and repeats until the same artist is largest on two passes in a row. RemoveAt
			// leaves the hash indexes untouched. That artist's tracks are then spaced jump apart
			// from the end, and when jump exceeds 2, adjacent pairs of another artist are broken
			// up.
			Hashtable counted = new Hashtable();
			int artistCount;
			int largestArtistCount = 0;
			int largestArtistID = 0;
			int lastLargestArtistID = -1;
			int bestCaseNumberOfArtists = 3;

			if (this.Count > 0)
			{
				reSequenceRecommendationsRandomize();
				while (largestArtistID != lastLargestArtistID)
				{
					// find the artist with the largest number of tracks represented
					// go through the collection and save count of number of artists	
					counted.Clear();
					// Tracks with ArtistID 0 or less are not counted here but still count towards
					// Count in the limit below.
					for(int i = 0; i < this.Count; i++)
					{
						if (this[i].ArtistID > 0)
						{
							if (!counted.ContainsKey(this[i].ArtistID))
							{
								artistCount = 1;
								counted.Add(this[i].ArtistID, artistCount);
							}
							else
							{
								artistCount = (int)counted[this[i].ArtistID];
								artistCount++;
								counted.Remove(this[i].ArtistID);
								counted.Add(this[i].ArtistID, artistCount);
							}
						}
					}
					// With no positive ArtistIDs there is nothing to spread, and returning here
					// also keeps largestArtistCount from being 0 in the division further down.
					if (counted.Count == 0)
						return;
					largestArtistCount = 0;
					// remember the artist found on the previous pass
					if (largestArtistID > 0)
						lastLargestArtistID = largestArtistID;

					largestArtistID = 0;

					// go through dictionary and find artist with most tracks in collection
					foreach(DictionaryEntry entry in counted)
					{
						if ((int)entry.Value > largestArtistCount)
						{
							largestArtistCount = (int)entry.Value;
							largestArtistID = (int)entry.Key;
						}
					}

					// determine best case number of tracks by artist (3 for lots of artists, 2 for 2 artists, 1 for 1 artist)							
					bestCaseNumberOfArtists = 3;	
							
					if (counted.Count == 2)
						bestCaseNumberOfArtists = 2;
					else if (counted.Count == 1)
						bestCaseNumberOfArtists = 1;

					// if the most frequent artist has more songs than the best case number
					if (largestArtistCount > this.Count/bestCaseNumberOfArtists)
					{
						//   remove tracks by most frequent until we're there	
						while (largestArtistCount > this.Count/bestCaseNumberOfArtists)
						{
							for (int i = this.Count - 1; i >= 0; i--)
							{
								if (this[i].ArtistID == largestArtistID)
								{
									this.RemoveAt(i);
									largestArtistCount--;
									break;
								}
							}
						}
					}
				}

				// get number of sort positions per artist songs = trackCount / currentCount	
				int jump = this.Count / largestArtistCount;
				int endIndex = this.Count - 1;
				
				if (jump != 1)  // a jump of 1 means we don't need to try to spread the artists
				{
					for (int i = this.Count - 1; i >= 0; i--)
					{
						if (this[i].ArtistID == largestArtistID && i != endIndex)
						{
							// InsertAt adds a second reference at endIndex before the original is
							// removed. If the original sat after endIndex, the insertion has
							// pushed it to i + 1.
							InsertAt(this[i], endIndex);
							if (i < endIndex)
							{
								this.RemoveAt(i);
							}
							else
							{
								this.RemoveAt(i + 1);
							}

							// Stops once the next target would be 0 or below.
							endIndex -= jump;
							if (endIndex <= 0)
								break;
						}
					}
				}

				// now we want to fill in all the places that the top artist didn't take
				if (jump > 2)
				{
					// For each track not by the top artist that is followed by one of the same
					// artist, j finds the first later track, past i + 1, whose artist is neither;
					// the two insert and two remove calls then swap positions i + 1 and i + 1 + j.
					// Artists [B, B, A, C, D] at i = 0 give j = 2 and become [B, C, A, B, D]. The
					// search gives up for this i when the candidate would be the last track or
					// beyond.
					int j;
					for(int i = 0; i < this.Count - 1; i++)
					{
						if (this[i].ArtistID != largestArtistID)
						{
							while (this[i].ArtistID == this[i + 1].ArtistID)
							{
								for (j = 1; i + 1 + j < this.Count &&
									(this[i + 1 + j].ArtistID == largestArtistID ||
									this[i + 1 + j].ArtistID == this[i].ArtistID); j++)
								{
								}
								// if we get here with an end, just give up trying to space them evenly
								if (i + 1 + j >= this.Count - 1)
									break;
								InsertAt(this[i + 1], i + 1 + j);
								this.RemoveAt(i + 1);
								this.InsertAt(this[i + 1 + j], i + 1);
								this.RemoveAt(i + 1 + j + 1);
							} 
						}

					}
				}
			}
	 }
		#endregion 

		/// <summary>
		/// Counts tracks with UsedInDisplay set.
		/// </summary>
		public int UsedTracks
		{
			get
			{
				int tracks = 0;
					
				foreach(TrackEntry track in this.List)
				{
					if (track.UsedInDisplay)
						tracks++;
				}

				return tracks;
			}
		}

		/// <summary>
		/// Counts tracks not UsedInDisplay, excluding PlaceHolderOwned and PlaceHolderWorld tracks.
		/// </summary>
		public int AvailableTracks
		{
			get
			{
				int tracks = 0;
					
				foreach(TrackEntry track in this.List)
				{
					if (track.UsedInDisplay == false && track.TrackType != TrackType.PlaceHolderOwned && track.TrackType != TrackType.PlaceHolderWorld)
						tracks++;
				}

				return tracks;
			}
		}

		/// <summary>
		/// Linear count of tracks with this AttributesType; JiggleWithinAttributeTypes uses it for
		/// its section bounds.
		/// </summary>
		public int AttribCount(AttributesType attribType)
		{
			int attribCount = 0;
			for(int i = 0; i < this.Count; i++)
			{
				if (((TrackEntry)this.List[i]).AttributesType == attribType)
				{
					attribCount++;
				}
			}
			return attribCount;
		}

		#region sorting methods
		public void SortByAttributesTypeAndRelevancy()
		{
			SrByAttributesTypeAndRelevancy arc = new SrByAttributesTypeAndRelevancy();
			Sort(arc);
		}

		public void SortByPosition()
		{
			SrByPosition srp = new SrByPosition();
			Sort(srp);
		}

		/// <summary>
		/// When asc is true, SrByNameDsc is used, which orders names A to Z by string.CompareTo;
		/// when asc is false, SrByNameAsc orders them Z to A.
		/// </summary>
		public void SortByName(bool asc)
		{
			if (asc)
			{
				SrByNameDsc srd = new SrByNameDsc();
				Sort(srd);
			}
			else
			{
				SrByNameAsc sra = new SrByNameAsc();
				Sort(sra);
			}
		}

		/// <summary>
		/// When asc is true, artists are sorted A to Z; when false, the reversed comparer is used.
		/// </summary>
		public void SortByArtist(bool asc)
		{
			if (asc)
			{
				SrByArtist sa = new SrByArtist();
				Sort(sa);
			}
			else
			{
				SrByArtistRev sa = new SrByArtistRev();
				Sort(sa);
			}
		}

		public void SortByAlbum(bool asc)
		{
			if (asc)
			{
				SrByAlbum sa = new SrByAlbum();
				Sort(sa);
			}
			else
			{
				SrByAlbumRev sa = new SrByAlbumRev();
				Sort(sa);
			}
		}

		public void SortByPlayedDate()
		{
			SrByPlayedDate srp = new SrByPlayedDate();
			Sort(srp);
		}
		/// <summary>
		/// DateAdded is parsed on every comparison, so a value DateTime.Parse cannot read makes the
		/// sort throw.
		/// </summary>
		public void SortByDateAdded()
		{
			SrByDateAdded srda = new SrByDateAdded();
			Sort(srda);
		}
		public void SortByTrackID()
		{
			SrByTrackID srtid = new SrByTrackID();
			Sort(srtid);
		}
		/// <summary>
		/// findPersistentID, findNextPersistentIDIndex, Add(track, true) and
		/// RemoveDuplicateTracksByPersistentID all rely on this PersistentID order as
		/// string.CompareTo sees it.
		/// </summary>
		public void SortByPersistentID()
		{
			SrByPersistentID srpid = new SrByPersistentID();
			Sort(srpid);
		}
		public void SortBySirenID()
		{
			SrBySirenID srsid = new SrBySirenID();
			Sort(srsid);
		}
		public void SortByRelevancy()
		{
			SrByRelevancy srrel = new SrByRelevancy();
			Sort(srrel);
		}

		public void SortByRatingAndRelevancy()
		{
			SrByRatingAndRelevancy srratingrel = new SrByRatingAndRelevancy();
			Sort(srratingrel);
		}

		/// <summary>
		/// Assumes the list is sorted by PersistentID, so duplicates are adjacent. Walking
		/// backwards, it removes the later of each equal pair and keeps the first. Only the SirenID
		/// index is updated.
		/// </summary>
		public void RemoveDuplicateTracksByPersistentID()
		{
			for(int i = this.List.Count - 1; i > 0; i--)
			{
				if (((TrackEntry)List[i]).PersistentID == ((TrackEntry)List[i - 1]).PersistentID)
				{
					if (this[i].SirenID > 0)
					{
						trackIDHash.Remove((this[i].SirenID * numTrackIDTypes) + (int)this[i].IDType);
					}
					this.List.RemoveAt(i);
				}
			}
		}

		public void SortByPlayCount()
		{
			SrByPlayCount srplaycount = new SrByPlayCount();
			Sort(srplaycount);
		}

		/// <summary>
		/// Sorts the inner ArrayList directly. The sort is not stable, so tracks with equal keys
		/// may change order. The indexes need no update because they map keys to tracks, not
		/// positions.
		/// </summary>
		public void Sort(IComparer compareFnc)
		{
			InnerList.Sort(compareFnc);
		}


		/// <summary>
		/// Compares obj2 with obj1, the reverse of SrByArtist, so artists sort Z to A.
		/// </summary>
		private class SrByArtistRev : IComparer
		{
			public int Compare( Object obj1, Object obj2 )
			{
				return ((TrackEntry)obj2).Artist.CompareTo(((TrackEntry)obj1).Artist);
			}
		}

		// artist
		private class SrByArtist : IComparer
		{
			public int Compare( Object obj1, Object obj2 )
			{
				return ((TrackEntry)obj1).Artist.CompareTo(((TrackEntry)obj2).Artist);
			}
		}

		// album
		private class SrByAlbumRev : IComparer
		{
			public int Compare( Object obj1, Object obj2 )
			{
				return ((TrackEntry)obj2).Album.CompareTo(((TrackEntry)obj1).Album);
			}
		}

		private class SrByAlbum : IComparer
		{
			public int Compare( Object obj1, Object obj2 )
			{
				return ((TrackEntry)obj1).Album.CompareTo(((TrackEntry)obj2).Album);
			}
		}

		private class SrByNameDsc : IComparer
		{
			public int Compare( Object obj1, Object obj2 )
			{
				return ((TrackEntry)obj1).Name.CompareTo(((TrackEntry)obj2).Name);
			}
		}

		private class SrByNameAsc : IComparer
		{
			public int Compare( Object obj1, Object obj2 )
			{
				return ((TrackEntry)obj2).Name.CompareTo(((TrackEntry)obj1).Name);
			}
		}

		/// <summary>
		/// Ascending SortPosition; the randomize and jiggle methods sort with it after assigning
		/// positions.
		/// </summary>
		private class SrByPosition : IComparer
		{
			public int Compare( Object obj1, Object obj2 )
			{
				return ((TrackEntry)obj1).SortPosition.CompareTo(((TrackEntry)obj2).SortPosition);
			}
		}

        /// <summary>
        /// Earliest PlayedDate first.
        /// </summary>
        private class SrByPlayedDate : IComparer
        {
            public int Compare( Object obj1, Object obj2 )
            {
                return ((TrackEntry)obj1).PlayedDate.CompareTo(((TrackEntry)obj2).PlayedDate);
            }
        }

		// add DateAdded to sort by added date 
		private class SrByDateAdded : IComparer
		{
			public int Compare( Object obj1, Object obj2 )
            {
                return DateTime.Parse(((TrackEntry)obj1).DateAdded).CompareTo(DateTime.Parse(((TrackEntry)obj2).DateAdded));
            }
		}

		private class SrByTrackID : IComparer
		{
			public int Compare( Object obj1, Object obj2 )
			{
				return ((TrackEntry)obj1).TrackID.CompareTo(((TrackEntry)obj2).TrackID);
			}
		}

		private class SrByPersistentID : IComparer
		{
			public int Compare( Object obj1, Object obj2 )
			{
				return ((TrackEntry)obj1).PersistentID.CompareTo(((TrackEntry)obj2).PersistentID);
			}
		}

		private class SrBySirenID : IComparer
		{
			public int Compare( Object obj1, Object obj2 )
			{
				return ((TrackEntry)obj1).SirenID.CompareTo(((TrackEntry)obj2).SirenID);
			}
		}

		/// <summary>
		/// Highest relevancy first.
		/// </summary>
		private class SrByRelevancy : IComparer
		{
			public int Compare( Object obj1, Object obj2 )
			{
				return ((TrackEntry)obj2).Relevancy.CompareTo(((TrackEntry)obj1).Relevancy);
			}
		}

		/// <summary>
		/// Higher rating first, with higher relevancy breaking ties.
		/// </summary>
		private class SrByRatingAndRelevancy : IComparer
		{
			public int Compare( Object obj1, Object obj2 )
			{
				int rv = ((TrackEntry)obj2).Rating.CompareTo(((TrackEntry)obj1).Rating);
				if (rv != 0)
					return rv;
				return ((TrackEntry)obj2).Relevancy.CompareTo(((TrackEntry)obj1).Relevancy);
			}
		}

		/// <summary>
		/// Attribute type ascending by value, then higher relevancy first.
		/// </summary>
		private class SrByAttributesTypeAndRelevancy : IComparer
		{
			public int Compare( Object obj1, Object obj2 )
			{
				int primary = ((int)((TrackEntry)obj1).AttributesType).CompareTo((int)((TrackEntry)obj2).AttributesType);
				if (primary != 0)
					return primary;

				return ((TrackEntry)obj2).Relevancy.CompareTo(((TrackEntry)obj1).Relevancy);
			}
		}

		/// <summary>
		/// Most played first.
		/// </summary>
		private class SrByPlayCount : IComparer
		{
			public int Compare( Object obj1, Object obj2 )
			{
				return ((TrackEntry)obj2).PlayedCount.CompareTo(((TrackEntry)obj1).PlayedCount);
			}
		}
		#endregion

		/// <summary>
		/// Walks the list, and wherever a track within the given distance after track i has the
		/// same artist (by ArtistID or by name), it looks for a later slot whose neighbourhood is
		/// free of that artist and swaps track i into it. Returns true at once when the distance is
		/// at least Count - 1, and false if any conflict found no slot. A failure does not stop the
		/// walk.
		/// </summary>
		public bool reSequenceRecommendationsSpreadArtistAlbumCombosByLocation(int distanceBetweenLikeArtistAlbumCombos, bool useArtistID)
		{
			int listCount;
			int i = 0;
			int artistID = 0;
			string artistName = "";
			int j;
			bool top = true;
			bool placed;
			bool success = true;

			while(top)
			{
				top = false;
				listCount = this.Count - 1;
				if(distanceBetweenLikeArtistAlbumCombos >= listCount)
					break;

				while (i < listCount)
				{
					if (useArtistID)
						artistID = ((TrackEntry)List[i]).ArtistID;
					else
						artistName = ((TrackEntry)List[i]).Artist;
					// j stops before listCount, so the last track is never compared as a
					// neighbour.
					for(j = 1; j <= distanceBetweenLikeArtistAlbumCombos && i + j < listCount; j++)
					{
						if ((useArtistID && artistID == ((TrackEntry)List[i + j]).ArtistID) ||
							(!useArtistID && artistName == ((TrackEntry)List[i + j]).Artist)
							)
						{
							// we need to move up to the next artist or next artist/album combo
							int indexToMove = i + j;
							// The first candidate slot is distance - 1 past the conflicting track;
							// with distance 3 and a conflict at index 5, the search starts at 7.
							int numToMoveUp = indexToMove + distanceBetweenLikeArtistAlbumCombos - 1;
							placed = false;
							for(; numToMoveUp <= listCount; numToMoveUp++)
							{
								// Tracks i and i + j share an artist, so testing i + j's artist at
								// the candidate slot is the same as testing track i, which is the
								// track that gets moved.
								if (this.checkIfItemIsUsable( indexToMove, numToMoveUp, distanceBetweenLikeArtistAlbumCombos, useArtistID)) 
								{
                                    this.moveItem(i, numToMoveUp);
									placed = true;
									break;
								}
							}
							if (placed)
							{
								top = true;
								// continue resumes the j loop for the same i, and top makes the
								// outer loop run again with the count re-read.
								continue;
							}
							// failed here; no valid place to put it
                            success = false;  // cannot fully jiggle the collection
							break;
						}
					}
					i++;
				}
			}
			return success;
		}

		/// <summary>
		/// True when no track in the window from currIndex - artistSpacing + 2 to currIndex +
		/// artistSpacing - 2, capped at the list end, has the moving track's artist. With spacing 3
		/// and currIndex 10, it checks indexes 9, 10 and 11.
		/// </summary>
		private bool checkIfItemIsUsable(int indexToMove, int currIndex, int artistSpacing, bool useArtistID)
		{
			string _artist = "";
			int _artistID = -1;
			if (useArtistID)
				_artistID = ((TrackEntry)List[indexToMove]).ArtistID;
			else
				_artist = ((TrackEntry)List[indexToMove]).Artist;

			for(int i = currIndex - artistSpacing + 2; i < currIndex + artistSpacing - 1 && i < this.InnerList.Count; i++)
			{
				if ((useArtistID && _artistID == ((TrackEntry)List[i]).ArtistID) ||
					(!useArtistID && _artist == ((TrackEntry)List[i]).Artist)
					)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Swaps the two positions through the List indexer; the indexes are unaffected because
		/// they hold tracks, not positions.
		/// </summary>
		private void moveItem(int sourceIndex, int targetIndex)
		{
			TrackEntry temp = (TrackEntry)List[targetIndex];
			List[targetIndex] = List[sourceIndex];
			List[sourceIndex] = temp;
		}

		/// <summary>
		/// for pruning and retaining tracks
		/// </summary>

		public void ReIndexSirenIds()
		{
			// Replaces the SirenID index with a fresh one built from the list; numTrackIDTypes
			// must already be set.
			trackIDHash = new Hashtable();
			foreach(TrackEntry track in this.List)
			{
				if (track.SirenID > 0)
					trackIDHash[(track.SirenID * numTrackIDTypes) + (int)track.IDType] = track;
			}
		}

		/// <summary>
		/// Rebuilds the TrackID index. Only positive TrackIDs are indexed here, whereas Add also
		/// indexes TrackID 0.
		/// </summary>
		public void ReIndexTrackIds()
		{
			trackIDNumHash = new Hashtable();
			foreach(TrackEntry track in this.List)
			{
				if (track.TrackID > 0)
					trackIDNumHash[track.TrackID] = track;
			}
		}

		/// <summary>
		/// Rebuilds the location index with lowercased keys; when two tracks share a location, the
		/// later one in the list wins.
		/// </summary>
		public void ReIndexLocations()
		{
			trackLocationHash = new Hashtable();
			foreach(TrackEntry track in this.List)
			{
				if (track.Location != null && track.Location.Length > 0)
					trackLocationHash[track.Location.ToLower()] = track;
			}
		}

		/// <summary>
		/// Rebuilds the metadata index with the same type, date and shared rules as Add.
		/// </summary>
		public void ReIndexTrackMeta()
		{
			trackMetaHash = new Hashtable();
			foreach(TrackEntry track in this.List)
			{
				if (track.TrackType == TrackType.Playlist || track.TrackType == TrackType.SharedPlaylist || track.TrackType == TrackType.PublishedPlaylistOwned)
				{
					if (track.DateAdded != null && track.DateAdded.Length > 0)
					{
						if  (track.TrackType == TrackType.SharedPlaylist || track.shared)
							trackMetaHash[new MetaDataLookup(track.Artist, track.Album, track.Name, track.Size, "00:00")] = track;
						else
							trackMetaHash[new MetaDataLookup(track.Artist, track.Album, track.Name, track.Size, track.DateAdded)] = track;
					}
				}
			}
		}

		/// <summary>
		/// Adds or replaces one metadata entry with no type or DateAdded checks; shared selects the
		/// "00:00" date key instead of the track's own DateAdded.
		/// </summary>
		public void ReIndexTrackMetaSingle(TrackEntry track, bool shared)
		{
			if (shared)
				trackMetaHash[new MetaDataLookup(track.Artist, track.Album, track.Name, track.Size, "00:00")] = track;
			else
				trackMetaHash[new MetaDataLookup(track.Artist, track.Album, track.Name, track.Size, track.DateAdded)] = track;
		}

		/// <summary>
		/// Adds or replaces the SirenID entry for one track; an entry stored under an earlier
		/// SirenID or IDType is left in place.
		/// </summary>
		public void ReIndexSirenId(TrackEntry track)
		{
			if (track.SirenID > 0)
				trackIDHash[(track.SirenID * numTrackIDTypes) + (int)track.IDType] = track;
		}

	}
}
