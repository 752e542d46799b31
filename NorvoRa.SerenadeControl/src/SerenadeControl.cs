using System;
using System.Text;
using System.Collections;
using System.Diagnostics;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using Codes;
using NorvoRa.SerenadeLibrary;
using NorvoRa.RenlaVo;
using NorvoRa.ObvoTix;
using NorvoRa.TrackID;

namespace NorvoRa.SerenadeControl
{
    public class SerenadeControl
    {
        /// <summary>
        /// Names for the int results of creating an account: zero for success and a distinct
        /// negative value for an existing email, an existing user name, or any other failure.
        /// </summary>
        public enum CreateUserReturnCode : int
        {
            SUCCESS = 0,
            EMAIL_EXISTS = -1,
            USERNAME_EXISTS = -2,
            UNSPECIFIED_ERROR = -3
        }

        /// <summary>
        /// Added to the requested count in queuePlaylistTracksRequest, so a request for 5 upcoming
        /// playlist tracks makes the worker gather up to 15.
        /// </summary>
        public const int MAX_REC_TRACKS = 10;
        /// <summary>
        /// A batch from getUnidentifiedTracks holding more than this many tracks puts
        /// HandleGetSirenIds back into the quick scanning phase; with 500-track batches, any batch
        /// of 101 or more does so.
        /// </summary>
        public const int MAX_RESPONSE_TRACKS = 100;
        public const string SERENADE_PLAYLIST = "Serenade";
        public const int MEDIAPLAYER_EVENT_LULL = 1;
        /// <summary>
        /// Used as a sleep length in milliseconds by WaitForCOMCallsEnabled, by the workers'
        /// start-up waits and by GetWorldTracks, so WaitForCOMCallsEnabled's thirtieth pass comes
        /// after roughly 30 seconds.
        /// </summary>
        public const int DEFAULT_PAGELENGTH = 1000;
        public const int MINIMUM_USER_OWNED_MATCHES = 10;
        public const int MINIMUM_USER_UNOWNED_MATCHES = 5;
        public const int TRACK_LOCKED = 10;
        /// <summary>
        /// Batch size for unidentified-track lookups and for reloadMetaDataLibrary's detail
        /// requests, and the result count asked of the recommender; the album-cover loop also runs
        /// an extra lookup at every index that is a multiple of it.
        /// </summary>
        public const int MAX_GET_SIRENIDS = 500;
        /// <summary>
        /// Both file names are joined to the temporary directory chosen from the settings; the
        /// library load reads them and ThreadSaveLibrary writes them back.
        /// </summary>
        public const string LIBRARY_FILENAME = "Soundflavor.bin";
        public const string PUBPLAYLIST_FILENAME = "SFP.bin";
        /// <summary>
        /// Milliseconds; used as the delay of the one-shot resync timer, as the back-off after a
        /// failed lookup, as the pause between background scan rounds, and as the TotalTime given
        /// to unmatched published-playlist tracks.
        /// </summary>
        public const int RESYNCH_TIMEOUT = 30000;
        /// <summary>
        /// versionNeedsRescanning tests the saved library version against this during the library
        /// load; unless DocLibrary.newerVersion returns -1 for that pair, setupForRescan clears
        /// every track's id.
        /// </summary>
        public const string RESCAN_VERSION = "1.0.33.0";                  // This is the latest version where the matching data changed enough to require users to re-scan
        public const string DELETE_CACHE_VERSION = "1.2.37.0";            // This is the version where a new genre scheme was devised
        public const string DELETE_SOUNDFLAVOR_BIN = "1.0.105.0";
        /// <summary>
        /// Only checked when the rescan test above does not apply, so one start-up never runs both
        /// the rescan and the metadata reload.
        /// </summary>
        public const string RELOAD_METADATA_VERSION = "1.2.37.0";           // This is the version where a new afterhours flag was added

        private const string API_KEY = "YOUR_API_KEY";

        /// <summary>
        /// Native id of the calling thread, which differs from the managed thread id;
        /// SetPriorityToVeryLow needs it to find the matching ProcessThread.
        /// </summary>
        [DllImport("KERNEL32")]
        public static extern int GetCurrentThreadId();

        //  Soundflavor Library Events
        public playerPlaylistEventHandler OnRecentlyPlayedChanged;
        /// <summary>
        /// Public delegate fields rather than events, so a holder can assign, combine or invoke
        /// them directly; invoking one that has no handler throws a NullReferenceException, which
        /// is why calls here test the field first.
        /// </summary>
        public playerPlaylistEventHandler OnRecentlyAddedChanged;
        public playerEventHandler OnPlaylistsChanged;
        public playerChangedPlaylistsEventHandler OnRecheckDatagridTracks;
        public playerReferenceTrackHandler OnReferenceTrackReturned;
        public playerRecPlaylistEventHandler OnRecsProcessed;
        public playerMuzeClipEventHandler OnMuzeClipPlaying;

        //  Soundflavor Control Events
        public playerControlEventHandler OnPlayerPlay;
        /// <summary>
        /// The private m_player_ handlers below forward the player's play, stop, quit,
        /// database-change, passive-finish, play-start and play-button notifications to these
        /// fields unchanged.
        /// </summary>
        public playerStopEventHandler OnPlayerStop;
        public playerEventHandler OnPlayerQuitting;
        public playerControlEventHandler OnPlayerPlayingTrackChanged;
        public playerDatabaseEventHandler OnPlayerDatabaseChanged;
        public playerEventHandler OnLogonFailure;
        public playerStatusMessageHandler OnStatusMessage;
        /// <summary>
        /// Raised by HandleTrackIdent with the looked-up tracks and false when a request was not
        /// flagged as a newly added track.
        /// </summary>
        public playerTrackIdentHandler OnPlayingTrackIdentified;
        public playerGetPlaylistHandler OnGetPlaylistFinished;
        public playerGetPlaylistHandler OnGetNonSavePlaylistFinished;
        /// <summary>
        /// Raised by HandleTextSearch with the artist-field matches first and the song-field
        /// matches second.
        /// </summary>
        public playerGetTextSearchHandler OnTextSearchFinished;
        /// <summary>
        /// Also raised by DatabaseChangesHandler with the added track and 0 whenever the library's
        /// addTrack returns true.
        /// </summary>
        public playerReferenceTrackHandler OnRatingChanged;
        /// <summary>
        /// Raised by HandlePlaylistTracksIdent with the upcoming tracks, the playing track's
        /// TrackID and the playlist id.
        /// </summary>
        public playerPlaylistTracksIdentHandler OnPlaylistTracksIdentified;
        public playerPassiveFinishEventHandler OnTrackFinishedPlaying;
        public playerEventHandler OnSetPlayButton;
        public testHandler OnTextResults;
        /// <summary>
        /// Receives message texts from the player, the web client and this class;
        /// updateMediaPlayerTrackIDs also sends the text "ExitApplication" through it when the user
        /// cancels, so a handler can tell that text apart from a message to show.
        /// </summary>
        public messageBoxOKHandler OnMessageBoxOK;
        /// <summary>
        /// ThreadSaveLibrary reports a full disk through this modeless box; the player's modeless
        /// messages arrive here too once StartUpPlayer has subscribed them.
        /// </summary>
        public messageBoxOKHandler OnModelessBoxOK;

        //  Session Events
        public playerNewTrackAddedHandler OnNewTrackAdded;
        /// <summary>
        /// InitializeMediaPlayerLibrary raises this early when the saved library has matches and at
        /// most 20 tracks left to quick scan; HandleGetSirenIds can raise it after a scan round
        /// while m_doLibraryReady is true.
        /// </summary>
        public playerEventHandler OnLibraryReady;
        /// <summary>
        /// Called by HandleGetSirenIds with the total track count when a quick scan begins; it is
        /// not called when that count is zero.
        /// </summary>
        public OnLibraryFastScanStartingHandler OnLibraryFastScanStarting;
        /// <summary>
        /// Called at most once per run of HandleGetSirenIds, after the first full pass over
        /// unidentified tracks, with the matched count and the total count.
        /// </summary>
        public OnLibrarySlowScanStartingHandler OnLibrarySlowScanStarting;
        public OnLibrarySlowScanFinishedHandler OnLibrarySlowScanFinished;
        /// <summary>
        /// Raised after a successful lookup batch only while m_notifyMatchedIDs is true, and the
        /// raising code clears that flag first, so it fires once per setting.
        /// </summary>
        public playerEventHandler OnMatchedIDs;
        /// <summary>
        /// Gets a progress percentage in steps of 5 from updateMediaPlayerTrackIDs when status
        /// reporting is on.
        /// </summary>
        public playerAccessingHandler OnAccessingPlayer;
        public playerEventHandler OnXmlFileChanged;
        public playerTrackPlayEventHandler OnTrackPlayStarted;
        /// <summary>
        /// Given an Exception built from the library loader's access-denied text, or the exception
        /// caught while publishing a playlist.
        /// </summary>
        public playerSendErrorHandler OnSendError;

        /// <summary>
        /// Created by LoadOptions for the iTunes player type; the passthrough members and most
        /// workers call it.
        /// </summary>
        private IMediaPlayer m_player;
        /// <summary>
        /// Replaced with a new object by each InitializeMediaPlayerLibrary run; that object is also
        /// the lock several threads take around library changes, while some paths lock
        /// m_library.library instead.
        /// </summary>
        private xmlMediaPlayerLibrary m_library;
        /// <summary>
        /// Web-service client built in LoadOptions from the host, user name and decoded password in
        /// the settings.
        /// </summary>
        private NorvoRa.RenlaVo.RenlaVo m_siren;
        /// <summary>
        /// Built in the constructor; its Database is refreshed from attribute arrays after the
        /// library load and after each identification reply, and MakePlaylist and
        /// GetOwnedRecommendations query it.
        /// </summary>
        private SongRecommender m_recommender;
        /// <summary>
        /// Holds the InitializeMediaPlayerLibrary thread so Initialize can skip, abort or restart
        /// it and StopThreads can abort it.
        /// </summary>
        private Thread m_initLibThread;
        /// <summary>
        /// SaveLibrary starts a new save thread only when this is null or has finished.
        /// </summary>
        private Thread m_saveThread;
        protected Thread m_databaseChangesThread;
        protected Thread m_selectedThread;
        protected Thread m_getSirenIdThread;
        protected Thread m_fingerprintVerifyThread;
        protected Thread m_getTextSearchThread;
        protected Thread m_trackIdentThread;
        protected Thread m_playlistTracksIdentThread;
        protected Thread m_saveRecsThread;
        /// <summary>
        /// One auto-reset event per queued worker: a single Set wakes its worker once, and the
        /// worker then drains everything in its queue, so several enqueues made before it wakes are
        /// still handled.
        /// </summary>
        protected AutoResetEvent m_resetDBEvent;
        protected AutoResetEvent m_resetSelectedEvent;
        protected AutoResetEvent m_resetTextSearchEvent;
        protected AutoResetEvent m_resetTrackIdentEvent;
        protected AutoResetEvent m_resetPlaylistTracksIdentEvent;
        protected AutoResetEvent m_saveRecsEvent;
        /// <summary>
        /// Each Queue holds fixed-size groups of untyped items that producer and worker must agree
        /// on: two arrays per database change, six items per recommendation request, one string per
        /// text search, three items per track or playlist identification and two per cache save.
        /// </summary>
        protected Queue m_databaseChangesQueue;
        protected Queue m_selectedQueue;
        protected Queue m_textSearchQueue;
        protected Queue m_trackIdentQueue;
        protected Queue m_playlistTracksIdentQueue;
        protected Queue m_saveRecsQueue;
        protected bool m_gettingSongPrintIds;
        /// <summary>
        /// True while HandleSelectedRecommendations is draining its queue, false while it waits.
        /// </summary>
        protected bool m_gettingRecommendations;
        protected bool m_gettingPlaylists;
        protected bool m_gettingTextSearch;
        /// <summary>
        /// Set by Initialize before the load thread starts and cleared when the load finishes or
        /// fails; DatabaseChangesHandler, HandleGetSirenIds, HandleFingerprintVerify and
        /// GetWorldTracks wait while it is true, and ThreadSaveLibrary refuses to save.
        /// </summary>
        private bool m_initializing;
        /// <summary>
        /// Passed by reference to the library loader, which can set it;
        /// InitializeMediaPlayerLibrary stops right after the load when it is true.
        /// </summary>
        private bool m_exitApp;
        /// <summary>
        /// Set by HandlePlaylistTracksIdent when a playlist ran out before the requested count was
        /// gathered; only the public setter clears it.
        /// </summary>
        private bool m_finishedplaylistIdent;
        /// <summary>
        /// Null until LoadOptions runs.
        /// </summary>
        protected Options m_userOptions;

        /// <summary>
        /// When true, HandleGetSirenIds reloads every track's cover image once after a scan round
        /// and then clears it.
        /// </summary>
        protected bool m_refetchAlbumCovers;
        /// <summary>
        /// True while HandleGetSirenIds works through a large backlog; set when a scan starts or a
        /// batch exceeds MAX_RESPONSE_TRACKS, and cleared after each full pass.
        /// </summary>
        protected bool m_inQuickScanningPhase;
        /// <summary>
        /// Milliseconds for the last successful HandleGetSirenIds batch, measured from the end of
        /// the previous batch or the start of the round.
        /// </summary>
        protected int m_millisecondsForOneGetSirenIDLoop;
        protected ArrayList m_millisecondsForOneFingerprint;

        /// <summary>
        /// Set from the library's stored version after each successful load, before
        /// ThreadSaveLibrary overwrites that version on save.
        /// </summary>
        private System.Version m_previousLibraryVersion;
        /// <summary>
        /// Holds the running program's version string passed to LoadOptions; the library loader
        /// receives it and ThreadSaveLibrary stamps it into the library before writing.
        /// </summary>
        private string m_newUserStartup;
        private string m_siteURL;
        protected string m_addToPlaylistName;

        /// <summary>
        /// When false, the end of a database-change batch arms the resync timer and a file-change
        /// event starts a resync at once; tmrResynch_Start sets it true each time it runs, and the
        /// database handler sets it back to false when tracks or local playlists change.
        /// </summary>
        protected bool m_ignoreFileWatch;
        /// <summary>
        /// Set when a local playlist in the main library was updated from a player change, and
        /// cleared when a resync finishes.
        /// </summary>
        protected bool m_expectingFileChange;
        /// <summary>
        /// Sum of identification times for fingerprint attempts that returned metadata; attempts
        /// that returned null or threw add nothing.
        /// </summary>
        public TimeSpan m_totalFingerPrintingTimeSpan;
        /// <summary>
        /// Counts fingerprint attempts that returned, whether or not they found metadata.
        /// </summary>
        public int m_totalTracksProcessed;
        /// <summary>
        /// One-shot timer: created disarmed, armed for RESYNCH_TIMEOUT with no period, and disarmed
        /// again when it fires, when a resync starts and when StopThreads runs.
        /// </summary>
        private System.Threading.Timer tmrResynch;
        private bool m_doLibraryReady;
        private bool m_notifyMatchedIDs;
        /// <summary>
        /// Thread running backgroundLibraryResynchronizer; StopThreads aborts it if it is alive.
        /// </summary>
        private Thread m_libraryResynchThread;
        /// <summary>
        /// True from the moment tmrResynch_Start launches a resync until that resync's finally
        /// block; a later start waits until it is false, so one reload runs at a time.
        /// </summary>
        public bool m_resynchingLibrary;

        /// <summary>
        /// Reads the registry: each install flag is whether that player's key exists under
        /// LocalMachine, and the player type comes from the default value of the .mp3 key under
        /// ClassesRoot. A default value of "iTunes.mp3" yields the iTunes type; any other value,
        /// including a missing one, yields WMP.
        /// </summary>
        private void AbnormalExitIsPlayerRunning(out bool aItunes, out bool aMediaPlayer, out Options.MediaPlayerTypes aType)
        {
            //  make sure iTunes is installed or Windows Media Player 11 is installed and is the default player
            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine;
            // OpenSubKey returns null for a missing key, so each flag is just whether that key
            // exists.
            key = key.OpenSubKey(@"SOFTWARE\Apple Computer, Inc.\iTunes");
            aItunes = (key != null);
            
            // key was replaced by the subkey above, so it is reset to the LocalMachine root before
            // the second lookup.
            key = Microsoft.Win32.Registry.LocalMachine;
            key = key.OpenSubKey(@"SOFTWARE\Microsoft\MediaPlayer");
            aMediaPlayer = (key != null);

            // The empty value name reads the key's default value, which names the file type
            // registered for .mp3 files.
            Microsoft.Win32.RegistryKey key1 = Microsoft.Win32.Registry.ClassesRoot;
            Microsoft.Win32.RegistryKey key2 = key1.OpenSubKey(@".mp3");
            if ((string)key2.GetValue("") == "iTunes.mp3")
            {
                aType = Options.MediaPlayerTypes.iTunes;
            }
            else
            {
                aType = Options.MediaPlayerTypes.WMP;
            }
        }

        /// <summary>
        /// Relays the web client's logon failure to OnLogonFailure; LoadOptions subscribes it.
        /// </summary>
        public void siren_OnLogonFailure()
        {
            if (OnLogonFailure != null)
            {
                OnLogonFailure.Invoke();
            }
        }

        /// <summary>
        /// Null until LoadOptions has run; the members that build temporary paths or branch on the
        /// player type read it.
        /// </summary>
        public Options UserOptions
        {
            get { return m_userOptions; }
        }

        /// <summary>
        /// Loads the settings, then connects what rests on them: the player that is installed and
        /// owns .mp3 files, and the web client of the settings' host and account.
        /// </summary>
        public void LoadOptions(string currentVersion, ref string prevVersion)
        {
            // Options.LoadOptions can rewrite prevVersion through the reference, and the caller
            // sees that value.
            m_userOptions = Options.LoadOptions(currentVersion, ref prevVersion);
            // Kept for the library load and save, which pass it to the loader and stamp it into
            // the saved library.
            m_newUserStartup = currentVersion;

            bool iTunesInstalled, mediaPlayerInstalled;
            Options.MediaPlayerTypes playerType;
            // Records which player owns .mp3 files in the settings, which later members branch on.
            AbnormalExitIsPlayerRunning(out iTunesInstalled, out mediaPlayerInstalled, out playerType);
            m_userOptions.PlayerType = playerType;
            // Only the iTunes type creates a player object here; for WMP, m_player keeps whatever
            // it held before.
            if (playerType == Options.MediaPlayerTypes.iTunes)
            {
                m_player = new iTunesInterface();
            }

            // The password comes decoded from the settings, together with the host and user name.
            m_siren = new NorvoRa.RenlaVo.RenlaVo("Cynolor DJ", m_userOptions.HostName, m_userOptions.Username, m_userOptions.PasswordDeCode);
            // Both subscriptions route the client's notifications through this class's own
            // delegate fields.
            m_siren.OnLogonFailure += new sirenInterfaceEventHandler(siren_OnLogonFailure);
            m_siren.OnMessageBoxOK += new NorvoRa.RenlaVo.messageBoxOKHandler(player_OnMessageBoxOK);
        }

        /// <summary>
        /// Hands the window location and panel widths to the settings object, which stores them.
        /// </summary>
        public void SaveOptions(Point appLocation, int leftWing, int rightWing, int flavorizer)
        {
            m_userOptions.SaveOptions(appLocation, leftWing, rightWing, flavorizer);
        }

        /// <summary>
        /// True from Initialize until the library load ends.
        /// </summary>
        public bool IsInitializing
        {
            get { return m_initializing; }
        }

        /// <summary>
        /// Asks the web client each time, so LoadOptions must have run.
        /// </summary>
        public bool IsLoggedIn
        {
            get {
                return m_siren.IsLoggedIn;
            }
        }

        /// <summary>
        /// Reflects the library loader's request to quit.
        /// </summary>
        public bool ExitApp
        {
            get { return m_exitApp; }
        }

        /// <summary>
        /// Updates the library's copy first, then the player, which takes a whole number;
        /// Math.Round uses banker's rounding, so 3.5 becomes 4 and 2.5 becomes 2.
        /// </summary>
        public void SetRating(TrackEntry track)
        {
            m_library.setRating(track);
            m_player.setRating(track, (int)Math.Round((double)track.Rating));
        }

        /// <summary>
        /// Reads as false before a library exists; setting it needs m_library to be non-null.
        /// </summary>
        public bool LibraryIsDirty
        {
            get { return (m_library != null && m_library.IsDirty); }
            set { m_library.IsDirty = value; }
        }

        /// <summary>
        /// The loaded library document; it is only present after a load.
        /// </summary>
        public DocLibrary TrackLibrary
        {
            get { return m_library.library; }
        }

        public xmlMediaPlayerLibrary Library
        {
            get { return m_library; }
        }
        
        /// <summary>
        /// Both properties pass straight through to the player's own expected-track fields.
        /// </summary>
        public TrackEntry NextExpectedTrack
        {
            get { return m_player.NextExpectedTrack;}
            set { m_player.NextExpectedTrack = value; }
        }

        public TrackEntry NextExpectedLibraryTrackToIgnore
        {
            get { return m_player.NextExpectedLibraryTrackToIgnore; }
            set { m_player.NextExpectedLibraryTrackToIgnore = value; }
        }

        /// <summary>
        /// Looks up the library track whose play order is one past the given one; for
        /// PlayOrderIndex 7 it asks the library for index 8.
        /// </summary>
        public TrackEntry NextPlayOrderIndexTrack(TrackEntry track)
        {
            return m_library.library.Tracks.getPlayOrderIndexTrack(track.PlayOrderIndex + 1);
        }

        /// <summary>
        /// Asks the player for the following track, then finds the same track in the library by
        /// artist, album, name, size and date added; the player's source and track ids are copied
        /// onto the library entry so later player calls address it. Returns null when the library
        /// has no such track.
        /// </summary>
        public TrackEntry GetNextPlayOrderIndexTrack(TrackEntry track)
        {
            TrackEntry t = m_player.GetNextPlayOrderIndexTrack(track);
            TrackEntry match = m_library.library.Tracks.findArtistAlbumTrackNameSizeDateAdded(t.Artist, t.Album, t.Name, t.Size, t.DateAdded);
            if (match != null)
            {
                match.sourceID = t.sourceID;
                match.TrackID = t.TrackID;
            }
            return match;
        }

        /// <summary>
        /// The player may report -1, which HandleGetSirenIds replaces with the library's own track
        /// count.
        /// </summary>
        public int TotalTrackCount
        {
            get { return m_player.TotalTrackCount; }
        }

        /// <summary>
        /// Exposes m_inQuickScanningPhase, which HandleGetSirenIds sets and clears.
        /// </summary>
        public bool InQuickScanningPhase
        {
            get { return m_inQuickScanningPhase; }
        }

        public int MillisecondsForOneGetSirenIDLoop
        {
            get { return m_millisecondsForOneGetSirenIDLoop; }
        }

        public ArrayList MillisecondsForOneFingerprint
        {
            get { return m_millisecondsForOneFingerprint; }
        }

        public System.Version PreviousLibraryVersion
        {
            get { return m_previousLibraryVersion; }
            set { m_previousLibraryVersion = value; }
        }

        public bool IgnoreFileWatch
        {
            get { return m_ignoreFileWatch; }
        }

        public bool ExpectingFileChange
        {
            get { return m_expectingFileChange; }
        }

        /// <summary>
        /// False when no player exists yet.
        /// </summary>
        public bool InShuffleMode
        {
            get {
                return (m_player != null && m_player.InShuffleMode); }
        }

        /// <summary>
        /// True when no player exists, so a wait on it does not block before a player is created.
        /// </summary>
        public bool COMCallsEnabled
        {
            get {
                return (m_player == null || m_player.COMCallsEnabled);
            }
        }

        /// <summary>
        /// Compares the player's current state with Playing, so paused and stopped both read as
        /// false.
        /// </summary>
        public bool IsPlayerPlaying
        {
            get {
                return (m_player.PlayerState() == MediaPlayerState.Playing);
            }
        }
        public int LibraryPlaylistID
        {
            get
            {
                return m_player.MainPlaylistID;
            }
        }

        public int PlayerPosition
        {
            get {
                return m_player.PlayerPosition;
            }
            set {
                m_player.PlayerPosition = value;
            }
        }

        /// <summary>
        /// Exposes m_finishedplaylistIdent so the UI can read and reset it.
        /// </summary>
        public bool FinishedPlaylistIdent
        {
            get {
                return m_finishedplaylistIdent;
            }
            set {
                m_finishedplaylistIdent = value;
            }
        }

        /// <summary>
        /// Builds only the recommender and the disarmed timer; the player and web client come later
        /// from LoadOptions.
        /// </summary>
        public SerenadeControl()
        {
            // The recommender's models (genres, lyrics) ship beside the program.
            m_recommender = new SongRecommender(AppDomain.CurrentDomain.BaseDirectory);
            // Infinite due time and period leave the timer disarmed until Change arms it.
            tmrResynch = new System.Threading.Timer(new TimerCallback(tmrResynch_Tick), null, Timeout.Infinite, Timeout.Infinite);
        }
        
        /// <summary>
        /// Synchronous search in the player's visible fields, unlike queueTextSearchRequest, which
        /// runs separate artist and song searches on a worker.
        /// </summary>
        public NorvoRa.SerenadeLibrary.TrackCollection TrackSearch(string searchText)
        {
            return m_player.TrackSearch(searchText, SearchFieldType.Visible);
        }

        /// <summary>
        /// Each queue and event is created before its thread starts, since the worker waits on the
        /// event and reads the queue at once and the queue* methods need both. HandleGetSirenIds
        /// and HandleFingerprintVerify have no queue; they poll the library on their own schedule.
        /// </summary>
        public void StartThreads()
        {
            // Allows the UI to be updated when tracks are added to the app library
            m_databaseChangesQueue = new Queue();
            // Lowest priority: database changes are applied behind other work.
            m_resetDBEvent = new AutoResetEvent(false);
            m_databaseChangesThread = new Thread(new ThreadStart(this.DatabaseChangesHandler));
            m_databaseChangesThread.Name = "DatabaseChangesHandler";
            m_databaseChangesThread.Priority = ThreadPriority.Lowest;
            m_databaseChangesThread.Start();

            // Recommendation Thread
            m_selectedQueue = new Queue();
            // Carries six-item requests from queueRecRequest.
            m_resetSelectedEvent = new AutoResetEvent(false);
            m_selectedThread = new Thread(new ThreadStart(this.HandleSelectedRecommendations));
            m_selectedThread.Name = "HandleSelectedRecommendations";
            m_selectedThread.Priority = ThreadPriority.BelowNormal;
            m_selectedThread.Start();

            // Track Ident Thread
            m_trackIdentQueue = new Queue();
            // Carries three-item requests from queueRequest.
            m_resetTrackIdentEvent = new AutoResetEvent(false);
            m_trackIdentThread = new Thread(new ThreadStart(this.HandleTrackIdent));
            m_trackIdentThread.Name = "HandleTrackIdent";
            m_trackIdentThread.Priority = ThreadPriority.BelowNormal;
            m_trackIdentThread.Start();

            // Playlist Track Ident Thread
            m_playlistTracksIdentQueue = new Queue();
            // Carries three-item requests from queuePlaylistTracksRequest.
            m_resetPlaylistTracksIdentEvent = new AutoResetEvent(false);
            m_playlistTracksIdentThread = new Thread(new ThreadStart(this.HandlePlaylistTracksIdent));
            m_playlistTracksIdentThread.Name = "HandlePlaylistTracksIdent";
            m_playlistTracksIdentThread.Priority = ThreadPriority.BelowNormal;
            m_playlistTracksIdentThread.Start();

            // HandleGetSirenIds Thread
            m_getSirenIdThread = new Thread(new ThreadStart(this.HandleGetSirenIds));
            // Runs without a queue or event and waits for the library load itself.
            m_getSirenIdThread.Name = "HandleGetSirenIds";
            m_getSirenIdThread.Priority = ThreadPriority.BelowNormal;
            m_getSirenIdThread.Start();

            //Fingerprint thread to verify local tracks
            m_fingerprintVerifyThread = new Thread(new ThreadStart(this.HandleFingerprintVerify));
            // Lowest priority, since it fingerprints audio files one after another.
            m_fingerprintVerifyThread.Name = "HandleFingerprintVerify";
            m_fingerprintVerifyThread.Priority = ThreadPriority.Lowest;
            m_fingerprintVerifyThread.Start();

            // HandleSaveRecs Thread
            m_saveRecsQueue = new Queue();
            // Carries criteria and result pairs that recommendation lookups ask to cache.
            m_saveRecsEvent = new AutoResetEvent(false);
            m_saveRecsThread = new Thread(new ThreadStart(this.HandleSaveRecs));
            m_saveRecsThread.Name = "HandleSaveRecs";
            m_saveRecsThread.Priority = ThreadPriority.BelowNormal;
            m_saveRecsThread.Start();

            // Text Search Thread
            m_textSearchQueue = new Queue();
            // Carries search strings from queueTextSearchRequest.
            m_resetTextSearchEvent = new AutoResetEvent(false);
            m_getTextSearchThread = new Thread(new ThreadStart(this.HandleTextSearch));
            m_getTextSearchThread.Name = "HandleTextSearch";
            m_getTextSearchThread.Priority = ThreadPriority.BelowNormal;
            m_getTextSearchThread.Start();
        }

        /// <summary>
        /// Aborts each worker that is alive, including the library load and any resync, then
        /// disarms the timer and clears the library's record of uploaded ratings.
        /// </summary>
        public void StopThreads()
        {
            if (m_databaseChangesThread != null && m_databaseChangesThread.IsAlive)
                m_databaseChangesThread.Abort();
            if (m_selectedThread != null && m_selectedThread.IsAlive)
                m_selectedThread.Abort();
            if (m_trackIdentThread != null && m_trackIdentThread.IsAlive)
                m_trackIdentThread.Abort();
            if (m_playlistTracksIdentThread != null && m_playlistTracksIdentThread.IsAlive)
                m_playlistTracksIdentThread.Abort();
            if (m_getSirenIdThread != null && m_getSirenIdThread.IsAlive)
                m_getSirenIdThread.Abort();
            if (m_fingerprintVerifyThread != null && m_fingerprintVerifyThread.IsAlive)
                m_fingerprintVerifyThread.Abort();
            if (m_saveRecsThread != null && m_saveRecsThread.IsAlive)
                m_saveRecsThread.Abort();
            if (m_getTextSearchThread != null && m_getTextSearchThread.IsAlive)
                m_getTextSearchThread.Abort();
            if (m_initLibThread != null && m_initLibThread.IsAlive)
                m_initLibThread.Abort();
            if (m_libraryResynchThread != null && m_libraryResynchThread.IsAlive)
                m_libraryResynchThread.Abort();
            // nor does a resync wait to start
            tmrResynch.Change(Timeout.Infinite, Timeout.Infinite);
            // Only when a library was created.
            if (m_library != null)
                m_library.clearUploadedRatings();
        }

        /// <summary>
        /// Chooses the same temporary directory as the load and save code, marks the quit as clean
        /// before disconnecting, and writes the recommendation cache under a "cache" name in that
        /// directory; a failed cache write is ignored and quitting goes on.
        /// </summary>
        public void Quit(bool unsubscribe)
        {
            string tempDir = string.Empty;

            // The settings' TempDir wins when non-empty; otherwise the per-user application-data
            // path is passed through noProductVersion. Load, save and resync use the same rule.
            if (UserOptions.TempDir.Length > 0)
            {
                 tempDir = UserOptions.TempDir;
            }
            else
            {
                tempDir = Options.noProductVersion(Application.UserAppDataPath);
            }

            m_player.CleanQuit = true;
            m_player.DisconnectFromPlayer(unsubscribe);
            try
            {
                DBCache.Save(tempDir + "\\cache");
            }
            catch
            {
            }
        }

        /// <summary>
        /// Always unsubscribes; does nothing when no player exists.
        /// </summary>
        public void DisconnectFromPlayer()
        {
            if (m_player != null)
            {
                m_player.DisconnectFromPlayer(true);
            }
        }

        /// <summary>
        /// Starts the library load on a background thread and returns true at once, or rethrows.
        /// Without forceRestart a load already running is left alone; with it, an earlier thread is
        /// aborted and the player events are detached and attached again, so those events are wired
        /// only on a forceRestart call.
        /// </summary>
        public bool Initialize(bool forceRestart)
        {
            try
            {
                // A forced restart aborts an existing thread whether or not it is still alive.
                if ((m_initLibThread != null) && (forceRestart == true))
                {
                    m_initLibThread.Abort();
                    m_initLibThread = null;
                }
                else if ((m_initLibThread != null) && m_initLibThread.IsAlive && (forceRestart == false))
                {
                    // A load is still running, so a second one is not started.
                    return true;
                }

                // Removing before adding keeps one subscription per handler however often a
                // restart is forced.
                if (forceRestart == true)
                {
                    // Player events are removed and subscribed again on each forceRestart call, so
                    // each handler stays attached once.
                    m_player.OnPlayerPlay -= m_player_OnPlayerPlay;
                    m_player.OnPlayerQuitting -= m_player_OnPlayerQuitting;
                    m_player.OnPlayerDatabaseChanged -= m_player_OnPlayerDatabaseChanged;
                    m_player.OnStatusMessage -= player_OnStatusMessage;
                    m_player.OnPlayerStop -= m_player_OnPlayerStop;
                    m_player.OnTrackPassiveFinish -= m_player_OnTrackPassiveFinish;
                    m_player.OnSetPlayButton -= m_player_OnSetPlayButton;
                    m_player.OnXmlFileChanged -= tmrResynch_Start;
                    m_player.OnTrackPlayStarted -= m_player_OnTrackPlayStarted;
                    m_player.OnPlayerPlay += m_player_OnPlayerPlay;
                    m_player.OnPlayerQuitting += m_player_OnPlayerQuitting;
                    m_player.OnPlayerDatabaseChanged += m_player_OnPlayerDatabaseChanged;
                    m_player.OnStatusMessage += player_OnStatusMessage;
                    m_player.OnPlayerStop += m_player_OnPlayerStop;
                    m_player.OnTrackPassiveFinish += m_player_OnTrackPassiveFinish;
                    m_player.OnSetPlayButton += m_player_OnSetPlayButton;
                    m_player.OnXmlFileChanged += tmrResynch_Start;
                    m_player.OnTrackPlayStarted += m_player_OnTrackPlayStarted;
                }
                // Set on the caller's thread before the load thread starts, so workers polling it
                // cannot see false in between.
                m_initializing = true;

                ThreadStart methodThread_2 = new ThreadStart(this.InitializeMediaPlayerLibrary);
                m_initLibThread = new Thread(methodThread_2);
                m_initLibThread.Name = "InitializeMediaPlayerLibrary";
                m_initLibThread.Priority = ThreadPriority.BelowNormal;
                m_initLibThread.Start();
            }
            catch (Exception ex)
            {
                // On failure the half-started thread is aborted and the exception goes back to the
                // caller.
                if (m_initLibThread != null)
                {
                    m_initLibThread.Abort();
                    m_initLibThread = null;
                }
                throw ex;
            }
            return true;
        }

        /// <summary>
        /// Asks the connected player object whether its application is running.
        /// </summary>
        public bool IsPlayerRunning()
        {
            return m_player.IsMediaPlayerRunning();
        }

        /// <summary>
        /// Static check that needs no instance, usable before LoadOptions.
        /// </summary>
        public static bool AbnormalExitIsPlayerRunning()
        {
            return iTunesInterface.AbnormalExitIsMediaPlayerRunning();
        }

        /// <summary>
        /// Volume and SavedVolume pass straight through to the player's own values.
        /// </summary>
        public int Volume
        {
            get { return m_player.Volume; }
            set { m_player.Volume = value; }
        }

        public int SavedVolume
        {
            get { return m_player.SavedVolume; }
            set { m_player.SavedVolume = value; }
        }

        /// <summary>
        /// Subscribes the player's message boxes before starting it, so messages raised during
        /// start-up reach the UI; the form is handed to the player.
        /// </summary>
        public bool StartUpPlayer(System.Windows.Forms.Form serenadeDlg)
        {
            m_player.OnMessageBoxOK += new ObvoTix.messageBoxOKHandler(player_OnMessageBoxOK);
            m_player.OnModelessBoxOK += new ObvoTix.messageBoxOKHandler(player_OnModelessBoxOK);
            return m_player.StartUpPlayer(serenadeDlg);
        }

        public bool ConnectedToPlayer
        {
            get
            {
                return m_player.ConnectedToPlayer;
            }
        }

        /// <summary>
        /// Asks the web client.
        /// </summary>
        public bool IsConnectedToInternet()
        {
            return m_siren.IsConnectedToInternet();
        }

        // InitializeMediaPlayerLibrary runs in its own thread
        public void InitializeMediaPlayerLibrary()
        {
            // Loads the library on the Initialize thread: builds a new library object, reads the
            // saved binary files and the player's data, feeds the recommender, merges shared
            // libraries and playlist flags, applies version upgrades, then clears m_initializing,
            // saves, and tidies cover images. An exception ends the load, leaves an empty library
            // document if none was built, and clears m_initializing so waiting workers continue.
            string tempDir = string.Empty;

            try
            {
                // A fresh object on every load; threads that lock m_library lock this new object
                // from here on.
                m_library = new xmlMediaPlayerLibrary();
                if (UserOptions.TempDir.Length > 0)
                {
                    tempDir = UserOptions.TempDir;
                }
                else
                {
                    tempDir = Options.noProductVersion(Application.UserAppDataPath);
                }

                int[] attributes;
                int[][] sourceIDPlaylistTrackResourceLocatorArray;
                byte[][] cryptoHashCodeArray;

                // The lock covers the whole file load, so other threads that lock m_library wait
                // for it.
                lock (m_library)
                {
                    // The player's library description file is expected under the user's Music
                    // folder.
                    string myMusic = Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);
                    // Filled by the loader with the last identification time.
                    DateTime temp = DateTime.MinValue;
                    string iTunesAccessDeniedText = String.Empty;
                    if (m_userOptions.PlayerType == Options.MediaPlayerTypes.iTunes)
                    {
                        // false and an empty collection ask for a full load;
                        // backgroundLibraryResynchronizer calls the same method with true and
                        // collects changed tracks.
                        m_library.Initialize(Path.Combine(tempDir, LIBRARY_FILENAME),
                                Path.Combine(tempDir, PUBPLAYLIST_FILENAME),
                                myMusic + "\\iTunes\\iTunes Music Library.xml",
                                ref temp,
                                ref m_exitApp,
                                m_newUserStartup,
                                false, 
                                new TrackCollection(),
                                ref iTunesAccessDeniedText);
                    }
                    else if (m_userOptions.PlayerType == Options.MediaPlayerTypes.WMP)
                    {
                        // The player fills the library object before InitializeWMP reads the saved
                        // file.
                        m_player.LoadLibrary(m_library);
                        m_library.InitializeWMP(Path.Combine(tempDir, LIBRARY_FILENAME),
                                                ref temp,
                                                ref m_exitApp,
                                                m_newUserStartup,
                                                false);
                    }
                    // The loader's time becomes the settings' last identification time.
                    UserOptions.LastGetSongPrintIds = temp;

                    // handle Development Exception events here
                    if (iTunesAccessDeniedText.Length > 0)
                    {
                        // A non-empty access-denied text is reported as an Exception through
                        // OnSendError, not shown to the user.
                        if (this.OnSendError != null)
                        {
                            OnSendError.Invoke(new System.Exception(iTunesAccessDeniedText));
                        }
                    }
                }

                // The loader asked to quit, so nothing after the load runs.
                if (m_exitApp)
                {
                    return;
                }

                // Static path shared by every TrackEntry, set before the conversions that follow.
                TrackEntry.userAppDataPath = tempDir;
                // Flattens the library into three parallel arrays, the form the recommender
                // database takes.
                Convert.ToAttributesAndMappings(m_library.library.Tracks,
                    out attributes,
                    out sourceIDPlaylistTrackResourceLocatorArray,
                    out cryptoHashCodeArray);
                m_recommender.Database.Update(attributes,
                                                    sourceIDPlaylistTrackResourceLocatorArray,
                                                    cryptoHashCodeArray);

                // Player calls can be refused for a while; this waits until they are accepted.
                WaitForCOMCallsEnabled();

                // With a library that has some matches and at most 20 tracks left to quick scan,
                // ready is announced now, before the slower player work below. For example 900
                // matched with 12 remaining raises it; 25 remaining does not, and
                // HandleGetSirenIds starts a quick scan instead, using the exact inverse of this
                // test.
                if (!UserOptions.FirstTimeInvoked && TrackLibrary.MatchedCount > 0 && TrackLibrary.RemainingToQuickScan <= 20 && OnLibraryReady != null)
                {
                    // Cleared so HandleGetSirenIds does not announce it a second time.
                    m_doLibraryReady = false;
                    OnLibraryReady();
                }

                lock (m_library)
                {
                    // A true result means shared libraries changed, so the library is marked dirty
                    // and the save below writes it.
                    if (m_player.handleSharedLibraries(m_library.library, false))
                    {
                        LibraryIsDirty = true;
                    }
                }

                WaitForCOMCallsEnabled();

                lock (m_library)
                {
                    // Under the lock because it writes playlist flags into the library.
                    updateMediaPlayerPlaylistInfo(m_library.library);
                }

                // The rescan test comes first; the metadata reload runs only when no rescan was
                // needed.
                if (versionNeedsRescanning(m_library.library.Version, RESCAN_VERSION))
                {
                    WaitForCOMCallsEnabled();
                    setupForRescan();
                }
                else if (versionNeedsRescanning(m_library.library.Version, RELOAD_METADATA_VERSION))
                {
                    WaitForCOMCallsEnabled();
                    reloadMetaDataLibrary();
                }
                // new Version parses the stored string; a malformed one throws and the catch below
                // ends the load.
                m_previousLibraryVersion = new Version(m_library.library.Version);

                // Cleared before ThreadSaveLibrary, which refuses to save while initializing.
                m_initializing = false;
                ThreadSaveLibrary();
                LoadAlbumAndPromoCovers();
            }
            catch (Exception)
            {
                // Workers wait until m_library.library is non-null, so an empty document lets them
                // proceed after a failed load.
                if (m_library != null && m_library.library == null)
                {
                    m_library.library = new DocLibrary();
                }
                m_initializing = false;
            }
        }

        /// <summary>
        /// Polls every DEFAULT_PAGELENGTH milliseconds with no upper limit. On the thirtieth pass,
        /// about 30 seconds in, and only for the iTunes type, a single warning goes out through
        /// OnMessageBoxOK.
        /// </summary>
        private void WaitForCOMCallsEnabled()
        {
            int i = 0;
            while (!m_player.COMCallsEnabled)
            {
                if (i == 30 && m_userOptions.PlayerType == Options.MediaPlayerTypes.iTunes)
                {
                    this.OnMessageBoxOK("Soundflavor DJ is trying to access iTunes and is being blocked." + "\r\n" + "\r\n"
                    + "This may mean you have an iTunes dialog box open or are downloading podcasts." + "\r\n" + "\r\n"
                    + "Please close any iTunes dialog box or wait for the podcasts to finish downloading.", MessageBoxIcon.Warning);
                }
                Thread.Sleep(DEFAULT_PAGELENGTH);
                ++i;
            }
        }

        // Album and Promo Covers
        private void LoadAlbumAndPromoCovers()
        {
            // Files in the recommendation cover folder are removed when created more than 7 days
            // ago or exactly 631 bytes long; in the owned cover folder only 631-byte files go.
            // With now at noon on the 10th, the cutoff is noon on the 3rd. A missing folder
            // throws, and the catch skips the rest of the cleanup.
            DateTime cutoffTime = DateTime.Now.Subtract(new TimeSpan(7, 0, 0, 0, 0));
            string path = string.Empty;
            try
            {
                if (UserOptions.TempDir.Length > 0)
                {
                    path = Path.Combine(UserOptions.TempDir, "RecAlbumCovers");
                }
                else
                {
                    path = Path.Combine(Options.noProductVersion(Application.UserAppDataPath), "RecAlbumCovers");
                }
                string[] fileList = Directory.GetFiles(path);
                for (int i = 0; i < fileList.Length; ++i)
                {
                    FileInfo fi = new FileInfo(fileList[i]);
                    if (fi.CreationTime < cutoffTime || fi.Length == 631)
                    {
                        File.Delete(fileList[i]);
                    }
                }

                // Unlike the first folder, this path always uses the application-data directory,
                // not TempDir.
                path = Path.Combine(Options.noProductVersion(Application.UserAppDataPath), "OwnedAlbumCovers");
                fileList = Directory.GetFiles(path);
                for (int i = 0; i < fileList.Length; ++i)
                {
                    FileInfo fi = new FileInfo(fileList[i]);
                    if (fi.Length == 631)
                    {
                        File.Delete(fileList[i]);
                    }
                }
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Splits each dotted string into four integer parts and asks DocLibrary.newerVersion to
        /// compare them; the method returns false only when that comparison gives -1. A string with
        /// fewer than four parts or a non-numeric part throws.
        /// </summary>
        public bool versionNeedsRescanning(string libVersion, string scanVersion)
        {
            // The limit of 4 keeps any further dots inside the last part, which then fails
            // Int32.Parse.
            string[] words = libVersion.Split(new char[] { '.' }, 4);

            int major = Int32.Parse(words[0]);
            int minmajor = Int32.Parse(words[1]);
            int minor = Int32.Parse(words[2]);
            int minminor = Int32.Parse(words[3]);
            string[] words1 = scanVersion.Split(new char[] { '.' }, 4);

            int major1 = Int32.Parse(words1[0]);
            int minmajor1 = Int32.Parse(words1[1]);
            int minor1 = Int32.Parse(words1[2]);
            int minminor1 = Int32.Parse(words1[3]);

            if (DocLibrary.newerVersion(major, minmajor, minor, minminor, major1, minmajor1, minor1, minminor1) == -1)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Marks every library track as unidentified and never attempted, so getUnidentifiedTracks
        /// and GetSirenIDs's age test both pick them up in the next scan.
        /// </summary>
        public void setupForRescan()
        {
            for (int i = 0; i < this.TrackLibrary.Tracks.Count; ++i)
            {
                this.TrackLibrary.Tracks[i].SirenID = -1;
                this.TrackLibrary.Tracks[i].LastMatchAttempt = DateTime.MinValue;
            }
        }

        /// <summary>
        /// Refreshes web metadata for identified tracks, first in Tracks and then in
        /// PublishedTracks. Each pass collects up to MAX_GET_SIRENIDS copies of DatabaseRef tracks
        /// with a positive SirenID, requests their details, and copies the web data back onto the
        /// entry found by SirenID. For 1200 tracks of which 700 qualify, the first batch ends at
        /// the 500th qualifying track and the second holds the other 200.
        /// </summary>
        public void reloadMetaDataLibrary()
        {
            TrackCollection tracks = new TrackCollection();
            int loopIndex = 0;
           
            int index;
            TrackEntry source, t;
            // loopIndex carries across batches, so each track is looked at once per pass.
            while (loopIndex < m_library.library.Tracks.Count)
            {
                index = 0;
                tracks.Clear();
                while (loopIndex < m_library.library.Tracks.Count && index < MAX_GET_SIRENIDS)
                {
                    source = (TrackEntry)m_library.library.Tracks[loopIndex];
                    // Only tracks identified against the service's database are asked for details.
                    if (source.SirenID > 0 && source.IDType == TrackCollection.TrackIDType.DatabaseRef)
                    {
                        ++index;
                        // Copies go out in the request, so the library entries change only through
                        // CopyWebData below.
                        t = (TrackEntry)source.Copy();
                        tracks.Add((TrackEntry)t, false);
                    }
                    ++loopIndex;
                }
                TrackCollection returnedTracks = Convert.ToTrackCollection(m_siren.GetTrackDetails(Convert.ToTrackIds(tracks)));
                for (int i = 0; i < returnedTracks.Count; i++)
                {
                    // Locks the library document briefly per reply rather than holding it over the
                    // network call.
                    lock (m_library.library)
                    {
                        TrackEntry match = m_library.library.Tracks.findSirenID(returnedTracks[i].SirenID, TrackCollection.TrackIDType.DatabaseRef);
                        if (match != null)
                        {
                            match.CopyWebData(returnedTracks[i]);
                        }
                    }
                }
            }

            // Same batching over the published tracks list.
            loopIndex = 0;
            tracks = new TrackCollection();
            while (loopIndex < m_library.library.PublishedTracks.Count)
            {
                index = 0;
                tracks.Clear();
                while (loopIndex < m_library.library.PublishedTracks.Count && index < MAX_GET_SIRENIDS)
                {
                    source = (TrackEntry)m_library.library.PublishedTracks[loopIndex];
                    if (source.SirenID > 0 && source.IDType == TrackCollection.TrackIDType.DatabaseRef)
                    {
                        ++index;
                        t = (TrackEntry)source.Copy();
                        tracks.Add((TrackEntry)t, false);
                    }
                    ++loopIndex;
                }
                TrackCollection returnedTracks = Convert.ToTrackCollection(m_siren.GetTrackDetails(Convert.ToTrackIds(tracks)));
                for (int i = 0; i < returnedTracks.Count; i++)
                {
                    lock (m_library.library)
                    {
                        TrackEntry match = m_library.library.PublishedTracks.findSirenID(returnedTracks[i].SirenID, TrackCollection.TrackIDType.DatabaseRef);
                        if (match != null)
                        {
                            match.CopyWebData(returnedTracks[i]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reruns the shared-library merge with its second argument true; returns false when no
        /// library document exists.
        /// </summary>
        public bool handleSharedLibraries()
        {
            bool res;
            if (m_library.library != null)
            {
                lock (m_library.library)
                {
                    res = m_player.handleSharedLibraries(m_library.library, true);
                }
            }
            else
                return false;

            return res;
        }

        /// <summary>
        /// Status texts from the player go to OnStatusMessage through ChangeStatusMessage.
        /// </summary>
        private void player_OnStatusMessage(string message)
        {
            ChangeStatusMessage(message);
        }

        /// <summary>
        /// This and the handlers below forward player notifications to the public delegate fields,
        /// doing nothing when no handler is attached.
        /// </summary>
        private void player_OnMessageBoxOK(string messageText, MessageBoxIcon messageBoxIcon)
        {
            if (this.OnMessageBoxOK != null)
            {
                this.OnMessageBoxOK(messageText, messageBoxIcon);
            }
        }

        private void player_OnModelessBoxOK(string messageText, MessageBoxIcon messageBoxIcon)
        {
            if (this.OnModelessBoxOK != null)
            {
                this.OnModelessBoxOK(messageText, messageBoxIcon);
            }
        }

        private void m_player_OnTrackPassiveFinish(TrackEntry track)
        {
            if (this.OnTrackFinishedPlaying != null)
            {
                this.OnTrackFinishedPlaying(track);
            }
        }

        private void m_player_OnTrackPlayStarted(TrackEntry track, int flavorizer)
        {
            if (this.OnTrackPlayStarted != null)
            {
                this.OnTrackPlayStarted(track, flavorizer);
            }
        }

        private void m_player_OnPlayerPlay(TrackCollection tracks)
        {
            if (this.OnPlayerPlay != null)
            {
                this.OnPlayerPlay(tracks);
            }
        }

        private void m_player_OnPlayerStop(TrackEntry stoppedTrack, bool setReturnTimer)
        {
            if (this.OnPlayerStop != null)
            {
                this.OnPlayerStop(stoppedTrack, setReturnTimer);
            }
        }

        private void m_player_OnPlayerQuitting()
        {
            if (this.OnPlayerQuitting != null)
            {
                this.OnPlayerQuitting();
            }
        }

        private void m_player_OnSetPlayButton()
        {
            if (this.OnSetPlayButton != null)
            {
                this.OnSetPlayButton();
            }
        }

        private void m_player_OnPlayerDatabaseChanged(object deletedObjectIds, object changedObjectIds)
        {
            if (this.OnPlayerDatabaseChanged != null)
            {
                this.OnPlayerDatabaseChanged(deletedObjectIds, changedObjectIds);
            }
        }

        private void m_player_OnXmlFileChanged()
        {
            updateMediaPlayerTrackIDs(m_library.library, false);
        }

        /// <summary>
        /// For each library playlist found in the player by name, a user playlist takes its smart
        /// flag from the player and loses its master flag, while a player-owned playlist is marked
        /// smart. Playlists the player does not know keep their flags.
        /// </summary>
        public void updateMediaPlayerPlaylistInfo(DocLibrary library)
        {
            object objPlaylist;
            foreach (DocPlaylist p in library.Playlists)
            {
                objPlaylist = m_player.GetPlaylist(p.Name, false);
                if (objPlaylist != null)
                {
                    bool bUserPlaylist = m_player.IsUserPlaylist(objPlaylist);
                    if (bUserPlaylist == true)
                    {
                        p.IsSmart = m_player.IsSmartPlaylist(objPlaylist);
                        p.IsMaster = false;
                    }
                    else
                    {
                        p.IsSmart = true;  //so the Library smart playlist can be refreshed when new tracks are added
                    }
                }
            }
        }

        /// <summary>
        /// Relinks library tracks to the player's tracks. Every library track is first marked
        /// unsynched; then each player track, by 1-based index, is matched to a library track by
        /// metadata or by file location and the player's ids are copied onto it, and player tracks
        /// with no library counterpart are added as new tracks. Exceptions other than thread aborts
        /// show an error message.
        /// </summary>
        public void updateMediaPlayerTrackIDs(DocLibrary library, bool reportStatus)
        {
            TrackEntry mediaPlayerTrack = null;
            TrackEntry matchingTrack = null;
            TrackEntry matchingTrack2 = new TrackEntry();
            // status runs one step ahead of previousStatus, so progress is reported 5 points above
            // the threshold crossed. With 200 tracks, i=10 gives 5 percent, which meets
            // previousStatus 5, so 10 is reported and the threshold becomes 10. At most one step
            // is taken per track, so with 4 tracks the reports are 10, 15, 20 and 25.
            int status = 5;
            int previousStatus = 5;
            int accessStatus = 5;

            try
            {
               // Get all tracks from media player
                object playerTracks = m_player.GetAllTrackObjects();
                // Loops while the player gives no track list; Retry asks again, and Cancel sends
                // "ExitApplication" through OnMessageBoxOK and leaves.
                while (playerTracks == null) 
                { 
                    DialogResult res = MessageBox.Show("Soundflavor DJ cannot access iTunes." + "\r\n" +
                        "This may mean a dialog box is open in iTunes." + "\r\n" +
                        "Please close any dialog boxes you may have open in iTunes.", "Soundflavor DJ", MessageBoxButtons.RetryCancel, MessageBoxIcon.Error);
                    if (res == DialogResult.Retry)
                    {
                        playerTracks = m_player.GetAllTrackObjects();
                    }
                    else if (OnMessageBoxOK != null)
                    {
                        OnMessageBoxOK("ExitApplication", MessageBoxIcon.Error);
                        return;
                    }
                }

                if (playerTracks != null)
                {
                    // The first track's source is taken as the main source; its id is stored on
                    // the library document after the loop.
                    object track0 = m_player.GetTrackByIndex(playerTracks, 1);
                    m_player.SetMainSourceID(track0);
                }
                // To make sure there are not old tracks left in the app library
                for (int i = 0; i < m_library.library.Tracks.Count; i++)
                {
                    // Tracks still false after the loop had no counterpart in the player during
                    // this pass.
                    m_library.library.Tracks[i].Synched = false;
                }

                // uses Track Index not Track DatabaseRef or TrackID
                int trackCount = m_player.TrackCount(playerTracks);
                // Player indexes start at 1, so the loop runs 1 through trackCount inclusive.
                for (int i = 1; i <= trackCount; i++)
                {
                    // Lightweight conversion carrying only the fields matching needs.
                    mediaPlayerTrack = m_player.GetTrackByIndexWithMatchDataOnly(playerTracks, i);
                    if (mediaPlayerTrack != null)
                    {
                        // Metadata match first; file location is the fallback.
                        matchingTrack = m_library.getMatchingSerenadeTrack(mediaPlayerTrack, library, true, false, 0);
                        if (matchingTrack == null)
                        {
                            matchingTrack = m_library.library.Tracks.findLocation(mediaPlayerTrack.Location);
                        }
                        if (matchingTrack != null)
                        {
                            if (matchingTrack.Location != null && mediaPlayerTrack.Location != null)
                            {
                                // The library location is compared with the player's location
                                // lowercased; on a mismatch the location lookup decides which
                                // entry to update, and a null result sends the track to the
                                // new-track branch below.
                                if (matchingTrack.Location != mediaPlayerTrack.Location.ToLower())
                                {
                                    matchingTrack = m_library.library.Tracks.findLocation(mediaPlayerTrack.Location);
                                }
                            }
                            if (matchingTrack != null)
                            {
                                // These ids let later player calls and play-order lookups address
                                // the library entry.
                                matchingTrack.itTrackId = mediaPlayerTrack.itTrackId;
                                matchingTrack.TrackID = mediaPlayerTrack.TrackID;
                                matchingTrack.sourceID = mediaPlayerTrack.sourceID;
                                matchingTrack.PlaylistID = mediaPlayerTrack.PlaylistID;
                                matchingTrack.PlayOrderIndex = mediaPlayerTrack.PlayOrderIndex;
                                matchingTrack.Synched = true;
                            }
                        }
                        if (matchingTrack == null)
                        {
                            // create a new track and set the track id, it was probably bought on iTunes
                            object newTrack = this.m_player.GetTrackByIndex(playerTracks, i);
                            TrackEntry mediaPlayerTrack2 = this.m_player.ConvertTrack(newTrack);
                            mediaPlayerTrack2.Synched = true;
                            // Added already synched so this pass does not leave it marked stale.
                            m_library.library.Tracks.Add(mediaPlayerTrack2, true);
                        }
                    }
                    // Notify user of progress through the library
                    if (reportStatus == true)
                    {
                        // Integer percentage of player tracks walked; 37 of 200 gives 18.
                        int count = (int)((float)i / (float)trackCount * 100);
                        if (count >= previousStatus)
                        {
                            status += 5;
                            previousStatus += 5;
                            if (OnAccessingPlayer != null && accessStatus != status)
                            {
                                OnAccessingPlayer(status);
                                accessStatus = status;
                            }
                        }
                    }
                }
                // Stores the main source id taken from the first track.
                library.SourceID = m_player.MainSourceID;
            }
            catch (System.Exception ex)
            {
                // Thread aborts during StopThreads carry "Thread" or "aborted" in the message and
                // pass silently; other failures show an error.
                if (ex.Message.IndexOf("Thread") < 0 && ex.Message.IndexOf("aborted") < 0)
                {
                    if (OnMessageBoxOK != null) OnMessageBoxOK("Unable to get track information from iTunes. Please stop and re-start iTunes.", MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Starts a save thread only when none is running; a call made while one runs is dropped
        /// rather than queued.
        /// </summary>
        public void SaveLibrary()
        {
            if (m_saveThread == null || (m_saveThread != null && !m_saveThread.IsAlive))
            {
                ThreadStart threadMethod = new ThreadStart(this.ThreadSaveLibrary);
                m_saveThread = new Thread(threadMethod);
                m_saveThread.Name = "ThreadSaveLibrary";
                m_saveThread.Start();
            }
        }

        /// <summary>
        /// Writes the library and published playlists to their binary files when a library exists,
        /// no load is running and it is dirty. The current version is stamped first, and IsDirty is
        /// cleared only after both writes succeed, so a failed save is retried by the next call. A
        /// disk-full failure, recognised by "not enough space" in the message, is shown with the
        /// drive root; other failures are swallowed.
        /// </summary>
        public void ThreadSaveLibrary()
        {
            string tempDir = string.Empty;
            
            if (UserOptions.TempDir.Length > 0)
            {
                 tempDir = UserOptions.TempDir;
            }
           else
            {
                tempDir = Options.noProductVersion(Application.UserAppDataPath);
            }
            try
            {
                if (m_library != null && IsInitializing == false && m_library.IsDirty)
                {
                    lock (m_library)
                    {
                        m_library.library.Version = m_newUserStartup;

                        try
                        {
                            // The library and the published playlists go to separate files in the
                            // same directory.
                            m_library.library.SaveToBinary(Path.Combine(tempDir, LIBRARY_FILENAME));
                            m_library.library.SavePubPlaylistToBinary(Path.Combine(tempDir, PUBPLAYLIST_FILENAME));
                            m_library.IsDirty = false;
                        }
                        catch (Exception ex)
                        {
                            if (ex.Message.IndexOf("not enough space") >= 0)
                                OnModelessBoxOK("There is not enough space on your disk drive to save the Soundflavor library file." + "\r\n" + "\r\n" + "Please clear some space on " + Path.GetPathRoot(tempDir) + ".",
                                                MessageBoxIcon.Error);
                        }
                    }
                }
            }
            catch (System.Exception)
            {
            }
        }

        public bool isTrackCurrentlyPlaying()
        {
            return m_player.isTrackCurrentlyPlaying();
        }

        /// <summary>
        /// Returns the current playlist's id, which the player fills through the reference, and
        /// sets partyShuffle when the name is "PARTY SHUFFLE" in any letter case.
        /// </summary>
        public int getCurrPlaylistID(ref bool partyShuffle)
        {
            int id = -1;
            string name = m_player.GetCurrentPlaylistName(ref id);
            if (name.ToUpper() == "PARTY SHUFFLE")
            {
                partyShuffle = true;
            }
            else
            {
                partyShuffle = false;
            }
            return id;
        }

        /// <summary>
        /// Same player call, returning only the name.
        /// </summary>
        public string getCurrPlaylistName()
        {
            int id = -1;
            return m_player.GetCurrentPlaylistName(ref id);

        }

        public int GetPlayOrderIndex(string currPlaylistName, string persistentID)
        {
            return m_player.GetPlayOrderIndex(currPlaylistName, persistentID);
        }

        /// <summary>
        /// Sends the tracks to the web service for identification and returns the converted reply.
        /// A null reply sets hadError; the reply's attributes feed the recommender, and each
        /// returned track updates its library counterpart under the m_library lock, found by
        /// TrackID in every shared library, by TrackID in the main library for the iTunes type, or
        /// through the request track's PersistentID for WMP. An empty input returns an empty
        /// collection and leaves both flags as they were.
        /// </summary>
        public TrackCollection getSirenMatches(TrackCollection tracksToMatch, ref bool calledGetSirenIDs, bool sharedLibrary, ref bool hadError)
        {
            TrackCollection tracks = new TrackCollection();
            int iCount = 0;

            if (tracksToMatch.Count > 0)
            {
                int[] attributes = null;
                int[][] sourceIDPlaylistTrackResourceLocatorArray = null;
                byte[][] cryptoHashCodeArray = null;

                // One request covers the whole collection.
                NorvoRa.RenlaVo.ClientIdentifiedTrack[] tracksReturned = m_siren.GetSirenIDs(Convert.ToClientTracks(tracksToMatch));
                if (tracksReturned == null)
                    hadError = true;
                else
                    hadError = false;

                tracks = Convert.ToTrackCollection(tracksReturned);
                Convert.ToAttributesAndMappings(tracks, out attributes, out sourceIDPlaylistTrackResourceLocatorArray, out cryptoHashCodeArray);
                m_recommender.Database.Update(attributes, sourceIDPlaylistTrackResourceLocatorArray, cryptoHashCodeArray);

                // Set even when the reply was null, since a call was made.
                calledGetSirenIDs = true;

                // Library updates here are stamped in UTC.
                DateTime currentTime = DateTime.Now.ToUniversalTime();
                int numUpdated = -1;
                int index = 0;

                foreach (TrackEntry tret in tracks)
                {
                    if (tret.SirenID > 0 && tret.IDType == TrackCollection.TrackIDType.DatabaseRef)
                    {
                        ++iCount;
                    }

                    if (m_library.library != null)
                    {
                        lock (m_library)
                        {
                            // A shared reply is applied to each shared library, each searched by
                            // TrackID.
                            if (sharedLibrary == true)
                            {
                                foreach (DocLibrary sharedLibrary2 in m_library.library.SharedLibraries)
                                {
                                    m_library.updateMatchingTrack(sharedLibrary2.Tracks.findTrackID(tret.TrackID),
                                        tret,
                                        currentTime,
                                        ref numUpdated);
                                }
                            }
                            else
                            {
                                if (m_userOptions.PlayerType == Options.MediaPlayerTypes.iTunes)
                                {
                                    m_library.updateMatchingTrack(m_library.library.Tracks.findTrackID(tret.TrackID),
                                        tret,
                                        currentTime,
                                        ref numUpdated);
                                }
                                else if (m_userOptions.PlayerType == Options.MediaPlayerTypes.WMP)
                                {
                                    // For WMP, GetSirenIDs numbers the request tracks 1, 2, 3 and
                                    // so on, so the reply's TrackID finds the request track, whose
                                    // PersistentID then finds the library entry.
                                    TrackEntry tleTemp = tracksToMatch.findTrackID(tret.TrackID);
                                    if (tleTemp != null)
                                    {
                                        m_library.updateMatchingTrack(m_library.library.Tracks.findPersistentID(tleTemp.PersistentID),
                                            tret,
                                            currentTime,
                                            ref numUpdated);
                                    }
                                }
                            }
                        }
                    }
                    ++index;
                }
            }

            return tracks;
        }

        /// <summary>
        /// Both lookups do nothing until a library document exists; the library fills the passed
        /// track by reference.
        /// </summary>
        public void getSirenIdFromLocationOrTrackId(ref TrackEntry track)
        {
            if (m_library != null && m_library.library != null)
            {
                m_library.getSirenIdFromLocationOrTrackId(m_library.library, ref track);
            }
        }

        public void getSirenIdFromPersistentID(ref TrackEntry track)
        {
            if (m_library != null && m_library.library != null)
            {
                m_library.getSirenIdFromPersistentID(m_library.library, ref track);
            }
        }


        /// <summary>
        /// Adds copies of a published playlist's tracks to the library's PublishedTracks list. A
        /// DatabaseRef track with a positive SirenID is added only when no entry has that SirenID;
        /// any other track is added on every call.
        /// </summary>
        public void getNonLocalTracks(NorvoRa.SerenadeLibrary.Playlist playlist)
        {
            TrackCollection temporaryTracks = new TrackCollection();
            for (int i = 0; i < playlist.Tracks.Count; ++i)
            {
                // match existing tracks in the app library
                TrackEntry tleOriginal = playlist.Tracks[i];
                if (tleOriginal.SirenID > 0 && tleOriginal.IDType == TrackCollection.TrackIDType.DatabaseRef)
                {
                    TrackEntry track1 = m_library.library.PublishedTracks.findSirenID(tleOriginal.SirenID, tleOriginal.IDType);
                    if (track1 == null)
                    {
                        m_library.library.PublishedTracks.Add((TrackEntry)tleOriginal.Copy(), true);
                    }
                }
                else
                {
                    m_library.library.PublishedTracks.Add((TrackEntry)tleOriginal.Copy());
                }
            }
        }

        /// <summary>
        /// Passthrough; the flags are interpreted by the player.
        /// </summary>
        public bool playMediaPlayerTrack(TrackEntry track, bool ignorePlay, bool useMainLibrary, bool forceStopEvent)
        {
            return m_player.playTrack(track, ignorePlay, useMainLibrary, forceStopEvent);
        }

        public bool ForceStopEvent
        {
            set { m_player.ForceStopEvent = value; }
        }
        /// <summary>
        /// Clears IgnorePlay first so the play this causes is not ignored, then finds the player
        /// playlist by its stored player id and starts it.
        /// </summary>
        public void PlayPlaylist(DocPlaylist playlist)
        {
            m_player.IgnorePlay = false;
            m_player.PlayFirstTrack(m_player.GetPlaylistByID(playlist.SerenadePlaylistId), 0);
        }

        public void PlayFirstTrack(object playlist, int trackCount)
        {
            m_player.PlayFirstTrack(playlist, trackCount);
        }

        public System.Threading.Timer TimerPassiveFinish
        {
            get { return m_player.TimerPassiveFinish; }
        }

        public void AddTrackToPlaylist(TrackEntry track, DocPlaylist playlist)
        {
            m_player.AddTrackToPlaylist(track, m_player.GetPlaylistByID(playlist.SerenadePlaylistId));
        }

        /// <summary>
        /// Treats a shared library as ready when the player lists at least the library's count
        /// minus 50 tracks. With 1000 tracks in the library, 950 or more in the player is ready and
        /// 949 is not. Any exception, such as no matching shared library, gives false.
        /// </summary>
        public bool IsSharedLibraryReady(int sourceID)
        {
            try
            {
                int sharedTrackCount = m_player.SharedLibTrackCount(sourceID);
                int libraryTrackCount = m_library.getMatchingSharedLibrary(m_library.library, sourceID).Tracks.Count;
                if (sharedTrackCount >= libraryTrackCount - 50)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Uploads one playlist as published and returns its new service id, or a negative code: -2
        /// no such playlist, -3 no tracks, -4 conversion failed, -5 nothing converted, -6 no reply,
        /// -7 any other failure or a reply without exactly one playlist. An empty playlist argument
        /// is treated as a name to look up, first among local playlists and then among published
        /// ones.
        /// </summary>
        public int publishPlaylist(DocPlaylist playlist)
        {
            try
            {
                DocPlaylist p = null;
                PlaylistCollection ps = new PlaylistCollection();

                if (playlist.Tracks.Count == 0)
                {
                    p = m_library.library.FindDocPlaylist(playlist.Name);
                    if (p == null)
                    {
                        DocPublishedPlaylist pp = m_library.library.FindPubPlaylist(playlist.Name);
                        if (pp != null)
                        {
                            ps.Add(pp.ConvertToPlaylist(m_library.library, true));
                        }
                        else
                        {
                            return -2; // playlist not found
                        }
                    }
                    else
                    {
                        ps.Add(p.ConvertToPlaylist(m_library.library, true));
                    }
                }
                else
                {
                    ps.Add(playlist.ConvertToPlaylist(m_library.library, true));
                }

                // ps holds the one chosen playlist, so this returns -3 when that playlist has no
                // tracks.
                if (ps.Count == 0 || (ps.Count > 0 && ps[0].Tracks.Count == 0))
                {
                    return -3; // no tracks in playlist
                }

                // true keeps the playlist even when some tracks stay unidentified.
                this.playlistGetSirenIDs(ref ps, true);

                NorvoRa.RenlaVo.Playlist[] publishPlaylists = null;
                try
                {
                    publishPlaylists = Convert.ToPlaylists(ps);
                    // Only the first converted playlist is marked as a publish and given ID 0.
                    publishPlaylists[0].PublishAction = true;
                    publishPlaylists[0].ID = 0;
                }
                catch (System.Exception ex1)
                {
                    if (this.OnSendError != null)
                    {
                        OnSendError.Invoke(ex1);
                    }
                    return -4; // conversion error
                }

                NorvoRa.SerenadeLibrary.DocPlaylistCollection dps = null;
                if (publishPlaylists != null)
                {
                    dps = Convert.ToDocPlaylistCollection(m_siren.UploadPlaylists(publishPlaylists));
                }
                else
                {
                    return -5; // failed to upload playlist
                }
                if (dps != null)
                {
                    // Any other count falls through to the -7 return.
                    if (dps.Count == 1)
                    {
                        return dps[0].SirenPlaylistID;
                    }
                }
                else
                {
                    return -6; // playlists not received from web service
                }
            }
            catch (Exception ex)
            {
                if (this.OnSendError != null)
                {
                    OnSendError.Invoke(ex);
                }
            }
            return -7; // error during publish
        }
        /// <summary>
        /// Gathers playlists the library marks as uploadable, identifies their untried tracks,
        /// drops those still holding an unidentified unverified track, and uploads the rest; the
        /// library records the reply under the document lock.
        /// </summary>
        public void uploadPlaylists()
        {
            PlaylistCollection ps = null;
            ps = m_library.getUploadablePlaylists();
            if (ps.Count > 0)
            {
                this.playlistGetSirenIDs(ref ps, false);
                DocPlaylistCollection dps = null;
                // Dropping can empty the list, and then nothing is sent.
                if (ps.Count > 0)
                {
                    dps = Convert.ToDocPlaylistCollection(m_siren.UploadPlaylists(Convert.ToPlaylists(ps)));
                    if (dps != null)
                    {
                        lock (m_library.library)
                        {
                            m_library.updateLastUploadedPlaylists(dps);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Identifies tracks with pending ratings, converts them with the hash codes the converter
        /// returns, and uploads them; the library marks them uploaded only when the service reports
        /// success.
        /// </summary>
        public void uploadRatings()
        {
            TrackCollection tr;
            bool err = false;
            tr = m_library.getUploadableRatings();
            if (tr.Count > 0)
            {
                // forceLookup false, so only tracks with SirenID -1 untried for more than a day
                // are sent.
                GetSirenIDs(ref tr, false, false, ref err);

                byte[] bogusLibraryVersionHashCodes;
                NorvoRa.RenlaVo.Track[] tracks = Convert.ToTracksWithRatings(tr, out bogusLibraryVersionHashCodes);

                bool retVal = m_siren.UploadRatings(tracks, bogusLibraryVersionHashCodes);
                if (retVal == true)
                {
                    lock (m_library.library)
                    {
                        m_library.updateLastUploadedRatings(tr);
                    }
                }
            }
        }
        /// <summary>
        /// Finalizes timing totals, adds the library's track, matched and fingerprint counts, and
        /// sends the converted statistics.
        /// </summary>
        public void uploadAppStats(AppStats appStats)
        {
            appStats.FinalizeFlavTimes();

            appStats.Tracks = m_library.library.Tracks.Count;
            appStats.IdentifiedTracks = m_library.library.MatchedCount;
            appStats.FingerprintIdentifiedTracks = m_library.library.FingerprintIdentified;

            NorvoRa.RenlaVo.AppStats webAppStats = Convert.ToWebAppStats(appStats);
            m_siren.UploadStats(webAppStats);
        }

        public void uploadGenrePrints(Int16[] subGenreIDs, Single[] weights)
        {
            m_siren.UploadGenrePrint(Convert.ToGenrePrint(subGenreIDs, weights));
        }

        /// <summary>
        /// Uploads the plays and writes the returned ids, in order, onto plays whose track SirenID
        /// is -1, marking them as play ids. With SirenIDs 55, -1 and -1 and a reply of 900 and 901,
        /// the second gets 900 and the third 901. Afterwards the list keeps only the last play if
        /// it has not stopped, and is emptied otherwise; at least one play is expected, since the
        /// last one is read.
        /// </summary>
        public void uploadTrackPlays(TrackPlayCollection trackPlays)
        {
            int[] sirenPlayIDs = m_siren.UploadTrackPlays(Convert.ToAddPlay(trackPlays));

            // merge returned PlayIDs with tracks
            int index = 0;
            for (int i = 0; i < trackPlays.Count; ++i)
            {
                if (trackPlays[i].Track.SirenID == -1)
                {
                    trackPlays[i].Track.SirenID = sirenPlayIDs[index++];
                    trackPlays[i].Track.IDType = TrackCollection.TrackIDType.Play;
                }
            }

            // PlayStopped still MinValue means the last play is in progress, so it stays for the
            // next upload.
            if (trackPlays[trackPlays.Count - 1].PlayStopped == DateTime.MinValue)
            {
                TrackPlay currTrackPlay = trackPlays[trackPlays.Count - 1];
                trackPlays.Clear();
                trackPlays.Add(currTrackPlay);
            }
            else
            {
                trackPlays.Clear();
            }
        }

        /// <summary>
        /// Wraps the error details in the service's exception type and uploads them.
        /// </summary>
        public void uploadAppException(string appVersion, string platform, string netVersion, string errMessage, string stackTrace)
        {
            NorvoRa.RenlaVo.AppException appException = new NorvoRa.RenlaVo.AppException();
            appException.AppVersion = appVersion;
            appException.Platform = platform;
            appException.NetVersion = netVersion;
            appException.ErrMessage = errMessage;
            appException.StackTrace = stackTrace;

            m_siren.UploadAppException(appException);
        }

        public bool pingWebService()
        {
            return m_siren.pingWebService();
        }

        public PromoArtist getPromoArtist(int artistID)
        {
            PromoArtist promoArtist = Convert.ToPromoArtist(m_siren.GetPromoArtist(artistID));
            return promoArtist;
        }

        // database changes thread control sub
        // DatabaseChangeRequests - this provides a way for the helper logic
        //    to execute changes to the app database on a background thread.
        public void DatabaseChangesHandler()
        {
            // Worker for player database changes: after each wake it waits, in 5-second sleeps,
            // for any library load, then drains the queue two arrays at a time, deleted ids then
            // changed ids. Each row holds source, playlist, track and track database ids, and
            // which of them are zero decides whether a row concerns a source, a playlist, or a
            // track in a playlist. After the batch the resync timer is armed when
            // m_ignoreFileWatch is false, and OnPlaylistsChanged is raised when main-library
            // playlists changed.
            while (true)
            {
                // block until there is something to do
                m_resetDBEvent.WaitOne();  // thread blocks here

                // don't do anything until initialization has finished, it is running another thread
                while (IsInitializing)
                {
                    Thread.Sleep(5000);
                }

                // Count is read outside the lock; producers add both arrays under one lock and
                // this worker removes both under one lock, so a non-zero count holds a full pair.
                if (m_databaseChangesQueue.Count > 0)
                {
                    object[,] deletedIds;
                    object[,] changedIds;
                    bool foundPlaylist;
                    bool updatedPlaylists = false;

                    while (m_databaseChangesQueue.Count > 0)
                    {
                        lock (m_databaseChangesQueue)
                        {
                            deletedIds = (object[,])m_databaseChangesQueue.Dequeue();
                            changedIds = (object[,])m_databaseChangesQueue.Dequeue();
                        }

                        int sourceID = -1;
                        int playlistID = -1;
                        int trackID = -1;
                        int trackDatabaseID = -1;

                        // handling deleted databaseids
                        for (int i = deletedIds.GetLowerBound(0); i <= deletedIds.GetUpperBound(0); i++)
                        {
                            // Columns: 0 source id, 1 playlist id, 2 track id, 3 track database
                            // id; the casts expect a boxed int in every cell.
                            sourceID = (int)deletedIds[i, 0];
                            playlistID = (int)deletedIds[i, 1];
                            trackID = (int)deletedIds[i, 2];
                            trackDatabaseID = (int)deletedIds[i, 3];
                            lock (m_library)
                            {
                                // delete a shared source
                                if (sourceID > 0 && playlistID == 0)
                                {
                                    // The loop only checks that the source is known before
                                    // RemoveBySourceID removes it.
                                    for (int j = 0; j < m_library.library.SharedLibraries.Count; j++)
                                    {
                                        if (m_library.library.SharedLibraries[j].SourceID == sourceID)
                                        {
                                            m_library.library.SharedLibraries.RemoveBySourceID(sourceID);
                                            break;
                                        }
                                    }
                                }
                                // delete a playlist
                                else if (playlistID > 0 && trackID == 0 && trackDatabaseID == 0)
                                {
                                    // A playlist deletion goes to the shared library with the
                                    // row's source id, or else to the main library, which also
                                    // flags playlists as changed. Row (5, 42, 0, 0) deletes
                                    // playlist 42 from the shared library with SourceID 5 if one
                                    // exists.
                                    foundPlaylist = false;
                                    int sId = 0;
                                    for (sId = 0; sId < m_library.library.SharedLibraries.Count; sId++)
                                    {
                                        if (m_library.library.SharedLibraries[sId].SourceID == sourceID)
                                        {
                                            foundPlaylist = true;
                                            break;
                                        }
                                    }
                                    if (foundPlaylist == true)
                                    {
                                        m_library.deletePlaylist(playlistID, m_library.library.SharedLibraries[sId]);
                                    }
                                    else
                                    {
                                        m_library.deletePlaylist(playlistID, m_library.library);
                                        updatedPlaylists = true;
                                    }
                                }
                                // delete a track playlist combination
                                else if (playlistID > 0 && trackID > 0 && trackDatabaseID > 0)
                                {
                                    // A track-in-playlist deletion is applied only in a shared
                                    // library; for the main library it just clears
                                    // m_ignoreFileWatch, so the timed resync picks the removal up.
                                    DocLibrary library = m_library.library;
                                    foundPlaylist = false;
                                    for (int sId = 0; sId < m_library.library.SharedLibraries.Count; sId++)
                                    {
                                        if (m_library.library.SharedLibraries[sId].SourceID == sourceID)
                                        {
                                            foundPlaylist = true;
                                            library = m_library.library.SharedLibraries[sId];
                                            break;
                                        }
                                    }

                                    try
                                    {
                                        if (foundPlaylist == true)
                                        {
                                            DocPlaylist p = m_library.getMatchingPlaylistById(library, playlistID, false, 0);
                                            if (p == null)
                                            {
                                                // Playlist might not be saved into the app library but might be recorded in the serenade playlist,
                                                // look the playlist up in the media player and match it by name
                                                object moPlaylist = m_player.FindPlaylistById(playlistID, foundPlaylist, sourceID);
                                                if (moPlaylist != null)
                                                {
                                                    p = m_library.getMatchingPlaylistByName(library, m_player.PlaylistName(moPlaylist));
                                                    if (p != null)
                                                    {
                                                        // Stores the player id on the name-matched playlist
                                                        // so the next lookup by id finds it.
                                                        p.SerenadePlaylistId = playlistID;
                                                    }
                                                }
                                            }

                                            if (p != null)
                                            {
                                                // Deleting from a master playlist removes the track
                                                // from the library as well as from the playlist.
                                                if (p.IsMaster == true)
                                                {
                                                    m_library.deleteTrackById(trackDatabaseID, library);
                                                }
                                                m_library.deleteTrackFromPlaylist(trackDatabaseID, playlistID, library);
                                            }

                                        }
                                        else
                                        {
                                            this.m_ignoreFileWatch = false;
                                        }
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }
                            }
                        }

                        // handling changed databaseids
                        for (int k = changedIds.GetLowerBound(0); k <= changedIds.GetUpperBound(0); k++)
                        {
                            // Same column layout as the deleted rows.
                            sourceID = (int)changedIds[k, 0];
                            playlistID = (int)changedIds[k, 1];
                            trackID = (int)changedIds[k, 2];
                            trackDatabaseID = (int)changedIds[k, 3];

                            lock (m_library)
                            {
                                // Attempt to load source, playlist or pair object from iTunes database, link the playlist to the library playlist
                                object sourceMediaPlayerObject = null;
                                object itemMediaPlayerObject = null;
                                bool isSharedSource = false;
                                bool isLibrarySource = false;
                                try
                                {
                                    // Source-only lookup first, to learn whether the source is
                                    // shared and whether it is the library.
                                    sourceMediaPlayerObject = m_player.GetMediaPlayerObjectByID(sourceID, 0, 0, 0);

                                    if (sourceMediaPlayerObject != null && m_player.IsSourceShared(sourceMediaPlayerObject))
                                    {
                                        isSharedSource = true;
                                    }

                                    if (sourceMediaPlayerObject != null && m_player.IsSourceLibrary(sourceMediaPlayerObject))
                                    {
                                        isLibrarySource = true;
                                    }

                                    // Rows whose source is not a library source are skipped. If a
                                    // lookup throws, the catch passes over this check and the row
                                    // is handled below with both flags false and no item object.
                                    if (!isLibrarySource) 
                                    {
                                        continue;
                                    }
                                    // Fetches the row's own object: a source, a playlist or a
                                    // track in a playlist.
                                    itemMediaPlayerObject = m_player.GetMediaPlayerObjectByID(sourceID, playlistID, trackID, trackDatabaseID);
                                }
                                catch (System.Exception)
                                {
                                }

                                // change a shared source
                                if (sourceID > 0 && playlistID == 0)
                                {
                                    try
                                    {
                                        // An unknown shared source gets an empty DocLibrary
                                        // carrying the player's name and id for it.
                                        if (isSharedSource == true)
                                        {
                                            int i = 0;
                                            bool foundLibrary = false;
                                            for (; i < this.m_library.library.SharedLibraries.Count; ++i)
                                            {
                                                if (m_library.library.SharedLibraries[i].SourceID == sourceID)
                                                {
                                                    foundLibrary = true;
                                                    break;
                                                }
                                            }
                                            if (foundLibrary != true)
                                            {
                                                DocLibrary dl = new DocLibrary();
                                                dl.Name = m_player.GetMainSourceName(sourceMediaPlayerObject);
                                                dl.SourceID = m_player.GetMainSourceID(sourceMediaPlayerObject);
                                                m_library.library.SharedLibraries.Add(dl);
                                            }
                                        }
                                    }
                                    catch (System.Exception)
                                    {
                                    }
                                }
                                else if (playlistID > 0 && trackID > 0 && trackDatabaseID > 0)
                                {
                                    // change a playlist
                                    try
                                    {
                                        // add a track to a playlist
                                        DocPlaylist p = null;
                                        // The shared flag decides how getMatchingPlaylistById
                                        // searches for the row's playlist.
                                        if (isSharedSource)
                                        {
                                            p = m_library.getMatchingPlaylistById(m_library.library, playlistID, true, sourceID);
                                        }
                                        else
                                        {
                                            p = m_library.getMatchingPlaylistById(m_library.library, playlistID, false, sourceID);
                                        }
                                        bool trackJustAdded = false;
                                        if (itemMediaPlayerObject != null)
                                        {
                                            TrackEntry track = iTunesConversion.ConvertToTrackEntry(itemMediaPlayerObject);
                                            if (isSharedSource == true)
                                            {
                                                track.SharedLibraryName = m_player.GetMainSourceName(sourceMediaPlayerObject);
                                                track.shared = true;
                                            }

                                            // addTrack reports through its out argument whether
                                            // the track was new; a true result raises
                                            // OnRatingChanged with 0.
                                            bool ret = m_library.addTrack(track, m_library.library, true, isSharedSource, sourceID, out trackJustAdded, true);
                                            if (ret && this.OnRatingChanged != null)
                                            {
                                                OnRatingChanged(track, 0);
                                            }

                                            if (p != null)
                                            {
                                                // Linked by TrackID only when the library already
                                                // knows the playlist.
                                                m_library.addTrackToPlaylist(track.TrackID, p);
                                            }
                                            // A new local track arms the resync at the end of the
                                            // batch.
                                            if (trackJustAdded == true && track.shared == false)
                                            {
                                                this.m_ignoreFileWatch = false;
                                            }
                                        }
                                    }
                                    catch (System.Exception)
                                    {
                                    }
                                }
                                else if (playlistID > 0 && trackID == 0)
                                {
                                    // change a playlist
                                    try
                                    {
                                        // A playlist row marks playlists as changed even for
                                        // shared sources; an unknown playlist is added to the
                                        // library and a known one is updated from the player's
                                        // copy.
                                        if (this.m_player.IsMediaPlayerPlaylist(itemMediaPlayerObject))
                                        {
                                            updatedPlaylists = true;
                                            if (itemMediaPlayerObject != null)
                                            {
                                                DocPlaylist nextUpdatedPlaylist = iTunesConversion.ConvertToPlaylist(itemMediaPlayerObject);
                                                DocPlaylist matchingPlaylist = m_library.getMatchingPlaylistById(m_library.library, m_player.PlaylistID(itemMediaPlayerObject), isSharedSource, sourceID);

                                                // the playlist is not in the app library
                                                if (matchingPlaylist == null)
                                                {
                                                    // A new shared playlist is tagged shared with the
                                                    // player's main source id before it is added.
                                                    if (isSharedSource == true)
                                                    {
                                                        nextUpdatedPlaylist.Shared = true;
                                                        nextUpdatedPlaylist.SourceID = m_player.GetMainSourceID(sourceMediaPlayerObject);
                                                    }
                                                    m_library.addPlaylist(nextUpdatedPlaylist, m_library.library, true, isSharedSource, sourceID);
                                                }
                                                else
                                                {
                                                    if (isSharedSource)
                                                    {
                                                        matchingPlaylist.Shared = true;
                                                        matchingPlaylist.SourceID = m_player.GetMainSourceID(sourceMediaPlayerObject);
                                                    }
                                                    else
                                                    {
                                                        // Flags that a local playlist changed;
                                                        // backgroundLibraryResynchronizer clears the flag
                                                        // when it finishes.
                                                        this.m_expectingFileChange = true;
                                                    }

                                                    m_library.updatePlaylist(matchingPlaylist, nextUpdatedPlaylist);
                                                    // Only user playlists that are neither the main
                                                    // "Music" or "Library" lists nor smart nor master
                                                    // arm the resync.
                                                    if (matchingPlaylist.Name != "Music"
                                                        && matchingPlaylist.Name != "Library"
                                                        && matchingPlaylist.IsSmart == false
                                                        && matchingPlaylist.IsMaster == false)
                                                    {
                                                        this.m_ignoreFileWatch = false;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    catch (System.Exception)
                                    {
                                    }
                                }
                            }
                        }

                        // null out queued objects
                        deletedIds = null;
                        changedIds = null;
                        try
                        {
                            int blah = this.m_library.library.SharedLibraries.Count;
                        }
                        catch
                        {
                        }
                    }
                    // One-shot: fires RESYNCH_TIMEOUT after the last batch that armed it, since
                    // each Change restarts the countdown.
                    if (m_ignoreFileWatch == false)
                    {
                        tmrResynch.Change(RESYNCH_TIMEOUT, -1);
                    }
                    // Raised once per drained batch, after every queued pair has been handled.
                    if (updatedPlaylists == true)
                    {
                        if (this.OnPlaylistsChanged != null)
                        {
                            OnPlaylistsChanged();
                        }
                    }
                }
            }
        }

        // track ident thread control sub
        // Track Ident Requests - this provides a way for the helper logic
        //    to execute a track recognition (ident) on a background thread.
        public void HandleTrackIdent()
        {
            // Worker for queueRequest: each pass takes the newest queued request, identifies its
            // tracks with forceLookup, and reports them either track by track as new or together
            // as the playing track's identification.
            TrackCollection tracks = null;
            bool newTrackAdded = false;
            bool hadError = false;

            while (true)
            {
                m_resetTrackIdentEvent.WaitOne();
                while (m_trackIdentQueue.Count > 0)
                {
                    // The inner loop drains every queued triple under the lock, so only the last
                    // triple's tracks and flag are processed; the middle item is dequeued to keep
                    // the groups aligned.
                    lock (m_trackIdentQueue)
                    {
                        while (m_trackIdentQueue.Count > 0)
                        {
                            tracks = (TrackCollection)m_trackIdentQueue.Dequeue();
                            bool nowPlaying = (bool)m_trackIdentQueue.Dequeue();
                            newTrackAdded = (bool)m_trackIdentQueue.Dequeue();
                        }
                    }
                    // forceLookup true sends every track, whatever its SirenID or last attempt.
                    GetSirenIDs(ref tracks, true, false, ref hadError);

                    if (newTrackAdded == true)
                    {
                        if (this.OnNewTrackAdded != null)
                        {
                            if (tracks.Count > 0)
                            {
                                foreach (TrackEntry track in tracks)
                                {
                                    this.OnNewTrackAdded(track);
                                }
                            }
                        }
                    }
                    else
                    {
                        if (this.OnPlayingTrackIdentified != null)
                        {
                            OnPlayingTrackIdentified(tracks, false); // non new track display change
                        }
                    }
                }
            }
        }

        // background thread to research the API for tracks that have not yet been identified
        public void HandleGetSirenIds()
        {
            // Background identification loop. It waits for the library load, announces a quick
            // scan when the library is fresh, unmatched or has more than 20 tracks left to quick
            // scan, then forever identifies main-library tracks in 500-track batches, announces
            // the slow scan once, identifies shared-library tracks, refetches covers when asked,
            // and sleeps RESYNCH_TIMEOUT.
            bool scanStarting = false;
            bool hadError = false;
            bool freshInstall = false;

            // Read once at start; the cover refetch below also uses it.
            freshInstall = UserOptions.FirstTimeInvoked;
            if (freshInstall == true)
            {
                scanStarting = true;
            }

            // don't do much until initialization has finished
            while (m_initializing || m_library == null || m_library.library == null)
            {
                Thread.Sleep(DEFAULT_PAGELENGTH);
            }

            // The exact inverse of the early-ready test in InitializeMediaPlayerLibrary.
            if ((freshInstall == true) ||
                (this.TrackLibrary.MatchedCount == 0 || this.TrackLibrary.RemainingToQuickScan > 20))
            {                
                m_inQuickScanningPhase = true;
                scanStarting = true;
                int totalTrackCount = this.m_player.TotalTrackCount;
                // -1 means the player cannot report a count, so the library's count stands in.
                if (totalTrackCount == -1)
                {
                    totalTrackCount = this.TrackLibrary.Tracks.Count;
                }
                if (totalTrackCount > 0)
                {
                    this.OnLibraryFastScanStarting(totalTrackCount);
                }
            }

            // Loop Forever
            while (true)
            {
                DateTime timeTaken = DateTime.Now;

                // Move through the library looking for invalid SirenIDs
                TrackCollection tracks = getUnidentifiedTracks(MAX_GET_SIRENIDS, DateTime.Now, false, -1);
                // The loop ends because GetSirenIDs stamps each batch track's LastMatchAttempt
                // with the current time, which takes it out of getUnidentifiedTracks's 24-hour
                // filter; a failed batch is not stamped and comes back after the sleep.
                while (tracks.Count > 0)
                {
                    // A backlog larger than MAX_RESPONSE_TRACKS puts the worker back into the
                    // quick scanning phase.
                    if (tracks.Count > MAX_RESPONSE_TRACKS)
                    {
                        m_inQuickScanningPhase = true;
                    }

                    // Ask Siren for the Ids
                    GetSirenIDs(ref tracks, true, false, ref hadError);
                    if (!hadError)
                    {
                        // Time from the previous batch's end to this reply.
                        this.m_millisecondsForOneGetSirenIDLoop = (int)(DateTime.Now - timeTaken).TotalMilliseconds;

                        if (m_notifyMatchedIDs && OnMatchedIDs != null)
                        {
                            m_notifyMatchedIDs = false;
                            OnMatchedIDs();
                        }
                    }
                    else
                    {
                        // The batch was not stamped, so wait before it is selected again.
                        Thread.Sleep(RESYNCH_TIMEOUT);
                    }
                    timeTaken = DateTime.Now;

                    // get another batch
                    tracks = getUnidentifiedTracks(MAX_GET_SIRENIDS, DateTime.Now, false, -1);
                }

                // count has changed and count is just a guess
                int totalTrackCount;
                // Only the first completed round after a scan start announces the slow scan.
                if (scanStarting == true)
                {
                    totalTrackCount = this.m_player.TotalTrackCount;
                    if (totalTrackCount == -1)
                    {
                        totalTrackCount = this.TrackLibrary.Tracks.Count;
                    }

                    OnLibrarySlowScanStarting(this.TrackLibrary.MatchedCount, totalTrackCount);
                    scanStarting = false;
                }
                else if (m_doLibraryReady && this.OnLibraryReady != null)
                {
                    OnLibraryReady();
                }

                m_inQuickScanningPhase = false;
                // Records this round's end as the last identification time.
                UserOptions.LastGetSongPrintIds = DateTime.Now;

                // Move through the shared libraries
                for (int i = 0; i < m_library.library.SharedLibraries.Count; ++i)
                {
                    // Shared tracks use a 2-hour retry age instead of 24 hours; a failed batch
                    // sleeps before the same library is tried again.
                    tracks = getUnidentifiedTracks(MAX_GET_SIRENIDS, DateTime.Now, true, i);
                    while (tracks.Count > 0)
                    {
                        // Ask Siren for the Ids, replace any found
                        GetSirenIDs(ref tracks, true, true, ref hadError);
                        if (hadError)
                        {
                            Thread.Sleep(RESYNCH_TIMEOUT);
                        }
                        tracks = getUnidentifiedTracks(MAX_GET_SIRENIDS, DateTime.Now, true, i);
                    }
                }

                m_doLibraryReady = false;
                int j;
                TrackCollection tc;
                // Download album covers
                if (freshInstall || m_refetchAlbumCovers)
                {
                    // Loads every track's 80 by 80 cover with a 100 ms pause each, and at index 0,
                    // 500, 1000 and so on runs one more main-library lookup batch; 1200 tracks
                    // take at least 120 seconds of pauses.
                    for (j = 0; j < m_library.library.Tracks.Count; ++j)
                    {
                        m_library.library.Tracks[j].LoadImage(new Size(80, 80), true, false);
                        Thread.Sleep(100);
                        if (j % MAX_GET_SIRENIDS == 0)
                        {
                            tc = getUnidentifiedTracks(MAX_GET_SIRENIDS, DateTime.Now, false, -1);
                            GetSirenIDs(ref tc, true, false, ref hadError);
                        }
                    }
                    // Both flags are cleared, so covers are refetched once per request.
                    freshInstall = false;
                    this.m_refetchAlbumCovers = false;
                }

                // We are finished, so put this in a 30 second loop looking for new tracks
                Thread.Sleep(RESYNCH_TIMEOUT);
            }
        }

        /// <summary>
        /// Finds this thread among the process's OS threads by native id and sets it to idle
        /// priority with boosting off.
        /// </summary>
        internal void SetPriorityToVeryLow()
        {
            // set the thread priority level to very low
            Process proc = Process.GetCurrentProcess();
            foreach (ProcessThread pt in proc.Threads)
            {
                if (GetCurrentThreadId() == pt.Id)
                {
                    pt.PriorityLevel = ThreadPriorityLevel.Idle;
                    pt.PriorityBoostEnabled = false;
                }
            }
        }

        /// <summary>
        /// Fingerprint worker: after the library load it repeatedly takes tracks that failed
        /// identification and have no verification result, identifies each audio file, and stores
        /// the artist and title it finds. A found title resets the track's last attempt so the next
        /// main-library scan retries it with the new data. Each pass ends with CollapseBuffer and a
        /// DEFAULT_PAGELENGTH sleep; an exception outside a single track ends the worker.
        /// </summary>
        public void HandleFingerprintVerify()
        {
            try
            {
                DateTime timeTaken;
                IDEngine id;
                id = new IDEngine("YOUR_API_KEY");

                while (true)
                {
                    // don't do anything until initialization has finished
                    while (m_initializing || m_library == null || m_library.library == null)
                    {
                        Thread.Sleep(DEFAULT_PAGELENGTH);
                    }

                    TrackMeta metaData;
                    foreach (TrackEntry track in getNonVerifiedTracks())
                    {
                        try
                        {
                            timeTaken = DateTime.Now;
                        
                            metaData = id.Identify(track.Location, true);       // force true for all verification        

                            // Empty strings rather than null take the track out of
                            // getNonVerifiedTracks, so once an attempt returns, the track is not
                            // fingerprinted again even when nothing was found.
                            track.VerifiedArtist = string.Empty;
                            track.VerifiedName = string.Empty;

                            // The assumption here is that a null ArtistName or TrackName implies a failed identification attempt.
                            if (metaData != null && metaData.ArtistName != null && metaData.ArtistName.Length > 0
                                && metaData.TrackName != null && metaData.TrackName.Length > 0)
                            {
                                track.VerifiedArtist = metaData.ArtistName;
                                track.VerifiedName = metaData.TrackName;

                                // MinValue makes the track older than any retry age, so
                                // getUnidentifiedTracks returns it in the next batch.
                                track.LastMatchAttempt = DateTime.MinValue;
                                // Marked dirty so the verified names are saved.
                                m_library.IsDirty = true;
                                UserOptions.LastGetSongPrintIds = DateTime.MinValue;
                            }

                            // Only attempts that returned metadata add to the time total; both
                            // branches count the attempt.
                            if (metaData != null)
                            {
                                m_totalFingerPrintingTimeSpan += System.DateTime.Now - timeTaken;
                                ++m_totalTracksProcessed;
                            }
                            else
                            {
                                ++m_totalTracksProcessed;
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }

                    // Free Resources After The First Pass               
                    id.CollapseBuffer();

                    Thread.Sleep(DEFAULT_PAGELENGTH);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Worker for queuePlaylistTracksRequest: takes the newest request, walks forward from the
        /// playing track through the player playlist or the published playlist, and collects up to
        /// the requested number of copies, numbering their play order from the playing track's
        /// index plus one. It then identifies them and raises OnPlaylistTracksIdentified. Any
        /// exception, such as a published entry missing from PublishedTracks, ends the request
        /// without the event.
        /// </summary>
        public void HandlePlaylistTracksIdent()
        {
            int pidx = -1;
            int idx = -1;
            TrackEntry playingTrack = null;
            int numTracks = 0;
            TrackEntry iterator = null;
            string playlistName = String.Empty;
            int currPlaylistID = -1;

            TrackCollection tle;
            TrackCollection tlerefetch;
            bool hadError = false;
            bool partyShuffle = false;
            while (true)
            {
                m_resetPlaylistTracksIdentEvent.WaitOne();
                while (m_playlistTracksIdentQueue.Count > 0)
                {
                    lock (m_playlistTracksIdentQueue)
                    {
                        // Drained under the lock as in HandleTrackIdent, so only the last request
                        // is served.
                        while (m_playlistTracksIdentQueue.Count > 0)
                        {
                            playingTrack = (TrackEntry)m_playlistTracksIdentQueue.Dequeue();
                            numTracks = (int)m_playlistTracksIdentQueue.Dequeue();
                            partyShuffle = (bool)m_playlistTracksIdentQueue.Dequeue();
                        }
                    }

                    try
                    {
                        iterator = null;
                        int nextIntPlayOrderIndex;
                        pidx = playingTrack.PlayOrderIndex;
                        // Numbering of the returned copies continues from the playing track; with
                        // PlayOrderIndex 4 the copies are 5, 6, 7 and so on.
                        nextIntPlayOrderIndex = pidx + 1;
                        if (partyShuffle)
                        {
                            // In party shuffle the player's own position replaces the index used
                            // for lookups, but not the numbering.
                            pidx = m_player.GetCurrentPartyShuffleIndex(playingTrack);
                        }
                        idx = pidx;
                        currPlaylistID = playingTrack.PlaylistID;
                        playlistName = playingTrack.PlaylistName;
                        tle = new TrackCollection();
                        // Local playlists are walked through the player: by source, playlist id
                        // and index for the iTunes type, by playlist name and index for WMP.
                        if (playingTrack.IsPublished == false)
                        {
                            if (m_userOptions.PlayerType == Options.MediaPlayerTypes.iTunes)
                            {
                                iterator = m_player.GetNextTrack(playingTrack.sourceID, playingTrack.PlaylistID, idx, this.Library.library, playingTrack.shared);
                            }
                            else if (m_userOptions.PlayerType == Options.MediaPlayerTypes.WMP)
                            {
                                iterator = m_player.GetNextTrack(playlistName, idx, this.Library.library);
                            }

                            if (iterator != null)
                            {
                                iterator.TrackType = TrackCollection.TrackType.Playlist;
                            }
                        }
                        else if (Library.library.PublishedPlaylists.FindByID(currPlaylistID).Tracks.Count > idx)
                        {
                            // Published entries are read by zero-based position, so a playing
                            // track with PlayOrderIndex 4 leads to the entry at position 4, whose
                            // copy is numbered 5.
                            DocPublishedTrackEntry dpte = Library.library.PublishedPlaylists.FindByID(currPlaylistID).Tracks[idx];

                            // A DatabaseRef entry prefers the user's own copy in the library.
                            if (dpte.IDType == TrackCollection.TrackIDType.DatabaseRef)
                            {
                                iterator = Library.library.Tracks.findSirenID(dpte.TrackID, TrackCollection.TrackIDType.DatabaseRef);
                                if (iterator != null)
                                {
                                    iterator.TrackType = TrackCollection.TrackType.PublishedPlaylist;
                                }
                            }
                            if (iterator == null)
                            {
                                // Otherwise the published-only entry is used; if PublishedTracks
                                // has no such entry, the next statement throws and the request
                                // ends in the catch.
                                iterator = Library.library.PublishedTracks.findSirenID(dpte.TrackID, dpte.IDType);
                                iterator.TrackType = TrackCollection.TrackType.PublishedPlaylistOnly;
                                iterator.TotalTime = RESYNCH_TIMEOUT; //make a fake track 30 seconds if it wasnt matched
                                if (iterator.FreeSongURL != null && iterator.FreeSongURL.Length > 0)
                                {
                                    iterator.IsFreeSong = true;
                                }
                            }
                            iterator.PlayOrderIndex = idx + 1;
                            iterator.PlaylistID = currPlaylistID;
                            iterator.userImageURL = playingTrack.userImageURL;
                        }
                        idx++;

                        // Fields are written on iterator itself before the copy is taken, so the
                        // copy added to the list carries them.
                        while (iterator != null && tle.Count < numTracks)
                        {
                            iterator.PlaylistCollectionID = playingTrack.PlaylistCollectionID;
                            iterator.PlayOrderIndex = nextIntPlayOrderIndex++;
                            TrackEntry tleTmp = (TrackEntry)iterator.Copy();
                            tleTmp.PlaylistName = playlistName;
                            tle.Add(tleTmp);
                            // Leaving here keeps iterator non-null, so reaching the count does not
                            // mark the playlist as finished.
                            if (tle.Count == numTracks)
                                break;

                            iterator = null;

                            if (playingTrack.IsPublished == false)
                            {
                                if (m_userOptions.PlayerType == Options.MediaPlayerTypes.iTunes)
                                {
                                    iterator = m_player.GetNextTrack(playingTrack.sourceID, playingTrack.PlaylistID, idx, this.Library.library, playingTrack.shared);
                                }
                                else if (m_userOptions.PlayerType == Options.MediaPlayerTypes.WMP)
                                {
                                    iterator = m_player.GetNextTrack(playlistName, idx, this.Library.library);
                                }

                                if (iterator != null)
                                {
                                    iterator.TrackType = TrackCollection.TrackType.Playlist;
                                }
                            }
                            else if (Library.library.PublishedPlaylists.FindByID(currPlaylistID).Tracks.Count > idx)
                            {
                                DocPublishedTrackEntry dpte = Library.library.PublishedPlaylists.FindByID(currPlaylistID).Tracks[idx];

                                if (dpte.IDType == TrackCollection.TrackIDType.DatabaseRef)
                                {
                                    iterator = Library.library.Tracks.findSirenID(dpte.TrackID, TrackCollection.TrackIDType.DatabaseRef);
                                    if (iterator != null)
                                    {
                                        iterator.TrackType = TrackCollection.TrackType.PublishedPlaylist;
                                    }
                                }
                                if (iterator == null)
                                {
                                    iterator = Library.library.PublishedTracks.findSirenID(dpte.TrackID, dpte.IDType);
                                    iterator.TrackType = TrackCollection.TrackType.PublishedPlaylistOnly;
                                    iterator.TotalTime = RESYNCH_TIMEOUT; //make a fake track 30 seconds if it wasnt matched
                                    if (iterator.FreeSongURL != null && iterator.FreeSongURL.Length > 0)
                                    {
                                        iterator.IsFreeSong = true;
                                    }
                                }
                                iterator.PlayOrderIndex = idx + 1;
                                iterator.PlaylistID = currPlaylistID;
                                iterator.userImageURL = playingTrack.userImageURL;
                            }
                            else
                            {
                                iterator = null;
                            }

                            idx++;
                        }


                        // iterator is null only when the source ran out before the count was
                        // reached.
                        if (iterator == null)
                        {
                            this.m_finishedplaylistIdent = true;
                        }
                        int numWithZeroSirenIDsInSelectedTrack = 0;
                        for (int i = 0; i < tle.Count; ++i)
                        {
                            if (tle[i].SirenID <= 0 && tle[i].IsPublished == false)
                            {
                                ++numWithZeroSirenIDsInSelectedTrack;
                            }
                        }

                        if (tle.Count > 0)
                        {
                            // forceLookup false: only tracks with SirenID -1 untried for a day are
                            // sent, but every gathered track gets the current time stamped unless
                            // the lookup fails.
                            this.GetSirenIDs(ref tle, false, false, ref hadError);
                        }
                        if (this.OnPlaylistTracksIdentified != null)
                        {
                            OnPlaylistTracksIdentified(tle, playingTrack.TrackID, currPlaylistID);
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Six queue items per request, so 18 items means 3 pending requests.
        /// </summary>
        public int RecQueueCount
        {
            get { return m_selectedQueue.Count / 6; }
        }
        /// <summary>
        /// Cache worker: takes criteria and result pairs and stores non-empty results in DBCache
        /// under the criteria string. A dequeue failure turns into an empty collection, which is
        /// skipped.
        /// </summary>
        public void HandleSaveRecs()
        {
            string criteria = String.Empty;
            TrackCollection recTracks = null;
            while (true)
            {
                m_saveRecsEvent.WaitOne();
                while (m_saveRecsQueue.Count > 0)
                {
                    if (m_saveRecsQueue.Count > 0)
                    {
                        // Only the dequeue is locked; the cache write runs outside, so producers
                        // are not held up by it.
                        lock (m_saveRecsQueue)
                        {
                            try
                            {
                                criteria = (string)m_saveRecsQueue.Dequeue();
                                recTracks = (TrackCollection)m_saveRecsQueue.Dequeue();
                            }
                            catch
                            {
                                recTracks = new TrackCollection() ;
                            }
                        }
                        if (recTracks.Count > 0)
                        {
                            DBCache.saveRec(criteria, recTracks);
                        }

                    }
                }
            }
        }

        // text search thread: each queued text is looked up in the library by artist and by
        // song name, and OnTextSearchFinished gets both lists.
        public void HandleTextSearch()
        {
            // Worker for queueTextSearchRequest: each queued text gets two player searches, run
            // outside the queue lock.
            string searchText = String.Empty;
            while (true)
            {
                m_resetTextSearchEvent.WaitOne();
                while (m_textSearchQueue.Count > 0)
                {
                    lock (m_textSearchQueue)
                    {
                        searchText = (string)m_textSearchQueue.Dequeue();
                    }
                    TrackCollection artistTracks = m_player.TrackSearch(searchText, SearchFieldType.Artist);
                    TrackCollection songTracks = m_player.TrackSearch(searchText, SearchFieldType.Song);
                    if (OnTextSearchFinished != null)
                    {
                        OnTextSearchFinished(artistTracks, songTracks);
                    }
                }
            }
        }

        //background thread to get matching tracks.
        public void HandleSelectedRecommendations()
        {
            // Recommendation worker. Each request is six items: seed tracks, whether to fetch
            // recommendations, a flag, a flavorizer number, whether to fetch ads and whether to
            // fetch free songs. With identified seeds it reads the cache or calls the service,
            // splits the results into playable recommendations and locked ones, fills empty lists
            // with placeholder entries, and raises OnRecsProcessed. A request with no seeds but
            // ads wanted fetches untargeted ads.
            int recCount = 1;
            int numServerRecCount = 0;
            int numCacheRecCount = 0;
            TrackCollection tracks = null;
            TrackCollection advContCollection = null;
            TrackCollection freeSongsCollection = null;
            PlaystreamObjects playstreamObjects = null;
            TrackCollection recCollection = null;
            DateTime currentTime = System.DateTime.Now.ToUniversalTime();
            int nCount = 0;
            int numRecsProcessed = 0;
            bool getRecs = false;
            bool gotTracks = false;
            int dummyFlavorizer = -1;
            int dummyleftWing = -1;
            string criteria = String.Empty;
            bool gotCachedResults = false;
            TrackCollection tle = null;
            string flavorizedCriteria = String.Empty;
            bool getAds = false;
            bool getFreeSongs = false;

            TrackEntry trackEntry2;
            NorvoRa.RenlaVo.Advertisement[] adverts;
            NorvoRa.RenlaVo.Recommendation[] tr;
            NorvoRa.RenlaVo.Recommendation[] tr1;
            TrackEntry trTemp;
            NorvoRa.RenlaVo.Advertisement[] adverts1;
            int[] attributes;
            TrackEntry refTrackEntry;

            while (true)
            {
                tracks = null;
                m_resetSelectedEvent.WaitOne();
                // True for the whole drain and cleared only once the queue is empty.
                this.m_gettingRecommendations = true;
                while (m_selectedQueue.Count > 0)
                {
                    if (m_selectedQueue.Count > 0)
                    {
                        lock (m_selectedQueue)
                        {
                            try
                            {
                                // The order must match queueRecRequest: tracks, getRecs,
                                // calledGetSirenIDs, flavorizer, getAds, getFreeSongs.
                                tracks = (TrackCollection)m_selectedQueue.Dequeue();
                                getRecs = (bool)m_selectedQueue.Dequeue();
                                gotTracks = (bool)m_selectedQueue.Dequeue();
                                dummyFlavorizer = (int)m_selectedQueue.Dequeue();
                                getAds = (bool)m_selectedQueue.Dequeue();
                                getFreeSongs = (bool)m_selectedQueue.Dequeue();
                            }
                            catch
                            {
                                // A failed dequeue leaves an empty seed list; the other values
                                // keep what they held.
                                tracks = new TrackCollection();
                            }
                        }
                        if (tracks.Count > 0 || getAds == true)
                        {
                            recCount = 1;
                            numServerRecCount = 0;
                            numCacheRecCount = 0;
                            numRecsProcessed = 0;
                            tle = null;
                            advContCollection = null;
                            playstreamObjects = null;
                            currentTime = System.DateTime.Now.ToUniversalTime();
                            try
                            {
                                if (tracks.Count > 0)
                                {
                                    // The first seed's collection ids override the dequeued
                                    // flavorizer and tag every entry produced below.
                                    dummyleftWing = tracks[0].RefTracksCollectionID;
                                    dummyFlavorizer = tracks[0].PlaylistCollectionID;
                                    int validQueries = 0;

                                    foreach (TrackEntry track2 in tracks)
                                    {
                                        if (track2.SirenID > 0 && track2.IDType == TrackCollection.TrackIDType.DatabaseRef)
                                        {
                                            ++validQueries;
                                        }
                                    }

                                    // With no DatabaseRef seed, recommendations are skipped and
                                    // one Dummy placeholder goes into both lists.
                                    if (validQueries == 0)
                                    {
                                        if (getRecs)
                                        {
                                            tle = new TrackCollection();
                                            advContCollection = new TrackCollection();
                                            refTrackEntry = new TrackEntry();
                                            refTrackEntry.RefTracksCollectionID = dummyleftWing;
                                            refTrackEntry.PlaylistCollectionID = dummyFlavorizer;
                                            refTrackEntry.TrackType = TrackCollection.TrackType.Dummy;
                                            tle.Add(refTrackEntry);
                                            advContCollection.Add(refTrackEntry);
                                            if (getAds == true)
                                            {
                                                playstreamObjects = new PlaystreamObjects();
                                            }
                                            else
                                            {
                                                playstreamObjects = null;
                                            }
                                            getRecs = false;
                                        }
                                    }
                                    criteria = String.Empty;
                                    gotCachedResults = false;
                                    // getCriteriaString sorts the seeds in place; this key is used
                                    // for both the cache read and the cache write.
                                    criteria = getCriteriaString(tracks);

                                    if (getRecs)
                                    {
                                        tle = new TrackCollection();
                                        advContCollection = new TrackCollection();
                                        playstreamObjects = null;

                                        TrackCollection tcm1 = new TrackCollection();
                                        TrackCollection tcm2 = new TrackCollection();
                                        recCollection = null;
                                        nCount = 0;
                                        // The cache serves plain recommendations only; ad and
                                        // free-song requests always go to the service.
                                        if (!getAds && !getFreeSongs)
                                        {
                                            recCollection = DBCache.getRec(criteria);
                                        }
                                        if (recCollection == null || (recCollection != null && recCollection.Count == 0))
                                        {
                                            if (getAds == true)
                                            {
                                                // Ads are chosen by the seed ids and the settings'
                                                // zip code, and each is tagged with the seed's
                                                // collection ids.
                                                adverts = m_siren.GetAdvertisements(Convert.ToTrackIds(tracks), m_userOptions.ZipCode);
                                                playstreamObjects = Convert.ToPlaystreamObjects(adverts);
                                                foreach (IPlaystreamObject ps in playstreamObjects)
                                                {
                                                    ps.RefTracksCollectionID = dummyleftWing;
                                                    ps.PlaylistCollectionID = dummyFlavorizer;
                                                }
                                            }
                                            else if (getFreeSongs == true)
                                            {
                                                // Free songs are shuffled and not cached.
                                                tr1 = m_siren.GetFreeSongs(Convert.ToTrackIds(tracks));
                                                recCollection = Convert.ToTrackCollection(tr1);
                                                recCollection.reSequenceRecommendationsRandomize();
                                            }
                                            else
                                            {
                                                // A fresh non-empty reply is queued for
                                                // HandleSaveRecs to cache.
                                                tr = m_siren.GetRecommendations(Convert.ToTrackIds(tracks));
                                                recCollection = Convert.ToTrackCollection(tr);
                                                if (recCollection != null && recCollection.Count > 0)
                                                {
                                                    this.queueSaveRecsRequest(criteria, recCollection);
                                                }
                                            }
                                            ++numServerRecCount;
                                        }
                                        ++recCount;

                                        if (recCollection != null && recCollection.Count > 0)
                                        {
                                            for (int index = 0; index < recCollection.Count; ++index)
                                            {
                                                trackEntry2 = recCollection[index];

                                                // Waits for a library document before matching.
                                                while (this.m_library.library == null)
                                                {
                                                    Thread.Sleep(DEFAULT_PAGELENGTH);
                                                }

                                                // Reference tracks are the seeds echoed back and are
                                                // never offered.
                                                if (!trackEntry2.IsReferenceTrack)
                                                {
                                                    // tcm1 collects the user's own copy; tcm2 collects
                                                    // the service's entry itself.
                                                    TrackEntry tm1 = m_library.getSirenIdMatch(trackEntry2.SirenID, trackEntry2.IDType, true);
                                                    if (tm1 != null)
                                                    {
                                                        // Both branches read the user's rating onto the
                                                        // service entry by reference.
                                                        this.m_library.getRating(ref trackEntry2);
                                                        tcm1.Add(tm1, false);
                                                    }
                                                    else
                                                    {
                                                        this.m_library.getRating(ref trackEntry2);
                                                        tcm2.Add(trackEntry2, false);
                                                    }
                                                }
                                            }

                                            if (recCollection != null && recCollection.Count > 0)
                                            {
                                                numRecsProcessed += recCollection.Count;
                                                foreach (TrackEntry t2 in recCollection)
                                                {
                                                    if (!t2.IsReferenceTrack)
                                                    {
                                                        TrackEntry t3 = tcm1.findSirenID(t2.SirenID, t2.IDType);
                                                        if (t3 != null)
                                                        {
                                                            TrackEntry tt = (TrackEntry)t3.Copy();
                                                            tt.RefTracksCollectionID = dummyleftWing;
                                                            tt.PlaylistCollectionID = dummyFlavorizer;
                                                            // Kept when a rating type is set or the rating is
                                                            // positive; with RatingType 0, Rating 0 drops the
                                                            // track and Rating 3 keeps it.
                                                            if (tt.RatingType != 0 || (tt.RatingType == 0 && tt.Rating > 0))
                                                            {
                                                                if (t3.shared == true)
                                                                {
                                                                    // Shared copies are offered playable only when the
                                                                    // settings allow shared recommendations and the copy
                                                                    // is not DRM-protected; otherwise they are shown
                                                                    // locked.
                                                                    if (UserOptions.RecSharedLibraries == true && t3.ProtectedDRM == false)
                                                                    {
                                                                        tt.TrackType = TrackCollection.TrackType.SharedRecommendation;
                                                                        tle.Add(tt, false);
                                                                        ++numCacheRecCount;
                                                                    }
                                                                    else
                                                                    {
                                                                        t2.TrackID = -1; // -1 turns off drag drop
                                                                        t2.IsInPlaylist = false;
                                                                        t2.RefTracksCollectionID = dummyleftWing;
                                                                        t2.PlaylistCollectionID = dummyFlavorizer;
                                                                        t2.TrackType = TrackCollection.TrackType.LockedRecommendation;
                                                                        advContCollection.Add(t2, false);
                                                                        ++numCacheRecCount;
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    tt.TrackType = TrackCollection.TrackType.Recommendation;
                                                                    tle.Add(tt, false);
                                                                    ++numCacheRecCount;
                                                                }
                                                            }
                                                        }
                                                        else if (t3 == null)
                                                        {
                                                            try
                                                            {

                                                                // trTemp is the same entry added to tcm2 above; a
                                                                // missing one throws and the catch drops that
                                                                // recommendation.
                                                                trTemp = tcm2.findSirenID(t2.SirenID, t2.IDType);
                                                                // Tracks the user does not own are shown locked only
                                                                // when they carry a positive rating.
                                                                if (trTemp.Rating > 0)
                                                                {
                                                                    t2.TrackID = -1; // -1 turns off drag drop
                                                                    t2.IsInPlaylist = false;
                                                                    t2.RefTracksCollectionID = dummyleftWing;
                                                                    t2.PlaylistCollectionID = dummyFlavorizer;
                                                                    t2.TrackType = TrackCollection.TrackType.LockedRecommendation;
                                                                    advContCollection.Add(t2, false);
                                                                    ++numCacheRecCount;
                                                                }
                                                            }
                                                            catch
                                                            {
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                else if (getAds == true)
                                {
                                    // A single -1 attribute asks for ads without seed tracks.
                                    attributes = new int[1];
                                    attributes[0] = -1;
                                    adverts1 = m_siren.GetAdvertisements(attributes, m_userOptions.ZipCode);
                                    playstreamObjects = Convert.ToPlaystreamObjects(adverts1);
                                    tle = new TrackCollection();
                                    advContCollection = new TrackCollection();
                                }
                            }
                            catch
                            {
                            }
                            if (gotCachedResults == false)
                            {
                                if (nCount == 0)
                                {
                                    // && binds tighter than ||, so this reads as: both tle and
                                    // advContCollection exist, or playstreamObjects exists.
                                    if (tle != null && advContCollection != null || playstreamObjects != null)
                                    {
                                        TrackEntry temptle;
                                        // Each list gets a placeholder when empty, so each carries
                                        // at least one entry tagged with the seed's collection
                                        // ids.
                                        if (tle.Count == 0)
                                        {
                                            temptle = new TrackEntry();
                                            temptle.RefTracksCollectionID = dummyleftWing;
                                            temptle.PlaylistCollectionID = dummyFlavorizer;
                                            temptle.TrackType = TrackCollection.TrackType.Dummy;
                                            tle.Add(temptle);
                                        }
                                        if (advContCollection.Count == 0)
                                        {
                                            temptle = new TrackEntry();
                                            temptle.RefTracksCollectionID = dummyleftWing;
                                            temptle.PlaylistCollectionID = dummyFlavorizer;
                                            temptle.TrackType = TrackCollection.TrackType.LockedDummy;
                                            advContCollection.Add(temptle);
                                        }
                                        // Wanted ads that did not arrive are replaced by one
                                        // locked placeholder advert.
                                        if (getAds == true && (playstreamObjects == null || playstreamObjects.Count == 0))
                                        {
                                            if (playstreamObjects == null)
                                            {
                                                playstreamObjects = new PlaystreamObjects();
                                            }
                                            AdvertEntry ae = new AdvertEntry();
                                            ae.RefTracksCollectionID = dummyleftWing;
                                            ae.PlaylistCollectionID = dummyFlavorizer;
                                            ae.TrackType = TrackCollection.TrackType.LockedDummy;
                                            playstreamObjects.Add(ae);
                                        }
                                        if (this.OnRecsProcessed != null)
                                        {
                                            // For free-song requests the locked list is passed
                                            // again as the fourth argument with every entry
                                            // flagged free; otherwise that argument is null.
                                            if (getFreeSongs == true)
                                            {
                                                recCollection = advContCollection;
                                                foreach (TrackEntry freeSong in recCollection)
                                                {
                                                    freeSong.IsFreeSong = true;
                                                }
                                            }
                                            else
                                                recCollection = null;

                                            OnRecsProcessed(tle, advContCollection, playstreamObjects, recCollection, tracks);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                this.m_gettingRecommendations = false;
            }
        }

        /// <summary>
        /// Builds the cache key for a seed set: sorts the collection in place by SirenID, then
        /// writes "T", the id as eight hex digits, ":", 1 for DatabaseRef or 2 otherwise, and
        /// "&amp;" for each positive SirenID. A single DatabaseRef seed 300 gives
        /// "T0000012C:1&amp;"; no positive ids give an empty string.
        /// </summary>
        public string getCriteriaString(TrackCollection refTracks)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // Sorting makes the key independent of the order the seeds arrived in, and it changes
            // the caller's collection order.
            refTracks.SortBySirenID();
            foreach (TrackEntry track in refTracks)
            {
                if (track.SirenID > 0)
                {
                    sb.Append("T");
                    sb.Append(this.strZeroPadHexStringLong(track.SirenID));
                    sb.Append(":");
                    sb.Append(track.IDType == TrackCollection.TrackIDType.DatabaseRef ? "1" : "2");
                    sb.Append("&");
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Uppercase hex padded to eight digits: 300 gives "0000012C".
        /// </summary>
        public string strZeroPadHexStringLong(int val)
        {
            return this.dhPadLeft(val.ToString("X"), 8, '0');
        }

        /// <summary>
        /// Left-pads to shtWidth; text already that long or longer comes back unchanged. ("12C", 8,
        /// '0') adds five zeros.
        /// </summary>
        public string dhPadLeft(string strText, int shtWidth, char pad)
        {
            int strLeftLen = strText.Length;
            if (strLeftLen >= shtWidth)
                return strText;
            return new string(pad, (shtWidth - strLeftLen)) + strText;
        }
        /// <summary>
        /// Collects up to trackCount tracks with a negative SirenID whose last attempt is older
        /// than 24 hours in the main library, or 2 hours in the shared library at
        /// sharedLibraryIndex. With currentTime at noon, a main-library track last tried 25 hours
        /// ago qualifies and one tried 23 hours ago does not. An index past the shared list gives
        /// an empty collection.
        /// </summary>
        public TrackCollection getUnidentifiedTracks(int trackCount, DateTime currentTime, bool sharedLibraries, int sharedLibraryIndex)
        {
            TrackCollection trackIDs = new TrackCollection();
            if (sharedLibraries == false)
            {
                for (int i = 0; i < this.m_library.library.Tracks.Count; ++i)
                {
                    TrackEntry t = this.m_library.library.Tracks[i];
                    if (t.SirenID < 0
                        && t.LastMatchAttempt < currentTime.AddHours(-24))
                    {
                        trackIDs.Add(t);
                    }
                    // Checked after each track, so the result never exceeds trackCount.
                    if (trackIDs.Count >= trackCount)
                        break;
                }
            }
            else
            {
                if (this.m_library.library.SharedLibraries.Count > sharedLibraryIndex)
                {
                    for (int i = 0; i < this.m_library.library.SharedLibraries[sharedLibraryIndex].Tracks.Count; ++i)
                    {
                        TrackEntry t = this.m_library.library.SharedLibraries[sharedLibraryIndex].Tracks[i];
                        if (t.SirenID < 0
                            && t.LastMatchAttempt < currentTime.AddHours(-2))
                        {
                            trackIDs.Add(t);
                        }
                        if (trackIDs.Count >= trackCount)
                            break;
                    }
                }
            }
            return trackIDs;
        }
        /// <summary>
        /// Collects up to trackCount identified tracks whose ClipVendorId equals the string "14".
        /// </summary>
        public TrackCollection getMuzeClipTracks(int trackCount)
        {
            TrackCollection trackIDs = new TrackCollection();
            for (int i = 0; i < this.m_library.library.Tracks.Count; ++i)
            {
                TrackEntry t = this.m_library.library.Tracks[i];
                if (t.SirenID > 0 && t.ClipVendorId == "14")
                {
                    trackIDs.Add(t);
                }
                if (trackIDs.Count >= trackCount)
                    break;
            }
            return trackIDs;
        }

        /// <summary>
        /// Selects tracks that were tried at least once, since LastMatchAttempt is set, are still
        /// unidentified and have no verified artist or name; the entries are the library's own
        /// objects, so the fingerprint worker's writes land in the library.
        /// </summary>
        public TrackCollection getNonVerifiedTracks()
        {
            TrackCollection trackIDs = new TrackCollection();
            foreach (TrackEntry ent in this.m_library.library.Tracks)
            {
                if (ent.SirenID < 0
                    && ent.LastMatchAttempt != DateTime.MinValue
                    && ent.VerifiedArtist == null
                    && ent.VerifiedName == null)
                {
                    trackIDs.Add(ent);
                }
            }
            return trackIDs;
        }
        /// <summary>
        /// Identifies a collection through the web service and writes the results onto its entries.
        /// A track is sent when forceLookup is set, or when its SirenID is -1 and its last attempt
        /// is older than one day. Replies are matched back by TrackID, copied onto the request
        /// track and reindexed in the main library or in the shared library owning the track's
        /// source. Returns whether the service was called; on error it returns before any timestamp
        /// is written.
        /// </summary>
        public bool GetSirenIDs(ref TrackCollection tracks, bool forceLookup, bool sharedLibrary, ref bool hadError)
        {
            DateTime limitTime = DateTime.Now.Subtract(new TimeSpan(1, 0, 0, 0));
            bool calledGetSirenIDs = false;
            DateTime currentTime = System.DateTime.Now;

            int iDatagridId = 1;
            TrackCollection newTracks = new TrackCollection();
            foreach (TrackEntry tle in tracks)
            {
                // && binds tighter than ||, so forceLookup alone selects every track; otherwise
                // SirenID -1 tried 30 hours ago is sent and SirenID 55 is not.
                if (tle.SirenID == -1 && tle.LastMatchAttempt < limitTime || forceLookup)
                {
                    if (m_userOptions.PlayerType == Options.MediaPlayerTypes.WMP)
                    {
                        // WMP tracks get temporary TrackIDs 1, 2, 3 and so on, so replies can be
                        // matched back; they are reset to 0 afterwards.
                        tle.TrackID = iDatagridId++;
                    }
                    newTracks.Add(tle, false);
                }
            }
            if (newTracks.Count > 0)
            {
                TrackCollection retTrackArray = this.getSirenMatches(newTracks, ref calledGetSirenIDs, sharedLibrary, ref hadError);
                if (hadError == true)
                {
                    return calledGetSirenIDs;
                }
                foreach (TrackEntry retTrack in retTrackArray)
                {
                    TrackEntry track = newTracks.findTrackID(retTrack.TrackID);
                    if (track != null)
                    {
                        track.CopyWebData(retTrack);
                        // Reindexing keeps the SirenID lookups of the track's own library current
                        // after CopyWebData changed the id.
                        if (sharedLibrary == false && this.m_library != null && this.m_library.library != null)
                        {
                            this.m_library.library.Tracks.ReIndexSirenId(track);
                        }
                        else if (sharedLibrary == true && this.m_library != null && this.m_library.library != null && this.m_library.library.SharedLibraries != null)
                        {
                            foreach (DocLibrary dl in m_library.library.SharedLibraries)
                            {
                                if (dl.SourceID == track.sourceID)
                                {
                                    dl.Tracks.ReIndexSirenId(track);
                                    break;
                                }
                            }
                        }
                    }
                }


                if (m_userOptions.PlayerType == Options.MediaPlayerTypes.WMP)
                {
                    foreach (TrackEntry tle in newTracks)
                    {
                        tle.TrackID = 0;
                    }
                }
                // Every track in the input is stamped, including those not sent, so they also wait
                // out the retry age.
                foreach (TrackEntry tle in tracks)
                {
                    tle.LastMatchAttempt = currentTime;
                }

            }
            return calledGetSirenIDs;
        }

        /// <summary>
        /// Identifies, in one forced lookup, every track of non-deleted playlists that has never
        /// been tried. Unless doNotDropPlaylist is set, playlists still holding a track with
        /// SirenID -1 and no verified artist or name, and playlists with no tracks, are then
        /// removed.
        /// </summary>
        public void playlistGetSirenIDs(ref PlaylistCollection playlists, bool doNotDropPlaylist)
        {
            bool hadError = false;
            TrackCollection tc = new TrackCollection();
            foreach (NorvoRa.SerenadeLibrary.Playlist p in playlists)
            {
                if (p.Deleted == false)
                {
                    foreach (TrackEntry t in p.Tracks)
                    {
                        if (t.SirenID == -1 && t.LastMatchAttempt <= DateTime.MinValue)
                        {
                            tc.Add(t);
                        }
                    }
                }
            }
            if (tc.Count > 0)
            {
                GetSirenIDs(ref tc, true, false, ref hadError);
            }
            if (!doNotDropPlaylist)
            {
                // Walks backwards so RemoveAt does not shift playlists not yet checked.
                for (int j = playlists.Count - 1; j >= 0; j--)
                {
                    bool wantToDropPlaylist = false;
                    NorvoRa.SerenadeLibrary.Playlist p = playlists[j];
                    if (p.Deleted == false)
                    {
                        foreach (TrackEntry t in p.Tracks)
                        {
                            if (t.SirenID == -1 && t.VerifiedArtist == null && t.VerifiedName == null)
                            {
                                wantToDropPlaylist = true;
                                break;
                            }
                        }

                        if (wantToDropPlaylist || p.Tracks.Count == 0)
                        {
                            playlists.RemoveAt(j);
                        }
                    }
                }
            }
        }

        // Tracker methods
        public int SirenLogin(string version)
        {
            // Logs in with the stored user name and decoded password; the Siren members below pass
            // their arguments straight to the web client.
            return m_siren.Login(m_userOptions.Username, m_userOptions.PasswordDeCode, version);
        }

        public int SirenLogout()
        {
            return m_siren.Logout();
        }

        public int SirenCreateUser(string email, string password, string country, string zipCode, DateTime dateOfBirth, char gender)
        {
            return m_siren.CreateUser(email, password, country, zipCode, dateOfBirth, gender);
        }

        public int SirenChangeUserDetails(string email, string password, string country, string zipCode, DateTime dateOfBirth, char gender)
        {
            return m_siren.ChangeUserDetails(email, password, country, zipCode, dateOfBirth, gender);
        }

        public int SirenChangePassword(string email, string oldPassword, string newPassword)
        {
            return m_siren.ChangePassword(email, oldPassword, newPassword);
        }

        public int SirenEmailPassword(string email)
        {
            return m_siren.EmailPassword(email);
        }
        public string GetLatestVersion()
        {
            return m_siren.GetLatestVersion();
        }

        public NorvoRa.RenlaVo.UserDetails getUserDetails()
        {
            return m_siren.GetUserDetails();
        }

        /// <summary>
        /// All player playlists; GetUserPlaylists passes true to the same player call.
        /// </summary>
        public DocPlaylistCollection GetPlaylists()
        {
            return m_player.GetPlaylists();
        }

        public DocPublishedPlaylistCollection GetPublishedPlaylists()
        {
            return this.Library.library.PublishedPlaylists;
        }

        /// <summary>
        /// Fetches a published playlist, converts it against the library's tracks while filling p1,
        /// and adds p1's tracks to PublishedTracks. A missing playlist shows a message and returns
        /// null.
        /// </summary>
        public DocPublishedPlaylist GetPublishedPlaylist(int playlistID)
        {
            DocPublishedPlaylist p = null;
            NorvoRa.RenlaVo.Playlist playlist = m_siren.GetPublishedPlaylist(playlistID);
            if (playlist != null)
            {
                NorvoRa.SerenadeLibrary.Playlist p1 = new NorvoRa.SerenadeLibrary.Playlist();
                p = Convert.ToDocPublishedPlaylist(playlist, p1, m_library.library.Tracks);
                getNonLocalTracks(p1);
            }
            else
            {
                if (this.OnMessageBoxOK != null)
                {
                    this.OnMessageBoxOK("We are sorry, Soundflavor DJ cannot find the playlist you requested.", MessageBoxIcon.Error);
                }
            }
            return p;
        }

        public DocPlaylistCollection GetUserPlaylists()
        {
            return m_player.GetPlaylists(true);
        }

        /// <summary>
        /// Copies the player's two id tables into new arrays of four columns, then enqueues both as
        /// one pair and wakes DatabaseChangesHandler. The new arrays are sized upper bound plus one
        /// and written with the source's own indexes.
        /// </summary>
        public void queueDatabaseChanges(object deletedObjectIds, object changedObjectIds)
        {
            object[,] deletedIds = new object[(((object[,])deletedObjectIds).GetUpperBound(0) + 1), 4];
            object[,] changedIds = new object[(((object[,])changedObjectIds).GetUpperBound(0) + 1), 4];

            //copy the contents of the objectId arrays
            for (int i = ((object[,])deletedObjectIds).GetLowerBound(0); i <= ((object[,])deletedObjectIds).GetUpperBound(0); i++)
            {
                deletedIds[i, 0] = ((object[,])deletedObjectIds)[i, 0];
                deletedIds[i, 1] = ((object[,])deletedObjectIds)[i, 1];
                deletedIds[i, 2] = ((object[,])deletedObjectIds)[i, 2];
                deletedIds[i, 3] = ((object[,])deletedObjectIds)[i, 3];
            }
            for (int j = ((object[,])changedObjectIds).GetLowerBound(0); j <= ((object[,])changedObjectIds).GetUpperBound(0); j++)
            {
                changedIds[j, 0] = ((object[,])changedObjectIds)[j, 0];
                changedIds[j, 1] = ((object[,])changedObjectIds)[j, 1];
                changedIds[j, 2] = ((object[,])changedObjectIds)[j, 2];
                changedIds[j, 3] = ((object[,])changedObjectIds)[j, 3];
            }
            // Both arrays go in under one lock, so the worker dequeues a matching pair.
            lock (m_databaseChangesQueue)
            {
                m_databaseChangesQueue.Enqueue(deletedIds);
                m_databaseChangesQueue.Enqueue(changedIds);
            }
            m_resetDBEvent.Set();
        }

        /// <summary>
        /// The new collection holds the caller's entries rather than copies, so identification
        /// results land on them.
        /// </summary>
        public void queueRequest(TrackCollection tracks, bool nowPlaying, bool newTrackAdded)
        {
            TrackCollection queueTracks = new TrackCollection();
            TrackEntry t;
            foreach (TrackEntry tle in tracks)
            {
                t = tle;
                queueTracks.Add(t, false);
            }

            lock (m_trackIdentQueue)
            {
                m_trackIdentQueue.Enqueue(queueTracks);
                m_trackIdentQueue.Enqueue(nowPlaying);
                m_trackIdentQueue.Enqueue(newTrackAdded);
            }
            m_resetTrackIdentEvent.Set();
        }

        /// <summary>
        /// The playing track is copied before queueing, and MAX_REC_TRACKS more tracks than asked
        /// are gathered.
        /// </summary>
        public void queuePlaylistTracksRequest(TrackEntry playingTrack, int numTracks, bool partyShuffle)
        {
            TrackEntry tle = (TrackEntry)playingTrack.Copy();

            lock (m_playlistTracksIdentQueue)
            {
                m_playlistTracksIdentQueue.Enqueue(tle);
                m_playlistTracksIdentQueue.Enqueue(numTracks + MAX_REC_TRACKS);
                m_playlistTracksIdentQueue.Enqueue(partyShuffle);
            }
            m_resetPlaylistTracksIdentEvent.Set();
        }

        /// <summary>
        /// Copies each seed so the worker can tag and sort them without touching the caller's
        /// tracks, then enqueues the six items in the order HandleSelectedRecommendations reads
        /// them.
        /// </summary>
        public void queueRecRequest(TrackCollection tracks, bool getRecs, bool calledGetSirenIDs, int flavorizer, bool getAds, bool getFreeSongs)
        {
            TrackCollection queueTracks = new TrackCollection();
            TrackEntry t;
            foreach (TrackEntry tle in tracks)
            {
                t = (TrackEntry)tle.Copy();
                queueTracks.Add(t, false);
            }
            lock (m_selectedQueue)
            {
                m_selectedQueue.Enqueue(queueTracks);
                m_selectedQueue.Enqueue(getRecs);
                m_selectedQueue.Enqueue(calledGetSirenIDs);
                m_selectedQueue.Enqueue(flavorizer);
                m_selectedQueue.Enqueue(getAds);
                m_selectedQueue.Enqueue(getFreeSongs);
            }
            m_resetSelectedEvent.Set();
        }

        /// <summary>
        /// Drops the oldest count requests, six items at a time; -1 means every pending request.
        /// With 4 pending and count 2, the worker later sees only the last two if it has not
        /// reached them yet.
        /// </summary>
        public void dequeueRecRequest(int count)
        {
            if (count == -1)
            {
                // Read before the lock, so requests added meanwhile are not dropped.
                count = m_selectedQueue.Count / 6;
            }

            lock (m_selectedQueue)
            {
                for (int i = 0; i < count && m_selectedQueue.Count > 0; ++i)
                {
                    m_selectedQueue.Dequeue();
                    m_selectedQueue.Dequeue();
                    m_selectedQueue.Dequeue();
                    m_selectedQueue.Dequeue();
                    m_selectedQueue.Dequeue();
                    m_selectedQueue.Dequeue();
                }
            }
        }
        
        /// <summary>
        /// Queues a cache write for HandleSaveRecs.
        /// </summary>
        public void queueSaveRecsRequest(string criteria, TrackCollection recommendTracks)
        {
        // To Queue Save
            lock (m_saveRecsQueue)
            {
                m_saveRecsQueue.Enqueue(criteria);
                m_saveRecsQueue.Enqueue(recommendTracks);
            }
            m_saveRecsEvent.Set();
        }

        public void queueTextSearchRequest(string searchText)
        {
            lock (m_textSearchQueue)
            {
                m_textSearchQueue.Enqueue(searchText);
            }
            m_resetTextSearchEvent.Set();
        }

        /// <summary>
        /// Raises OnStatusMessage when a handler is attached.
        /// </summary>
        public void ChangeStatusMessage(string message)
        {
            if (OnStatusMessage != null)
            {
                OnStatusMessage(message);
            }
        }

        /// <summary>
        /// Builds a playlist around the first center track; a locked recommendation as center
        /// returns null. For era, sounds-like and genre, the recommender returns up to
        /// MAX_GET_SIRENIDS tracks converted against the library; shared, disabled, zero-rated and
        /// duplicate-of-center tracks are removed, artists are spread, and the center goes first
        /// when it is not shared and results exist. From history, eligible history entries are
        /// taken last-first and the center is appended.
        /// </summary>
        public TrackCollection MakePlaylist(MakePlaylistCategories makePlaylistCategory, PlaystreamObjects centerTracks, PlaystreamObjects historyTracks)
        {
            TrackCollection tc = null;
            TrackEntry tle = new TrackEntry();
            if (centerTracks != null && centerTracks.Count > 0)
            {
                // The center is copied into tle, which is later inserted at the head of the
                // result.
                if (((IPlaystreamObject)centerTracks[0]).TrackType != TrackCollection.TrackType.LockedRecommendation)
                {
                    ((TrackEntry)centerTracks[0]).Copy(tle);
                }
                else
                {
                    return null;
                }
            }
            int index;
            TrackEntry tleTemp;
            TrackEntry tleLoop1;
            MakePlaylistCategories makePlaylistCategoryTemp = makePlaylistCategory;
            switch (makePlaylistCategoryTemp)
            {
                case MakePlaylistCategories.FromEra:
                    if (centerTracks != null && centerTracks.Count > 0)
                    {
                        tc = Convert.ToTrackCollection(this.m_recommender.RecommendInFeatureRange(new int[] { centerTracks[0].SirenID }, MAX_GET_SIRENIDS), m_library.library, false);
                        if (tc.Count > 0)
                        {
                            tc.RemoveSharedTracks();
                            tc.RemoveDisabledTracks();
                            tc.RemoveZeroRatingTracks();
                            tc.RemoveDuplicate(tle);
                            tc.reSequenceSpreadArtists();
                        }
                        if (tle != null && tle.shared != true && tc.Count > 0)
                        {
                            tc.Add(tle,0);
                        }
                    }
                    else
                    {
                        tc = new TrackCollection();
                    }
                    break;
                case MakePlaylistCategories.FromSoundsLike:
                    tc = Convert.ToTrackCollection(this.m_recommender.Recommend(new int[] { centerTracks[0].SirenID }, MAX_GET_SIRENIDS, true), m_library.library, false);
                    if (tc.Count > 0)
                    {
                        tc.RemoveSharedTracks();
                        tc.RemoveDisabledTracks();
                        tc.RemoveZeroRatingTracks();
                        tc.RemoveDuplicate(tle);
                        tc.reSequenceSpreadArtists();
                    }
                    if (tle != null && tle.shared != true && tc.Count > 0)
                    {
                        tc.Add(tle, 0);
                    }
                    break;
                case MakePlaylistCategories.FromHistory:
                    tc = new TrackCollection();
                    if (historyTracks != null)
                    {
                        // Walks history from the end: history A, B, C gives C, B, A, followed by
                        // the center when eligible.
                        for (int i = historyTracks.Count - 1; i >= 0; --i)
                        {
                            tleTemp = (TrackEntry)historyTracks[i];
                            // Only recommendations and playlist tracks qualify; locked and dummy
                            // entries are skipped.
                            if (tleTemp.TrackType == TrackCollection.TrackType.Recommendation || tleTemp.TrackType == TrackCollection.TrackType.Playlist || tleTemp.TrackType == TrackCollection.TrackType.PublishedPlaylist)
                            {
                                tc.Add((TrackEntry)tleTemp.Copy());
                            }
                        }
                    }
                    if (centerTracks != null)
                    {
                        if (centerTracks[0].TrackType == TrackCollection.TrackType.Recommendation || centerTracks[0].TrackType == TrackCollection.TrackType.Playlist || centerTracks[0].TrackType == TrackCollection.TrackType.PublishedPlaylist)
                        {
                            tleLoop1 = new TrackEntry();
                            ((TrackEntry)centerTracks[0]).Copy(tleLoop1);
                            tc.Add(tleLoop1);
                        }
                    }
                    break;
                case MakePlaylistCategories.FromGenre:
                    if (centerTracks != null && centerTracks.Count > 0)
                    {
                        tc = Convert.ToTrackCollection(this.m_recommender.RecommendBySubGenre(new int[] { centerTracks[0].SirenID }, MAX_GET_SIRENIDS), m_library.library, false);
                        if (tc.Count > 0)
                        {
                            tc.RemoveSharedTracks();
                            tc.RemoveDisabledTracks();
                            tc.RemoveZeroRatingTracks();
                            tc.RemoveDuplicate(tle);
                            tc.reSequenceSpreadArtists();
                        }
                        if (tle != null && tle.shared != true && tc.Count > 0)
                        {
                            tc.Add(tle, 0);
                        }
                    }
                    else
                    {
                        tc = new TrackCollection();
                    }
                    break;
            }
            return tc;
        }

        /// <summary>
        /// Saves a published playlist as a player playlist of the same name, using only entries the
        /// user owns, found by DatabaseRef SirenID. An unknown id does nothing.
        /// </summary>
        public void SavePlaylist(int pubPlaylistID)
        {
            TrackCollection tc = new TrackCollection();
            DocPublishedPlaylist p = this.m_library.library.PublishedPlaylists.FindByID(pubPlaylistID);
            if (p != null)
            {
                foreach (DocPublishedTrackEntry dpte in p.Tracks)
                {
                    if (dpte.TrackID > 0 && dpte.IDType == TrackCollection.TrackIDType.DatabaseRef)
                    {
                        TrackEntry t = this.m_library.library.Tracks.findSirenID(dpte.TrackID, dpte.IDType);
                        if (t != null)
                        {
                            tc.Add(t);
                        }
                    }
                }
                this.SavePlaylist(p.Name, tc, false, false);
            }
        }

        /// <summary>
        /// Creates a player playlist and adds the tracks, returning the player's playlist object,
        /// or null when adding throws. With pausePlayer, the passive-finish timer is stopped and
        /// IgnoreStop is set before the player is paused.
        /// </summary>
        public object SavePlaylist(String playlistName, TrackCollection tracks, bool playPlaylist, bool pausePlayer)
        {
            object moPlaylist = this.m_player.CreatePlaylist(playlistName);
            int[] TrackIDs = new int[tracks.Count];
            int[] sourceIDs = new int[tracks.Count];
            int[] PlaylistIDs = new int[tracks.Count];
            try {
                if (pausePlayer == true)
                {
                    m_player.TimerPassiveFinish.Change(-1, -1);
                    this.IgnoreStop = true;
                    this.m_player.PausePlayer();
                }
                this.m_player.AddTracksToMediaPlayerPlaylist(tracks, moPlaylist);
                return moPlaylist;
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Returns false with a message when the device playlist cannot be created, false when
        /// adding throws, and true otherwise.
        /// </summary>
        public bool SavePlaylistToIPod(string playlistName, TrackCollection tracks, bool playPlaylist)
        {
            object moPlaylist = this.m_player.CreateIPodPlaylist(playlistName);
            if (moPlaylist == null)
            {
                if(this.OnMessageBoxOK != null)
                {
                    this.OnMessageBoxOK("Soundflavor DJ cannot create a playlist on your iPod.\r\n\r\nThis may be because it is in auto update mode.\r\n\r\nIf so, change your iPod preferences to allow manual updating.", MessageBoxIcon.Error);
                }
                return false;
            }
            int[] TrackIDs = new int[tracks.Count];
            int[] sourceIDs = new int[tracks.Count];
            int[] PlaylistIDs = new int[tracks.Count];
            try
            {
                this.m_player.AddTracksToMediaPlayerPlaylist(tracks, moPlaylist);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        public TrackCollection getAlbumArtistTracks(TrackEntry track)
        {
            TrackCollection tc = m_library.library.GetAlbumArtistTracks(track);
            return tc;
        }

        /// <summary>
        /// Recommendations the user does not own: looks the seed set up in the cache, asks the
        /// service on a miss and queues the reply for caching, shuffles, then filters it through
        /// GetWorldTracks with a limit of 400. getCriteriaString sorts the seed collection, so
        /// GetWorldTracks compares against the first seed after that sort.
        /// </summary>
        public TrackCollection GetRecommendations(TrackCollection tracks )
        {
            DocLibrary library = new DocLibrary();
            TrackCollection recommendTracks;
            string criteria = getCriteriaString(tracks);
            recommendTracks = DBCache.getRec(criteria);
            if (recommendTracks == null)
            {
                recommendTracks = Convert.ToTrackCollection(m_siren.GetRecommendations(Convert.ToTrackIds(tracks)));
                if (recommendTracks != null)
                {
                    this.queueSaveRecsRequest(criteria, recommendTracks);
                }
            }
            if (recommendTracks != null)
            {
                recommendTracks.reSequenceRecommendationsRandomize();
            }
            TrackCollection returnTracks = GetWorldTracks(recommendTracks, 400, tracks);
            return returnTracks;
        }

        /// <summary>
        /// Sends the DatabaseRef seeds' SirenIDs to the recommender and converts up to
        /// MAX_GET_SIRENIDS results against the library, with or without shared libraries.
        /// </summary>
        public TrackCollection GetOwnedRecommendations(TrackCollection tracks, bool useSharedLibrary)
        {
            ArrayList lIds = new ArrayList();
            foreach (TrackEntry t in tracks)
            {
                if (t.IDType == TrackCollection.TrackIDType.DatabaseRef)
                {
                    lIds.Add(t.SirenID);
                }
            }
            return Convert.ToTrackCollection(m_recommender.RecommendWithoutSeeds((int[])lIds.ToArray(typeof(int)), MAX_GET_SIRENIDS), m_library.library, useSharedLibrary);
        }

        public void MakeGenrePrint(int[] trackIDs, out Int16[] subGenreIDs, out Single[]weights)
        {
            this.m_recommender.GetSubGenreWeights(trackIDs, out subGenreIDs, out weights);
        }

        /// <summary>
        /// Picks tracks the user does not own from a recommendation list: each needs a clip URL,
        /// must differ in album and artist from the first seed and from every track already picked,
        /// and must not be rated 0 in the library's ratings. Picks are locked with TrackID -1.
        /// Waits for any library load, returns an empty list without a library, and needs at least
        /// one seed.
        /// </summary>
        public TrackCollection GetWorldTracks(TrackCollection tracksReturn, int trackCount, TrackCollection refTracks)
        {
            TrackCollection recorderTracks = new TrackCollection();
            TrackCollection matchedRecorderTracks = new TrackCollection();
            TrackCollection returnTracks = new TrackCollection();
            while (m_initializing)
                Thread.Sleep(DEFAULT_PAGELENGTH);
            if (m_library == null || m_library.library == null)
            {
                return returnTracks;
            }
            if (tracksReturn != null && tracksReturn.Count > 0)
            {
                for (int count = 0; count < tracksReturn.Count; ++count)
                {
                    TrackEntry tt = tracksReturn[count];
                    // Owned tracks are set aside and not returned.
                    TrackEntry t = this.m_library.getSirenIdMatch(tt.SirenID, tt.IDType, true);
                    if (t != null)
                    {
                        matchedRecorderTracks.Add(t, false);
                    }
                    else
                    {
                        recorderTracks.Add(tt, false);
                    }
                }
                foreach (TrackEntry tt in recorderTracks)
                {
                    if (!tt.IsReferenceTrack && tt.ClipURL.Length > 0 && returnTracks.Count <= trackCount)
                    {
                        bool foundVppCounterQualification = refTracks[0].AlbumID != tt.AlbumID && refTracks[0].ArtistID != tt.ArtistID;
                        // A track rated 0 in RatingTracks is left out.
                        TrackEntry checkTrack = this.m_library.library.RatingTracks.findSirenID(tt.SirenID, tt.IDType);
                        if (checkTrack != null && checkTrack.Rating == 0)
                        {
                            foundVppCounterQualification = false;
                        }
                        if (foundVppCounterQualification == true)
                        {
                            foreach (TrackEntry rt in returnTracks)
                            {
                                if (rt.ArtistID == tt.ArtistID || rt.AlbumID == tt.AlbumID || refTracks[0].AlbumID == tt.AlbumID || refTracks[0].ArtistID == tt.ArtistID)
                                {
                                    foundVppCounterQualification = false;
                                    break;
                                }
                            }
                            if (foundVppCounterQualification == true)
                            {
                                tt.TrackID = -1; // -1 turns off drag drop
                                tt.IsInPlaylist = false;
                                tt.TrackType = TrackCollection.TrackType.LockedRecommendation;
                                returnTracks.Add(tt, false);
                            }
                        }
                    }
                }
            }
            return returnTracks;
        }

        public void textSearch(string searchText)
        {
            queueTextSearchRequest(searchText);
        }

        public void BuyTrack(string buyURL)
        {
            m_player.BuyTrack(buyURL);
        }

        public void StopPlayer()
        {
            m_player.StopPlayer();
        }

        public void PlayPlayer()
        {
            m_player.PlayPlayer();
        }

        /// <summary>
        /// Plays by file path only when the track has a non-empty location.
        /// </summary>
        public void PlayFile(TrackEntry track)
        {
            if (track.Location != null && track.Location.Length > 0)
            {
                m_player.playFile(track.Location);
            }
        }

        public void PausePlayer()
        {
            m_player.PausePlayer();
        }

        public bool PlayOrPausePlayer(TrackEntry track, bool forcePause)
        {   
            return m_player.PlayOrPausePlayer(track, forcePause);
        }
        
        public void UnPauseTrack(TrackEntry track, int trackPosition)
        {
            m_player.UnPauseTrack(track, trackPosition);
        }

        public TrackEntry GetFirstLibraryTrack()
        {
            return m_player.GetFirstLibraryTrack();
        }

        public bool IgnorePlay
        {
            get {
               return m_player.IgnorePlay;
            }
            set {
                m_player.IgnorePlay = value;
            }
        }

        public int IgnorePlayCount
        {
            get {
               return m_player.IgnorePlayCount;
            }

            set {
                m_player.IgnorePlayCount = value;
            }
        }
        public bool IgnoreStop
        {
            get {
                return m_player.IgnoreStop;
            }
            set {
                 m_player.IgnoreStop = value;
            }
        }

        public bool IPodIsConnected
        {
            get {
                return m_player.IPodIsConnected;
            }
        }

        public bool LoadTrack(string playlistName, string trackLocation)
        {
           return m_player.LoadTrack(playlistName, trackLocation);
        }

        /// <summary>
        /// Starts a library reload unless m_ignoreFileWatch is set, then sets it, so later
        /// file-change events are ignored until a database change clears it again. It first disarms
        /// the timer and, if a reload is running, waits in 25 ms steps for it to finish.
        /// </summary>
        private void tmrResynch_Start()
        {
            tmrResynch.Change(-1, -1);
            if (m_ignoreFileWatch == false)
            {
                while (m_resynchingLibrary)
                { // don't let two files changed events get in at the same time
                    System.Threading.Thread.Sleep(25);
                }
                m_resynchingLibrary = true;
                ThreadStart methodThread_2 = new ThreadStart(this.backgroundLibraryResynchronizer);
                m_libraryResynchThread = new Thread(methodThread_2);
                m_libraryResynchThread.Name = "libraryResynch";
                m_libraryResynchThread.Priority = ThreadPriority.Lowest;
                m_libraryResynchThread.Start();
            }
            m_ignoreFileWatch = true;
        }  

        /// <summary>
        /// Runs on a thread-pool thread; the catch keeps an exception from escaping the callback,
        /// where it would end the process.
        /// </summary>
        public void tmrResynch_Tick(object state)
        {
            try
            {
                tmrResynch.Change(-1, -1);
                this.tmrResynch_Start();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reloads the library from its files with the third flag true, which collects changed
        /// tracks; between 1 and 49 changed tracks are queued for identification as new tracks,
        /// while 0 or 50 and more are not. The finally block clears m_expectingFileChange and
        /// m_resynchingLibrary even when the reload fails, so the next resync can start.
        /// </summary>
        private void backgroundLibraryResynchronizer()
        {
            try
            {
                string tempDir = string.Empty;

                if (UserOptions.TempDir.Length > 0)
                {
                    tempDir = UserOptions.TempDir;
                }
                else
                {
                    tempDir = Options.noProductVersion(Application.UserAppDataPath);
                }

                string myMusic = Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);
                DateTime temp = DateTime.MinValue;
                // Holds the library lock for the whole reload, as the initial load does.
                lock (m_library)
                {
                    TrackCollection changedTracks = new TrackCollection();
                    string accessText = string.Empty;
                    m_library.Initialize(Path.Combine(tempDir, LIBRARY_FILENAME),
                        Path.Combine(tempDir, PUBPLAYLIST_FILENAME),
                        myMusic + "\\iTunes\\iTunes Music Library.xml",
                        ref temp,
                        ref m_exitApp,
                        m_newUserStartup,
                        true,
                        changedTracks,
                        ref accessText);
                    if (changedTracks.Count > 0 && changedTracks.Count < 50)
                    {
                        this.queueRequest(changedTracks, false, true);
                    }
                    // handle Development Exception events here
                    if (accessText.Length > 0)
                    {
                        // A non-empty access text is reported through OnSendError as an Exception.
                        if (this.OnSendError != null)
                        {
                            OnSendError.Invoke(new System.Exception(accessText));
                        }
                    }
                }
            }
            catch (System.Exception)
            {
            }
            finally
            {
                m_expectingFileChange = false;
                m_resynchingLibrary = false;
            }
        }

    }
}
