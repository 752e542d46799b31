/*
 * Defines the data shapes exchanged through XML serialization and a small helper class. The data
 * shapes are tracks, playlists, recommendations, ads, usage statistics and error reports. Every
 * data class carries the same XML type namespace, so the serialized element names stay consistent
 * across all of them. Track and Advertisement declare their subclasses through XmlInclude, so
 * fields typed with the base class can hold either variant. Utilities reads the processor ID and
 * network adapter address through WMI, and compares dotted version strings numerically part by
 * part.
 */
using System;
using System.Windows.Forms;
using System.Security.Policy;
using System.ComponentModel;
using System.Diagnostics;
using System.Web.Services;
using System.Xml.Serialization;

namespace NorvoRa.RenlaVo
{
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://norvora.com/")]
	public class Recommendation
	{
		public IdentifiedTrack Track;
		public short Relevancy;
	}

	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://norvora.com/")]
	public class AttributeSet
	{
		public int ID;
		/// <summary>
		/// XmlSerializer writes a byte array as a base64 string, so this field travels as one text
		/// value rather than as a list of elements.
		/// </summary>
		public Byte[] Attributes;
	}

	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://norvora.com/")]
	public class AppException
	{
		public int UserID;
		public string AppVersion;
		public string Platform;
		public string NetVersion;
		public string ErrMessage;
		public string StackTrace;
	}

	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://norvora.com/")]
	public class AppStats
	{
		public int UserID;
		public int SongsPlayed;
		
		public int SoundsLikePlaylists;
		public int HistoryPlaylists;
		public int EraPlaylists;
		public int StylePlaylists;

		public int PlaylistsSavedToIPod;

		public int PlaylistsSaved;
		public int PlaylistsPicked;
		public int PlaylistsShared;
		public int PlaylistsDownloaded;
		
		/// <summary>
		/// Unlike the other counters this is an array, so it serializes as a repeated element and
		/// may be null or empty.
		/// </summary>
		public int[] FlavorizerTime;

		public int SongDetailsClicks;
		public int PlayClipClicks;

		public int BuySongClicks;
		public int BuyCDClicks;
		public int TicketClicks;

		public int ElapsedTime;
		
		public string OSVersion;
		public string SFDJVersion;
		public int PlayerType;

		public int Tracks;
		public int IdentifiedTracks;
		public int FingerprintIdentifiedTracks;

		/// <summary>
		/// As an array, this can be null or empty when no IDs are reported.
		/// </summary>
		public int [] DownloadedTrackIDs;
	}

	/// <summary>
	/// The two XmlInclude attributes let fields declared as Track hold IdentifiedTrack or
	/// UnidentifiedTrack. Examples are Playlist.Tracks, Play.Track and ClientIdentifiedTrack.Track.
	/// The serializer records the concrete type on each element so it can rebuild the right
	/// subclass.
	/// </summary>
	[System.Xml.Serialization.XmlIncludeAttribute(typeof(UnidentifiedTrack))]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://norvora.com/")]
	[System.Xml.Serialization.XmlIncludeAttribute(typeof(IdentifiedTrack))]
	public class Track
	{
		public int ID;
		public TrackIDType IDType;

		public string TrackDescription;
	}

	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://norvora.com/")]
	public class IdentifiedTrack : Track
	{
		public string AlbumCoverURL;
		public int ClipVendorID;

		public int VendorID;
		public int ArtistID;
		public int AlbumID;
		public string ArtistName;
		public string AlbumName;
		public string TrackName;
		public short Year;
		public string ASIN;
		public short GlobalRating;
		public AttributeSet[] AttributeSets;
		public string SongPurchaseURL;
		public string FreeSongURL;
		public string LabelName;
		public string ClipURL;
		public string PhysicalAlbumURL;
		public string DigitalAlbumURL;
	}

	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://norvora.com/")]
	public class UnidentifiedTrack : Track
	{
		public string ArtistName;
		public string AlbumName;
		public string TrackName;
	}

	/// <summary>
	/// XmlInclude lets an Advertisement-typed value carry a TicketAdvertisement with its event
	/// fields intact through serialization.
	/// </summary>
	[System.Xml.Serialization.XmlIncludeAttribute(typeof(TicketAdvertisement))]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://norvora.com/")]
	public class Advertisement
	{
		public AdvertisementKind Kind;
		public string PurchaseUrl;
		public string Description;
	}

	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://norvora.com/")]
	public class TicketAdvertisement : Advertisement
	{
		public string EventName;
		public DateTime EventDate;
		public string Venue;
		public string ArtistName;
	}

	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://norvora.com/")]
	public class Playlist
	{
		public int ID;
		public int ClientID;
		public string Name;
		public string UserName;
		public string UserImageUrl;
		public string Dedication;
		public string Description;
		public bool PublishAction;
		public DateTime DateCreated;

		public int UserID;
		/// <summary>
		/// May mix identified and unidentified tracks, since the element type is the base class.
		/// </summary>
		public Track[] Tracks;
	}

	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://norvora.com/")]
	public class ClientTrack
	{
		public int ClientID;
		public string ArtistName;
		public string AlbumName;
		public string TrackName;
		public string VerifiedArtistName;
		public string VerifiedTrackName;
		public int TrackLength;
		public short TrackIndex;
	}

	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://norvora.com/")]
	public class ClientIdentifiedTrack
	{
		public int ClientID;
		public Track Track;
	}

	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://norvora.com/")]
	public class GenrePoint
	{
		public short SubgenreID;
		public float Weight;
	}
	
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://norvora.com/")]
	public class GenrePrint
	{
		public GenrePoint[] GenrePoints;
	}

	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://norvora.com/")]
	public class PromoArtist
	{
		public string URL;
		public string Bio;
	}

	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://norvora.com/")]
	public class Play
	{
		public Track Track;
		public DateTime Date;
	}

	class Utilities
	{
		/// <summary>
		/// Asks WMI for all Win32_Processor instances and returns the first non-empty ProcessorId.
		/// Later processors are ignored once one is found. If none has a value, the empty string
		/// set up below is returned.
		/// </summary>
		internal static string getCPUID()
		{
			string sProcessorID = "";
			System.Management.ManagementClass mgmt;
			System.Management.ManagementObjectCollection objCol;
			mgmt = new System.Management.ManagementClass("Win32_Processor");
			objCol = mgmt.GetInstances();    
		
			foreach (System.Management.ManagementObject obj in objCol)
			{
				if(obj.Properties["ProcessorId"].Value != null && obj.Properties["ProcessorId"].Value.ToString().Length > 0)
				{
					sProcessorID = obj.Properties["ProcessorId"].Value.ToString();
					break;
				}
			}
			return sProcessorID;
		}
		
		/// <summary>
		/// Scans Win32_NetworkAdapterConfiguration instances and takes the address of the first
		/// adapter that is IP-enabled and has a non-empty MacAddress.
		/// </summary>
		internal static string GetMACAddress()
		{
			System.Management.ManagementClass mc = new System.Management.ManagementClass("Win32_NetworkAdapterConfiguration");
			System.Management.ManagementObjectCollection moc = mc.GetInstances();
			string MACAddress = "";
			foreach(System.Management.ManagementObject mo in moc) 
			{
				if((bool)mo["IPEnabled"] == true && mo["MacAddress"].ToString().Length > 0)
				{
					MACAddress = mo["MacAddress"].ToString();
					break;
				}
			}
			
			// Stripping the colons gives a bare hex string, e.g. 00:1A:2B:3C:4D:5E becomes
			// 001A2B3C4D5E. If no adapter matched, the result stays empty.
			MACAddress = MACAddress.Replace(":","");

			return MACAddress;
		}

		internal static int newerVersion(string oldVersion, string newVersion, int position) //position 3 = major.minor.build (4 = major.minor.build.revision); returns > 0 if newVersion is newer, 0 if same, < 0 if newVersion is older
		{
			// Both strings need at least three dot-separated numeric parts. With fewer dots,
			// IndexOf returns -1 and the Substring calls throw, and a non-numeric part makes
			// Convert.ToInt32 throw.
			int oldMajor, oldMinor, oldBuild;
			int oldRevision = 0;

			int newMajor, newMinor, newBuild;
			int newRevision = 0;

			int startIndex = oldVersion.IndexOf('.', 0);
			oldMajor = Convert.ToInt32(oldVersion.Substring(0, startIndex));
			int endIndex = oldVersion.IndexOf('.', startIndex+1);
			oldMinor = Convert.ToInt32(oldVersion.Substring(startIndex+1, endIndex-startIndex-1));

			// The build number starts just after the second dot, which is where endIndex now
			// points.
			startIndex = endIndex;

			// Any position other than 4 takes the else branch, which reads only the third part.
			if(position == 4)
			{
				endIndex = oldVersion.IndexOf('.', startIndex+1);
				if(endIndex != -1) //without a revision part the revision stays 0
				{
					oldBuild = Convert.ToInt32(oldVersion.Substring(startIndex+1, endIndex-startIndex-1));
					oldRevision = Convert.ToInt32(oldVersion.Substring(endIndex+1, oldVersion.Length-endIndex-1));
				}
				else
					oldBuild = Convert.ToInt32(oldVersion.Substring(startIndex+1, oldVersion.Length-startIndex-1));
			}
			else
			{
				endIndex = oldVersion.IndexOf('.', startIndex+1);
				oldBuild = Convert.ToInt32(oldVersion.Substring(startIndex+1, (endIndex == -1 ? oldVersion.Length : endIndex)-startIndex-1));
			}

			startIndex = newVersion.IndexOf('.', 0);
			newMajor = Convert.ToInt32(newVersion.Substring(0, startIndex));
			endIndex = newVersion.IndexOf('.', startIndex+1);
			newMinor = Convert.ToInt32(newVersion.Substring(startIndex+1, endIndex-startIndex-1));

			startIndex = endIndex;

			if(position == 4)
			{
				endIndex = newVersion.IndexOf('.', startIndex+1);
				if(endIndex != -1)
				{
					newBuild = Convert.ToInt32(newVersion.Substring(startIndex+1, endIndex-startIndex-1));
					newRevision = Convert.ToInt32(newVersion.Substring(endIndex+1, newVersion.Length-endIndex-1));
				}
				else
					newBuild = Convert.ToInt32(newVersion.Substring(startIndex+1, newVersion.Length-startIndex-1));
			}
			else
			{
				endIndex = newVersion.IndexOf('.', startIndex+1);
				newBuild = Convert.ToInt32(newVersion.Substring(startIndex+1, (endIndex == -1 ? newVersion.Length : endIndex)-startIndex-1));
			}

			// Parts are compared as integers from major down, and the first difference decides.
			// For old 1.2.10 and new 1.3.0 with position 3, the majors match and minor 2 < 3, so
			// the result is 1. Numeric comparison also ranks 1.10 above 1.9.
			if(oldMajor > newMajor)
				return -1;
			else
			{
				if(oldMajor < newMajor)
					return 1;
				else
				{
					if(oldMinor > newMinor)
						return -1;
					else
					{
						if(oldMinor < newMinor)
							return 1;
						else
						{
							if(oldBuild > newBuild)
								return -1;
							else
							{
								if(oldBuild < newBuild)
									return 1;
								else
								{
									// Only position 3 stops here. Any other value goes on to
									// compare revisions, which are both still 0 unless position 4
									// parsed them.
									if(position == 3)
										return 0;
									else
									{
										if(oldRevision > newRevision)
											return -1;
										else
										{
											if(oldRevision < newRevision)
												return 1;
											else
												return 0;
										}
									}
								}
							}
						}	
					}	
				}
			}
		}
	}
}
