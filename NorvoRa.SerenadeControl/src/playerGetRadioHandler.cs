using NorvoRa.SerenadeLibrary;

namespace NorvoRa.SerenadeControl
{
	/// <summary>
	/// Summary description for playerGetRadioHandler.
	/// </summary>
	public delegate void playerGetRadioHandler(TrackCollection tracks);
}
