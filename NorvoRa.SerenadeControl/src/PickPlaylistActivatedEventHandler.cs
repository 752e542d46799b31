using NorvoRa.SerenadeLibrary;

namespace NorvoRa.SerenadeControl
{
	/// <summary>
	/// Summary description for PickPlaylistActivatedEventHandler.
	/// </summary>
	public delegate void PickPlaylistActivatedEventHandler(DocPlaylist playlist);
}
