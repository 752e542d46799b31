/*
 * Adds a media file to the iTunes library through its COM interface, then puts the imported track
 * into a chosen playlist. The caller sets FileName and Playlist before calling AddFile, which
 * blocks by polling until iTunes finishes the import. Exceptions, including a Playlist that is not
 * an IITUserPlaylist, are caught and written to the trace rather than thrown.
 */
using System;
using System.Threading;
using System.Diagnostics;
using iTunesLib;

namespace NorvoRa.ObvoTix
{

    public class iTunesWorkThread
    {
        private String m_fileName;
        private Object m_playlist;
        private iTunesAppClass m_iTunes = null;
        private Mutex m_iTunesMutex = null;

        public iTunesWorkThread(iTunesAppClass iTunes, Mutex iTunesMutex)
        {
            m_iTunes = iTunes;
            m_iTunesMutex = iTunesMutex;
        }

        public String FileName
        {
            get { return m_fileName; }
            set { m_fileName = value; }
        }

        public Object Playlist
        {
            get { return m_playlist; }
            set { m_playlist = value; }
        }

        public void AddFile()
        {
            try
            {
                IITOperationStatus itosTrackAdd = m_iTunes.LibraryPlaylist.AddFile(m_fileName);
                // When the add is still in progress, wait for it to finish before the track is put
                // into the playlist.
                while (itosTrackAdd.InProgress)
                {
                    // Polls every 100 ms with no timeout, so the call returns only once iTunes
                    // stops reporting progress.
                    Thread.Sleep(100);
                }
                if (!itosTrackAdd.InProgress)
                {
                    // An add that imported nothing leaves Tracks empty, and the playlist is left
                    // unchanged.
                    if (itosTrackAdd.Tracks.Count > 0)
                    {
                        // The iTunes COM track collection is indexed from 1, so this is the first
                        // imported track.
                        object iTrack = itosTrackAdd.Tracks[1];
                        ((IITUserPlaylist)m_playlist).AddTrack(ref iTrack);
                    }
                }
                Trace.WriteLine("Successfully added free song to iTunes", "AddFile");
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error: " + ex.Message + " StackTrace: " + ex.StackTrace, "AddFile");
            }
        }
    }
}
