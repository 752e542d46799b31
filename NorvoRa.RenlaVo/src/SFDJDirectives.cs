/*
 * Holds flags and messages as public fields for XML serialization, most flags and messages paired
 * with a DateTime field; the class itself acts on none of them.
 */
using System;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace NorvoRa.RenlaVo
{
	[XmlTypeAttribute(Namespace = "http://norvora.com/")]
	public class SFDJDirectives 
	{
		public bool Upgrade = false;
		public string MsgUpgrade;
		/// <summary>
		/// default(DateTime) is DateTime.MinValue, so an unset date stays distinguishable from any
		/// real one.
		/// </summary>
		public DateTime UpgradeDate = default(DateTime);
		public string MsgOfTheDay;
		public DateTime MsgOfTheDayDate = default(DateTime);
		public string Hostname;
		public DateTime HostnameDate = default(DateTime);
		public string Website;
		public DateTime WebsiteDate = default(DateTime);
		public bool DelCache = false;
		public DateTime DelCacheDate = default(DateTime);
		public bool DelSFDJBin = false;
		public DateTime DelSFDJBinDate = default(DateTime);
		public bool DelSFPBin = false;
		public DateTime DelSFPBinDate = default(DateTime);
		public bool ReloadMetaData = false;
		public DateTime ReloadMetaDataDate = default(DateTime);
		public bool ScanTracks = false; 
		public DateTime ScanTracksDate = default(DateTime);
		/// <summary>
		/// MsgRebuild has no matching flag or date field.
		/// </summary>
		public string MsgRebuild;
		public bool Obsolete = false;
		public string MsgObsolete;
		public DateTime ObsoleteDate = default(DateTime);
	}
}
