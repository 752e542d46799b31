/*
 * Holds a track's fingerprint, duration in milliseconds and lookup results, and formats them with
 * a client ID into the form body that IDEngine.Identify posts. Both constructors only set fields,
 * and the properties read and write those fields with no checks.
 */
using System;
using System.Web;
using System.Reflection;

namespace NorvoRa.TrackID
{
   public class TrackMeta

   {
      private string m_pFingerprint;

      private int m_LengthMS;

      private string m_pArtistName;

      private string m_pTrackName;

      private string m_pUid;

      private static string m_pQueryString;

      public TrackMeta ()
      {
         m_pFingerprint = null;
         m_LengthMS = 0;
         m_pArtistName = null;
         m_pTrackName = null;
         m_pUid = null;
      }

      public TrackMeta (string fingerprint, int lengthMS, string artistName, string trackName, string uid)
      {
         m_pFingerprint = fingerprint;
         m_LengthMS = lengthMS;
         m_pArtistName = artistName;
         m_pTrackName = trackName;
         m_pUid = uid;
      }

      public string Fingerprint
      {
         get

         {
            return m_pFingerprint;
         }

         set

         {
            m_pFingerprint = value;
         }

      }

      public int LengthMS
      {
         get

         {
            return m_LengthMS;
         }

         set

         {
            m_LengthMS = value;
         }

      }

      public string ArtistName
      {
         get

         {
            return m_pArtistName;
         }

         set

         {
            m_pArtistName = value;
         }

      }

      public string TrackName
      {
         get

         {
            return m_pTrackName;
         }

         set

         {
            m_pTrackName = value;
         }

      }

      public string Uid
      {
         get

         {
            return m_pUid;
         }

         set

         {
            m_pUid = value;
         }

      }

      /// <summary>
      /// Fills the fourteen placeholders of the static template in order. The variable values are
      /// the client ID, the executing assembly's version, the fingerprint, the duration, the artist
      /// and the title. The rest are fixed: 1, 0, 0, 0 and "true", plus "unknown" for the format,
      /// album and genre slots.
      /// </summary>
      public string ToQueryString (string clientID)
      {
         string retval;
         object[] args = new object [14];
         args[0] = clientID;
         args[1] = Assembly.GetExecutingAssembly().GetName().Version;
         args[2] = TrackMeta.QV(m_pFingerprint);
         args[3] = 1;
         args[4] = 0;
         args[5] = TrackMeta.QV(null);
         args[6] = m_LengthMS;
         args[7] = TrackMeta.QV(m_pArtistName);
         args[8] = TrackMeta.QV(m_pTrackName);
         args[9] = TrackMeta.QV(null);
         args[10] = 0;
         args[11] = TrackMeta.QV(null);
         args[12] = 0;
         args[13] = "true";
         retval = string.Format(m_pQueryString, args);
         return retval;
      }

      /// <summary>
      /// URL-encodes non-empty text, so "A B" becomes "A+B"; null or empty text becomes "unknown".
      /// </summary>
      private static string QV (string value)
      {
         string retval;
         if (value != null && value.Length >= 1)
         {
            retval = HttpUtility.UrlEncode(value);
         }
         else

         {
            retval = "unknown";
         }

         return retval;
      }

      static TrackMeta ()
      {
         // Each placeholder {n} in this template takes args[n] from ToQueryString.
         m_pQueryString = "cid={0}&cvr={1}&fpt={2}&rmd={3}&brt={4}&fmt={5}&dur={6}&art={7}&ttl={8}&alb={9}&tnm={10}&gnr={11}&yrr={12}&enc={13}";
      }

   }

}
