using System;
using NorvoRa.SerenadeLibrary;
using System.Windows.Forms;
using System.Threading;
namespace NorvoRa.ObvoTix
{
    /// <summary>
    /// These numeric values are fixed explicitly, so code that compares or stores them as integers
    /// keeps working.
    /// </summary>
    public enum MediaPlayerState
    {
        Stopped = 0,
        Playing = 1,
        FastForward = 2,
        Rewind = 3,
        Paused = 4
    }

    /// <summary>
    /// These choose which library fields TrackSearch looks in.
    /// </summary>
    public enum SearchFieldType
    {
        All,        //Searches everything in the library
        Visible,    //Searches everything except comments which are hidden columns
        Artist,
        Album,
        Composer,
        Song
    }
    public delegate void playerControlEventHandler(TrackCollection tracks);
    public delegate void playerPlaylistEventHandler(TrackCollection playlist);
    /// <summary>
    /// The two ID arguments are passed as untyped objects taken straight from the player, and
    /// handlers must unpack them themselves.
    /// </summary>
    public delegate void playerDatabaseEventHandler(object deletedObjectIDs, object changedObjectIDs);
    public delegate void playerMuzeClipEventHandler(TrackEntry track, bool playing);
    public delegate void playerStopEventHandler(TrackEntry stoppedTrack, bool paused);
    public delegate void playerStatusMessageHandler(string message);
    public delegate void playerPassiveFinishEventHandler(TrackEntry finishedTrack);
    public delegate void messageBoxOKHandler(string message, MessageBoxIcon mboxIcon);
    public delegate void playerEventHandler();
    /// <summary>
    /// The change value is an integer code whose meaning is set by whoever raises the event.
    /// </summary>
    public delegate void playerLibraryEventHandler(string playlistName, object playlist, int change);
    /// <summary>
    /// The start position says where playback began within the started track.
    /// </summary>
    public delegate void playerTrackPlayEventHandler(TrackEntry startedTrack, int startPosition);

    /// <summary>
    /// This interface represents the API that the Serenade model uses to pass
    /// commands to and query the state of the media player it is using.
    ///
    /// The types anointed with "Object" on the end refer to the native objects
    /// of the underlying media player.  None of the Object types are directly
    /// imported in this file, so that this interface is independent of the
    /// libraries of underlying media players.
    /// </summary>
    public interface IMediaPlayer
    {
        //EVENTS
        event playerEventHandler OnPlayerQuitting;
        event playerEventHandler OnPlaylistsChanged;
        event playerMuzeClipEventHandler OnMuzeClipPlaying;
        event playerControlEventHandler OnPlayerPlay;
        event playerStopEventHandler OnPlayerStop;
        event playerControlEventHandler OnPlayerPlayingTrackChanged;
        event playerPlaylistEventHandler OnRecentlyPlayedChanged;
        event playerPlaylistEventHandler OnRecentlyAddedChanged;
        event playerDatabaseEventHandler OnPlayerDatabaseChanged;
        event playerLibraryEventHandler OnPlayerLibraryChanged;
        event playerStatusMessageHandler OnStatusMessage;
        event playerPassiveFinishEventHandler OnTrackPassiveFinish;
        event playerEventHandler OnSetPlayButton;
        /// <summary>
        /// Raised when the stored track IDs must be rebuilt from the player, through
        /// updateMediaPlayerTrackIDs.
        /// </summary>
        event playerEventHandler ForceUpdateMediaPlayerTrackIDs;
        event messageBoxOKHandler OnMessageBoxOK;
        event messageBoxOKHandler OnModelessBoxOK;
        event playerEventHandler OnXmlFileChanged;
        event playerTrackPlayEventHandler OnTrackPlayStarted;
        #region Properties
        bool mediaPlayerApp { get; }
        bool CleanQuit { get; set; }
        DateTime LastEventTime { get; }
        bool COMCallsEnabled { get; }    
        int MainSourceID { get; }
        int MainPlaylistID { get; }

        /// <summary>
        /// Together with the Ignore members below, these let the model tell playback it started
        /// itself apart from playback started in the player.
        /// </summary>
        TrackEntry NextExpectedTrack { get; set; }
        TrackEntry NextExpectedLibraryTrackToIgnore { get; set; }
        bool IgnorePlay { get; set; }
        bool IgnoreStop { get; set; }
        bool ConnectedToPlayer { get; }
        bool IPodIsConnected { get; }
        /// <summary>
        /// This counts how many upcoming play events should be skipped, as a companion to
        /// IgnorePlay.
        /// </summary>
        int IgnorePlayCount { get; set; }
        int PlayerPosition { get; set; }
        int Volume { get; set; }
        int SavedVolume { get; set; }
        bool InShuffleMode { get; }
        int TotalTrackCount { get; }

        /// <summary>
        /// This timer is stored on the player so the passive-finish check can be started and
        /// cancelled by the model.
        /// </summary>
        System.Threading.Timer TimerPassiveFinish { get; set; }

        //to force a clean stop and not remove the track after 2 sec
        bool ForceStopEvent { set; }
        #endregion 

        #region Methods

        /// <summary>
        /// Does Media Player Application exist
        /// </summary>
        bool IsMediaPlayerRunning();

        //the Form is only for passing to the MediaPlayer
        bool StartUpPlayer(Form serenadeDlg);

        /// <summary>
        /// When unsubscribe is true, the player event handlers are detached as well as the
        /// connection being dropped.
        /// </summary>
        void DisconnectFromPlayer(bool unsubscribe);

        /// <summary>
        /// Stop the player
        /// </summary>
        void StopPlayer();

        void PausePlayer();

        void PlayPlayer();
        /// <summary>
        /// forcePause pauses even when the given track is not the one playing. The return value
        /// reports the outcome to the caller.
        /// </summary>
        bool PlayOrPausePlayer(TrackEntry track, bool forcePause);


        void UnPauseTrack(TrackEntry track, int trackPosition);
        void NextTrack();

        /// <summary>
        /// Gets the Current track being played
        /// </summary>
        TrackEntry CurrentTrack();
        /// <summary>
        /// Turns a native player track object into the model's TrackEntry.
        /// </summary>
        TrackEntry ConvertTrack(Object oTrack);

        Playlist CurrentPlaylist();


        /// <summary>
        /// Gets the player state using the actual enum.
        /// </summary>
        MediaPlayerState PlayerState();

        /// <summary>
        /// The main source and the main playlist inside it are set together, so the two IDs always
        /// refer to the same library.
        /// </summary>
        void SetMainSourceID(int MainSourceID, int MainPlaylistID);

        /// <summary>
        /// the track must have the sourceID in it.
        /// works on a source not just a track itself
        /// </summary>
        /// <param name="track">has sourceID</param>
        void SetMainSourceID(Object track);

        /// <summary>
        /// get the source name from a track or a playlist
        /// </summary>
        /// <param name="source">track or playlist</param>
        /// <returns>source the library name</returns>
        string GetMainSourceName(Object source);
        int GetMainSourceID(Object source);

        /// <summary>
        /// Returns the native playlist object, or whatever the implementation gives when the ID is
        /// unknown.
        /// </summary>
        Object GetPlaylistByID(int playlistID);

        /// <param name="playlistName">if blank then gets all playlist info</param>
        Object GetPlaylist(String playlistName, bool createPlaylist);

        Object GetCurrentPlaylist();

        /// <summary>
        /// The ref parameter also returns the playlist ID alongside the name.
        /// </summary>
        string GetCurrentPlaylistName(ref int playlistID);

        Object CreatePlaylist(String playlistName);

        Object CreateIPodPlaylist(String playlistName);

        Object FindPlaylist(String playlistName);
        //for RDIO playlists are located under the library.
        Object FindPlaylistById(int playlistId, bool shared, int mainSourceID);

        /// <summary>
        /// When onlyCheckDeleted is true, only shared libraries that have disappeared are handled.
        /// </summary>
        bool handleSharedLibraries(DocLibrary library, bool onlyCheckDeleted); 
        /// <summary>
        /// Converts a track time string into a whole number of seconds.
        /// </summary>
        int totalSeconds(String trackTime);
        /// <summary>
        /// Both the model's track ID and the player's own track ID are passed, so the lookup can
        /// use whichever one matches.
        /// </summary>
        Object GetTrack(int trackId, int itTrackId);

        Object GetTrack(int trackId);

        void setRating(TrackEntry track, int rating);

        void updateMediaPlayerTrackIDs(DocLibrary library, xmlMediaPlayerLibrary trackLibrary);

        void LoadLibrary(xmlMediaPlayerLibrary trackLibrary);


        TrackEntry GetItemByPlayOrderFromCurrentPlaylist(int playOrder);

        void AddTracksToMediaPlayerPlaylist(TrackCollection tracks, Object playlist);
        /// <summary>
        /// The returned integer reports the result of the add, in the same way as
        /// RemoveFromPlaylist.
        /// </summary>
        int AddTrackToMediaPlayerPlaylist(int trackId, int itTrackId, Object MPPlaylist);
        void AddTrackToPlaylist(TrackEntry track, Object playlist);

        int AddToPlaylist(Object playlist, Object recommendedTrack);

        /// <summary>
        /// totalTracks is passed in so the implementation can use the count the caller already has.
        /// </summary>
        void PlayFirstTrack(Object playlist, int totalTracks);

        int RemoveFromPlaylist(Object MPPlaylist, int trackId);
        int RemoveTrackFromPlaylist(int trackId, String playlistName);

        bool TrackAlreadyExists(Object MPPlaylist, Object MPNewTrack);

        bool IsInPlaylist(int trackId, String playlistName);


        /// <summary>
        /// This resolves a native object from the full chain of source, playlist and track IDs.
        /// </summary>
        Object GetMediaPlayerObjectByID(int mainSourceID, int playlistID, int itTrackId, int trackId);

        bool isTrackCurrentlyPlaying();   

        DocPlaylistCollection GetPlaylists();

        DocPlaylistCollection GetPlaylists(bool userEditableOnly);

        void playFile(String location);

        /// <summary>
        /// Setting ignorePlay makes the resulting play event be skipped. forceStopEvent forces a
        /// clean stop event.
        /// </summary>
        bool playTrack(TrackEntry track, bool ignorePlay, bool useMainLibrary, bool forceStopEvent);


        /// <summary>
        ///  buys the track from the ITMS using the store url read only on demand.
        /// </summary>
        /// <param name="buyURL"></param>
        void BuyTrack(string buyURL);

        bool IsSourceShared(Object source);

        bool IsUserPlaylist(Object playlist);
        bool IsSmartPlaylist(Object playlist);
        String PlaylistName(Object playlist);
        int PlaylistID(Object playlist);
        Object GetAllTrackObjects();
        /// <summary>
        /// Works on the collection returned by GetAllTrackObjects. TrackCount gives the valid range
        /// of index.
        /// </summary>
        Object GetTrackByIndex(Object allTracks, int index);
        int TrackCount(Object allTracks);
        int TrackPlayOrderIndex(Object track);
        int TrackPlaylistID(Object track);
        int TrackSourceID(Object track);
        int TrackITID(Object track);
        int TrackDatabaseID(Object track);

        /// <summary>
        /// Whether this is the player app even if it is Internet Radio created playlist.
        /// To detect what library or source the playlist came from to change the playback.
        /// </summary>
        /// <param name="playlist"></param>
        /// <returns></returns>
        bool IsMediaPlayerPlaylist(Object playlist);


        /// <summary>
        /// Search for a track by a specific field. 
        /// </summary>
        /// <param name="searchText">what to search for</param>
        /// <param name="searchType">Artist, Album, Song</param>
        /// <remarks>
        /// could return more than 1 track.
        /// </remarks>
        TrackCollection TrackSearch(string searchText, SearchFieldType searchType);

        /// <summary>
        /// This gives the position of the track in the party shuffle list.
        /// </summary>
        int GetCurrentPartyShuffleIndex(TrackEntry track);

        TrackEntry GetNextPlayOrderIndexTrack(TrackEntry track);

        int GetPlayOrderIndex(String currPlaylistName, String persistentID);

        TrackEntry GetFirstLibraryTrack();

        /// <summary>
        /// The shared flag selects a shared library source instead of the local one.
        /// </summary>
        TrackEntry GetNextTrack(int sourceID, int playlistID, int playOrderIndex, DocLibrary dl, bool shared);

        TrackEntry GetNextTrack(string playlistName, int playOrderIndex, DocLibrary dl);

        /// <summary>
        /// This returns a TrackEntry that is filled with only the fields used for matching.
        /// </summary>
        TrackEntry GetTrackByIndexWithMatchDataOnly(Object allTracks, int index);
        bool IsSourceLibrary(Object source);
        int SharedLibTrackCount(int sourceID);
        bool LoadTrack(String playlistName, String trackLocation);
        #endregion
    }
}
