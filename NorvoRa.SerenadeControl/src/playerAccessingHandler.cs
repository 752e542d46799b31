using System.Windows.Forms;
using System.Web;
using NorvoRa.ObvoTix;
using NorvoRa.SerenadeLibrary;


namespace NorvoRa.SerenadeControl
{
	/// <summary>
	/// Summary description for playerAccessingHandler.
	/// </summary>
	public delegate void playerAccessingHandler(int progress);
}
