/*
 * Fingerprints an audio file through FingerprintEngine and posts the print and duration as a form
 * body to a lookup URL. It then copies title, artist and id from the XML reply into a TrackMeta.
 * The instance Identify filters by extension and turns file URIs into local paths. It then either
 * starts BeginAnalyze and blocks on an AutoResetEvent that the engine's AnalyzeStateChanged
 * handler sets, or calls Analyze directly, before reading the engine's result. The lookup URL and
 * client ID are static, so every instance and the static Identify share them.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Net;
using System.Threading;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

namespace NorvoRa.TrackID
{
    public class IDEngine
    {
      private  static Uri m_pBaseUri;
      private  static string m_pClientID;

      private FingerprintEngine m_pFingerprintEngine;

      /// <summary>
      /// Starts unsignaled. Each Set releases one WaitOne in Identify and resets the event.
      /// </summary>
      private AutoResetEvent m_pAnalyzeFinishedWait;

      public IDEngine (string clientID)
      {
         m_pFingerprintEngine = new FingerprintEngine();
         m_pFingerprintEngine.AnalyzeStateChanged += new AnalyzeStateChangedHandler(this.FingerprintEngine_OnAnalyzeStateChanged);
         m_pAnalyzeFinishedWait = new AutoResetEvent(false);
         // The field is static, so each new IDEngine replaces the client ID used by every lookup.
         m_pClientID = clientID;
      }

      /// <summary>
      /// Requires a non-empty Fingerprint and a LengthMS of at least 1. Network failures return
      /// quietly and leave tm's names as they were. Failures while reading the reply are rethrown
      /// after the reader is closed.
      /// </summary>
      public static void Identify (TrackMeta tm)
      {
         HttpWebRequest request;
         byte[] data;
         Stream requestStream;
         WebResponse response = null;
         string retval = null;
         StreamReader reader = null;
         if (tm == null)
         {
            throw new ArgumentException("tm cannot be null", "tm");
         }

         if (tm.Fingerprint != null && tm.Fingerprint.Length >= 1)
         {
            if (tm.LengthMS < 1)
            {
               throw new ArgumentException("tm must have positive LengthMS", "tm");
            }

            request = (HttpWebRequest) WebRequest.Create(IDEngine.m_pBaseUri);
            data = Encoding.UTF8.GetBytes(tm.ToQueryString(IDEngine.m_pClientID));
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            request.ContentLength = data.Length;
            try
            {
               requestStream = request.GetRequestStream();
               requestStream.Write(data, 0, data.Length);
               requestStream.Close();
               response = request.GetResponse();
            }
            catch (ObjectDisposedException )
            {
               return;
            }
            catch (WebException )
            {
               return;
            }

            try
            {
               reader = new StreamReader(response.GetResponseStream());
               retval = reader.ReadToEnd();
            }
            catch (Exception )
            {
               if (reader != null)
               {
                  reader.Close();
               }

               throw;
            }

            reader.Close();
            IDEngine.ParseXml(retval, tm);
         }
         else
         {
            throw new ArgumentException("tm must have fingerprint", "tm");
         }

      }

      public TrackMeta Identify (string fileName, [MarshalAs (UnmanagedType.U1)] bool sleepWait)
      {
         TrackMeta retval;
         if (fileName == null)
         {
            throw new ArgumentException("fileName cannot be null", "fileName");
         }

         // The checks are case-insensitive; the path passed on keeps its case.
         string lowerName = fileName.ToLower();
         // Only the name's ending is tested, with no dot required: "Song.MP3" and "remix_m4a" both
         // pass, and any other name returns null.
         if (!lowerName.EndsWith("mp3") && !lowerName.EndsWith("m4a") && !lowerName.EndsWith("mp4") && !lowerName.EndsWith("aac"))
         {
            return null;
         }

         if (lowerName.StartsWith("file://localhost"))
         {
            fileName = fileName.Remove(5, 11);
         }

         try

         {
            // A name that Uri cannot parse, such as a relative path, throws UriFormatException and
            // is then used unchanged.
            fileName = new Uri(fileName).LocalPath;
         }
         catch (UriFormatException )
         {

         }

         if (sleepWait)
         {
            m_pFingerprintEngine.BeginAnalyze(fileName);
            // Blocks until AnalyzeThread raises AnalyzeStateChanged and the handler below sets the
            // event.
            m_pAnalyzeFinishedWait.WaitOne();
         }
         else

         {
            m_pFingerprintEngine.Analyze(fileName);
         }

         retval = new TrackMeta();
         try

         {
            retval.Fingerprint = m_pFingerprintEngine.Fingerprint;
            retval.LengthMS = m_pFingerprintEngine.LengthMS;
         }
         catch (Exception )
         {
            // If reading the engine's result throws, the partly filled TrackMeta is returned
            // without a lookup.
            return retval;
         }

         if (retval != null && retval.Fingerprint != null && retval.Fingerprint.Length > 0)
         {
            IDEngine.Identify(retval);
         }

         return retval;
      }

      public void CollapseBuffer ()
      {
         m_pFingerprintEngine.CollapseBuffer();
      }

      private static void ParseXml (string xml, TrackMeta tm)
      {
         XmlDocument doc = new XmlDocument();
         // With no resolver set, LoadXml fetches no external DTDs or entities.
         doc.XmlResolver = null;
         string pTrackName = null;
         string pArtistName = null;
         string pUid = null;
         try
         {
            doc.LoadXml(xml);
         }
         catch (XmlException )
         {
            return;
         }

         // Only the first track element is used. Artist text comes from the artist element's first
         // child, and the id from the "id" attribute of puid-list's first child; for example,
         // <artist><name>A</name></artist> yields "A". All three fields are overwritten, with null
         // for any missing element. With no track element, tm is left unchanged.
         XmlNodeList pNodeList = doc.GetElementsByTagName("track");
         if (pNodeList != null && pNodeList.Count > 0)
         {
            XmlElement pElement = (XmlElement) pNodeList.Item(0);
            XmlNodeList pNodeListTitle = pElement.GetElementsByTagName("title");
            if (pNodeListTitle != null && pNodeListTitle.Count > 0)
            {
               pTrackName = pNodeListTitle.Item(0).InnerText;
            }

            XmlNodeList pNodeListArtist = pElement.GetElementsByTagName("artist");
            if (pNodeListArtist != null && pNodeListArtist.Count > 0)
            {
               pArtistName = pNodeListArtist.Item(0).FirstChild.InnerText;
            }

            XmlNodeList pNodeListPuid = pElement.GetElementsByTagName("puid-list");
            if (pNodeListPuid != null && pNodeListPuid.Count > 0)
            {
               pUid = pNodeListPuid.Item(0).FirstChild.Attributes.GetNamedItem("id").Value;
            }

            tm.ArtistName = pArtistName;
            tm.TrackName = pTrackName;
            tm.Uid = pUid;
         }

      }

      private void FingerprintEngine_OnAnalyzeStateChanged ()
      {
         m_pAnalyzeFinishedWait.Set();
      }

      static IDEngine ()
      {
         // The program's settings (appSettings "FingerprintLookupUrl") may point the lookup elsewhere.
         // They are read from the program's settings file: under Mono, ConfigurationManager.AppSettings
         // no longer gives them once the program's other parts have started.
         System.Configuration.KeyValueConfigurationElement lookupUrl = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.None).AppSettings.Settings["FingerprintLookupUrl"];
         // A setting that is absent or empty falls back to the built-in lookup URI.
         m_pBaseUri = new Uri(lookupUrl != null && lookupUrl.Value.Length > 0 ? lookupUrl.Value : "https://ofa.musicdns.com/ofa/1/track");
      }

   }
}
