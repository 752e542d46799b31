using System.Windows.Forms;
using System.Web;
using NorvoRa.ObvoTix;
using NorvoRa.SerenadeLibrary;

namespace NorvoRa.SerenadeControl
{
	/// <summary> Generic event handler, for simple startup with no args </summary>
	public delegate void playerEventHandler();
}
