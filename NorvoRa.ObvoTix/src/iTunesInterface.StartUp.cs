/*
 * Connects this class to the iTunes COM application and lets go of it again, with both steps run
 * under iTunesMutex so the application object and the file watcher are never changed by two
 * threads at once. StartUpPlayer creates the application object once, attaches eight event
 * handlers and watches the library file in the user's music folder. DisconnectFromPlayer detaches
 * those handlers when asked, disposes the watcher, clears the object so the next start builds a
 * new one, and copies m_playerHandle to m_prevPlayerHandle.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

using iTunesLib;

namespace NorvoRa.ObvoTix
{
	public partial class iTunesInterface
	{
		/// <summary>
		/// Connects to iTunes, attaches its event handlers and watches its library file. Returns
		/// whether it is connected.
		/// </summary>
		public bool StartUpPlayer(Form serenadeDlg)
		{
			try
			{
				// Held for the whole setup, so a concurrent DisconnectFromPlayer cannot see an
				// object whose handlers are only half attached.
				iTunesMutex.WaitOne();
				// Only the call that creates the object attaches the handlers, so a repeated
				// StartUpPlayer with a live object leaves each handler attached once.
				if(m_iTunesApp == null)
				{
					m_iTunesApp = new iTunesAppClass();
					m_iTunesApp.OnPlayerPlayEvent += iTunes_OnPlayerPlayEvent;
					m_iTunesApp.OnPlayerStopEvent += iTunes_OnPlayerStopEvent;
					m_iTunesApp.OnPlayerPlayingTrackChangedEvent += iTunes_OnPlayerPlayingTrackChangedEvent;
					m_iTunesApp.OnDatabaseChangedEvent += iTunes_OnDatabaseChangedEvent;
					m_iTunesApp.OnQuittingEvent += iTunes_OnQuittingEvent;
					m_iTunesApp.OnAboutToPromptUserToQuitEvent += iTunes_OnAboutToPromptUserToQuitEvent;
					m_iTunesApp.OnCOMCallsDisabledEvent += m_iTunesApp_OnCOMCallsDisabledEvent;
					m_iTunesApp.OnCOMCallsEnabledEvent += m_iTunesApp_OnCOMCallsEnabledEvent;
				}
				if(xmlFileWatcher == null)
				{
					// A path that starts with a backslash counts as rooted, and Path.Combine would
					// then return it alone and drop the music folder; trimming the leading
					// backslashes keeps it under that folder.
					string libraryFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyMusic), MUSIC_LIBRARY_PATH.TrimStart('\\'));
					// With no such folder no watcher is made and the field stays null, so a later
					// StartUpPlayer tries again.
					if(Directory.Exists(libraryFolder))
					{
						xmlFileWatcher = new FileSystemWatcher(libraryFolder, MUSIC_LIBRARY_FILE);
						xmlFileWatcher.Changed += new FileSystemEventHandler(xmlFileWatcher_Changed);
						xmlFileWatcher.EnableRaisingEvents = true;
					}
				}
			}
			catch(Exception ex)
			{
				// Errors are only traced, so a failure while setting up the watcher after a
				// successful connect still ends in a true result below.
				Trace.WriteLine("Error: " + ex.Message + " StackTrace: " + ex.StackTrace, "StartUpPlayer");
			}
			finally
			{
				iTunesMutex.ReleaseMutex();
			}
			return m_iTunesApp != null;
		}

		public void DisconnectFromPlayer(bool unsubscribe)
		{
			try
			{
				iTunesMutex.WaitOne();
				// With unsubscribe false the handlers stay on the old object, although the field
				// is still cleared below.
				if(m_iTunesApp != null && unsubscribe)
				{
					m_iTunesApp.OnPlayerPlayEvent -= iTunes_OnPlayerPlayEvent;
					m_iTunesApp.OnPlayerStopEvent -= iTunes_OnPlayerStopEvent;
					m_iTunesApp.OnPlayerPlayingTrackChangedEvent -= iTunes_OnPlayerPlayingTrackChangedEvent;
					m_iTunesApp.OnDatabaseChangedEvent -= iTunes_OnDatabaseChangedEvent;
					m_iTunesApp.OnQuittingEvent -= iTunes_OnQuittingEvent;
					m_iTunesApp.OnAboutToPromptUserToQuitEvent -= iTunes_OnAboutToPromptUserToQuitEvent;
					m_iTunesApp.OnCOMCallsDisabledEvent -= m_iTunesApp_OnCOMCallsDisabledEvent;
					m_iTunesApp.OnCOMCallsEnabledEvent -= m_iTunesApp_OnCOMCallsEnabledEvent;
				}
				if(xmlFileWatcher != null)
				{
					// Raising stops before Dispose, so no further Changed event comes from a
					// watcher that is being torn down.
					xmlFileWatcher.EnableRaisingEvents = false;
					xmlFileWatcher.Dispose();
					xmlFileWatcher = null;
				}
				// Cleared whether or not the handlers were detached, so the next StartUpPlayer
				// creates a fresh object and attaches its handlers again.
				m_iTunesApp = null;
				m_prevPlayerHandle = m_playerHandle;
			}
			finally
			{
				iTunesMutex.ReleaseMutex();
			}
		}
	}
}
