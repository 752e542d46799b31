using NorvoRa.SerenadeLibrary;

namespace NorvoRa.SerenadeControl
{
	/// <summary>
	/// Summary description for playerControlEventHandler.
	/// </summary>
	public delegate void playerControlEventHandler(TrackCollection tracks);
}
