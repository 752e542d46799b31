using System;
using System.Windows.Forms;
using System.Web;
using NorvoRa.ObvoTix;
using NorvoRa.SerenadeLibrary;

namespace NorvoRa.SerenadeControl
{
	/// <summary> Event handler to be notified when error notification needs to be sent </summary>
	public delegate void playerSendErrorHandler(Exception ex);
}
