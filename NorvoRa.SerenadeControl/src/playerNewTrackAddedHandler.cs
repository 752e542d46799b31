using NorvoRa.SerenadeLibrary;

namespace NorvoRa.SerenadeControl
{
	/// <summary>
	/// Summary description for playerNewTrackAddedHandler.
	/// </summary>
	public delegate void playerNewTrackAddedHandler(TrackEntry newTrack);
}
