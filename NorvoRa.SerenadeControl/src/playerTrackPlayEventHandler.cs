using NorvoRa.SerenadeLibrary;

namespace NorvoRa.SerenadeControl
{
	/// <summary>
	/// Summary description for playerTrackPlayEventHandler.
	/// </summary>
	public delegate void playerTrackPlayEventHandler(TrackEntry startedTrack, int startPosition);
}
