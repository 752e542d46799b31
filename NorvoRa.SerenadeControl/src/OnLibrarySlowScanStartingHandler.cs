namespace NorvoRa.SerenadeControl
{
	/// <summary>
	/// Delegate for custom event system for starting a library slow scan
	/// </summary>
	public delegate void OnLibrarySlowScanStartingHandler(int TracksMatched, int TotalTracks);
}
