using NorvoRa.SerenadeLibrary;

namespace NorvoRa.SerenadeControl
{
	/// <summary>
	/// Summary description for playerGetPlaylistHandler.
	/// </summary>
	public delegate void playerGetPlaylistHandler(TrackCollection tracks, string playlistName);
}
