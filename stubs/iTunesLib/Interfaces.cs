// Stand-in for the iTunes COM type library (iTunesLib): the types, members and enum values that
// NorvoRa.ObvoTix uses, with the numbers of the iTunes COM SDK. iTunesAppClass.cs plays
// the iTunes application itself.
using System.Collections;
using System.Runtime.CompilerServices;

namespace iTunesLib
{
    public enum ITPlayerState { ITPlayerStateStopped = 0, ITPlayerStatePlaying = 1, ITPlayerStateFastForward = 2, ITPlayerStateRewind = 3 }
    public enum ITTrackKind { ITTrackKindUnknown = 0, ITTrackKindFile = 1, ITTrackKindCD = 2, ITTrackKindURL = 3, ITTrackKindDevice = 4, ITTrackKindSharedLibrary = 5 }
    public enum ITPlaylistKind { ITPlaylistKindUnknown = 0, ITPlaylistKindLibrary = 1, ITPlaylistKindUser = 2, ITPlaylistKindCD = 3, ITPlaylistKindDevice = 4, ITPlaylistKindRadioTuner = 5 }
    public enum ITSourceKind { ITSourceKindUnknown = 0, ITSourceKindLibrary = 1, ITSourceKindIPod = 2, ITSourceKindAudioCD = 3, ITSourceKindMP3CD = 4, ITSourceKindDevice = 5, ITSourceKindRadioTuner = 6, ITSourceKindSharedLibrary = 7 }
    public enum ITUserPlaylistSpecialKind { ITUserPlaylistSpecialKindNone = 0, ITUserPlaylistSpecialKindPurchasedMusic = 1, ITUserPlaylistSpecialKindPartyShuffle = 2, ITUserPlaylistSpecialKindPodcasts = 3, ITUserPlaylistSpecialKindFolder = 4, ITUserPlaylistSpecialKindVideos = 5 }
    public enum ITPlaylistSearchField { ITPlaylistSearchFieldAll = 0, ITPlaylistSearchFieldVisible = 1, ITPlaylistSearchFieldArtists = 2, ITPlaylistSearchFieldAlbums = 3, ITPlaylistSearchFieldComposers = 4, ITPlaylistSearchFieldSongNames = 5 }
    public enum ITPlayButtonState { ITPlayButtonStatePlayDisabled = 0, ITPlayButtonStatePlayEnabled = 1, ITPlayButtonStatePauseEnabled = 2, ITPlayButtonStatePauseDisabled = 3, ITPlayButtonStateStopEnabled = 4, ITPlayButtonStateStopDisabled = 5 }
    public enum ITCOMDisabledReason { ITCOMDisabledReasonOther = 0, ITCOMDisabledReasonDialog = 1, ITCOMDisabledReasonQuitting = 2 }

    public delegate void TrackEventHandler(object iTrack);
    public delegate void DatabaseChangedEventHandler(object deletedObjectIDs, object changedObjectIDs);
    public delegate void ApplicationEventHandler();
    public delegate void COMCallsDisabledEventHandler(ITCOMDisabledReason reason);

    public interface IITObject
    {
        string Name { get; }
        int sourceID { get; }
        int playlistID { get; }
        int trackID { get; }
        int TrackDatabaseID { get; }
    }

    public interface IITTrack : IITObject
    {
        string Artist { get; }
        string Album { get; }
        string Genre { get; }
        System.DateTime PlayedDate { get; }
        System.DateTime DateAdded { get; }
        int Rating { get; set; }
        int Size { get; }
        int TrackNumber { get; }
        int Duration { get; }
        int Start { get; }
        string Time { get; }
        ITTrackKind Kind { get; }
        string KindAsString { get; }
        bool Enabled { get; }
        int PlayOrderIndex { get; }
        void Play();
        void Delete();
    }

    public interface IITFileOrCDTrack : IITTrack
    {
        string Location { get; }
        bool Podcast { get; }
    }

    public interface IITURLTrack : IITTrack
    {
        string URL { get; }
        bool Podcast { get; }
    }

    public interface IITTrackCollection : IEnumerable
    {
        int Count { get; }
        [IndexerName("ItemAt")]
        IITTrack this[int index] { get; }
        IITTrack get_Item(int index);
        IITTrack get_ItemByPlayOrder(int index);
        IITTrack get_ItemByName(string name);
    }

    public interface IITPlaylist : IITObject
    {
        ITPlaylistKind Kind { get; }
        IITTrackCollection Tracks { get; }
        bool Shuffle { get; }
        IITTrackCollection Search(string searchText, ITPlaylistSearchField searchFields);
        void PlayFirstTrack();
        void Delete();
    }

    public interface IITOperationStatus
    {
        bool InProgress { get; }
        IITTrackCollection Tracks { get; }
    }

    public interface IITUserPlaylist : IITPlaylist
    {
        bool Smart { get; }
        ITUserPlaylistSpecialKind SpecialKind { get; }
        IITUserPlaylist Parent { get; }
        IITOperationStatus AddFile(string filePath);
        IITTrack AddTrack(ref object iTrackToAdd);
        IITPlaylist CreatePlaylist(string playlistName);
    }

    public interface IITLibraryPlaylist : IITPlaylist
    {
        IITOperationStatus AddFile(string filePath);
    }

    public interface IITPlaylistCollection : IEnumerable
    {
    }

    public interface IITSource : IITObject
    {
        ITSourceKind Kind { get; }
        IITPlaylistCollection Playlists { get; }
    }

    public interface IITSourceCollection : IEnumerable
    {
    }
}
