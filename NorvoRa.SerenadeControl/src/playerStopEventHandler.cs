using NorvoRa.SerenadeLibrary;

namespace NorvoRa.SerenadeControl
{
	/// <summary>
	/// Summary description for playerStopEventHandler.
	/// </summary>
	
	public delegate void playerStopEventHandler(TrackEntry stoppedTrack, bool paused);
}
