using NorvoRa.SerenadeLibrary;

namespace NorvoRa.SerenadeControl
{
	/// <summary>
	/// Summary description for playerPlaylistTracksIdentHandler.
	/// </summary>
	public delegate void playerPlaylistTracksIdentHandler(TrackCollection playlistTracks, int trackID, int playlistID);
}
