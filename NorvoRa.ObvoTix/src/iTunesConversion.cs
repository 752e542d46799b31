/*
 * Converts iTunes COM track and playlist objects, received as plain Object, into the program's
 * TrackEntry and DocPlaylist records. Each converter casts its argument to the iTunes interface,
 * copies fields across and derives a few flags, while totalSeconds turns a track's time text into
 * whole seconds.
 */
using System;
using NorvoRa.SerenadeLibrary;

namespace NorvoRa.ObvoTix
{
    public class iTunesConversion
    {
        public iTunesConversion()
        {

        }

        public static TrackEntry ConvertToTrackEntry(Object oTrack)
        {
            iTunesLib.IITTrack cTrack = (iTunesLib.IITTrack)oTrack;

            // URL is filled only for URL-kind tracks and Location only for file-kind tracks; any
            // other kind gets empty strings.
            TrackEntry t = new TrackEntry(cTrack.TrackDatabaseID, cTrack.trackID, cTrack.Name, cTrack.Artist, cTrack.Album, cTrack.PlayedDate, cTrack.DateAdded, cTrack.Rating, cTrack.Size, cTrack.TrackNumber, cTrack.Duration, totalSeconds(cTrack.Time), (cTrack.Kind == iTunesLib.ITTrackKind.ITTrackKindURL) ? ((iTunesLib.IITURLTrack)cTrack).URL : "", (cTrack.Kind == iTunesLib.ITTrackKind.ITTrackKindFile) ? ((iTunesLib.IITFileOrCDTrack)cTrack).Location : "", cTrack.Enabled);
            t.PlayOrderIndex = cTrack.PlayOrderIndex;
            t.sourceID = cTrack.sourceID;
            t.PlaylistID = cTrack.playlistID;

            // DRM status comes from the kind text containing "protected" in any letter case; a
            // null kind leaves the flag false.
            if (cTrack.KindAsString != null && cTrack.KindAsString.ToLower().IndexOf("protected") >= 0)
                t.ProtectedDRM = true;
            else
                t.ProtectedDRM = false;

            return t;
        }
        
        public static int totalSeconds(string trackTime) {
			string timeText = ( trackTime != null ) ? trackTime : "00:00:00";
			// Pads short text to "hh:mm:ss" by its length, so "3:45" (length 4) becomes
			// "00:03:45", which is 225 seconds; longer text falls back to zero.
			switch ( timeText.Length ) {
				case 0:
					timeText = "00:00:00";
					break;
				case 1:
					timeText = "00:00:0" + timeText;
					break;
				case 2:
					timeText = "00:00:" + timeText;
					break;
				case 3:
					timeText = "00:00" + timeText;
					break;
				case 4:
					timeText = "00:0" + timeText;
					break;
				case 5:
					timeText = "00:" + timeText;
					break;
				case 6:
					timeText = "00" + timeText;
					break;
				case 7:
					timeText = "0" + timeText;
					break;
				case 8:
					break;
				default:
					timeText = "00:00:00";
					break;
			}

			int totalSeconds = 0;
			try {
				// Text that TimeSpan cannot parse leaves the result at 0.
				totalSeconds = ( int ) System.TimeSpan.Parse( timeText ).TotalSeconds;
			} catch {
			}

            return totalSeconds;
        }

        public static DocPlaylist ConvertToPlaylist(Object oPlaylist)
        {
            iTunesLib.IITPlaylist itpPlaylist = (iTunesLib.IITPlaylist)oPlaylist;
            iTunesLib.IITUserPlaylist itpUserPlaylist = null;

            // Playlists that are not user playlists fail this cast, which leaves the variable
            // null, so IsSmart is never set for them.
            try 
            {
                itpUserPlaylist = (iTunesLib.IITUserPlaylist)itpPlaylist;
            }
            catch { }

            DocPlaylist d = new DocPlaylist();
            d.Name = itpPlaylist.Name;
            // A playlist of the library kind is marked as the master playlist.
            if (itpPlaylist.Kind == iTunesLib.ITPlaylistKind.ITPlaylistKindLibrary)
            {
                d.IsMaster = true;
            }
            d.SourceID = itpPlaylist.sourceID;
            d.SerenadePlaylistId = itpPlaylist.playlistID;
            d.PersistentId = "";
            d.NeedsUploading = 1;
            if (itpUserPlaylist != null && itpUserPlaylist.Smart)
                d.IsSmart = true;

            return d;
        }
    }
}
