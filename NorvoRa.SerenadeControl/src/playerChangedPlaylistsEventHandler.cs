using NorvoRa.SerenadeLibrary;

namespace NorvoRa.SerenadeControl
{
	/// <summary>
	/// Summary description for playerChangedPlaylistsEventHandler.
	/// </summary>
	public delegate void playerChangedPlaylistsEventHandler(DocPlaylistCollection changedPlaylists);
}
