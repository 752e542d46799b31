namespace NorvoRa.SerenadeControl
{
	/// <summary>
	/// Delegate for custom event system for starting a library fast scan
	/// </summary>
	public delegate void OnLibraryFastScanStartingHandler(int TotalTracks);
}
