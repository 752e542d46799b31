using NorvoRa.SerenadeLibrary;

namespace NorvoRa.SerenadeControl
{
	/// <summary>
	/// Summary description for playerReferenceTrackHandler.
	/// </summary>
	public delegate void playerReferenceTrackHandler(TrackEntry track, int playlistIndex);
}
