using System;
using System.Windows.Forms;
using System.Web;
using NorvoRa.ObvoTix;
using NorvoRa.SerenadeLibrary;

namespace NorvoRa.SerenadeControl
{
	/// <summary> Event handler to be notified when status message is coming down </summary>
	public delegate void playerStatusMessageHandler(String message);
}
