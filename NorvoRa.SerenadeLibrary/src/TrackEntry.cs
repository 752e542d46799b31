/*
 * Holds one track's metadata, its web-lookup results, playlist and recommendation state, advert
 * settings and a cached album image, and moves that data between several forms. Save and Load
 * write and read a fixed field sequence through the project's binary writer and reader. GetBytes
 * and LoadFromStream round-trip the whole object with BinaryFormatter behind a type-limiting
 * binder. ConvertToXml and LoadFromXml use XmlSerializer, which skips every member marked
 * XmlIgnore. Copy, Copy(TrackEntry) and CopyWebData move values between instances, while the
 * ClipURL getter and the image methods reach the network and the disk under userAppDataPath. Every
 * constructor lazily creates the one S3 client that all instances share.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Collections.Generic; 
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;
using System.Security.Cryptography;
using System.Net;
using System.Web;

namespace NorvoRa.SerenadeLibrary
{
	// The TrackEntry class is used to store metadata information for a track

    [Serializable]
    public class TrackEntry : IPlaystreamObject
    {
        /// <summary>
        /// Database key of the track, -1 until one is assigned; it is exposed as TrackID and is the
        /// first value Save writes.
        /// </summary>
        private int TrackDatabaseID = -1;
        /// <summary>
        /// A value above zero together with idType VBTrack marks the track as matched; LoadImage,
        /// IsPlaylistClip and both Copy methods test exactly that pair, and both argument-taking
        /// constructors reset it to -1.
        /// </summary>
        private int sirenID = -1;
        private TrackCollection.TrackIDType idType = TrackCollection.TrackIDType.VBTrack;
        /// <summary>
        /// MinValue stands for no match attempt yet; CopyWebData only takes a source value later
        /// than MinValue, so an unattempted source never clears this one.
        /// </summary>
        private DateTime lastMatchAttempt = DateTime.MinValue;
		private String itName = string.Empty;
		private String itArtist = string.Empty;
		/// <summary>
		/// Unlike the other strings these start as null, and both argument-taking constructors put
		/// them back to null, so readers of VerifiedName and VerifiedArtist must allow for null.
		/// </summary>
		private string verifiedName = null;
		private string verifiedArtist = null;
		private int itArtistID = -1;
		private int itAlbumID = -1;
		private string itAlbum = string.Empty;
		private string itClipURL = string.Empty;
		/// <summary>
		/// Cache of the text fetched by the ClipURL getter for ClipVendorId "7". The setter never
		/// writes it, and Save does not store it, so after Load it stays empty until the getter
		/// fetches again.
		/// </summary>
		private string resolvedClipURL = string.Empty;
		private string itClipVendorId = string.Empty;
		private string vendorTrackURL = string.Empty;
		private string vendorAlbumURL = string.Empty;
		private int itVendorID = -1;
		private string albumCoverURL = string.Empty;
		private short itYear = 0;
        private string dateAdded = string.Empty;
		/// <summary>
		/// -1 means no rating, and itRatingType starts at 2. Both argument-taking constructors
		/// store an incoming positive rating divided by 20 and set the type to 0, which CopyWebData
		/// later uses to decide which rating wins.
		/// </summary>
		private float itRating = -1;
        private int itRatingType = 2;
        private int itNeedsUploading = 0;
        /// <summary>
        /// Marked NonSerialized and XmlIgnore, so neither binary nor XML output keeps it, and Save
        /// does not write it either; after LoadFromStream it is null, because BinaryFormatter does
        /// not run field initializers.
        /// </summary>
        [NonSerialized]
        [XmlIgnore]
        public string userImageURL = string.Empty;
        /// <summary>
        /// This and the next two image indexes are left out of every serialized form and out of
        /// both Copy methods; after LoadFromStream they read 0, not -1, since initializers are
        /// skipped there.
        /// </summary>
        [NonSerialized]
        [XmlIgnore]
        public int ratingsImage = -1;
        [NonSerialized]
        [XmlIgnore]
        public int speakerImage = -1;
        [NonSerialized]
        [XmlIgnore]
        public int actionImage = -1;
		private DateTime lastUpload = DateTime.MinValue;
        private int playOrderIndex = -1;
		private int itSize = 0;
		/// <summary>
		/// Duration in milliseconds: strTotalTime and ToString both read it that way, and the long
		/// constructor multiplies its Duration argument by 1000 before storing it.
		/// </summary>
		private int itDuration = 0;
		private String itLocation = string.Empty;
		private DateTime playedDate = DateTime.MinValue;
        /// <summary>
        /// Has no initializer, so it starts at 0; Save and both Copy methods leave it out, so it is
        /// kept only by the XML and BinaryFormatter forms.
        /// </summary>
        private int playcount;
        [NonSerialized]
        [XmlIgnore]
        public bool hasPlayed = false;
		private Boolean isPodcast = false;
        /// <summary>
        /// Public field, so XmlSerializer writes it as its own element; Save and both Copy methods
        /// carry it as well.
        /// </summary>
        public int sourceID = -1;
        private int playlistID = -1;
        private string playlistName = string.Empty;
        private string sharedLibraryName = string.Empty;
		private Boolean protectedDRM = false;
        /// <summary>
        /// Public field, empty by default; Save writes it and Load reads it back, and Copy,
        /// Copy(TrackEntry) and CopyWebData all take it over.
        /// </summary>
        public string ASIN = String.Empty;
        private string persistentID = String.Empty;
        /// <summary>
        /// Public field without XmlIgnore, so it appears in ConvertToXml output, but Save does not
        /// write it.
        /// </summary>
        public bool shared = false;        
        private bool isEnabled = true;
        private bool currentlyPlaying = false;
        private bool isReferenceTrack = false;
        /// <summary>
        /// Drives most of the derived flags below and picks the cover folder in the image methods;
        /// Save does not write it, so a track from Load is back to Playlist.
        /// </summary>
        private TrackCollection.TrackType trackType = TrackCollection.TrackType.Playlist;
        private int playlistCollectionID = -1;        
        /// <summary>
        /// Public field kept apart from TrackDatabaseID: the argument-taking constructors receive
        /// both values and Save writes both.
        /// </summary>
        public int itTrackId;
        private int XRefTracksCollectionID = -1;
        private int XRefTracksCount = -1;        
        private int displayCount = -1;
        private int myWorldRatio = -1;
        private int mineTrackCount = -1;
        private int worldTrackCount = -1;
        private bool flavorizerForced = false;        
        private int flavorizerValue = -1;
        private bool usedInDisplay = false;
        private bool recOnARec = false;
        private bool doingFullFlavor = false;
        private bool doingSingleRec = false;
        private bool justReplaced = false;
        /// <summary>
        /// Null or empty means no sets; Save writes a count of 0 for either, and Load leaves the
        /// field null in that case. Copy and CopyWebData share the array by reference instead of
        /// cloning it.
        /// </summary>
        private AttributeSet[] attributeSets = null;        
        /// <summary>
        /// Cache filled through PlaystreamImage; it is not marked NonSerialized, so GetBytes
        /// includes the image, and that is why the binder admits Image types.
        /// </summary>
        private Image albumImage = null;             // used to store album icon image
        private bool askedForRecs = false;
        private TrackCollection.AdvertType advertType = TrackCollection.AdvertType.Song;
        /// <summary>
        /// Each instance starts with its own three-element array, but both Copy methods hand the
        /// same array to the copy, so changing an element through either track shows on both.
        /// </summary>
        private TrackCollection.AdvertType[] advertTypeAllowed = { TrackCollection.AdvertType.Song, TrackCollection.AdvertType.Ticket, TrackCollection.AdvertType.FreeSong};
        /// <summary>
        /// Allocated with three elements per instance and, like advertTypeAllowed, shared by
        /// reference after a copy; XmlIgnore on the properties keeps these arrays out of XML, while
        /// GetBytes keeps them.
        /// </summary>
        private int [] advertTypecollID = new int[3];
        private int [] advertTypeCount = new int[3];
        private bool isFreeSong = false;
        private string freeSongURL = string.Empty;
        private string labelName = String.Empty;
        private TrackCollection.DownloadState downloadStatus = TrackCollection.DownloadState.NotDownloaded;
        private int downloadPercent = 0;
 
        private string artistID3 = String.Empty;
        private string albumID3 = String.Empty;
        private string itNameID3 = String.Empty;
        private bool synched = false;
        private int sortPosition;

        /// <summary>
        /// Returns the shared client, which stays null until the first constructor runs;
        /// LoadFromStream builds instances without a constructor, so it never creates the client.
        /// </summary>
        public static com.amazon.s3.sharpSh3ll AmazonS3
        {
            get { return S3; }
        }

        public bool Enabled
        { get { return isEnabled; } set { isEnabled = value; } }
        public string PersistentID
        { get { return persistentID; } set { persistentID = value; } }

        /// <summary>
        /// Gets or sets AdTypeAllowed.
        /// </summary>
        [XmlIgnore]
        public TrackCollection.AdvertType[] AdTypeAllowed
        {
            get { return advertTypeAllowed; }
            set { advertTypeAllowed = value; }
        }
        [XmlIgnore]
        public int[] AdTypeCollID
        {
            get { return advertTypecollID; }
            set { advertTypecollID = value; }
        }
        [XmlIgnore]
        public int[] AdTypeCollCount
        {
            get { return advertTypeCount; }
            set { advertTypeCount = value; }
        }

        [XmlIgnore]
        public bool Synched
        { get { return synched; } set { synched = value; } }

        /// <summary>
        /// gets or sets trackid.
        /// </summary>
        public int TrackID
        {
            get { return TrackDatabaseID; }
            set { TrackDatabaseID = value; }
        }
        /// <summary>
        /// gets or sets sirenID.
        /// </summary>
        public int SirenID
        {
            get { return sirenID; }
            set { sirenID = value; }
        }
        /// <summary>
        /// gets or sets id type.
        /// </summary>
        public TrackCollection.TrackIDType IDType
        {
            get { return idType; }
            set { idType = value; }
        }

        /// <summary>
        /// gets or sets TrackType
        /// </summary>
        public TrackCollection.TrackType TrackType
        {
            get { return trackType; }
            set { trackType = value; }
        }

        [XmlIgnore]
        public int SortPosition
        {
            get
            {
                return sortPosition;
            }

            set
            {
                sortPosition = value;
            }
        }

        [XmlIgnore]
        public bool UsedInDisplay
        {
            get { return usedInDisplay; }
            set { usedInDisplay = value; }
        }
        /// <summary>
        /// gets or sets lastMatchAttempt.
        /// </summary>
        public DateTime LastMatchAttempt
        {
            get { return lastMatchAttempt; }
            set { lastMatchAttempt = value; }
        }
        /// <summary>
        /// gets or sets name.
        /// </summary>
        public string Name
        {
            get { return itName; }
            set { itName = value; }
        }
        /// <summary>
        /// gets or sets artist.
        /// </summary>
        public string Artist
        {
            get { return itArtist; }
            set { itArtist = value; }
        }

        public string VerifiedName
        {
            get { return verifiedName; }
            set { verifiedName = value; }
        }

        public string VerifiedArtist
        {
            get { return verifiedArtist; }
            set { verifiedArtist = value; }
        }

        /// <summary>
        /// gets or sets artistID.
        /// </summary>
        public int ArtistID
        {
            get { return itArtistID; }
            set { itArtistID = value; }
        }
        /// <summary>
        /// gets or sets album.
        /// </summary>
        public string Album
        {
            get { return itAlbum; }
            set { itAlbum = value; }
        }

        /// <summary>
        /// gets or sets album ID.
        /// </summary>
        public int AlbumID
        {
            get { return itAlbumID; }
            set { itAlbumID = value; }
        }

        /// <summary>
        /// gets or sets album year.
        /// </summary>
        public short Year
        {
            get { return itYear; }
            set { itYear = value; }
        }

        /// <summary>
        /// gets or sets shared library name.
        /// </summary>
        public string SharedLibraryName
        {
            get { return sharedLibraryName; }
            set { sharedLibraryName = value; }
        }

        /// <summary>
        /// gets or sets ClipURL.
        /// </summary>
        public string ClipURL
        {
            get
            {
                // Only ClipVendorId "7" takes the resolving path. For it the getter returns
                // resolvedClipURL rather than the stored URL, and every other vendor gets
                // itClipURL unchanged.
                if (itClipVendorId == "7") 
                {
                    // When the stored URL does not end in .m3u nothing is fetched, and whatever
                    // resolvedClipURL already holds is returned, which is empty by default.
                    if (itClipURL.Length > 0 && itClipURL.EndsWith(".m3u"))  // Note- other places in the code use .m3u as a clip.  We should use clip Vendor IDs if possible.
                    {
                        // download file from url.  then take the body and return the mp3 portion of it.
                        WebRequest getRequest;
                        Stream urlStream;
                        Encoding encode;
                        int charcount;
                        StreamReader stream;
                        String returnString;
                        // Each read of the property with a .m3u URL repeats the request, because
                        // the cache is not checked first; the 5000 ms timeout bounds how long a
                        // property read can block.
                        getRequest = WebRequest.Create(itClipURL);
                        getRequest.Timeout = 5000;
                        try
                        {
                            using (WebResponse getResponse = getRequest.GetResponse())
                            {
                                urlStream = getResponse.GetResponseStream();
                                encode = System.Text.Encoding.GetEncoding("utf-8");
                                stream = new StreamReader(urlStream, encode);

                                // With a known ContentLength the body is read by one Read call
                                // into a buffer of that many chars, and the result holds what that
                                // call returned; -1 means the length is unknown, and then
                                // ReadToEnd is used.
                                int contentlen = (int)getResponse.ContentLength;
                                if (contentlen >= 0)
                                {
                                    Char[] read = new Char[contentlen];
                                    charcount = stream.Read(read, 0, contentlen);
                                    returnString = new String(read, 0, charcount);
                                }
                                else
                                    returnString = stream.ReadToEnd();

                                // Only a single trailing newline is removed; for example a body
                                // "x.mp3\n" becomes "x.mp3".
                                if (returnString.EndsWith("\n"))
                                    returnString = returnString.Substring(0, returnString.Length - 1);

                                // Stored before returning, so a later read that fails, or a copy
                                // of this track, still sees the last value obtained.
                                resolvedClipURL = returnString;

                                stream.Close();
                                getResponse.Close();
                            }
                        }
                        catch (WebException)
                        { }
                    }
                    // A WebException leaves resolvedClipURL as it was, so a timed-out request
                    // returns the previous result or an empty string; other exception types are
                    // not caught here and reach the caller.
                    return resolvedClipURL;
                }

                return itClipURL;
            }
            // The setter writes only itClipURL and leaves resolvedClipURL as it is.
            set { itClipURL = value; }
        }

        /// <summary>
        /// gets or sets ClipVendorId.
        /// </summary>
        public string ClipVendorId
        {
            get { return itClipVendorId; }
            set { itClipVendorId = value; }
        }
        /// <summary>
        /// gets or sets album URL at vendor site.
        /// </summary>
        public string VendorAlbumURL
        {
            get { return vendorAlbumURL; }
            set { vendorAlbumURL = value; }
        }
        /// <summary>
        /// gets or sets track URL at vendor site.
        /// </summary>
        public string VendorTrackURL
        {
            get { return vendorTrackURL; }
            set { vendorTrackURL = value; }
        }

        /// <summary>
        /// gets or sets vendor id.
        /// </summary>
        public int VendorID
        {
            get { return itVendorID; }
            set { itVendorID = value; }
        }

        /// <summary>
        /// gets or sets free song url.
        /// </summary>
        public string FreeSongURL
        {
            get { return freeSongURL; }
            set { freeSongURL = value; }
        }

        /// <summary>
        /// gets or sets label name.
        /// </summary>
        public string LabelName
        {
            get { return labelName; }
            set { labelName = value; }
        }

        [XmlIgnore]
        public TrackCollection.DownloadState DownloadStatus
        {
            get { return downloadStatus; }
            set { downloadStatus = value; }
        }

        [XmlIgnore]
        public int DownloadPercent
        {
            get { return downloadPercent; }
            set { downloadPercent = value; }
        }


        /// <summary>
        /// gets or sets location.
        /// </summary>
        public string Location
        {
            get { return itLocation; }
            set { itLocation = value; }
        }

        /// <summary>
        /// gets or sets track size.
        /// </summary>
        public int Size
        {
            get { return itSize; }
            set { itSize = value; }
        }

        /// <summary>
        /// gets or sets DateAdded.
        /// </summary>
        public string DateAdded
        {
            get { return dateAdded; }
            set { dateAdded = value; }
        }

        /// <summary>
        /// gets or sets track duration.
        /// </summary>
        public int TotalTime
        {
            get { return itDuration; }
            set { itDuration = value; }
        }

        /// <summary>
        /// Read-only, so XmlSerializer leaves it out of ConvertToXml output.
        /// </summary>
        public string strTotalTime
        {
            get
            {
                int iTime = itDuration / 1000;    //duration is seconds

                // Any duration under 1000 ms, zero included, gives "00:00". For example 245000
                // gives iTime 245 and "04:05", and 3725000 gives 1 hour, 2 minutes, 5 seconds and
                // "01:02:05"; the hour field appears only when it is non-zero.
                if (iTime == 0) return "00:00";

                int seconds = iTime % 60;
                int minutes = (iTime / 60) % 60;
                int hours = iTime / 3600;
                string sTotalTime = (hours == 0 ? "" : hours.ToString("d2") + ":") + minutes.ToString("d2") + ":" + seconds.ToString("d2");
                return sTotalTime;
            }
        }

        /// <summary>
        /// gets or sets track positon in saved file.
        /// </summary>
        public int TrackIndex
        {
            get { return trackIndex; }
            set { trackIndex = value; }
        }

        /// <summary>
        /// gets or sets track rating.
        /// </summary>
        public float Rating
        {
            get { return itRating; }
            set { itRating = value; }
        }

        /// <summary>
        /// gets or sets track rating type.
        /// </summary>
        public int RatingType
        {
            get { return itRatingType; }
            set { itRatingType = value; }
        }

        /// <summary>
        /// gets or sets whether track needs uploading.
        /// </summary>
        public int NeedsUploading
        {
            get { return itNeedsUploading; }
            set { itNeedsUploading = value; }
        }

        /// <summary>
        /// gets or sets lastupload.
        /// </summary>
        public DateTime LastUpload
        {
            get { return lastUpload; }
            set { lastUpload = value; }
        }

        /// <summary>
        /// gets or sets IsPodcast,
        /// </summary>
        public bool IsPodcast
        {
            get { return isPodcast; }
            set { isPodcast = value; }
        }

        /// <summary>
        /// gets or sets track artwork image.
        /// </summary>
        public string AlbumCoverURL
        {
            get { return albumCoverURL; }
            set { albumCoverURL = value; }
        }

        [XmlIgnore]
        public int PlayOrderIndex
        {
            get { return playOrderIndex; }
            set { playOrderIndex = value; }
        }

        public AttributeSet[] AttributeSets
        {
            get { return attributeSets; }
            set { attributeSets = value; }
        }

        [XmlIgnore]
        public bool IsFreeSong
        {
            get { return isFreeSong; }
            set { isFreeSong = value; }
        }


        private float relevancy = 0;        // used in flavorization

        [XmlIgnore]
        public float Relevancy
        {
            get { return relevancy; }
            set { relevancy = value; }
        }

        // used in playstreams
        private bool isInPlaylist = false;

        [XmlIgnore]
        public bool IsInPlaylist
        {
            get { return isInPlaylist; }
            set { isInPlaylist = value; }
        }

        [XmlIgnore]
        public bool IsReferenceTrack
        {
            get { return isReferenceTrack; }
            set { isReferenceTrack = value; }
        }

        [XmlIgnore]
        public bool IsPlayable
        {
            get 
            {
                // True for exactly these five types; World, PublishedPlaylistWorld and the
                // place-holder types are not in the list and report false.
                if (trackType == TrackCollection.TrackType.Owned || trackType == TrackCollection.TrackType.Playlist ||
                    trackType == TrackCollection.TrackType.SharedOwned || trackType == TrackCollection.TrackType.PublishedPlaylistOwned ||
                    trackType == TrackCollection.TrackType.SharedPlaylist)
                    return true;

                return false;
            }
        }

        [XmlIgnore]
        public bool IsPlaylistClip
        {
            get
            {
                // A published-world track counts as a clip only once it is matched, meaning
                // sirenID is above zero and idType is VBTrack; the int casts compare the same enum
                // values.
                if (trackType == TrackCollection.TrackType.PublishedPlaylistWorld)
                {
                    if (sirenID > 0 && (int)idType == (int)TrackCollection.TrackIDType.VBTrack)
                        return true;
                }
                return false;
            }
        }

        [XmlIgnore]
        public bool IsPlaystreamClip
        {
            get
            {
                // A World track is a clip only while its AdvertType is Song, the field default;
                // Ticket and FreeSong adverts are not clips.
                if (trackType == TrackCollection.TrackType.World)
                {
                    if (AdvertType == TrackCollection.AdvertType.Song)
                        return true;
                }
                return false;
            }
        }

        public bool IsClipPlayable()
        {
            // Tests the raw itClipURL field and not the ClipURL property, so no web request is
            // made here; a non-empty stored URL is enough, even for vendor "7", where the property
            // would return resolvedClipURL.
            if (IsPlaylistClip && itClipURL.Length > 0)
            {
                return true;
            }
            if (IsPlaystreamClip && itClipURL.Length > 0)
            {
                return true;
            }
            return false;
        }

        [XmlIgnore]
        public bool IsClip
        {
            get
            {
                if (IsPlaylistClip || IsPlaystreamClip)
                    return true;
                else
                    return false;
            }
        }

        [XmlIgnore]
        public bool IsPublished
        {
            get
            {
                if (trackType == TrackCollection.TrackType.PublishedPlaylistWorld || trackType == TrackCollection.TrackType.PublishedPlaylistOwned)
                    return true;
                else
                    return false;
            }
        }

        [XmlIgnore]
        public bool IsPlaceHolder
        {
            get
            {
                // True only for the three place-holder types; HasImage relies on this to hide
                // images for them.
                if (trackType == TrackCollection.TrackType.PlaceHolderOwned || trackType == TrackCollection.TrackType.PlaceHolderWorld ||
                    trackType == TrackCollection.TrackType.PlaceHolderPlaylist)
                    return true;
                else
                    return false;
            }
        }

        [XmlIgnore]
        public bool CurrentlyPlaying
        {
            get { return currentlyPlaying; }
            set { currentlyPlaying = value; }
        }

        public DateTime PlayedDate
        {
            get { return playedDate; }
            set { playedDate = value; }
        }

        public int PlayedCount
        {
            get { return playcount; }
            set { playcount = value; }
        }

        [XmlIgnore]
        public int PlaylistCollectionID
        {
            get { return playlistCollectionID; }
            set { playlistCollectionID = value; }
        }
		
        [XmlIgnore]
        public int PlaylistID
        {
            get { return playlistID; }
            set { playlistID = value; }
        }

        [XmlIgnore]
        public string PlaylistName
        {
            get { return playlistName; }
            set { playlistName = value; }
        }

        [XmlIgnore]
        public int RefTracksCollectionID
        {
            get { return XRefTracksCollectionID; }
            set { XRefTracksCollectionID = value; }
        }

        [XmlIgnore]
        public int RefTracksCount
        {
            get { return XRefTracksCount; }
            set { XRefTracksCount = value; }
        }

        [XmlIgnore]
        public bool FlavorizerForced
        {
            get { return flavorizerForced; }
            set { flavorizerForced = value; }
        }

        [XmlIgnore]
        public int FlavorizerValue
        {
            get { return flavorizerValue; }
            set { flavorizerValue = value; }
        }

        [XmlIgnore]
        public int DisplayCount
        {
            get { return displayCount; }
            set { displayCount = value; }
        }

        [XmlIgnore]
        public int MyWorldRatio
        {
            get { return myWorldRatio; }
            set { myWorldRatio = value; }
        }

        [XmlIgnore]
        public int MineTrackCount
        {
            get { return mineTrackCount; }
            set { mineTrackCount = value; }
        }

        [XmlIgnore]
        public int WorldTrackCount
        {
            get { return worldTrackCount; }
            set { worldTrackCount = value; }
        }

        [XmlIgnore]
        public bool RecOnARec
        {
            get { return recOnARec; }
            set { recOnARec = value; }
        }

        [XmlIgnore]
        public bool DoingFullFlavor
        {
            get { return doingFullFlavor; }
            set { doingFullFlavor = value; }
        }

        [XmlIgnore]
        public bool DoingSingleRec
        {
            get { return doingSingleRec; }
            set { doingSingleRec = value; }
        }

        public Boolean ProtectedDRM
        {
            get { return protectedDRM; }
            set { protectedDRM = value; }
        }

        [XmlIgnore]
        public bool JustReplaced
        {
            get { return justReplaced; }
            set { justReplaced = value; }
        }

        [XmlIgnore]
        public Image AlbumImage
        {
            get { return albumImage; }
            set { albumImage = value; }
        }


        /// <summary>
        /// This is straight from the musicBrowserForm, and perhaps should be placed in music browser assembly
        /// But it is useful maybe to have a method on the track object itself to load the image based on albumID
        /// </summary>
        /// <param name="newSize"></param>
        /// <param name="fetch"></param>
        public Image PlaystreamImage(Size newSize, bool fetch)
        {
            // Always asks for a bitmap, the same as calling the three-argument overload with
            // returnImage true.
            return PlaystreamImage(newSize, fetch, true);
        }

        public Image PlaystreamImage(Size newSize, bool fetch, bool returnImage)
        {
            // Reloads only when nothing is cached or the cached image has another size. For
            // example, a cached 40x40 image and a request for 60x60 replaces the cache, and a
            // second 60x60 request returns it without touching disk or network. With returnImage
            // false LoadImage returns null, which also clears the cache.
            if (albumImage == null || ((albumImage != null) && (albumImage.Size != newSize)))
            {
                albumImage = LoadImage(newSize, fetch, returnImage);
            }

            return albumImage;
        }
        /// <summary>
        /// Whether the recs have been asked for by the flavorizer yet
        /// </summary>
        [XmlIgnore]
        public bool AskedForRecs
        {
            get { return askedForRecs; }
            set { askedForRecs = value; }
        }

        private int centerObject;

        [XmlIgnore]
        public int CenterObject
        {
            get { return centerObject; }
            set { centerObject = value; }
        }


        [XmlIgnore]
        public bool HasText
        {
            get
            {
                // Seven types carry text: the five playable ones plus PublishedPlaylistWorld and
                // World; the three place-holder types checked by IsPlaceHolder get none.
                if (trackType == TrackCollection.TrackType.Owned || trackType == TrackCollection.TrackType.Playlist ||
                    trackType == TrackCollection.TrackType.SharedOwned || trackType == TrackCollection.TrackType.PublishedPlaylistOwned ||
                    trackType == TrackCollection.TrackType.PublishedPlaylistWorld || trackType == TrackCollection.TrackType.SharedPlaylist ||
                    trackType == TrackCollection.TrackType.World)
                {
                    return true;
                }
                return false;
            }
        }


        [XmlIgnore]
        public bool HasImage
        {
            // default(TrackType) is the enum's zero value and is treated like a place holder;
            // every other type, including those without text, reports an image.
            get
            {
                // don't show images for place holder tracks
                if (trackType == default(TrackCollection.TrackType) || IsPlaceHolder)
                    return false;

                return true;
            }
        }

        [XmlIgnore]
        public TrackCollection.AdvertType AdvertType
        {
            get { return advertType; }
            set { advertType = value; }
        }


        /// <summary>
        /// These five members hold no state: getters return empty text or DateTime.MinValue and
        /// setters discard the value, so neither XML nor the Copy methods have anything to carry.
        /// </summary>
        [XmlIgnore]
        public string Description
        {
            get { return string.Empty; }
            set { }
        }

        [XmlIgnore]
        public string PurchaseURL
        {
            get { return string.Empty; }
            set { }
        }

        [XmlIgnore]
        public string ItemName
        {
            get { return string.Empty; }
            set { }
        }

        [XmlIgnore]
        public string Venue
        {
            get { return string.Empty; }
            set { }
        }

        [XmlIgnore]
        public DateTime EventDate
        {
            get { return DateTime.MinValue; }
            set { }
        }

        [XmlIgnore]
        public string ArtistID3
        {
            get { return artistID3; }
            set { artistID3 = value; }
        }

        [XmlIgnore]
        public string AlbumID3
        {
            get { return albumID3; }
            set { albumID3 = value; }
        }

        [XmlIgnore]
        public string NameID3
        {
            get { return itNameID3; }
            set { itNameID3 = value; }
        }

		/// <summary>
		/// One client for the whole process, created by whichever constructor runs first and shared
		/// by all instances.
		/// </summary>
		private static com.amazon.s3.sharpSh3ll S3;         //delivers files to and from Amazon S3

		/// <summary>
		/// The largest position in tagChars is 108, so AttributesType needs an Attributes array of
		/// at least this many bytes.
		/// </summary>
		public const int ATTRIBUTES_LENGTH = 109;

		/// <summary>
		/// Used by the long constructor to turn DateAdded into text; the pattern keeps only the
		/// minutes and seconds of the UTC time.
		/// </summary>
		public const string DATETIME_FORMAT_STRING = "mm:ss";

        /// <summary>
        /// LoadImage treats a cover file of exactly this many bytes as no image, whether it was
        /// just downloaded or was already on disk.
        /// </summary>
        public const long BAD_ALBUMCOVER_FILESIZE = 631L;

        // Static variable to store user app dir
        public static string userAppDataPath;

        /// <summary>
        /// Backs TrackIndex; it is set by the long constructor and written by Save.
        /// </summary>
        private int trackIndex = 0;
        
        /// <summary>
        /// Cover subfolders under userAppDataPath: Playlist, Owned and PublishedPlaylistOwned
        /// tracks use OWNED_ALBUMCOVERS_DIR, and every other type uses REC_ALBUMCOVERS_DIR.
        /// </summary>
        public const string OWNED_ALBUMCOVERS_DIR = "OwnedAlbumCovers";
        public const string REC_ALBUMCOVERS_DIR = "RecAlbumCovers";

        /// <summary>
        /// TrackEntry constructor
        /// </summary>
        public TrackEntry() 
        {
            // XmlSerializer and both Copy methods go through this constructor and so create the
            // shared client if needed; BinaryFormatter does not.
            if (S3 == null)
                S3 = new com.amazon.s3.sharpSh3ll(com.amazon.s3.Utils.Host);
        }
        
        /// <summary>
        /// TrackEntry constructor used when copying tracks from XML file
        /// </summary>

        public TrackEntry(int TrackDatabaseID, int trackID, String Name, String Artist, String Album, DateTime PlayedDate, DateTime DateAdded, float Rating,
            int Size, int trackIndex, int Duration, int TotalTime, String ClipURL, String Location, bool isEnabled) 
        {
            if (S3 == null)
                S3 = new com.amazon.s3.sharpSh3ll(com.amazon.s3.Utils.Host);
            // Fields are filled inside one try with an empty catch, so an exception partway
            // through leaves the earlier fields set and the rest at their initializers, and the
            // caller is not told.
            try
            {
                this.TrackDatabaseID = TrackDatabaseID;
                itTrackId = trackID;
                // A null name, artist or album is stored as an empty string, matching the field
                // defaults.
                itName = (Name != null) ? Name : "";
                itArtist = (Artist != null) ? Artist : "";
                itAlbum = (Album != null) ? Album : "";
                this.PlayedDate = PlayedDate;

                this.DateAdded = DateAdded.ToUniversalTime().ToString(DATETIME_FORMAT_STRING);
                this.Enabled = isEnabled;

                // Only a positive rating is taken: it is divided by 20 and RatingType becomes 0,
                // so 80 becomes 4 and 100 becomes 5. Zero or a negative value leaves Rating at -1
                // and RatingType at 2.
                if (Rating > 0)
                {
                    this.Rating = Rating / 20;
                    RatingType = 0;
                }
                this.Size = Size;
                // Duration is multiplied by 1000 so itDuration holds milliseconds; 245 becomes
                // 245000, which strTotalTime shows as "04:05".
                this.TotalTime = Duration * 1000;
                this.TrackIndex = trackIndex;
                // Goes through the setter, which only stores itClipURL, so resolvedClipURL stays
                // empty.
                this.ClipURL = (ClipURL != null) ? ClipURL : "";

                //fix up the location path
                string str1 = (Location != null) ? Location : "";
                if (str1.Length > 0)
                {
                    try
                    {
                        if (str1.StartsWith("file://localhost"))
                            str1 = str1.Remove(5, 11);

                        // A path is its own local path, as on Windows; Mono would rewrite a
                        // \\host\share one and can't parse a \dir\file one, so only a file URL
                        // is converted.
                        System.Uri MyUri = str1.StartsWith("file:") ? new System.Uri(str1) : null;
                        // A file Uri gives its LocalPath, or empty text if that is empty; any
                        // other text is kept as written.
                        this.Location = MyUri == null ? str1 : (MyUri.LocalPath.Length > 0) ? MyUri.LocalPath : "";
                    }

                    // this exception will occur most commonly whenever the user has a network share mapped with Windows directory services
                    catch (Exception)
                    {
                        // A path that fails to parse is dropped instead of being kept raw.
                        this.Location = "";
                    }
                }
                else
                {
                    this.Location = "";
                }

                // Lookup state always starts unmatched: no siren ID, VBTrack, no match attempt and
                // no verified text, whatever the inputs.
                sirenID = -1;
                idType = TrackCollection.TrackIDType.VBTrack;
                this.lastMatchAttempt = DateTime.MinValue;
                VerifiedArtist = null;
                VerifiedName = null;

            }
            catch (Exception)
            {}
        } 
        
        /// <summary>
        /// TrackEntry constructor used for Playlist create.
        /// </summary>
        public TrackEntry(int TrackDatabaseID, int trackID, String Name, String Artist, String Album, DateTime PlayedDate, 
                            float Rating, string Comments, String ClipURL) 
        {
            // Does the same filling as the long constructor, but without location, size or
            // duration handling and without the catch-all, so exceptions here reach the caller.
            if (S3 == null)
                S3 = new com.amazon.s3.sharpSh3ll(com.amazon.s3.Utils.Host);

            this.TrackDatabaseID = TrackDatabaseID;
            itTrackId = trackID;
            itName = (Name != null) ? Name : "";
            itArtist = (Artist != null) ? Artist : "";
            itAlbum = (Album != null) ? Album : "";
            this.PlayedDate = PlayedDate;
            // Same rule as the long constructor: a positive rating is divided by 20 and marks
            // RatingType 0.
            if (Rating > 0)
            {
                this.Rating = Rating / 20;
                RatingType = 0;
            }
            this.ClipURL = (ClipURL != null) ? ClipURL : "";

            sirenID = -1;
            idType = TrackCollection.TrackIDType.VBTrack;
            this.lastMatchAttempt = DateTime.MinValue;
            VerifiedArtist = null;
            VerifiedName = null;
        }


        /// <summary>
        /// copies a track entry to another track entry
        /// </summary>
        /// <returns></returns>
        public virtual IPlaystreamObject Copy()
        {   
            // Builds the copy through the parameterless constructor and then copies field by
            // field. Reference members such as AttributeSets, the advert arrays and AlbumImage end
            // up shared with the source. isPodcast, playcount, currentlyPlaying, sortPosition and
            // synched are not copied and keep their defaults.
            TrackEntry newTrack = new TrackEntry();
            newTrack.sirenID = this.sirenID;
            newTrack.idType = this.idType;
            newTrack.TrackDatabaseID = this.TrackDatabaseID;
            newTrack.itTrackId = itTrackId;
            newTrack.Name = Name;
            newTrack.Artist = this.Artist;
            newTrack.VerifiedName = this.VerifiedName;
            newTrack.VerifiedArtist = this.VerifiedArtist;
            newTrack.ArtistID = this.ArtistID;
            newTrack.Album = this.Album;
            newTrack.AlbumID = this.AlbumID;
            newTrack.Year = this.Year;
            newTrack.Rating = this.Rating;
            newTrack.RatingType = this.RatingType;
            newTrack.LastUpload = this.LastUpload;
            newTrack.NeedsUploading = this.NeedsUploading;
            newTrack.lastMatchAttempt = this.lastMatchAttempt;
            newTrack.DateAdded = this.DateAdded;
            newTrack.Location = Location;
            newTrack.Relevancy = this.Relevancy;
            newTrack.Size = this.Size;
            try
            { newTrack.TotalTime = this.TotalTime; }
            catch
            { newTrack.TotalTime = 0; }
            // Reading this.ClipURL runs the getter, so for ClipVendorId "7" the copy's itClipURL
            // receives the resolved text, and a .m3u URL is fetched again over the network during
            // the copy.
            newTrack.ClipURL = this.ClipURL;
            // Copied after ClipURL, so the result of any fetch the getter just made arrives in the
            // copy too.
            newTrack.resolvedClipURL = this.resolvedClipURL;
            newTrack.ClipVendorId = this.ClipVendorId;
            newTrack.AlbumCoverURL = this.AlbumCoverURL;
            newTrack.VendorAlbumURL = this.VendorAlbumURL;
            newTrack.VendorTrackURL = this.VendorTrackURL;
            newTrack.VendorID = this.VendorID;
            newTrack.TrackIndex = this.TrackIndex;
            newTrack.sourceID = this.sourceID;
            newTrack.ASIN = this.ASIN;
            newTrack.PlayOrderIndex = this.playOrderIndex;
            newTrack.playlistID = this.playlistID;
            newTrack.playlistName = this.playlistName;
            newTrack.TrackType = this.TrackType;
            newTrack.playlistCollectionID = this.playlistCollectionID;
            newTrack.XRefTracksCollectionID = this.XRefTracksCollectionID;
            newTrack.XRefTracksCount = this.XRefTracksCount;
            newTrack.myWorldRatio = this.myWorldRatio;
            newTrack.mineTrackCount = this.mineTrackCount;
            newTrack.worldTrackCount = this.worldTrackCount;
            newTrack.displayCount = this.displayCount;
            newTrack.flavorizerForced = this.flavorizerForced;
            newTrack.hasPlayed = this.hasPlayed;
            newTrack.flavorizerValue = this.flavorizerValue;
            newTrack.usedInDisplay = this.usedInDisplay;
            newTrack.protectedDRM = this.protectedDRM;
            newTrack.AttributeSets = this.AttributeSets;
            newTrack.advertTypeAllowed = this.advertTypeAllowed;
            newTrack.advertTypecollID = this.advertTypecollID;
            newTrack.advertTypeCount = this.advertTypeCount;
            
            newTrack.IsReferenceTrack = this.IsReferenceTrack; 
            newTrack.IsInPlaylist = this.IsInPlaylist; 
            newTrack.PlayedDate = this.PlayedDate; 
            newTrack.RecOnARec = this.RecOnARec;
            newTrack.AlbumImage = this.AlbumImage;
            newTrack.shared = this.shared;
            newTrack.SharedLibraryName = this.SharedLibraryName;
            newTrack.AskedForRecs = this.AskedForRecs;
            newTrack.JustReplaced = this.JustReplaced;
            newTrack.RecOnARec = this.RecOnARec;
            newTrack.doingFullFlavor = this.doingFullFlavor;
            newTrack.doingSingleRec = this.doingSingleRec;
            newTrack.centerObject = this.centerObject;
            newTrack.PersistentID = this.PersistentID;
            newTrack.Enabled = this.Enabled;

            newTrack.isFreeSong = this.isFreeSong;
            newTrack.freeSongURL = this.freeSongURL;
            newTrack.labelName = this.labelName;
            newTrack.downloadStatus = this.downloadStatus;
            newTrack.downloadPercent = downloadPercent;

            newTrack.artistID3 = artistID3;
            newTrack.albumID3 = albumID3;
            newTrack.itNameID3 = itNameID3;
            newTrack.AdvertType = AdvertType;
            newTrack.userImageURL = userImageURL;

            if ((sirenID > 0) && (itVendorID == 13) && (ASIN.Length == 0) && (((int)idType) == (int)TrackCollection.TrackIDType.VBTrack))
            {
                try
                {
                    TrackEntry test = null;
                    test.sirenID = 5;
                }
                catch (Exception) { }
            }

            return newTrack;
        }

        /// <summary>
        /// Copies a track entry to another track entry
        /// </summary>
        /// <returns></returns>
        public void Copy(TrackEntry newTrack)
        {
            // Overwrites the given track with the same fields as Copy(); members not listed keep
            // the target's own values, and a null target throws on this first assignment.
            newTrack.sirenID = this.sirenID;
            newTrack.idType = this.idType;
            newTrack.TrackDatabaseID = this.TrackDatabaseID;
            newTrack.itTrackId = itTrackId;
            newTrack.Name = Name;
            newTrack.Artist = this.Artist;
            newTrack.VerifiedName = this.VerifiedName;
            newTrack.VerifiedArtist = this.VerifiedArtist;
            newTrack.ArtistID = this.ArtistID;
            newTrack.Album = this.Album;
            newTrack.AlbumID = this.AlbumID;
            newTrack.Year = this.Year;
            newTrack.Rating = this.Rating;
            newTrack.RatingType = this.RatingType;
            newTrack.LastUpload = this.LastUpload;
            newTrack.NeedsUploading = this.NeedsUploading;
            newTrack.lastMatchAttempt = this.lastMatchAttempt;
            newTrack.DateAdded = this.DateAdded;
            newTrack.Location = Location;
            newTrack.Relevancy = this.Relevancy;
            newTrack.Size = this.Size;
            try
            { newTrack.TotalTime = this.TotalTime; }
            catch
            { newTrack.TotalTime = 0; }
            // As in Copy(), reading ClipURL may fetch the clip over the network when ClipVendorId
            // is "7".
            newTrack.ClipURL = this.ClipURL;
            newTrack.resolvedClipURL = this.resolvedClipURL;
            newTrack.ClipVendorId = this.ClipVendorId;
            newTrack.AlbumCoverURL = this.AlbumCoverURL;
            newTrack.VendorAlbumURL = this.VendorAlbumURL;
            newTrack.VendorTrackURL = this.VendorTrackURL;
            newTrack.VendorID = this.VendorID;
            newTrack.TrackIndex = this.TrackIndex;
            newTrack.sourceID = this.sourceID;
            newTrack.ASIN = this.ASIN;
            newTrack.PlayOrderIndex = this.playOrderIndex;
            newTrack.playlistID = this.playlistID;
            newTrack.playlistName = this.playlistName;
            newTrack.TrackType = this.TrackType;
            newTrack.playlistCollectionID = this.playlistCollectionID;
            newTrack.XRefTracksCollectionID = this.XRefTracksCollectionID;
            newTrack.XRefTracksCount = this.XRefTracksCount;
            newTrack.myWorldRatio = this.myWorldRatio;
            newTrack.mineTrackCount = this.mineTrackCount;
            newTrack.worldTrackCount = this.worldTrackCount;
            newTrack.displayCount = this.displayCount;
            newTrack.flavorizerForced = this.flavorizerForced;
            newTrack.hasPlayed = this.hasPlayed;
            newTrack.flavorizerValue = this.flavorizerValue;
            newTrack.usedInDisplay = this.usedInDisplay;
            newTrack.protectedDRM = this.protectedDRM;
            newTrack.AttributeSets = this.AttributeSets;
            newTrack.advertTypeAllowed = this.advertTypeAllowed;
            newTrack.advertTypecollID = this.advertTypecollID;
            newTrack.advertTypeCount = this.advertTypeCount;

            newTrack.IsReferenceTrack = this.IsReferenceTrack;
            newTrack.IsInPlaylist = this.IsInPlaylist;
            newTrack.PlayedDate = this.PlayedDate;
            newTrack.RecOnARec = this.RecOnARec;
            newTrack.AlbumImage = this.AlbumImage;
            newTrack.shared = this.shared;
            newTrack.SharedLibraryName = this.SharedLibraryName;
            newTrack.AskedForRecs = this.AskedForRecs;
            newTrack.JustReplaced = this.JustReplaced;
            newTrack.RecOnARec = this.RecOnARec;
            newTrack.doingFullFlavor = this.doingFullFlavor;
            newTrack.doingSingleRec = this.doingSingleRec;
            newTrack.centerObject = this.centerObject;
            newTrack.PersistentID = this.PersistentID;
            newTrack.Enabled = this.Enabled;

            newTrack.isFreeSong = this.isFreeSong;
            newTrack.freeSongURL = this.freeSongURL;
            newTrack.labelName = this.labelName;
            newTrack.downloadStatus = this.downloadStatus;
            newTrack.downloadPercent = downloadPercent;

            newTrack.artistID3 = artistID3;
            newTrack.albumID3 = albumID3;
            newTrack.itNameID3 = itNameID3;

            newTrack.AdvertType = AdvertType;
            newTrack.userImageURL = userImageURL;


            if ((sirenID > 0) && (itVendorID == 13) && (ASIN.Length == 0) && (((int)idType) == (int)TrackCollection.TrackIDType.VBTrack))
            {
                try
                {
                    TrackEntry test = null;
                    test.sirenID = 5;
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// copies the cached data from a previous web lookup
        /// </summary>
        public void CopyWebData(TrackEntry track)
        {
            // Takes only the fields a web lookup fills: identity, vendor URLs and IDs, ASIN,
            // artist and album IDs, attribute sets, year, free-song data and label. The name,
            // artist, album, location and play data of this track stay as they are.
            this.sirenID = track.sirenID;
            this.idType = track.idType;
            this.AlbumCoverURL = track.AlbumCoverURL;
            // The source's ClipURL getter runs here, so a vendor "7" .m3u clip is resolved and the
            // result is stored in this track's itClipURL.
            this.ClipURL = track.ClipURL;
            this.resolvedClipURL = track.resolvedClipURL;
            this.ClipVendorId = track.ClipVendorId;
            this.VendorAlbumURL = track.VendorAlbumURL;
            this.VendorID = track.VendorID;
            this.VendorTrackURL = track.VendorTrackURL;
            this.ASIN = track.ASIN;
            this.ArtistID = track.ArtistID;
            this.AlbumID = track.AlbumID;
            this.AttributeSets = track.AttributeSets;
            this.Year = track.Year;

            this.IsFreeSong = track.IsFreeSong;
            this.FreeSongURL = track.FreeSongURL;
            this.LabelName = track.LabelName;

            if (track.LastMatchAttempt > DateTime.MinValue)
                this.LastMatchAttempt = track.LastMatchAttempt;
            
            // retrieve the rating from the web data
            if ((track.RatingType == 0) ||
                (RatingType != 0))
            {
                // The rating moves unless this track has a type 0 rating and the source does not.
                // For example, this RatingType 0 with source 2 keeps this rating, this 2 with
                // source 2 takes the source's, and a source of type 0 always wins.
                this.Rating = track.Rating;
                this.RatingType = track.RatingType;
            }

            if ((track.IDType == TrackCollection.TrackIDType.VBTrack) && 
                (track.sirenID > 0) && 
                (track.ASIN.Length == 0) && 
                (track.itVendorID == 13))
            {
                try
                {
                    TrackEntry test = null;
                    test.sirenID = 5;
                }
                catch (Exception) { }
            }
        }


		/// <summary>
		/// casts a track entry to a serialized byte array
		/// </summary>
		public byte[] GetBytes() 
		{
			// Serializes the whole object graph with BinaryFormatter into memory, including
			// albumImage, attributeSets and the advert arrays; NonSerialized fields and the static
			// S3 client are left out, and LoadFromStream reads this form back.
			MemoryStream ms = new MemoryStream();
			using(StreamWriter bw = new StreamWriter(ms))
			{
				BinaryFormatter bf = new BinaryFormatter();
				bf.Serialize(ms, this);
				return ms.ToArray();
			}
		}

		/// <summary>
		/// converts a stream to a track entry
		/// </summary>
		public static TrackEntry LoadFromStream(Stream s)
		{
			// Reads one object in the GetBytes form. The binder checks each type named in the
			// stream, the cast throws if the root is not a TrackEntry, and no constructor runs, so
			// NonSerialized fields come back as null, 0 or false.
			BinaryFormatter bf = new BinaryFormatter();
			bf.Binder = new TrackEntryBinder();
			return (TrackEntry)bf.Deserialize(s);
		}

		/// <summary>
		/// limits binary track data to the types a track entry is made of
		/// </summary>
		private sealed class TrackEntryBinder : SerializationBinder
		{
			public override Type BindToType(string assemblyName, string typeName)
			{
				// With throwOnError false, GetType returns null for a name it cannot resolve, and
				// that null is rejected the same way as a disallowed type.
				Type type = Type.GetType(typeName + ", " + assemblyName, false);
				if (type == null || !IsTrackDataType(type))
					throw new SerializationException("Unexpected type in track data: " + typeName);
				return type;
			}

			private static bool IsTrackDataType(Type type)
			{
				// Arrays are judged by their innermost element type, so int[] or AttributeSet[]
				// pass exactly when int or AttributeSet would.
				while (type.IsArray)
					type = type.GetElementType();
				if (type.IsPrimitive || type == typeof(string) || type == typeof(DateTime) || type == typeof(decimal))
					return true;
				// Bitmap and any other Image subclass pass, since albumImage is part of the
				// serialized graph.
				if (typeof(Image).IsAssignableFrom(type))
					return true;
				System.Reflection.Assembly asm = type.Assembly;
				// Anything else must come from the assembly of TrackEntry, AttributeSet or
				// TrackCollection; other framework types not covered above, such as generic
				// collections, are refused.
				return asm == typeof(TrackEntry).Assembly || asm == typeof(AttributeSet).Assembly || asm == typeof(TrackCollection).Assembly;
			}
		}

		/// <summary>
		/// converts a track entry to an XML document
		/// </summary>
		public XmlDocument ConvertToXml()
		{
			// create a temp stream where we'll store the string.
			MemoryStream ms = new MemoryStream();

			// we need a stream writer to get it into the stream
			StreamWriter sw = null;
			try
			{
				sw = new StreamWriter(ms);
				// XmlSerializer writes public read/write properties and public fields not marked
				// XmlIgnore, and reading ClipURL during serialization can fetch a vendor "7" clip.
				XmlSerializer xs = new XmlSerializer(this.GetType());
				xs.Serialize(sw, this);
			}
			catch (SystemException se)
			{
				// Any SystemException propagates to the caller after the finally block has closed
				// the writer.
				throw (se);
			}
			finally
			{
				// Closing the writer flushes its buffer into ms and closes ms as well; ToArray
				// below still works on a closed MemoryStream.
				if (sw != null)
					sw.Close();	
			}

			// now read the contents from the memory stream and convert to an XmlDocument
			XmlDocument doc = new XmlDocument();
			Encoding uTF = Encoding.UTF8; 
			// The bytes are decoded as UTF-8, the default encoding of a StreamWriter created
			// without one, and parsed back into a document.
			doc.LoadXml(uTF.GetString(ms.ToArray()));
			return doc;
		}

		/// <summary>
		/// converts a string into a track entry
		/// </summary>
		public static TrackEntry LoadFromXml(string xmlTrack)
		{
			// load the XML document
			XmlDocument doc = new XmlDocument();
			// With no resolver, the parser does not fetch external DTDs or entities named in the
			// input.
			doc.XmlResolver = null;
			// Created before parsing, so any failure, whether malformed XML or a document that
			// does not deserialize, returns this default track and never null.
			TrackEntry track = new TrackEntry();
			try
			{			
				doc.LoadXml(xmlTrack);

				// get the document element
				XmlElement root = doc.DocumentElement;

				// we need an xmlReader in order to deserialize the object
				XmlNodeReader xr = new XmlNodeReader(root);

				// now convert the element into a track entry using the deserializer.
				XmlSerializer xs = new XmlSerializer(track.GetType());
				// XmlSerializer builds its own instance through the parameterless constructor and
				// assigns the elements it finds through the setters; members absent from the XML
				// keep their initializer values.
				track = (TrackEntry)xs.Deserialize(xr);
			}
			catch (Exception) {}
            return track;
		}

        /// <summary>
        /// This is to only load the image from the web
        /// It returns true if it got the file, false if it did not
        /// </summary>
        /// <returns>Whether it got the file from the web successfully</returns>
        public bool LoadImageFromWeb()
        {
            // retry loops in case image request times out
            int retries = 0;
            // Without a cover URL nothing is fetched and the result is false.
            if (albumCoverURL.Length > 0)
            {
                // Example: album ID 42 on an Owned track gives userAppDataPath followed by
                // "\OwnedAlbumCovers\42.jpg", while World and other non-owned types use
                // RecAlbumCovers; an unset album ID still produces a name, "-1.jpg".
                string filePath = userAppDataPath + "\\" + ((TrackType == TrackCollection.TrackType.Playlist || TrackType == TrackCollection.TrackType.Owned || TrackType == TrackCollection.TrackType.PublishedPlaylistOwned) ? OWNED_ALBUMCOVERS_DIR : REC_ALBUMCOVERS_DIR) + "\\" + this.itAlbumID + ".jpg";
                // An existing file counts as nothing fetched: the method returns false without
                // checking or replacing the file.
                if (!System.IO.File.Exists(filePath))
                {
                    // At most two attempts are made, with retries at 0 and then 1, and only a
                    // WebException leads to the second one.
                    while (retries <= 1)
                    {        
                        // get album image from the web
                        // we want to throw exceptions to the caller
                        // currently, LoadImage's single caller all try/catch image load exceptions with soft error handling

                        WebRequest imgRequest = WebRequest.Create(albumCoverURL);
                        // Each attempt has a 2000 ms timeout, so an unresponsive server costs
                        // about four seconds before false is returned.
                        imgRequest.Timeout = 2000;
                        try
                        {
                            WebResponse imgResponse = imgRequest.GetResponse();
                            using (imgResponse)
                            {
                                // The body is decoded into a Bitmap and saved again as JPEG,
                                // whatever format the server sent.
                                Bitmap img = new Bitmap(imgResponse.GetResponseStream());
                                img.Save(filePath, System.Drawing.Imaging.ImageFormat.Jpeg);
                                imgResponse.Close();
                                img.Dispose();
                            }
                            return true;
                        }
                        catch (WebException)
                        {
                            retries ++;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// load the currently attached album image into a bitmap of the given size
        /// </summary>
        public virtual Image LoadImage(Size newSize, bool fetch)
        {
            return LoadImage(newSize, fetch, true);
        }

        public virtual Image LoadImage(Size newSize, bool fetch, bool returnImage)
        {
            // create a non-image as a place holder, in case this one bombs
            Image img = null;
            Bitmap source = null;

            bool useDefaultImage = true;

            // Only matched tracks, with sirenID above zero and idType VBTrack, look for a cover at
            // all; the flag also chooses between the no_art and not_recognized resources below.
            bool myAudioID = ((this.sirenID > 0) && (this.idType == TrackCollection.TrackIDType.VBTrack));
            
            try
            {
                // MyWorld has a feature where it returns an image with a bad, non-unique filename 
                // when it doesn't have an album image.
                bool hadImage = false;
                string filePath = string.Empty;

                if (myAudioID && albumCoverURL.Length > 0)
                {
                    try
                    {
                        // Both cover folders are created on demand; a failure here is ignored and
                        // shows up later as a missing file or a failed download.
                        if (!System.IO.Directory.Exists(System.IO.Path.Combine(userAppDataPath, OWNED_ALBUMCOVERS_DIR)))
                            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(userAppDataPath, OWNED_ALBUMCOVERS_DIR));
                        if (!System.IO.Directory.Exists(System.IO.Path.Combine(userAppDataPath, REC_ALBUMCOVERS_DIR)))
                            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(userAppDataPath, REC_ALBUMCOVERS_DIR));
                    }
                    catch
                    { }
                    // Same path rule as LoadImageFromWeb, so the file that method writes is the
                    // file checked here.
                    filePath = userAppDataPath + "\\" + ((TrackType == TrackCollection.TrackType.Playlist || TrackType == TrackCollection.TrackType.Owned || TrackType == TrackCollection.TrackType.PublishedPlaylistOwned) ? OWNED_ALBUMCOVERS_DIR : REC_ALBUMCOVERS_DIR) + "\\" + this.itAlbumID + ".jpg";
                    if (!System.IO.File.Exists(filePath))
                    {
                        // Without fetch, a missing cover simply means no image; the web is used
                        // only when the caller asks for it.
                        if (fetch)
                        {
                            hadImage = LoadImageFromWeb();
                            if (hadImage)
                            {
                                // After a download the file is checked again: a file of
                                // BAD_ALBUMCOVER_FILESIZE bytes stays on disk but counts as no
                                // image.
                                System.IO.FileInfo myFileInfo = new System.IO.FileInfo(filePath);
                                hadImage = (myFileInfo.Length != BAD_ALBUMCOVER_FILESIZE); // 631 bytes is the default crappy image we get back from MW when no image exists
                            }
                        }
                    }
                    else
                    {
                        // even though the file already exists, still do this type of check so our images for TrackFilter views (sharedlib) don't get old version of bad image.
                        System.IO.FileInfo myFileInfo = new System.IO.FileInfo(filePath);
                        if (myFileInfo.Length != BAD_ALBUMCOVER_FILESIZE)
                            hadImage = true;
                    }
                }
                if (hadImage)
                {
                    // With returnImage false the call only makes sure the file is present; img
                    // stays null, and null is returned even when a cover exists.
                    if (returnImage)
                    {
                        // Create a bitmap to be returned
                        if (source == null)
                        {
                            source = new Bitmap(filePath);
                        }
                        // The file is scaled to exactly newSize, which can change its aspect
                        // ratio.
                        img = new Bitmap(source, newSize);
                        useDefaultImage = false;
                    }
                }
                else
                {
                    useDefaultImage = true;
                }
            }
            catch (Exception)
            {
                // Any failure while reading or scaling the cover falls back to the built-in image.
                useDefaultImage = true;
            }

            if (useDefaultImage)
            {
                if (returnImage)
                {
                    // not able to load image from web - load no_art or not_recognized image resources, depending on size                
                    string resName = String.Empty;
                    
                        if (myAudioID)
                        {
                            // Resource names follow the requested width: 60 gives no_art_60.png,
                            // and any width other than 40, 50, 60, 80 or 120 gets no_art_120.png.
                            switch (newSize.Width)
                            {
                                case 40:
                                    resName = "SerenadeLibrary.Resources.no_art_40.png";
                                    break;
                                case 50:
                                    resName = "SerenadeLibrary.Resources.no_art_50.png";
                                    break;
                                case 60:
                                    resName = "SerenadeLibrary.Resources.no_art_60.png";
                                    break;
                                case 80:
                                    resName = "SerenadeLibrary.Resources.no_art_80.png";
                                    break;
                                case 120:
                                    resName = "SerenadeLibrary.Resources.no_art_120.png";
                                    break;
                                default:
                                    resName = "SerenadeLibrary.Resources.no_art_120.png";
                                    break;
                            }
                        }     
                        else
                        {
                            // Unmatched tracks use the not_recognized set, but a width outside the
                            // list still falls back to no_art_120.png, the same default as matched
                            // tracks.
                            switch (newSize.Width)
                            {
                                case 40:
                                    resName = "SerenadeLibrary.Resources.not_recognized_40.png";
                                    break;
                                case 50:
                                    resName = "SerenadeLibrary.Resources.not_recognized_50.png";
                                    break;
                                case 60:
                                    resName = "SerenadeLibrary.Resources.not_recognized_60.png";
                                    break;
                                case 80:
                                    resName = "SerenadeLibrary.Resources.not_recognized_80.png";
                                    break;
                                case 120:
                                    resName = "SerenadeLibrary.Resources.not_recognized_120.png";
                                    break;
                                default:
                                    resName = "SerenadeLibrary.Resources.no_art_120.png";
                                    break;
                            }
                        }

                        // This part lies outside the try, so a failure loading the embedded
                        // resource reaches the caller; the resource bitmap is then stretched to
                        // newSize, so a request of 100x100 rescales the 120 image.
                        Stream imgstream = this.GetType().Assembly.GetManifestResourceStream(resName);
                        img = new System.Drawing.Bitmap(imgstream); // Create a bitmap to be returned
                        img = new Bitmap(img, newSize); // resize to modal's size
                  
                }
            }
            return img;
        }

        public override string ToString()
        {
            // itDuration is read as milliseconds, and removing the millisecond part leaves whole
            // seconds, so 245678 produces "Artist - Name 00:04:05".
            TimeSpan t = new TimeSpan(0, 0, 0, 0, this.itDuration);

            // this ToString() overload isn't locale aware, so strip the milliseconds and keep it simple
            t = t.Subtract(new TimeSpan(0, 0, 0, 0, t.Milliseconds));

            return String.Format("{0} - {1} {2}", itArtist, itName, t);
        }

        public string ToStringNoTime()
        {
            // Quotes the name and leaves out the duration.
            return String.Format("'{0}' by {1}", itName, itArtist);
        }

		/// <summary>
		/// saves the metadata information
		/// </summary>
		public void Save(NullTypeBinaryWriter bw)
		{
            // Writes fields in a fixed order that Load reads back one for one, so adding, removing
            // or reordering a write breaks every existing saved file unless Load changes the same
            // way. Members not written here, such as trackType, playlistName, playcount,
            // resolvedClipURL and albumImage, come back at their defaults.
            bw.Write(TrackDatabaseID);
            bw.Write(sirenID);
            bw.Write((int)idType);
            // DateTimes are written as Ticks only; Load rebuilds them with new DateTime(ticks),
            // which does not keep the Kind.
            bw.Write(lastMatchAttempt.Ticks);
            bw.Write(itName);
            bw.Write(itArtist);
            // verifiedName and verifiedArtist stay null unless they were set, and they are passed
            // to the writer as they are.
            bw.Write(verifiedName);
            bw.Write(verifiedArtist);
			bw.Write(itArtistID);
            bw.Write(itAlbumID);
            bw.Write(itAlbum);
			// The clip, free-song and cover URLs pass through StringClass.DoSomething before
			// writing, and Load applies StringClass.UndoSomething to the same three fields, so the
			// two calls must stay paired.
			bw.Write(StringClass.DoSomething(itClipURL));	//Obfuscate URLs. 
            bw.Write(itClipVendorId);
            bw.Write(vendorTrackURL);
            bw.Write(vendorAlbumURL);

            bw.Write(StringClass.DoSomething(freeSongURL));
            
            bw.Write(itVendorID);
            bw.Write(StringClass.DoSomething(albumCoverURL));
            // itYear is a short, so this writes two bytes and Load reads it with ReadInt16;
            // changing the field type changes the format.
            bw.Write(itYear);
            bw.Write(itSize);
            bw.Write(dateAdded);
            bw.Write(itRating);
            bw.Write(itRatingType);
            bw.Write(itNeedsUploading);
            bw.Write(playOrderIndex);
            bw.Write(lastUpload.Ticks);
            bw.Write(itDuration);
            bw.Write(itLocation);
            bw.Write(playedDate.Ticks);
			bw.Write(isPodcast);
            bw.Write(itTrackId);
            bw.Write(trackIndex);
            bw.Write(sourceID);
            bw.Write(playlistID);
            bw.Write(sharedLibraryName);
            bw.Write(protectedDRM);
            bw.Write(ASIN);
            bw.Write(persistentID);
            // Attribute sets come last, as a count followed, for each set, by its ID, the length
            // of the bytes produced by DocLibrary.Encryptor and those bytes; a null array and an
            // empty one both write a count of 0.
            if (attributeSets != null && attributeSets.Length > 0)
            {
                bw.Write(attributeSets.Length);
                for (int i = 0; i < attributeSets.Length; i++)
                {
                    AttributeSet set = attributeSets[i];
                    bw.Write(set.ID);
                    byte[] bEnc = DocLibrary.Encryptor.TransformFinalBlock(set.Attributes, 0, set.Attributes.Length);
                    // Load reads this length to know how many transformed bytes follow.
                    bw.Write(bEnc.Length);
                    bw.Write(bEnc);
                }
            }
            else
                bw.Write(0);
		}

		/// <summary>
		/// reads back the metadata information written by Save, field for field
		/// </summary>
		public static TrackEntry Load(NullTypeBinaryReader br)
		{
            // Creates the track through the parameterless constructor, so everything Save does not
            // write keeps its initializer value, and then reads each field in the order Save wrote
            // it.
            TrackEntry t = new TrackEntry();
            t.TrackDatabaseID = br.ReadInt32();
            t.sirenID = br.ReadInt32();
            t.idType = (TrackCollection.TrackIDType)br.ReadInt32();
            t.lastMatchAttempt = new DateTime(br.ReadInt64());
            t.itName = br.ReadString();
            t.itArtist = br.ReadString();
            t.verifiedName = br.ReadString();
            t.verifiedArtist = br.ReadString();
            t.itArtistID = br.ReadInt32();
            t.itAlbumID = br.ReadInt32();
            t.itAlbum = br.ReadString();
            t.itClipURL = StringClass.UndoSomething(br.ReadString());
            t.itClipVendorId = br.ReadString();
            t.vendorTrackURL = br.ReadString();
            t.vendorAlbumURL = br.ReadString();
            t.freeSongURL = StringClass.UndoSomething(br.ReadString());
            t.itVendorID = br.ReadInt32();
            t.albumCoverURL = StringClass.UndoSomething(br.ReadString());
            t.itYear = br.ReadInt16();
            t.itSize = br.ReadInt32();
            t.dateAdded = br.ReadString();
            t.itRating = br.ReadSingle();
            t.itRatingType = br.ReadInt32();
            t.itNeedsUploading = br.ReadInt32();
            t.playOrderIndex = br.ReadInt32();
            t.lastUpload = new DateTime(br.ReadInt64());
            t.itDuration = br.ReadInt32();
            t.itLocation = br.ReadString();
            t.playedDate = new DateTime(br.ReadInt64());
            t.isPodcast = br.ReadBoolean();
            t.itTrackId = br.ReadInt32();
            t.trackIndex = br.ReadInt32();
            t.sourceID = br.ReadInt32();
            t.playlistID = br.ReadInt32();
            t.sharedLibraryName = br.ReadString();
            t.protectedDRM = br.ReadBoolean();
            t.ASIN = br.ReadString();
            t.persistentID = br.ReadString();
            // A count of 0 leaves attributeSets null, matching a track that had no sets when it
            // was saved.
            int setCount = br.ReadInt32();
            if (setCount > 0)
            {
                t.attributeSets = new AttributeSet[setCount];
                for (int i = 0; i < setCount; i++)
                {
                    int id = br.ReadInt32();
                    // The inner ReadInt32 supplies the length Save wrote; that many bytes are read
                    // and passed through DocLibrary.Decryptor to rebuild the set's attributes.
                    byte[] bEnc = br.ReadBytes(br.ReadInt32());
                    t.attributeSets[i] = new AttributeSet(id, DocLibrary.Decryptor.TransformFinalBlock(bEnc, 0, bEnc.Length));
                }
            }
            return t;
		}

        /// <summary>
        /// Byte positions examined by AttributesType; the largest is 108.
        /// </summary>
        private static int[] tagChars = {5,6,7,8,9,10,11,12,13,
                            25,26,27,28,29,30,31,32,33,34,35,
                            40,41,42,43,44,45,46,47,
                            52,53,54,55,56,57,58,59,60,61,62,63,64,65,66,67,68,69,
                            70,71,72,73,74,75,76,77,78,79,
                            81,82,83,84,85,86,87,88,89,90,91,92,93,94,
                            96,97,98,99,100,101,102,103,104,105,106,107,108};
        [XmlIgnore]
        public TrackCollection.AttributesType AttributesType
        {
            get
            {
                // No sets at all counts as Tagged, the same result as a single set with a non-zero
                // byte at a listed position.
                if (attributeSets == null || attributeSets.Length < 1) return TrackCollection.AttributesType.Tagged;   // there should always be one, tagged or backstop

                // there should be at least 1 attribute.  if there are more, then it's collaborative
                if (attributeSets.Length > 1) return TrackCollection.AttributesType.Collaborative;

                // Only the first set's bytes at the listed positions are examined: any non-zero
                // byte makes the track Tagged, and all zeros make it Backstop. For example, a set
                // whose only non-zero byte is at index 0 is Backstop, since 0 is not listed.
                byte[] ba = attributeSets[0].Attributes;
                for (int i = 0; i < tagChars.Length; i++)
                {
                    if (ba[tagChars[i]] != 0)
                        return TrackCollection.AttributesType.Tagged;
                }
                return TrackCollection.AttributesType.Backstop;
            }
        }

        // checks to see if either playstream or playlist clips should be played
        public bool IsClipPlayable(bool playstreamClips, bool playlistClips, bool overrideClipPlay)
        {
            // Each clip kind needs a non-empty itClipURL plus its own switch, and overrideClipPlay
            // stands in for either switch. For example, a World Song track with a URL plays when
            // playstreamClips is true or the override is set, whatever playlistClips says.
            if (IsPlaylistClip && itClipURL.Length > 0)
            {
                if (playlistClips || overrideClipPlay)
                {
                    return true;
                }
            }
            if (this.IsPlaystreamClip && itClipURL.Length > 0)
            {
                if (playstreamClips || overrideClipPlay)
                {
                    return true;
                }
            }

            return false;
        }
	}
}
