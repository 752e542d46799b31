using NorvoRa.SerenadeLibrary;

namespace NorvoRa.SerenadeControl
{
	/// <summary>
	/// Summary description for playerMuzeClipEventHandler.
	/// </summary>
	public delegate void playerMuzeClipEventHandler(TrackEntry track, bool playing);
}
