/*
 * Pairs a track with its play count and last-played time for XML serialization.
 */
using System;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace NorvoRa.RenlaVo
{
	[XmlTypeAttribute(Namespace = "http://norvora.com/")]
	public class TopPlay
	{
		public Track Track = default(Track);
		public int PlayCount = 0;
		public DateTime DateLastPlayed = default(DateTime);
	}
}
