using System.Web;
using NorvoRa.SerenadeLibrary;


using System.Windows.Forms;

namespace NorvoRa.SerenadeControl
{
	/// <summary>
	/// Summary description for test.
	/// </summary>
	public delegate void testHandler( string recResults );
}
