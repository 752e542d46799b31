namespace NorvoRa.SerenadeControl
{
	/// <summary>
	/// Delegate for custom event system for finishing a library slow scan
	/// </summary>
	public delegate void OnLibrarySlowScanFinishedHandler();
}
