/*
 * Declares shared callback signatures and enums whose XML serialized form is placed under one
 * shared namespace.
 */
using System.Xml.Serialization;

namespace NorvoRa.RenlaVo
{
	public delegate void messageBoxOKHandler (string message, System.Windows.Forms.MessageBoxIcon mboxIcon);
	public delegate void sirenInterfaceEventHandler ();

	[XmlTypeAttribute(Namespace = "http://norvora.com/")]
	public enum TrackIDType
	{
		Identified,
		Unidentified
	}

	[XmlTypeAttribute(Namespace = "http://norvora.com/")]
	public enum AdvertisementKind {  Generic=0, Ticket=1 };
}
