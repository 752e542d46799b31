/*
 * Carries five authorization, membership and validation flags as public fields for XML
 * serialization, each false until set.
 */
using System.Windows.Forms;
using System.Xml.Serialization;

namespace NorvoRa.RenlaVo
{
	[XmlTypeAttribute(Namespace = "http://norvora.com/")]
	public class UserDetails
	{
		public bool IsAuthorizedWeb = false;
		public bool IsAuthorizedSFDJ = false;
		public bool IsUserWeb = false;
		public bool IsUserSFDJ = false;
		public bool IsAccountValidated = false;
	}
}
