using NorvoRa.SerenadeLibrary;

namespace NorvoRa.SerenadeControl
{
	/// <summary>
	/// Summary description for playerGetTextSearchHandler.
	/// </summary>
	public delegate void playerGetTextSearchHandler(TrackCollection artistTracks, TrackCollection songTracks);
}
