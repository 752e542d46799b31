using NorvoRa.SerenadeLibrary;

namespace NorvoRa.SerenadeControl
{
	/// <summary>
	/// Summary description for playerPlaylistEventHandler.
	/// </summary>
	public delegate void playerPlaylistEventHandler(TrackCollection playlist);
}
