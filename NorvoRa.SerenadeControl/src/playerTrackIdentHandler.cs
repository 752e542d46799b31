using System.Windows.Forms;
using System.Web;
using NorvoRa.ObvoTix;
using NorvoRa.SerenadeLibrary;

namespace NorvoRa.SerenadeControl
{
	/// <summary>
	/// Summary description for playerTrackIdentHandler.
	/// </summary>

	public delegate void playerTrackIdentHandler(TrackCollection tracks, bool overrideChecks);
}
