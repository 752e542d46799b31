using NorvoRa.SerenadeLibrary;

namespace NorvoRa.SerenadeControl
{
	/// <summary>
	/// Summary description for playerPassiveFinishEventHandler.
	/// </summary>
	public delegate void playerPassiveFinishEventHandler(TrackEntry finishedTrack);
}
