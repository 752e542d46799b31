/*
 * Wraps the iTunes COM application object for the rest of the program: playback commands, state
 * queries, playlist and track lookups, and conversion of IITTrack objects into TrackEntry records.
 * Most members first check m_comCallsEnabled, and many hold iTunesMutex around their COM work; on
 * an exception they trace it and return null, false, -1 or an empty result. Play and stop
 * notifications pass through shared flags: IgnorePlay with m_ignorePlayCount, and IgnoreStop,
 * swallow the notifications that follow this class's own actions, and timers clear those flags. A
 * one-second passive-finish timer, armed by each handled play, mutes the final second into
 * m_volume and sets m_closeToEnd, which makes the stop handler raise OnTrackPassiveFinish.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Runtime.InteropServices;
using System.IO;
using System.IO.Compression;

using iTunesLib;
using NorvoRa.SerenadeLibrary;

namespace NorvoRa.ObvoTix
{
	public partial class iTunesInterface : IMediaPlayer
	{
		/// <summary>
		/// Win32 FindWindowA returns the handle of a top-level window whose class and title match,
		/// or zero when none does. A null class matches any class, so both callers below search by
		/// window title alone.
		/// </summary>
		[DllImport("user32", EntryPoint="FindWindowA")]
		public static extern uint FindWindowA(string appClass, string appWindowName);

		/// <summary>
		/// Events raised to the host. Every raise in this class first tests the delegate for null,
		/// so any of them may be left without a subscriber.
		/// </summary>
		public event playerEventHandler OnPlayerQuitting;
		public event playerEventHandler OnPlaylistsChanged;
		public event playerMuzeClipEventHandler OnMuzeClipPlaying;
		public event playerControlEventHandler OnPlayerPlay;
		public event playerStopEventHandler OnPlayerStop;
		public event playerControlEventHandler OnPlayerPlayingTrackChanged;
		public event playerPlaylistEventHandler OnRecentlyPlayedChanged;
		public event playerPlaylistEventHandler OnRecentlyAddedChanged;
		public event playerDatabaseEventHandler OnPlayerDatabaseChanged;
		public event playerLibraryEventHandler OnPlayerLibraryChanged;
		public event playerStatusMessageHandler OnStatusMessage;
		/// <summary>
		/// Raised with an empty TrackEntry when a play matches an expected track. Also raised with
		/// the stopped track when a stop arrives after the passive-finish tick has marked the track
		/// as close to its end.
		/// </summary>
		public event playerPassiveFinishEventHandler OnTrackPassiveFinish;
		public event playerEventHandler OnSetPlayButton;
		public event playerEventHandler ForceUpdateMediaPlayerTrackIDs;
		public event messageBoxOKHandler OnMessageBoxOK;
		public event messageBoxOKHandler OnModelessBoxOK;
		public event playerEventHandler OnXmlFileChanged;
		/// <summary>
		/// Raised at the end of the play handler with the track and its Start value, including for
		/// plays swallowed by IgnorePlay. Podcast and video plays return before reaching it.
		/// </summary>
		public event playerTrackPlayEventHandler OnTrackPlayStarted;
		
		#region Public member constants

		/// <summary>
		/// Small status codes that AddToPlaylist and RemoveFromPlaylist return instead of a raw
		/// HRESULT. 0 means success, and in this class only SERENADE_OBJECTLOCKED (3) is ever
		/// produced.
		/// </summary>
		public enum COMErrors : int
		{
			SERENADE_USERCANCEL							= 1,
			SERENADE_OBJECTDELETED						= 2,
			SERENADE_OBJECTLOCKED						= 3,
			SERENADE_CONVERSIONINPROGRESS				= 4,
			SERENADE_MUSICSTOREDISABLED					= 5,
			SERENADE_OBJECTEXISTS						= 6
		}

		public const string RECENTLY_PLAYED_PLAYLISTNAME	= "Recently Played";
		public const string RECENTLY_ADDED_PLAYLISTNAME		= "Recently Added";
		/// <summary>
		/// Stored in upper case because the handlers compare it against Genre.ToUpper(), so a genre
		/// of "Podcasts" or "podcasts" matches.
		/// </summary>
		public const string GENRE_PODCASTS					= "PODCASTS";
		public const string GENRE_AUDIOBOOKS				= "AUDIOBOOKS";
		public const string THE_CURRENT_PLAYLIST			= "The current playlist";

		public const string MUZE_CLIP_URL					= "http://mfile.akamai.com/";
		public const string DEFAULT_URL						= "http://www.djservice.example/";
		public const string DUMMY_TRACK						= "http://testfordbconnection/";
		public const string MUZE_PREFIX						= "($) - ";

		public const string MUSIC_LIBRARY_NAME				= "\\iTunes\\iTunes Music Library.xml";
		public const string MUSIC_LIBRARY_PATH				= "\\iTunes";
		public const string MUSIC_LIBRARY_FILE				= "iTunes Music Library.xml";

		// COM Errors
		public const int ITUNES_E_USERCANCEL						= -262657;
		/// <summary>
		/// HRESULT values in the form Marshal.GetHRForException returns. Of these, only
		/// ITUNES_E_OBJECTLOCKED is tested, in AddToPlaylist and RemoveFromPlaylist.
		/// </summary>
		public const int ITUNES_E_OBJECTDELETED						= -262658;
		public const int ITUNES_E_OBJECTLOCKED						= -1610350077;
		public const int ITUNES_E_CONVERSIONINPROGRESS				= -262660;
		public const int ITUNES_E_MUSICSTOREDISABLED				= -262661;
		public const int ITUNES_E_OBJECTEXISTS						= -262662;

		public const int WAIT_ON_CURRENTLY_PLAYING					= 5000;
		/// <summary>
		/// Matched by exact, case-sensitive name. InShuffleMode treats this playlist as shuffled,
		/// and GetCurrentPartyShuffleIndex only searches a playlist with this name.
		/// </summary>
		public const string PARTY_SHUFFLE							= "Party Shuffle";

		public const int IGNORE_STOP_TIMEOUT						= 7000;
		/// <summary>
		/// Milliseconds (14 s). The IgnorePlay and IgnoreStop setters both arm their timers with
		/// this value, so a swallowed event that never arrives stops being waited for after 14 s.
		/// </summary>
		public const int IGNORE_PLAY_TIMEOUT						= 14000;
		/// <summary>
		/// Name of the folder that CreatePlaylist looks for, or creates, and puts newly made
		/// playlists inside.
		/// </summary>
		public const string PLAYLIST_FOLDER_NAME					= "Cynolor DJ";
		/// <summary>
		/// Scratch playlist that setRating creates, fills with one file, rates and deletes within a
		/// single mutex hold.
		/// </summary>
		public const string RATING_TEMP_PLAYLIST					= "SFDJ Temp";

		#endregion

		#region Private fields and properties

		/// <summary>
		/// Live COM application object; null means no connection. Code reads it through the
		/// m_iTunes property, which can try to reconnect, while mediaPlayerApp reads the field
		/// directly.
		/// </summary>
		private iTunesLib.iTunesAppClass	m_iTunesApp = null;
		/// <summary>
		/// Source and playlist IDs of the main library, used by GetTrack's direct GetITObjectByID
		/// lookup. Zero means not yet known. GetTrack and updateMediaPlayerTrackIDs fill them from
		/// a library track while either is zero; SetMainSourceID sets them from the first library
		/// track or adopts the values it is given.
		/// </summary>
		private int m_sourceID				= 0;
		private int m_playlistID			= 0;
		/// <summary>
		/// Rebuilt as a one-track collection on each handled play and passed to OnPlayerPlay.
		/// </summary>
		private TrackCollection m_currentlyPlaying	= null;

		private bool m_getRecs				= false;

		/// <summary>
		/// IsMediaPlayerRunning stores the window handle it finds here and reports false when that
		/// handle equals m_prevPlayerHandle.
		/// </summary>
		private int m_playerHandle			= 0;
		private int m_prevPlayerHandle		= 0;

		/// <summary>
		/// Last playlist fetched by GetCurrentPlaylist, GetCurrentPlaylistName, the play-order
		/// getters and GetNextTrack. Each of these calls overwrites it, so it reflects only the
		/// latest one.
		/// </summary>
		private iTunesLib.IITPlaylist m_currentPlaylist	= null;
		private iTunesLib.IITPlaylist m_recommendPlaylist = null;
		/// <summary>
		/// Stamped with the local time by the database-changed handler and exposed as
		/// LastEventTime.
		/// </summary>
		private DateTime m_iTunesLastEventTime = DateTime.MinValue;

		private DateTime m_stopTime			= DateTime.MinValue;

		/// <summary>
		/// One-second poll armed by each handled play event. It is disarmed when a stop arrives and
		/// whenever this class pauses or switches tracks while playing, and it re-arms itself after
		/// each tick.
		/// </summary>
		private Timer tmrPassiveFinish		= null;

		/// <summary>
		/// While true, the stop handler swallows the next stop notification and clears the flag.
		/// tmrIgnoreStop clears it after 14 s if no stop comes.
		/// </summary>
		private bool m_ignoreStop			= false;
		/// <summary>
		/// While true, play notifications are swallowed, each one decrementing m_ignorePlayCount.
		/// The flag is cleared once the count reaches zero or below.
		/// </summary>
		private bool m_ignorePlay			= false;
		private Timer tmrIgnoreStop			= null;
		private Timer tmrIgnorePlay			= null;
		/// <summary>
		/// Number of play notifications still to swallow. Ignored plays and tmrIgnorePlay ticks
		/// both decrement it; for example, a count of 2 lasts through two ignored plays, or through
		/// one play and one tick.
		/// </summary>
		private int m_ignorePlayCount		= 0;

		/// <summary>
		/// If a play event's TrackDatabaseID and sourceID equal those of this track, or of
		/// m_nextExpectedLibraryTrackToIgnore, the play handler pauses the player and raises
		/// OnTrackPassiveFinish. PlayFirstTrack clears both before starting a playlist.
		/// </summary>
		private TrackEntry m_nextExpectedTrack = null;
		private TrackEntry m_nextExpectedLibraryTrackToIgnore	= null;

		/// <summary>
		/// Duration of the track in the last play event, in the same seconds as PlayerPosition; -1
		/// until the first play. The passive-finish tick subtracts positions from it.
		/// </summary>
		private int m_currTotalTime			= -1;
		/// <summary>
		/// Set by the passive-finish tick within 13 seconds of the end. The stop handler uses it to
		/// choose OnTrackPassiveFinish over OnPlayerStop and then resets it.
		/// </summary>
		private bool m_closeToEnd			= false;

		/// <summary>
		/// Cleared and set by the COM-disabled and COM-enabled handlers. While it is false, most
		/// members skip their COM work and return a default such as null, false or -1.
		/// </summary>
		private bool m_comCallsEnabled		= true;

		/// <summary>
		/// A single in-process Mutex that serialises COM access from callers, timer callbacks and
		/// iTunesWorkThread. A Mutex can be re-acquired by the thread that owns it, which lets
		/// playTrack call PlayTrackSearch and isShared while holding it. Each WaitOne must be
		/// matched by exactly one ReleaseMutex, which the finally blocks do.
		/// </summary>
		private Mutex iTunesMutex;

		/// <summary>
		/// When true, the m_iTunes getter returns null instead of trying to reconnect.
		/// </summary>
		private bool m_cleanQuit			= false;
		/// <summary>
		/// Last position read or written through PlayerPosition, which the passive-finish tick uses
		/// as its cached position. The getter sets it to 0 before reading, so a failed read leaves
		/// 0.
		/// </summary>
		private int m_currTrackPosition		= -1;
		/// <summary>
		/// Volume saved for a later restore; -1 means nothing is saved. The passive-finish tick
		/// saves the volume here before muting the final second. Play paths, the ignore-stop timer
		/// and an ignored stop write it back and reset it to -1.
		/// </summary>
		private int m_volume				= -1;
		/// <summary>
		/// Set from playTrack's forceStopEvent argument. When true, the passive-finish tick stops
		/// the player at the last second and stays disarmed. Handled play and stop events clear it.
		/// </summary>
		private bool m_forceStopEvent		= false;

		/// <summary>
		/// Its Changed handler only traces and forwards to OnXmlFileChanged.
		/// </summary>
		private System.IO.FileSystemWatcher xmlFileWatcher = null;

		#endregion

		#region Constructor

		/// <summary>
		/// All three timers start disarmed (infinite due time and period), so none fires until the
		/// play handler or the IgnorePlay and IgnoreStop setters arm them. Their callbacks run on
		/// thread-pool threads, which is why they share iTunesMutex and the flag fields with
		/// callers.
		/// </summary>
		public iTunesInterface()
		{
			tmrPassiveFinish = new Timer(new TimerCallback(tmrPassiveFinish_Tick), null, Timeout.Infinite, Timeout.Infinite);
			tmrIgnoreStop = new Timer(new TimerCallback(tmrIgnoreStop_Tick), null, Timeout.Infinite, Timeout.Infinite);
			tmrIgnorePlay = new Timer(new TimerCallback(tmrIgnorePlay_Tick), null, Timeout.Infinite, Timeout.Infinite);

			iTunesMutex = new Mutex();
		}

		#endregion

		#region Properties

		/// <summary>
		/// Reads the field directly, so unlike ConnectedToPlayer it never triggers a reconnect
		/// attempt.
		/// </summary>
		public bool mediaPlayerApp
		{
			get 
			{
				if(m_iTunesApp == null)
				{
					return false;
				}
				return true;
			}
		}

		public bool CleanQuit
		{
			get {return m_cleanQuit;}
			set {m_cleanQuit = value;}
		}

		/// <summary>
		/// Every COM call in this class goes through this getter. When the field is null and
		/// m_cleanQuit is false, it calls StartUpPlayer(null) first. The field is returned either
		/// way, so callers can still get null and then fail inside their own try blocks.
		/// </summary>
		public iTunesLib.iTunesAppClass m_iTunes
		{
			get 
			{
				if(m_iTunesApp == null && !m_cleanQuit)
				{
					Trace.WriteLine("m_iTunesApp was null and shouldn't have been. Reconnecting", "m_iTunes");
					StartUpPlayer(null);
				}
				return m_iTunesApp;
			}
		}

		public DateTime LastEventTime
		{
			get {return m_iTunesLastEventTime;}
		}

		public bool COMCallsEnabled
		{
			get {return m_comCallsEnabled;}
		}

		public int MainSourceID
		{
			get {return m_sourceID;}
		}

		public int MainPlaylistID
		{
			get {return m_playlistID;}
		}

		public TrackEntry NextExpectedTrack
		{
			set {m_nextExpectedTrack = value;}
			get {return m_nextExpectedTrack;}
		}

		public TrackEntry NextExpectedLibraryTrackToIgnore
		{
			set {m_nextExpectedLibraryTrackToIgnore = value;}
			get {return m_nextExpectedLibraryTrackToIgnore;}
		}

		/// <summary>
		/// Setting true restarts tmrIgnorePlay with a 14 s due time and period, so setting it again
		/// postpones the next tick; setting false disarms it. The count in m_ignorePlayCount is not
		/// touched here.
		/// </summary>
		public bool IgnorePlay
		{
			set 
			{
				Trace.WriteLine("Setting IgnorePlay = " + value.ToString());
				m_ignorePlay = value;
				if(m_ignorePlay)
				{
					tmrIgnorePlay.Change(IGNORE_PLAY_TIMEOUT, IGNORE_PLAY_TIMEOUT);
				}
				else
				{
					tmrIgnorePlay.Change(Timeout.Infinite, Timeout.Infinite);
				}
			}

			get {return m_ignorePlay;}
		}

		/// <summary>
		/// Same timer handling as IgnorePlay, applied to tmrIgnoreStop; any exception from
		/// Timer.Change is traced and swallowed.
		/// </summary>
		public bool IgnoreStop
		{
			set 
			{
				try
				{
					Trace.WriteLine("Setting IgnoreStop = " + value.ToString());
					m_ignoreStop = value;
					if(m_ignoreStop)
					{
						tmrIgnoreStop.Change(IGNORE_PLAY_TIMEOUT, IGNORE_PLAY_TIMEOUT);
					}
					else
					{
						tmrIgnoreStop.Change(Timeout.Infinite, Timeout.Infinite);
					}
				}
				catch(Exception ex)
				{
					Trace.WriteLine("Error: " + ex.Message + " StackTrace: " + ex.StackTrace);
				}
			}
			get {return m_ignoreStop;}
		}

		public int IgnorePlayCount
		{
			set {m_ignorePlayCount = value; Trace.WriteLine("m_ignorePlayCount set to " + m_ignorePlayCount);}
			get {return m_ignorePlayCount;}
		}

		/// <summary>
		/// Replacing the timer makes every later Change call in this class act on the new instance,
		/// with whatever callback it was created with.
		/// </summary>
		public Timer TimerPassiveFinish
		{
			set {tmrPassiveFinish = value;}
			get {return tmrPassiveFinish;}
		}

		/// <summary>
		/// Lets the host save a volume for the next restore; -1 means none is saved.
		/// </summary>
		public int SavedVolume
		{
			set {m_volume = value;}
			get {return m_volume;}
		}

		#endregion

		#region Methods

		#region General Methods

		/// <summary>
		/// Any top-level window titled "iTunes" counts as running. Unlike IsMediaPlayerRunning, it
		/// keeps no handle state and never compares against a previous handle.
		/// </summary>
		public static bool AbnormalExitIsMediaPlayerRunning()
		{
			// Abnormal exit, so search for iTunes by window name
			string appClass = null;
			int playerHandle = 0;
				
			playerHandle = (int)FindWindowA(appClass, "iTunes");

			if(playerHandle > 0)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns true only when a window titled "iTunes" exists and its handle differs from
		/// m_prevPlayerHandle, storing that handle in m_playerHandle. For example, with
		/// m_prevPlayerHandle 1234, finding handle 1234 returns false, while finding 5678 returns
		/// true and records 5678.
		/// </summary>
		public bool IsMediaPlayerRunning()
		{
			// Nope, it's normal player quit, so search for iTunes by window name

			string appClass = null;
			int playerHandle = 0;

			playerHandle = (int)FindWindowA(appClass, "iTunes");
			
			if(playerHandle > 0)
			{
				if(m_prevPlayerHandle == playerHandle)
				{
					return false;
				}
				m_playerHandle = playerHandle;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Goes through the m_iTunes getter, so checking can start a reconnect attempt.
		/// </summary>
		public bool ConnectedToPlayer
		{
			get
			{
				return(m_iTunes == null ? false : true);
			}
		}

		/// <summary>
		/// True when any source is of iPod kind. False when COM calls are disabled or enumeration
		/// throws.
		/// </summary>
		public bool IPodIsConnected
		{
			get
			{
				bool retVal = false;
				if(m_comCallsEnabled)
				{
					try 
					{
						iTunesMutex.WaitOne();
						foreach(iTunesLib.IITSource src in m_iTunes.Sources)
						{
							if(src.Kind == iTunesLib.ITSourceKind.ITSourceKindIPod)
							{
								retVal = true;
								break;
							}
						}
					}
					catch(Exception ex)
					{
						Trace.WriteLine("Error: " + ex.Message + " StackTrace: " + ex.StackTrace);
					}
					finally
					{
						iTunesMutex.ReleaseMutex();
					}
				}
				return retVal;
			}
		}

		/// <summary>
		/// Count of the library playlist, read without the mutex; -1 when COM calls are disabled or
		/// the call fails.
		/// </summary>
		public int TotalTrackCount
		{
			get 
			{
				if(m_comCallsEnabled)
				{
					try
					{
						return m_iTunes.LibraryPlaylist.Tracks.Count;
					}
					catch {}
				}
				return -1;
			}
		}

		#endregion

		#region Commands

		public void StopPlayer()
		{
			// Pattern shared by the simple commands: skip everything while COM calls are disabled,
			// hold the mutex across the call, and trace and swallow any exception so callers never
			// see one.
			if(m_comCallsEnabled)
			{
				try
				{
					iTunesMutex.WaitOne();
					if(m_iTunes != null)
					{
						m_iTunes.Stop();
					}
				}
				catch(Exception ex)
				{
					Trace.WriteLine("Error: " + ex.Message + " StackTrace: " + ex.StackTrace);
				}
				finally
				{
					iTunesMutex.ReleaseMutex();
				}
			}	
		}

		public void PausePlayer()
		{
			if(m_comCallsEnabled)
			{
				try
				{
					iTunesMutex.WaitOne();
					if(m_iTunes != null)
					{
						m_iTunes.Pause();
					}
				}
				catch(Exception ex)
				{
					Trace.WriteLine("Error: " + ex.Message + " StackTrace: " + ex.StackTrace);
				}
				finally
				{
					iTunesMutex.ReleaseMutex();
				}
			}
		}

		public void PlayPlayer()
		{
			if(m_comCallsEnabled)
			{
				try
				{
					iTunesMutex.WaitOne();
					if(m_iTunes != null)
					{
						// A volume saved by the passive-finish tick before muting is written back
						// before playing. It is then cleared, so it is restored only once.
						if(m_volume > -1)
						{
							m_iTunes.SoundVolume = m_volume;
							m_volume = -1;
						}
						m_iTunes.Play();
					}
				}
				catch(Exception ex)
				{
					Trace.WriteLine("Error: " + ex.Message + " StackTrace: " + ex.StackTrace);
				}
				finally
				{
					iTunesMutex.ReleaseMutex();
				}
			}
		}

		/// <summary>
		/// Takes play-order position 1 of the library playlist, falling back to item 1 of the full
		/// track collection. Returns null when there is no such track, COM calls are disabled or
		/// any call fails.
		/// </summary>
		public TrackEntry GetFirstLibraryTrack()
		{
			iTunesLib.IITTrack track = null;
			TrackEntry retVal = null;
			if(m_comCallsEnabled)
			{
				try
				{
					iTunesMutex.WaitOne();
					iTunesLib.IITPlaylist musicPlaylist = (iTunesLib.IITPlaylist)GetMusicPlaylist();
					if(musicPlaylist != null)
					{
						track = musicPlaylist.Tracks.get_ItemByPlayOrder(1);
					}
					if(track == null)
					{
						IITTrackCollection allTracks = GetAllTracks();
						if(allTracks != null && allTracks.Count > 0)
						{
							track = allTracks.get_ItemByPlayOrder(1);
						}
					}
					if(track != null)
					{
						string trackTime = track.Time;
						// Time comes as m:ss or h:mm:ss, and TimeSpan.Parse reads a single-colon
						// string as hours and minutes. A single-colon value therefore gets a 0
						// hour prefix: "3:45" becomes "0:3:45", 225 seconds, while "1:02:03" is
						// left as is, 3723 seconds.
						if(trackTime.IndexOf(":") == trackTime.LastIndexOf(":"))
						{
							trackTime = "0:" + trackTime;
						}
						TimeSpan trackTimeSpan = TimeSpan.Parse(trackTime);
								
						retVal = new TrackEntry((int)track.TrackDatabaseID,
							track.trackID,
							track.Name,
							track.Artist,
							track.Album,
							track.PlayedDate,
							track.DateAdded,
							track.Rating,
							track.Size,
							track.TrackNumber,
							track.Duration,
							(int)trackTimeSpan.TotalSeconds,
							(track.Kind == ITTrackKind.ITTrackKindURL ? ((IITURLTrack)track).URL : ""),
							(track.Kind == ITTrackKind.ITTrackKindFile ? ((IITFileOrCDTrack)track).Location : ""),
							track.Enabled);
						// These three are not constructor arguments, so they are set afterwards;
						// the playlist and source IDs let later calls look the track up again.
						retVal.PlayOrderIndex	= track.PlayOrderIndex;
						retVal.sourceID			= track.sourceID;
						retVal.PlaylistID		= track.playlistID;
					}
				}
				catch(Exception ex)
				{
					Trace.WriteLine("Error: " + ex.Message + " StackTrace: " + ex.StackTrace);
				}
				finally
				{
					iTunesMutex.ReleaseMutex();
				}
			}
			return retVal;
		}

		/// <summary>
		/// Toggles playback of track. If forcePause is set or track is already the current one, a
		/// playing player is paused (returns false), a stopped one resumes with one play
		/// notification swallowed (returns true), and any other state does nothing (returns false).
		/// A different track is started through playTrack, and true is returned whatever playTrack
		/// reports.
		/// </summary>
		public bool PlayOrPausePlayer(TrackEntry track, bool forcePause)
		{
			bool retVal = false;

			if(m_comCallsEnabled)
			{

				try
				{
					iTunesMutex.WaitOne();
					iTunesLib.IITTrack currentTrack = m_iTunes.CurrentTrack;
			
					if(forcePause || (currentTrack != null && currentTrack.TrackDatabaseID == track.TrackID))
					{
						if(forcePause || currentTrack != null)
						{
							if(m_iTunes.PlayerState == iTunesLib.ITPlayerState.ITPlayerStatePlaying)
							{
								if(m_iTunes != null)
								{
									Trace.WriteLine("Pausing player", "PlayOrPausePlayer");
									// We do not need to ignore, attempting to ignore now
									tmrPassiveFinish.Change(Timeout.Infinite, Timeout.Infinite);
									// Passive-finish polling is stopped and IgnoreStop is set, so
									// a stop notification arriving after this pause is swallowed
									// rather than reported as a track ending.
									IgnoreStop = true;
									m_iTunes.Pause();
								}
								retVal = false;
							}
							else if(currentTrack != null && m_iTunes.PlayerState == iTunesLib.ITPlayerState.ITPlayerStateStopped)
							{
								// IgnorePlay plus one more count make the play handler swallow the
								// next play notification, so the resume is not taken as a new
								// track.
								IgnorePlay = true;
								m_ignorePlayCount++;
								if(m_iTunes.PlayerState == iTunesLib.ITPlayerState.ITPlayerStatePlaying)
								{
									IgnoreStop = true;
								}
								if(m_iTunes != null)
								{
									if(m_volume > -1)
									{
										m_iTunes.SoundVolume = m_volume;
										m_volume = -1;
									}
									Trace.WriteLine("Playing player", "PlayOrPausePlayer");
									m_iTunes.Play();
								}
								retVal = true;
							}
						}
					}
					else
					{
						Trace.WriteLine("Playing track", "PlayOrPausePlayer");
						playTrack(track, true, false, false);
						retVal = true;
					}
				}
				catch(Exception ex)
				{
					Trace.WriteLine("Error: " + ex.Message + " StackTrace: " + ex.StackTrace);
				}
				finally
				{
					iTunesMutex.ReleaseMutex();
				}
			}

			return retVal;
		}

		public void UnPauseTrack(TrackEntry track, int trackPosition)
		{
			if(m_comCallsEnabled)
			{
				try
				{
					iTunesMutex.WaitOne();
					// The seek has to come after playTrack, since the position applies to
					// whichever track is current. Both calls take the mutex again on this thread,
					// which the Mutex allows.
					playTrack(track, true, false, false);
					this.PlayerPosition = trackPosition;
				}
				catch(Exception ex)
				{
					Trace.WriteLine("Error: " + ex.Message + " StackTrace: " + ex.StackTrace);
				}
				finally
				{
					iTunesMutex.ReleaseMutex();
				}
			}
		}

		public void NextTrack()
		{
			if(m_comCallsEnabled)
			{
				try
				{
					iTunesMutex.WaitOne();
					if(m_iTunes != null)
					{
						m_iTunes.NextTrack();
					}
				}
				catch(Exception ex)
				{
					Trace.WriteLine("Error: " + ex.Message + " StackTrace: " + ex.StackTrace);
				}
				finally
				{
					iTunesMutex.ReleaseMutex();
				}
			}
		}

		#endregion

		#region Gets

		/// <summary>
		/// Builds a TrackEntry for the current track. Returns null when there is no current track,
		/// COM calls are disabled or a call fails. Only URL tracks can be flagged as podcasts here.
		/// </summary>
		public TrackEntry CurrentTrack()
		{			
			TrackEntry track	= null;
			if(m_comCallsEnabled)
			{
				try
				{
					iTunesMutex.WaitOne();
					iTunesLib.IITTrack currentTrack = m_iTunes.CurrentTrack;
					// empty playlist
					if(currentTrack != null)
					{
						string trackTime = currentTrack.Time;
						if(trackTime.IndexOf(":") == trackTime.LastIndexOf(":"))
						{
							trackTime = "0:" + trackTime;
						}
						TimeSpan trackTimeSpan = TimeSpan.Parse(trackTime);
								
						track = new TrackEntry((int)currentTrack.TrackDatabaseID,
											   currentTrack.trackID,
											   currentTrack.Name,
											   currentTrack.Artist,
											   currentTrack.Album,
											   currentTrack.PlayedDate,
											   currentTrack.DateAdded,
											   currentTrack.Rating,
											   currentTrack.Size,
											   currentTrack.TrackNumber,
											   currentTrack.Duration,
											   (int)trackTimeSpan.TotalSeconds,
											   (currentTrack.Kind == ITTrackKind.ITTrackKindURL ? 
											     ((IITURLTrack)currentTrack).URL : ""),
											   (currentTrack.Kind == ITTrackKind.ITTrackKindFile ? 
											     ((IITFileOrCDTrack)currentTrack).Location : ""),
											   currentTrack.Enabled);
						track.PlayOrderIndex = currentTrack.PlayOrderIndex;
						if(currentTrack.Kind == ITTrackKind.ITTrackKindURL)
						{
							track.IsPodcast = ((IITURLTrack)currentTrack).Podcast;
						}
						else
						{
							track.IsPodcast = false;
						}
					}
				}
				catch(Exception ex)
				{
					Trace.WriteLine("Error: " + ex.Message + " StackTrace: " + ex.StackTrace);
				}
				finally
				{
					iTunesMutex.ReleaseMutex();
				}
			}
			return track;
		}

		/// <summary>
		/// Smart is only read for user playlists because the IITUserPlaylist cast is only valid for
		/// them; the third argument records whether the playlist is a user playlist. Returns null
		/// when COM calls are disabled or a call fails.
		/// </summary>
		public Playlist CurrentPlaylist()
		{
			Playlist playlist = null;
			if(m_comCallsEnabled)
			{
				try
				{
					iTunesMutex.WaitOne();
					iTunesLib.IITPlaylist currentPlaylist = m_iTunes.CurrentPlaylist;
					playlist = new Playlist(currentPlaylist.Name,
											(currentPlaylist.Kind == ITPlaylistKind.ITPlaylistKindUser ? ((IITUserPlaylist)currentPlaylist).Smart : false),
											(currentPlaylist.Kind == ITPlaylistKind.ITPlaylistKindUser ? true : false));
				}
				catch(Exception ex)
				{
					Trace.WriteLine("Error: " + ex.Message + " StackTrace: " + ex.StackTrace);
				}
				finally
				{
					iTunesMutex.ReleaseMutex();
				}
			}
			return playlist;
		}
		
		public int PlayerPosition
		{
			get 
			{
				// Reset first so that disabled COM calls or a failed read return 0; the cached
				// value the passive-finish tick uses becomes 0 too.
				m_currTrackPosition	= 0;
				if(m_comCallsEnabled)
				{
					try
					{
						iTunesMutex.WaitOne();
						m_currTrackPosition = m_iTunes.PlayerPosition;
					}
					catch(Exception)
					{
						// maybe nothing there? let's not worry about it, but do set positions to 0
						m_currTrackPosition	= 0;
					}
					finally
					{
						iTunesMutex.ReleaseMutex();
					}
				}
				return m_currTrackPosition;
			}

			set 
			{
				if(m_comCallsEnabled)
				{
					try
					{
						iTunesMutex.WaitOne();
						if(m_iTunes != null)
						{
							// The cached position is updated only after iTunes has accepted the
							// new value.
							m_iTunes.PlayerPosition = value;
							m_currTrackPosition = value;
						}
					}
					catch(Exception ex)
					{
						Trace.WriteLine("Error: " + ex.Message + " StackTrace: " + ex.StackTrace);
					}
					finally
					{
						iTunesMutex.ReleaseMutex();
					}
				}
			}
		}

		/// <summary>
		/// The playlist named Party Shuffle always counts as shuffled; any other playlist reports
		/// its own Shuffle flag. Disabled COM calls or an error give false.
		/// </summary>
		public bool InShuffleMode
		{
			get
			{
				iTunesLib.IITPlaylist currentPlaylist = null;
				bool shuffle = false;
				if(m_comCallsEnabled)
				{
					try
					{
						iTunesMutex.WaitOne();
						currentPlaylist = m_iTunes.CurrentPlaylist;
						if(currentPlaylist.Name == PARTY_SHUFFLE)
						{
							Trace.WriteLine("Party Shuffle mode (same as shuffle)");
							shuffle = true;
						}
						else
						{
							shuffle = currentPlaylist.Shuffle;
							Trace.WriteLine("In playlist " + currentPlaylist.Name + (shuffle ? " in shuffle mode." : " not in shuffle mode"));
						}
					}
					catch(Exception ex)
					{
						Trace.WriteLine("Error: " + ex.Message + " StackTrace: " + ex.StackTrace);
					}
					finally
					{
						iTunesMutex.ReleaseMutex();
					}
				}
				return shuffle;
			}
		}

		/// <summary>
		/// Reads and writes SoundVolume without the mutex. The getter returns -1 when COM calls are
		/// disabled or the read fails.
		/// </summary>
		public int Volume
		{
			get 
			{
				int retVal	= -1;
				if(m_comCallsEnabled)
				{
					try
					{
						retVal = m_iTunes.SoundVolume;
					}
					catch
					{
						retVal = -1;
					}
				}
				else
				{
					return -1;
				}

				return retVal;
			}

			set
			{
				if(m_comCallsEnabled)
				{
					// Values outside 0 to 100 are silently ignored. A successful set clears the
					// saved volume, so a later restore does not override this explicit value.
					if(value >= 0 && value <= 100)
					{
						try
						{
							m_iTunes.SoundVolume = value;
							m_volume = -1;
						}
						catch {}
					}
				}
			}
		}

		/// <summary>
		/// Defaults to Stopped when COM calls are disabled or the read fails; any state not listed
		/// in the switch also maps to Stopped.
		/// </summary>
		public MediaPlayerState PlayerState()
		{
			iTunesLib.ITPlayerState playerState	= ITPlayerState.ITPlayerStateStopped;
			MediaPlayerState retVal				= MediaPlayerState.Stopped;
			if(m_comCallsEnabled)
			{
				try
				{
					iTunesMutex.WaitOne();
					if(m_iTunes != null)
					{
						playerState = m_iTunes.PlayerState;
					}
				}
				catch(Exception ex)
				{
					Trace.WriteLine("Error: " + ex.Message + " StackTrace: " + ex.StackTrace);
				}
				finally
				{
					iTunesMutex.ReleaseMutex();
				}
			}

			switch(playerState)
			{
				case ITPlayerState.ITPlayerStateFastForward:
					retVal = MediaPlayerState.FastForward;
					break;
				case ITPlayerState.ITPlayerStatePlaying:
					retVal = MediaPlayerState.Playing;
					break;
				case ITPlayerState.ITPlayerStateRewind:
					retVal = MediaPlayerState.Rewind;
					break;
				case ITPlayerState.ITPlayerStateStopped:
					retVal = MediaPlayerState.Stopped;
					break;
			}

			return retVal;
		}

		#endregion

		#region iTunesLib helper methods

		// These methods help hide the details of what things we're checking with iTunes.
		// Easier to read code, so that people don't have to know iTunes object model. And
		// easier to change the iTunes implementation later in case helper objects and Ids
		// change.

		public bool IsSourceShared(object source)
		{
			// The cast throws for anything that is not an IITSource, and unlike IsSourceLibrary
			// nothing here catches it.
			if(((iTunesLib.IITSource)source).Kind == iTunesLib.ITSourceKind.ITSourceKindSharedLibrary)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// True for the local library and for shared libraries; a failed cast or COM call gives
		/// false.
		/// </summary>
		public bool IsSourceLibrary(object source)
		{
			try
			{
				if(((iTunesLib.IITSource)source).Kind == iTunesLib.ITSourceKind.ITSourceKindSharedLibrary								
					  || ((iTunesLib.IITSource)source).Kind == iTunesLib.ITSourceKind.ITSourceKindLibrary				)
				{
					return true;
				}
				return false;
			}
			catch 
			{ 
				return false;
			}
		}

		/// <summary>
		/// A negative mainSourceID means: derive both IDs from the first library track (item 1)
		/// under the mutex. Otherwise the given pair is adopted only while either stored ID is
		/// still zero, so the first known values stick; after (5, 7) is stored, a later (9, 9) is
		/// ignored.
		/// </summary>
		public void SetMainSourceID(int mainSourceID, int mainPlaylistID)
		{
			if(mainSourceID < 0)
			{
				if(m_comCallsEnabled)
				{
					try
					{
						iTunesMutex.WaitOne();
						IITTrackCollection allTracks = GetAllTracks();
						if(allTracks != null && allTracks.Count > 0)
						{
							IITTrack itrack = (IITTrack)allTracks[1];
							m_sourceID = (int)itrack.sourceID;
							m_playlistID = (int)itrack.playlistID;
						}
					}
					catch(Exception ex)
					{
						Trace.WriteLine("Error: " + ex.Message + " StackTrace: " + ex.StackTrace);
					}
					finally
					{
						iTunesMutex.ReleaseMutex();
					}
				}
			}
			else
			{
				if(m_sourceID == 0 || m_playlistID == 0)
				{
					m_sourceID = mainSourceID;
					m_playlistID = mainPlaylistID;
				}
			}
		}

		/// <summary>
		/// Same rule as the overload above: a null track means derive from the first library track,
		/// and a non-null one supplies the IDs while either stored ID is still zero.
		/// </summary>
		public void SetMainSourceID(object track)
		{
			if(track == null)
			{
				if(m_comCallsEnabled)
				{
					try
					{
						iTunesMutex.WaitOne();
						IITTrackCollection allTracks = GetAllTracks();
						if(allTracks != null && allTracks.Count > 0)
						{
							IITTrack itrack = (IITTrack)allTracks[1];
							m_sourceID = (int)itrack.sourceID;
							m_playlistID = (int)itrack.playlistID;
						}
					}
					catch(Exception ex)
					{
						Trace.WriteLine("Error: " + ex.Message + " StackTrace: " + ex.StackTrace);
					}
					finally
					{
						iTunesMutex.ReleaseMutex();
					}
				}
			}
			else
			{
				if(m_sourceID == 0 || m_playlistID == 0)
				{
					m_sourceID = (int)((IITTrack)track).sourceID;
					m_playlistID = (int)((IITTrack)track).playlistID;
				}
			}
		}

		/// <summary>
		/// Collection items are one-based. Returns null when the collection is null or index
		/// exceeds Count; there is no COM-enabled check and no mutex.
		/// </summary>
		public object GetTrackByIndex(object allTracks, int index)
		{
			if(allTracks != null && ((IITTrackCollection)allTracks).Count >= index)
			{
				return (IITTrack)((IITTrackCollection)allTracks)[index];
			}
			return null;
		}

		/// <summary>
		/// Fills only the fields used for matching: IDs, names, location or URL, and play-order
		/// position. Dates, rating and durations stay at their defaults, and any failure returns
		/// null.
		/// </summary>
		public TrackEntry GetTrackByIndexWithMatchDataOnly(object allTracks, int index)
		{
			try
			{
				if(allTracks != null && ((IITTrackCollection)allTracks).Count >= index)
				{
					IITTrack track = (IITTrack)((IITTrackCollection)allTracks)[index];
					TrackEntry t = new TrackEntry();
					t.TrackID			= (int)track.TrackDatabaseID;
					t.itTrackId			= track.trackID;
					t.Name				= track.Name;
					t.Artist			= track.Artist;
					t.Album				= track.Album;
					t.Location			= track.Kind == ITTrackKind.ITTrackKindFile ? ((IITFileOrCDTrack)track).Location : "";
					t.ClipURL			= track.Kind == ITTrackKind.ITTrackKindURL ? ((IITURLTrack)track).URL : "";
					t.PlayOrderIndex	= track.PlayOrderIndex;
					t.sourceID			= (int)track.sourceID;
					t.PlaylistID		= (int)track.playlistID;
					return t;
				}
				return null;
			}
			catch {}
			return null;
		}

		/// <summary>
		/// Full conversion with no COM-enabled check, mutex or try block, so a failing COM call
		/// reaches the caller. A null Time becomes "00:00", which TimeSpan.Parse reads as zero;
		/// other values get the same hour prefix as in GetFirstLibraryTrack.
		/// </summary>
		public TrackEntry ConvertTrack(object oTrack)
		{
			IITTrack track = (IITTrack)oTrack;
			string trackTime = "00:00";
			if(track.Time != null)
			{
				trackTime = track.Time;
				if(trackTime.IndexOf(":") == trackTime.LastIndexOf(":"))
				{
					trackTime = "0:" + trackTime;
				}
			}
			TimeSpan trackTimeSpan = TimeSpan.Parse(trackTime);
			
			TrackEntry entry = new TrackEntry((int)track.TrackDatabaseID,
											   track.trackID,
											   track.Name,
											   track.Artist,
											   track.Album,
											   track.PlayedDate,
											   track.DateAdded,
											   track.Rating,
											   track.Size,
											   track.TrackNumber,
											   track.Duration,
											   (int)trackTimeSpan.TotalSeconds,
											   (track.Kind == ITTrackKind.ITTrackKindURL ? 
											   ((IITURLTrack)track).URL : ""),
											   (track.Kind == ITTrackKind.ITTrackKindFile ? 
											   ((IITFileOrCDTrack)track).Location : ""),
											   track.Enabled);
			entry.PlayOrderIndex = track.PlayOrderIndex;
			entry.sourceID = (int)track.sourceID;
			entry.PlaylistID = (int)track.playlistID;
			return entry;
		}

		/// <summary>
		/// Throws if allTracks is null or is not a track collection.
		/// </summary>
		public int TrackCount(object allTracks)
		{
			return ((IITTrackCollection)allTracks).Count;
		}

		/// <summary>
		/// This and the accessors below return -1 for a null track and otherwise read the property
		/// through an IITTrack cast.
		/// </summary>
		public int TrackDatabaseID(object track)
		{
			if(track != null)
			{
				return ((IITTrack)track).TrackDatabaseID;
			}
			return -1;
		}

		public int TrackITID(object track)
		{
			if(track != null)
			{
				return ((IITTrack)track).trackID;
			}
			return -1;

		}
		public int TrackSourceID(object track)
		{
			if(track != null)
			{
				return (int)((IITTrack)track).sourceID;
			}
			return -1;
		}
		public int TrackPlaylistID(object track)
		{
			if(track != null)
			{
				return (int)((IITTrack)track).playlistID;
			}
			return -1;
		}
		public int TrackPlayOrderIndex(object track)
		{
			if(track != null)
			{
				return ((IITTrack)track).PlayOrderIndex;
			}
			return -1;
		}

		public string GetMainSourceName(object source)
		{
			return ((IITSource)source).Name;
		}

		public int GetMainSourceID(object source)
		{
			return ((IITSource)source).sourceID;
		}

		/// <summary>
		/// Library playlist tracks, read without the mutex; null when COM calls are disabled or a
		/// call fails. GetAllTrackObjects below does the same for callers outside this class.
		/// </summary>
		private iTunesLib.IITTrackCollection GetAllTracks()
		{
			try
			{
				if(m_comCallsEnabled)
				{
					iTunesLib.IITLibraryPlaylist iTunesLibPlaylist	= m_iTunes.LibraryPlaylist;
					iTunesLib.IITTrackCollection iTunesTracks		= iTunesLibPlaylist.Tracks;
					return iTunesTracks;
				}

				return null;
			}
			catch
			{
				return null;
			}
		}

		public object GetAllTrackObjects()
		{
			try
			{
				if(m_comCallsEnabled)
				{
					iTunesLib.IITLibraryPlaylist iTunesLibPlaylist	= m_iTunes.LibraryPlaylist;
					iTunesLib.IITTrackCollection iTunesTracks		= iTunesLibPlaylist.Tracks;
					return iTunesTracks;
				}

				return null;
			}
			catch
			{
				return null;
			}
		}

		public string PlaylistName(object playlist)
		{
			return ((IITPlaylist)playlist).Name;
		}

		public int PlaylistID(object playlist)
		{	
			return ((IITPlaylist)playlist).playlistID;
		}

		public bool IsUserPlaylist(object playlist)
		{
			return (((IITPlaylist)playlist).Kind == ITPlaylistKind.ITPlaylistKindUser ? true : false);
		}

		/// <summary>
		/// Casts to IITUserPlaylist, so it throws for a playlist that is not a user playlist; check
		/// IsUserPlaylist first.
		/// </summary>
		public bool IsSmartPlaylist(object playlist)
		{
			return (((IITUserPlaylist)playlist).Smart);
		}

		/// <summary>
		/// Succeeds for any IITPlaylist. A null argument also returns true, because casting null
		/// succeeds.
		/// </summary>
		public bool IsMediaPlayerPlaylist(object playlist)
		{
			try
			{
				iTunesLib.IITPlaylist itPlaylist = (iTunesLib.IITPlaylist)playlist;
				return true;
			}
			catch
			{
				return false;
			}
		}		

		/// <summary>
		/// Looks the playlist up in the local library source; zero track IDs make GetITObjectByID
		/// return the playlist itself. Takes no mutex, and returns null when COM calls are disabled
		/// or the lookup fails.
		/// </summary>
		public object GetPlaylistByID(int playlistID)
		{
			iTunesLib.IITPlaylist playlist = null;
			if(m_comCallsEnabled)
			{
				try
				{
					playlist = (IITPlaylist)m_iTunes.GetITObjectByID(m_iTunes.LibrarySource.sourceID, playlistID, 0, 0);
				}
				catch(Exception ex)
				{
					Trace.WriteLine("Error: " + ex.Message + " StackTrace: " + ex.StackTrace);
				}
			}
			return playlist;
		}

		/// <summary>
		/// Same lookup for an explicit source, which is what playlists in shared libraries need.
		/// </summary>
		public object GetPlaylistByID(int sourceID, int playlistID)
		{
			iTunesLib.IITPlaylist playlist = null;
			if(m_comCallsEnabled)
			{
				try
				{
					playlist = (IITPlaylist)m_iTunes.GetITObjectByID(sourceID, playlistID, 0, 0);
				}
				catch(Exception ex)
				{
					Trace.WriteLine("Error: " + ex.Message + " StackTrace: " + ex.StackTrace);
				}
			}
			return playlist;
		}

		/// <summary>
		/// With createPlaylist set, this delegates to CreatePlaylist, which also returns an
		/// existing playlist of that name. Otherwise it returns the first local-library playlist
		/// whose name matches exactly, or null; this path takes no mutex.
		/// </summary>
		public object GetPlaylist(string playlistName, bool createPlaylist)
		{
			iTunesLib.IITPlaylist playlist = null;

			if(m_comCallsEnabled)
			{
				if(createPlaylist)
				{
					playlist = (IITPlaylist)CreatePlaylist(playlistName);
				}
				else
				{
					try
					{
						iTunesLib.IITSource librarySource				= m_iTunes.LibrarySource;
						iTunesLib.IITPlaylistCollection playlists		= librarySource.Playlists;
						foreach(iTunesLib.IITPlaylist p in playlists)
						{
							if(p.Name == playlistName)
							{
								playlist = p;
								break;
							}
						}
					}
					catch(Exception ex)
					{
						Trace.WriteLine("Error: " + ex.Message + " StackTrace: " + ex.StackTrace);
					}
				}
			}
			return playlist;
		}

		/// <summary>
		/// Returns the library playlist that holds every track, or null when COM calls are disabled
		/// or the read fails.
		/// </summary>
		public object GetMusicPlaylist()
		{
			iTunesLib.IITPlaylist playlist = null;

			if(m_comCallsEnabled)
			{
				try
				{
					playlist = m_iTunes.LibraryPlaylist;
				}
				catch(Exception ex)
				{
					Trace.WriteLine("Error: " + ex.Message + " StackTrace: " + ex.StackTrace);
				}
			}
			return playlist;
		}

		/// <summary>
		/// Brings library.SharedLibraries in line with the shared sources iTunes lists, returning
		/// true if any entry was removed or added. The first pass drops entries whose SourceID no
		/// longer matches a shared source. Unless onlyCheckDeleted is set, the second pass adds a
		/// DocLibrary for each new shared source, holding its library playlist as the master and a
		/// copy of every track in it. No mutex is taken.
		/// </summary>
		public bool handleSharedLibraries(DocLibrary library, bool onlyCheckDeleted)
		{
			DocPlaylistCollection sPlaylists = new DocPlaylistCollection();
			bool found	= false;
			bool hasNew	= false;

			if(m_comCallsEnabled)
			{
				int i;

				try
				{
					// Walks backwards so that RemoveAt(i) only shifts entries already checked;
					// with three entries, removing index 1 moves the checked entry at 2 down, and
					// index 0 is still visited next.
					for(i = library.SharedLibraries.Count - 1; i >= 0; i--)
					{
						found = false;	
						try
						{
							foreach(iTunesLib.IITSource s in m_iTunes.Sources)
							{
								if(s.Kind == ITSourceKind.ITSourceKindSharedLibrary)
								{
									if(library.SharedLibraries[i].SourceID == (int)s.sourceID)
									{
										found = true;
										break;
									}
									if(found)
									{
										break;
									}
								}
							}
						}
						catch(Exception ex)
						{
							Trace.WriteLine("Error: " + ex.Message + " StackTrace: " + ex.StackTrace);
							// An error while listing sources stops the pass before RemoveAt, so
							// the entry being checked and all lower ones are kept.
							break;
						}
						if(!found)
						{
							library.SharedLibraries.RemoveAt(i);
							hasNew = true;
						}
					}
				}
				catch(Exception ex)
				{	
					Trace.WriteLine("Error: " + ex.Message + " StackTrace: " + ex.StackTrace);
				}

				if(!onlyCheckDeleted)
				{
					try
					{
						foreach(iTunesLib.IITSource s in m_iTunes.Sources)
						{
							found = false;
							if(s.Kind == ITSourceKind.ITSourceKindSharedLibrary)
							{
								for(i = 0; i < library.SharedLibraries.Count; i++)
								{
									if(library.SharedLibraries[i].SourceID == (int)s.sourceID)
									{
										found = true;
										break;
									}
								}
								if(!found)
								{
									// Each new shared source becomes a DocLibrary keyed by its
									// sourceID and named after the source.
									DocLibrary aNewLibrary		= new DocLibrary();
									aNewLibrary.SourceID		= (int)s.sourceID;
									aNewLibrary.Name			= s.Name;
									foreach(iTunesLib.IITPlaylist p in s.Playlists)
									{
										if(p.Kind == iTunesLib.ITPlaylistKind.ITPlaylistKindLibrary)
										{
											DocPlaylist sPlaylist			= new DocPlaylist();
											sPlaylist.IsMaster				= true;
											sPlaylist.Name					= p.Name;
											sPlaylist.Shared				= true;
											sPlaylist.SerenadePlaylistId	= p.playlistID;
											sPlaylist.SourceID				= (int)s.sourceID;
											// Dump all tracks from library into serenade playlist here
											foreach(iTunesLib.IITTrack st in p.Tracks)
											{
												// Shared tracks get an empty URL and location, and
												// their length in seconds comes from totalSeconds.
												TrackEntry track = new TrackEntry(
																	   st.TrackDatabaseID,
																	   st.trackID,
																	   st.Name,
																	   st.Artist,
																	   st.Album,
																	   st.PlayedDate,
																	   st.DateAdded,
																	   (float)st.Rating,
																	   st.Size,
																	   st.TrackNumber,
																	   st.Duration,
																	   totalSeconds(st.Time),
																	   "",
																	   "",
																	   st.Enabled);
												track.PlayOrderIndex			= st.PlayOrderIndex;
												track.sourceID					= (int)st.sourceID;
												track.PlaylistID				= (int)st.playlistID;
												track.SharedLibraryName			= s.Name;
												track.shared					= true;
												// Marked protected when the kind string contains
												// "protected" in any letter case.
												track.ProtectedDRM				= (st.KindAsString.ToLower().IndexOf("protected") >= 0);
												aNewLibrary.Tracks.Add(track, true);
											}
											aNewLibrary.Playlists.Add(sPlaylist);
											// Only the first library-kind playlist of the source
											// is copied.
											break;
										}
									}
									library.SharedLibraries.Add(aNewLibrary);
									hasNew = true;
								}
							}
						} 
					}
					catch(Exception ex)
					{	
						Trace.WriteLine("Error: " + ex.Message + " StackTrace: " + ex.StackTrace);
					}
				}
			}
			return hasNew;
		}

		/// <summary>
		/// Left-pads a time string by its length to hh:mm:ss before parsing. For example, "5"
		/// becomes "00:00:05", 5 s; "3:45" (length 4) becomes "00:03:45", 225 s; "12:34" (length 5)
		/// becomes "00:12:34", 754 s. Null and empty input give 0, strings of seven or more
		/// characters fall to the default and give 0, and a parse failure also gives 0.
		/// </summary>
		public int totalSeconds(string trackTime)
		{
			string time = (trackTime == null ? "00:00:00" : trackTime);
			switch(time.Length)
			{
				case 0:
					time = "00:00:00";
					break;
				case 1:
					time = "00:00:0" + time;
					break;
				case 2:
					time = "00:00:" + time;
					break;
				case 3:
					time = "00:00" + time;
					break;
				case 4:
					time = "00:0" + time;
					break;
				case 5:
					time = "00:" + time;
					break;
				case 6:
					time = "00" + time;
					break;
				default:
					time = "00:00:00";
					break;
			}
			int sec = 0;
			try
			{
				sec = (int)TimeSpan.Parse(time).TotalSeconds;
			}
			catch {}
			return sec;
		}

		/// <summary>
		/// Resolves a track by its IDs. If the main IDs are unknown, they are taken from the first
		/// library track with both IDs non-zero; then GetITObjectByID is asked directly, and a null
		/// result falls back to a linear scan by TrackDatabaseID. Takes no mutex. Returns null when
		/// COM calls are disabled or a call throws, and a throwing direct lookup skips the scan.
		/// </summary>
		public object GetTrack(int trackId, int itTrackId)
		{
			iTunesLib.IITTrack track = null;
			if(m_comCallsEnabled)
			{
				try
				{
					if(m_sourceID == 0 || m_playlistID == 0)
					{
						iTunesLib.IITLibraryPlaylist iTunesLibPlaylist	= m_iTunes.LibraryPlaylist;
						iTunesLib.IITTrackCollection iTunesTracks		= iTunesLibPlaylist.Tracks;
						// Each iteration overwrites both IDs, stopping once a track supplies
						// non-zero values for both.
						foreach(iTunesLib.IITTrack itrack in iTunesTracks)
						{
							m_sourceID	= (int)itrack.sourceID;
							m_playlistID = (int)itrack.playlistID;
							if(m_sourceID != 0 && m_playlistID != 0)
							{
								break;
							}
						}
					}
					track = (iTunesLib.IITTrack)m_iTunes.GetITObjectByID(m_sourceID, 
																	  m_playlistID, 
																	  itTrackId, 
																	  trackId);
					if(track == null)
					{
						iTunesLib.IITLibraryPlaylist iTunesLibPlaylist	= m_iTunes.LibraryPlaylist;
						iTunesLib.IITTrackCollection iTunesTracks		= iTunesLibPlaylist.Tracks;
						foreach(iTunesLib.IITTrack itrack in iTunesTracks)
						{
							if(itrack.TrackDatabaseID == trackId)
							{
								track = itrack;
								break;
							}
						}
					}	
				}	
				catch(Exception ex)
				{
					Trace.WriteLine("Error: " + ex.Message + " StackTrace: " + ex.StackTrace);
				}
			}
			return track;
		}

		/// <summary>
		/// Linear scan of the library for TrackDatabaseID, so its cost grows with library size.
		/// Null when the track is not found, COM calls are disabled or enumeration throws.
		/// </summary>
		public object GetTrack(int trackId)
		{
			iTunesLib.IITTrack track = null;
			if(m_comCallsEnabled)
			{
				try
				{
					iTunesLib.IITLibraryPlaylist iTunesLibPlaylist	= m_iTunes.LibraryPlaylist;
					iTunesLib.IITTrackCollection iTunesTracks		= iTunesLibPlaylist.Tracks;
					foreach(iTunesLib.IITTrack itrack in iTunesTracks)
					{
						if(itrack.TrackDatabaseID == trackId)
						{
							track = itrack;
							break;
						}
					}
				}	
				catch(Exception ex)
				{
					Trace.WriteLine("Error: " + ex.Message + " StackTrace: " + ex.StackTrace);
				}
			}
			return track;
		}

		/// <summary>
		/// Hands the file and playlist to an iTunesWorkThread that shares the app object and mutex,
		/// and runs its AddFile on a new thread. It returns true at once without waiting, so true
		/// does not mean the file was added.
		/// </summary>
		public bool LoadTrack(string playlistName, string trackLocation)
		{
			object playlist = CreatePlaylist(playlistName);

			iTunesWorkThread worker	= new iTunesWorkThread(m_iTunes, iTunesMutex);
			worker.FileName			= trackLocation;
			worker.Playlist			= playlist;
			Thread workerThread		= new Thread(new ThreadStart(worker.AddFile));
			workerThread.Name		= "Free Song Load Track";
			workerThread.Start();
			return true;
		}

		/// <summary>
		/// Adds the file to a scratch playlist, sets the rating of that playlist's first track on
		/// the 0 to 100 scale (3 stars gives 60), then deletes the playlist, all under one mutex
		/// hold. CreatePlaylist takes the mutex again on the same thread, which the Mutex allows.
		/// </summary>
		public void setRating(TrackEntry track, int rating)
		{
			if(m_comCallsEnabled)
			{
				try
				{
					iTunesMutex.WaitOne();
					iTunesLib.IITUserPlaylist ratingPlayList = (iTunesLib.IITUserPlaylist)CreatePlaylist(RATING_TEMP_PLAYLIST);
					// Add file
					ratingPlayList.AddFile(track.Location);
					// Set rating of the file
					ratingPlayList.Tracks[1].Rating = 20 * rating; // 20 equals 1 star, 40 equals 2 stars and so on...
					// Delete Playlist
					ratingPlayList.Delete();
				}
				catch(Exception ex)
				{
					Trace.WriteLine("Error: " + ex.Message + " StackTrace: " + ex.StackTrace);
				}
				finally
				{
					iTunesMutex.ReleaseMutex();
				}
			}
		}

		/// <summary>
		/// For every library track, looks up the matching library entry by TrackDatabaseID through
		/// trackLibrary.getMatchingSerenadeTrack and copies the track's trackID onto it. One probe
		/// TrackEntry, with only TrackID set, is reused for every lookup. The main source and
		/// playlist IDs are filled from the first track while either is zero.
		/// </summary>
		public void updateMediaPlayerTrackIDs(DocLibrary library, 
			xmlMediaPlayerLibrary trackLibrary)
		{
			if(m_comCallsEnabled)
			{
				TrackEntry track = new TrackEntry();
				try
				{
					iTunesMutex.WaitOne();
					iTunesLib.IITLibraryPlaylist iTunesLibPlaylist = m_iTunes.LibraryPlaylist;
					iTunesLib.IITTrackCollection iTunesTracks = iTunesLibPlaylist.Tracks;
					TrackEntry te;
					
					foreach(iTunesLib.IITTrack track2 in iTunesTracks)
					{
						if(m_sourceID == 0 || m_playlistID == 0)
						{
							m_sourceID	= (int)track2.sourceID;
							m_playlistID = (int)track2.playlistID;
						}
						track.TrackID = (int)track2.TrackDatabaseID;
						te = trackLibrary.getMatchingSerenadeTrack(track, library, true, false, 0);
						if(te != null)
						{
							te.itTrackId = track2.trackID;
						}
					}
				}	
				catch(Exception ex)
				{	
					Trace.WriteLine("Error: " + ex.Message + " StackTrace: " + ex.StackTrace);
				}
				finally
				{
					iTunesMutex.ReleaseMutex();
				}
			}
		}

		/// <summary>
		/// Stores the result in m_currentPlaylist as well as returning it; null when COM calls are
		/// disabled or the read fails.
		/// </summary>
		public object GetCurrentPlaylist()
		{
			if(m_comCallsEnabled)
			{
				try
				{
					iTunesMutex.WaitOne();
					m_currentPlaylist = m_iTunes.CurrentPlaylist;
				}
				catch(Exception ex)
				{
					Trace.WriteLine("Error: " + ex.Message + " StackTrace: " + ex.StackTrace);
					m_currentPlaylist = null;
				}
				finally
				{
					iTunesMutex.ReleaseMutex();
				}
			}
			else
			{
				m_currentPlaylist = null;
			}
			return m_currentPlaylist;
		}

		/// <summary>
		/// playlistID is written only when a current playlist exists; otherwise it keeps the
		/// caller's value. The name is empty when there is no current playlist, COM calls are
		/// disabled or a call fails. The early return still passes through finally, so the mutex is
		/// released.
		/// </summary>
		public string GetCurrentPlaylistName(ref int playlistID)
		{
			string playlistName		= String.Empty;
			if(m_comCallsEnabled)
			{
				try
				{
					iTunesMutex.WaitOne();
					m_currentPlaylist = m_iTunes.CurrentPlaylist;
					if(m_currentPlaylist != null)
					{
						playlistID = m_currentPlaylist.playlistID;
						playlistName = m_currentPlaylist.Name;
					}
					else
					{
						return "";
					}
				}
				catch(Exception ex)
				{
					Trace.WriteLine("Error: " + ex.Message + " StackTrace: " + ex.StackTrace);
				}
				finally
				{
					iTunesMutex.ReleaseMutex();
				}
			}
			return playlistName;
		}

		/// <summary>
		/// playOrder is one-based within the current playlist. Returns null when no track has that
		/// position or any call fails.
		/// </summary>
		public TrackEntry GetItemByPlayOrderFromCurrentPlaylist(int playOrder)
		{
			TrackEntry track = null;
			if(m_comCallsEnabled)
			{
				try
				{
					iTunesMutex.WaitOne();
					m_currentPlaylist = m_iTunes.CurrentPlaylist;
					iTunesLib.IITTrack itTrack = m_currentPlaylist.Tracks.get_ItemByPlayOrder(playOrder);
					if(itTrack != null)
					{
						string trackTime = itTrack.Time;
						if(trackTime.IndexOf(":") == trackTime.LastIndexOf(":"))
						{
							trackTime = "0:" + trackTime;
						}
						TimeSpan trackTimeSpan = TimeSpan.Parse(trackTime);

						track = new TrackEntry((int)itTrack.TrackDatabaseID,
							itTrack.trackID,
							itTrack.Name,
							itTrack.Artist,
							itTrack.Album,
							itTrack.PlayedDate,
							itTrack.DateAdded,
							itTrack.Rating,
							itTrack.Size,
							itTrack.TrackNumber,
							itTrack.Duration,
							(int)trackTimeSpan.TotalSeconds,
							(itTrack.Kind == ITTrackKind.ITTrackKindURL ? ((IITURLTrack)itTrack).URL : ""),
							(itTrack.Kind == ITTrackKind.ITTrackKindFile ? ((IITFileOrCDTrack)itTrack).Location : ""),
							itTrack.Enabled);
						track.PlayOrderIndex = itTrack.PlayOrderIndex;
						track.sourceID = (int)itTrack.sourceID;
						track.PlaylistID = (int)itTrack.playlistID;
					}
				}
				catch(Exception ex)
				{
					Trace.WriteLine("Error: " + ex.Message + " StackTrace: " + ex.StackTrace);
				}
				finally
				{
					iTunesMutex.ReleaseMutex();
				}
			}
			return track;
		}

		/// <summary>
		/// Finds the playlist in playingTrack's source, so it works for playlists in shared
		/// libraries. When the result's source is a shared library, the entry is marked shared with
		/// that library's name.
		/// </summary>
		public TrackEntry GetItemByPlayOrderFromPlaylist(TrackEntry playingTrack, int playlistID, int playOrder)
		{
			TrackEntry track = null;
			if(m_comCallsEnabled)
			{
				try
				{
					iTunesMutex.WaitOne();
					m_currentPlaylist = (IITPlaylist)m_iTunes.GetITObjectByID(playingTrack.sourceID, playlistID, 0, 0);
					iTunesLib.IITTrack itTrack = m_currentPlaylist.Tracks.get_ItemByPlayOrder(playOrder);
					if(itTrack != null)
					{
						string trackTime = itTrack.Time;
						if(trackTime.IndexOf(":") == trackTime.LastIndexOf(":"))
						{
							trackTime = "0:" + trackTime;
						}
						TimeSpan trackTimeSpan = TimeSpan.Parse(trackTime);
						
						track = new TrackEntry((int)itTrack.TrackDatabaseID,
							itTrack.trackID,
							itTrack.Name,
							itTrack.Artist,
							itTrack.Album,
							itTrack.PlayedDate,
							itTrack.DateAdded,
							itTrack.Rating,
							itTrack.Size,
							itTrack.TrackNumber,
							itTrack.Duration,
							(int)trackTimeSpan.TotalSeconds,
							(itTrack.Kind == ITTrackKind.ITTrackKindURL ? ((IITURLTrack)itTrack).URL : ""),
							(itTrack.Kind == ITTrackKind.ITTrackKindFile ? ((IITFileOrCDTrack)itTrack).Location : ""),
							itTrack.Enabled);
						track.PlayOrderIndex = itTrack.PlayOrderIndex;
						track.sourceID = (int)itTrack.sourceID;
						string sharedName;
						if(isShared(itTrack, out sharedName))
						{
							track.shared = true;
							track.SharedLibraryName = sharedName;
						}
						track.PlaylistID = (int)itTrack.playlistID;
					}
				}
				catch(Exception ex)
				{
					Trace.WriteLine("Error: " + ex.Message + " StackTrace: " + ex.StackTrace);
				}
				finally
				{
					iTunesMutex.ReleaseMutex();
				}
			}
			return track;
		}

		/// <summary>
		/// Finds the entry in dl that corresponds to the track after playOrderIndex in the given
		/// playlist, skipping file tracks flagged Podcast. Local tracks are matched on artist,
		/// album, name, size and the minutes:seconds of the UTC DateAdded. Shared ones are searched
		/// in the shared DocLibrary with the same sourceID, without the date. The match is dl's own
		/// object, updated in place with the iTunes IDs and position.
		/// </summary>
		public TrackEntry GetNextTrack(int sourceID, int playlistID, int playOrderIndex, DocLibrary dl, bool shared)
		{
			if(m_comCallsEnabled)
			{
				try
				{
					iTunesMutex.WaitOne();
					m_currentPlaylist = (IITPlaylist)m_iTunes.GetITObjectByID(sourceID, playlistID, 0, 0);
					// Example: with playOrderIndex 4 and positions 5 and 6 both podcast files, the
					// loop stops at 7, and tempPlayOrderIndex 7 becomes the local result's
					// PlayOrderIndex.
					iTunesLib.IITTrack itTrack = m_currentPlaylist.Tracks.get_ItemByPlayOrder(playOrderIndex + 1);
					int tempPlayOrderIndex = playOrderIndex + 1;
					while(itTrack != null && 
						(itTrack.Kind == ITTrackKind.ITTrackKindFile
						&& ((IITFileOrCDTrack)itTrack).Podcast == true))
					{
						itTrack = m_currentPlaylist.Tracks.get_ItemByPlayOrder(++tempPlayOrderIndex);
					}

					if(itTrack != null)
					{
						string artist = (itTrack.Artist == null ? String.Empty : itTrack.Artist);
						string album = (itTrack.Album == null ? String.Empty : itTrack.Album);
						string title = (itTrack.Name == null ? String.Empty : itTrack.Name);
						int size = itTrack.Size;
						// Only the minute and second of the UTC time added are kept. This string
						// is compared with stored entries alongside artist, album, name and size.
						string dateAdded = itTrack.DateAdded.ToUniversalTime().ToString("mm:ss");
							
						if(!shared)
						{
							// Find Track
							TrackEntry track = dl.Tracks.findArtistAlbumTrackNameSizeDateAdded(artist, album, title, size, dateAdded);
							// A next track with no matching entry in dl returns null rather than a
							// partial entry.
							if(track == null)
							{
								Trace.WriteLine("Couldn't find iTunes next expected track Name = " + title + " in SFDJ library");
								return null;
							}
							else
							{
								track.TrackID = (int)itTrack.TrackDatabaseID;
								track.sourceID = sourceID;
								track.PlaylistID = playlistID;
								track.PlayOrderIndex = tempPlayOrderIndex;
								track.Enabled = itTrack.Enabled;
							}
							return track;
						}
						else	// This is a shared track, it's in the shared sources
						{
							// Find Track
							for(int i = 0; i < dl.SharedLibraries.Count; i++)
							{
								if(dl.SharedLibraries[i].SourceID == (int)m_currentPlaylist.sourceID)
								{
									TrackEntry track = ((DocLibrary)dl.SharedLibraries[i]).Tracks.findArtistAlbumTrackNameSize(artist, album, title, size);
									if(track == null)
									{
										Trace.WriteLine("Couldn't find iTunes next expected track Name = " + title + " in SFDJ shared library");
										return null;
									}
									else
									{
										track.TrackID = (int)itTrack.TrackDatabaseID;
										track.sourceID = sourceID;
										track.PlaylistID = playlistID;
										track.PlayOrderIndex = playOrderIndex + 1;
										track.Enabled = itTrack.Enabled;
									}
									return track;
								}
							}
						}
					}
				}
				catch(Exception ex)
				{
					Trace.WriteLine("Error: " + ex.Message + " StackTrace: " + ex.StackTrace);
				}
				finally
				{
					iTunesMutex.ReleaseMutex();
				}
			}
			return null;
		}

		/// <summary>
		/// Always returns null.
		/// </summary>
		public TrackEntry GetNextTrack(string playlistName, int playOrderIndex, DocLibrary dl)
		{
			return null;
		}

		/// <summary>
		/// Returns the local playlist with this name, creating it if needed. The folder named
		/// PLAYLIST_FOLDER_NAME is found or created first; a new playlist goes inside it, or at the
		/// top level if the folder could not be made. An existing playlist with the name is
		/// returned wherever it sits. A failed creation is traced and returns null, as does a
		/// disabled COM state.
		/// </summary>
		public object CreatePlaylist(string playlistName)
		{
			iTunesLib.IITPlaylist playlist = null;
			iTunesLib.IITPlaylist folderPlaylist = null;
			if(m_comCallsEnabled)
			{
				try
				{
					iTunesMutex.WaitOne();
					iTunesLib.IITSource librarySource				= m_iTunes.LibrarySource;
					iTunesLib.IITPlaylistCollection playlists		= librarySource.Playlists;
					foreach(iTunesLib.IITPlaylist p in playlists)
					{
						// The name test comes first, so the IITUserPlaylist cast only runs on
						// playlists with the folder's name; other kinds of playlist never reach
						// it.
						if(p.Name == PLAYLIST_FOLDER_NAME && ((IITUserPlaylist)p).SpecialKind == ITUserPlaylistSpecialKind.ITUserPlaylistSpecialKindFolder)
						{
							folderPlaylist = p;
							break;
						}
					}
					if(folderPlaylist == null)
					{
						try
						{
							folderPlaylist = m_iTunes.CreateFolder(PLAYLIST_FOLDER_NAME);
						}
						catch {}
					}
					foreach(iTunesLib.IITPlaylist p in playlists)
					{
						if(p.Name == playlistName)
						{
							playlist = p;
							break;
						}
					}
					if(playlist == null)
					{
						try
						{
							if(folderPlaylist != null)
							{
								playlist = ((IITUserPlaylist)folderPlaylist).CreatePlaylist(playlistName);
							}
							else
							{
								playlist = m_iTunes.CreatePlaylist(playlistName);
							}
						}
						catch(Exception ex)
						{
							throw ex;
						}
					}
				}
				catch(Exception ex)
				{					
					Trace.WriteLine("Error: " + ex.Message + " StackTrace: " + ex.StackTrace);
				}
				finally
				{
					iTunesMutex.ReleaseMutex();
				}
			}		
			return playlist;
		}

		/// <summary>
		/// Creates the playlist in the first iPod source found. Returns null when there is none,
		/// COM calls are disabled or creation fails.
		/// </summary>
		public object CreateIPodPlaylist(string playlistName)
		{
			iTunesLib.IITPlaylist playlist = null;
			if(m_comCallsEnabled)
			{
				try
				{
					iTunesMutex.WaitOne();
					foreach(iTunesLib.IITSource s in m_iTunes.Sources)
					{
						if(s.Kind == iTunesLib.ITSourceKind.ITSourceKindIPod)
						{
							try
							{
								object source = (object)s;
								// CreatePlaylistInSource takes the source by ref as an object,
								// hence the local copy.
								playlist = m_iTunes.CreatePlaylistInSource(playlistName, ref source);
								break;							
							}
							catch(Exception ex)
							{	
								throw ex;
							}
						}
					}
				} 
				catch(Exception ex)
				{
					Trace.WriteLine("Error: " + ex.Message + " StackTrace: " + ex.StackTrace);
				}
				finally
				{
					iTunesMutex.ReleaseMutex();
				}
			}
			return playlist;
		}

		/// <summary>
		/// First local-library playlist whose name matches exactly, or null.
		/// </summary>
		public object FindPlaylist(string iTunesPlaylist)
		{
			iTunesLib.IITPlaylist playlist = null;
			if(m_comCallsEnabled)
			{
				try
				{
					iTunesMutex.WaitOne();
					iTunesLib.IITSource librarySource				= m_iTunes.LibrarySource;
					iTunesLib.IITPlaylistCollection playlists		= librarySource.Playlists;
					foreach(iTunesLib.IITPlaylist p in playlists)
					{
						if(p.Name == iTunesPlaylist)
						{
							playlist = p;
							break;
						}
					}
				}
				catch(Exception ex)
				{
					Trace.WriteLine("Error: " + ex.Message + " StackTrace: " + ex.StackTrace);
				}
				finally
				{
					iTunesMutex.ReleaseMutex();
				}
			}
			return playlist;
		}

		/// <summary>
		/// When shared is set, the source is the shared library whose sourceID matches; otherwise
		/// it is the local library. The loop keeps going after a match, so the last playlist with
		/// that ID wins. Returns null when the source or playlist is not found.
		/// </summary>
		public object FindPlaylistById(int playlistId, bool shared, int sourceID)
		{
			iTunesLib.IITPlaylist playlist = null;
			if(m_comCallsEnabled)
			{
				try
				{
					iTunesMutex.WaitOne();
					iTunesLib.IITSource source = null;

					if(shared)
					{
						foreach(iTunesLib.IITSource src in m_iTunes.Sources)
						{
							if(src.Kind == iTunesLib.ITSourceKind.ITSourceKindSharedLibrary)
							{
								if(sourceID == (int)src.sourceID)
								{
									source = src;
									break;
								}
							}
						}
					}
					else
					{
						source = m_iTunes.LibrarySource;
					}

					if(source != null)
					{
						iTunesLib.IITPlaylistCollection playlists		= source.Playlists;
						foreach(iTunesLib.IITPlaylist p in playlists)
						{
							if(p.playlistID == playlistId)
							{
								playlist = p;
							}
						}
					}
				}
				catch(Exception ex)
				{
					Trace.WriteLine("Error: " + ex.Message + " StackTrace: " + ex.StackTrace);
				}
				finally
				{
					iTunesMutex.ReleaseMutex();
				}
			}
			return playlist;
		}
		
		/// <summary>
		/// Adds each track with a non-empty Location to a user playlist. The catch sits outside the
		/// loop, so one failure skips all remaining tracks.
		/// </summary>
		public void AddTracksToMediaPlayerPlaylist(TrackCollection tracks, object playlist)
		{
			if(m_comCallsEnabled)
			{
				try
				{
					iTunesMutex.WaitOne();
					IITUserPlaylist anItunesPlaylist = (IITUserPlaylist)playlist;
					for(int i = 0; i < tracks.Count; i++)
					{
						if(tracks[i].Location.Length > 0)
						{	
							anItunesPlaylist.AddFile(tracks[i].Location);
						}
					}
				}
				catch(Exception ex)
				{
					Trace.WriteLine("Error: " + ex.Message + " StackTrace: " + ex.StackTrace);
				}
				finally
				{
					iTunesMutex.ReleaseMutex();
				}
			}
			else
			{
				Trace.WriteLine("Trying to add track to IITPlaylist, but Com Calls are disabled in iTunes.");
			}
		}

		// Return value:
		// 0 = no error
		// 3 = com error (see below)
		public int AddToPlaylist(object playlist, object recommendedTrack)
		{
			// Null arguments and tracks already in the playlist count as success (0). When the add
			// fails because the object is locked, 3 is returned; any other COM error is rethrown.
			// No mutex is taken here; AddTrackToMediaPlayerPlaylist holds it around the call.
			if(playlist == null || recommendedTrack == null)
			{
				return 0;
			}
			// Let's check and see if this is already in the playlist. Populating the Recently
			// Added dock items in sort order by asc dateadded is extremely buggy (if, in itunes,
			// I sort by asc date added, newest first, the dockItems collection will contain all
			// the same tracks but in a different order, and we don't want to add the same track 
			// twice). So let's check here.
			if(m_comCallsEnabled)
			{
				// We get a com error thrown often that iTunes is locked. Meaning that the call
				// is blocked. We need some method to only add stuff to the playlist if possible.
				// We can't just have it call again as often as possible hoping to hit an opening
				// in the playlist because that locks up the app and then gets removed.
				try
				{
					iTunesLib.IITTrackCollection playlistTracks = ((IITPlaylist)playlist).Tracks;
					IITUserPlaylist playlistTemp = (IITUserPlaylist)playlist;
					if(TrackAlreadyExists(playlistTemp, (iTunesLib.IITTrack)recommendedTrack))
					{
						return 0;
					}
					else
					{
						object track = recommendedTrack;
						// AddTrack takes its argument by ref, hence the object local.
						playlistTemp.AddTrack(ref track);
					}
				}
				catch(Exception ex)
				{
					// Marshal.GetHRForException gives the HRESULT carried by the exception, which
					// is then compared with ITUNES_E_OBJECTLOCKED.
					int err = Marshal.GetHRForException(ex);
					if(err == ITUNES_E_OBJECTLOCKED)
					{
						return (int)COMErrors.SERENADE_OBJECTLOCKED;
					}
					throw ex;
				}
			}
			return 0;
		}

		// Return value:
		// 0 = no error
		// 3 = com error (see below)
		public int RemoveFromPlaylist(object playlist, int trackId)
		{
			// A null playlist or a negative trackId counts as success. Only the first track with
			// the ID is deleted; a locked object gives 3, and any other error is rethrown.
			if(playlist == null || trackId < 0)
			{
				return 0;
			}
			if(m_comCallsEnabled)
			{
				try
				{
					iTunesLib.IITTrackCollection playlistTracks = ((IITPlaylist)playlist).Tracks;
					IITUserPlaylist playlistTemp = (IITUserPlaylist)playlist;
					foreach(iTunesLib.IITTrack test in playlistTemp.Tracks)
					{
						if(test.TrackDatabaseID == trackId)
						{
							test.Delete();
							break;
						}
					}
				}
				catch(Exception ex)
				{
					int err = Marshal.GetHRForException(ex);
					if(err == ITUNES_E_OBJECTLOCKED)
					{
						return (int)COMErrors.SERENADE_OBJECTLOCKED;
					}
					throw ex;
				}
			}
			return 0;
		}

		/// <summary>
		/// Linear scan comparing TrackDatabaseID; throws if the playlist is not a user playlist.
		/// </summary>
		public bool TrackAlreadyExists(object playlist, object newTrack)
		{
			foreach(iTunesLib.IITTrack test in ((IITUserPlaylist)playlist).Tracks)
			{
				if(test.TrackDatabaseID == ((IITTrack)newTrack).TrackDatabaseID)
				{
					return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// Resolves the track through GetTrack, retrying once after 5 ms if that returns null, then
		/// adds it with AddToPlaylist. A track still not found reaches AddToPlaylist as null, which
		/// returns 0. Errors that AddToPlaylist rethrows are traced here and also give 0; 3 signals
		/// a locked object.
		/// </summary>
		public int AddTrackToMediaPlayerPlaylist(int trackId, int itTrackId, object playlist)
		{
			int retVal = 0;
			if(m_comCallsEnabled)
			{ 
				try
				{
					iTunesMutex.WaitOne();
					IITTrack track = (IITTrack)GetTrack(trackId, itTrackId);
					if(track == null)
					{
						Thread.Sleep(5);
						track = (IITTrack)GetTrack(trackId, itTrackId);
					}

					retVal = AddToPlaylist(playlist, track);
				}
				catch(Exception ex)
				{
					Trace.WriteLine("Error: " + ex.Message + " StackTrace: " + ex.StackTrace);
				}
				finally
				{
					iTunesMutex.ReleaseMutex();
				}
			}
			else
			{
				Trace.WriteLine("Trying to add track to IITPlaylist, but Com Calls are disabled in iTunes.");
			}
			return retVal;
		}

		public int RemoveTrackFromPlaylist(int trackId, string playlistName)
		{
			int retVal = 0;
			if(m_comCallsEnabled)
			{
				try
				{
					iTunesMutex.WaitOne();
					// A playlist that is not found reaches RemoveFromPlaylist as null and gives 0.
					iTunesLib.IITPlaylist playlist = (IITPlaylist)GetPlaylist(playlistName, false);
					retVal = RemoveFromPlaylist(playlist, trackId);
				}
				catch(Exception ex)
				{
					Trace.WriteLine("Error: " + ex.Message + " StackTrace: " + ex.StackTrace);
				}
				finally
				{
					iTunesMutex.ReleaseMutex();
				}
			}
			return retVal;
		}

		/// <summary>
		/// False when the playlist is missing or the track is not in it. Errors are rethrown while
		/// the m_iTunes getter returns an object, which may start a reconnect attempt, and give
		/// false when it returns null.
		/// </summary>
		public bool IsInPlaylist(int trackId, string playlistName)
		{
			try
			{
				iTunesLib.IITPlaylist playlist = (IITPlaylist)FindPlaylist(playlistName);
				if(playlist == null)
				{
					return false;
				}
				foreach(iTunesLib.IITTrack t in playlist.Tracks)
				{
					if(t.TrackDatabaseID == trackId)
					{
						return true;
					}
				}
				return false;
			}
			catch(Exception ex)
			{
				if(m_iTunes != null)
				{
					throw ex;
				}
				return false;
			}
		}

		/// <summary>
		/// The parameters shadow the fields of the same names, so the arguments are what is looked
		/// up. Up to three attempts are made, with 100 ms after each failure, so a missing object
		/// costs about 300 ms before null. Also returns null when COM calls are disabled; no mutex
		/// is taken.
		/// </summary>
		public object GetMediaPlayerObjectByID(int m_sourceID, 
										 int m_playlistID, 
										 int itTrackId, 
										 int trackId)
		{
			int i = 0;
			do
			{
				try
				{
					if(m_comCallsEnabled)
					{
						return (object)m_iTunes.GetITObjectByID(m_sourceID, 
										m_playlistID, 
										itTrackId, 
										trackId);
					}
					return null;
				}
				catch
				{
					// Trace: failures leave i at 1, then 2, then 3, and the condition i <= 2 ends
					// the loop after the third.
					i++;
					// Nothing found, could take some time while Serenade
					// is reading up on its tracks.
					Thread.Sleep(100);
				}
			} while(i <= 2);
			return null;
		}
		#endregion

		#region Event handling methods

		private void iTunes_OnQuittingEvent()
		{
			if(OnPlayerQuitting != null)
			{
				OnPlayerQuitting();
			}
		}

		/// <summary>
		/// When a track is playing, runs the play handler for it, with all its effects. Then
		/// returns true only if the track is neither a podcast (by genre or URL flag) nor a video
		/// (kind string containing VIDEO). False when nothing is playing, COM calls are disabled or
		/// a call fails.
		/// </summary>
		public bool isTrackCurrentlyPlaying()
		{
			bool retVal = false;
			if(m_comCallsEnabled)
			{
				try
				{
					IITTrack mediaPlayerTrack	= m_iTunes.CurrentTrack;
					if(mediaPlayerTrack != null && m_iTunes.PlayerState == iTunesLib.ITPlayerState.ITPlayerStatePlaying)
					{
						iTunes_OnPlayerPlayEvent(mediaPlayerTrack);
						if((mediaPlayerTrack.Genre != null && mediaPlayerTrack.Genre.ToUpper().Equals(iTunesInterface.GENRE_PODCASTS)) 
						||	(mediaPlayerTrack.Kind == ITTrackKind.ITTrackKindURL && ((IITURLTrack)mediaPlayerTrack).Podcast)
						||	(mediaPlayerTrack.KindAsString.ToUpper().IndexOf("VIDEO") >= 0))
						{
							retVal = false;
						}
						else
						{
							retVal = true;
						}
					}
				}
				catch(Exception ex)
				{
					Trace.WriteLine("Error: " + ex.Message + " StackTrace: " + ex.StackTrace);
				}
			}
			return retVal;
		}

		/// <summary>
		/// Handles a play notification for iTrack. Unless plays are being ignored, a track matching
		/// an expected track is paused and reported as a passive finish; any other track is
		/// converted, sent to OnPlayerPlay, and any saved volume is restored. Ignored plays only
		/// count down m_ignorePlayCount. Unless the handler returned early, it then records the
		/// duration, arms the passive-finish timer and raises OnTrackPlayStarted.
		/// </summary>
		private void iTunes_OnPlayerPlayEvent(object iTrack)
		{
			Trace.WriteLine("iTunes_OnPlayerPlayEvent: " + ((IITTrack)iTrack).Name + ": m_ignorePlay = " + m_ignorePlay.ToString());

			TrackEntry track = null;

			if(!m_ignorePlay)
			{
				m_forceStopEvent = false;
				try
				{
					try
					{
						// && binds tighter than ||, so this reads as (matches m_nextExpectedTrack)
						// or (matches m_nextExpectedLibraryTrackToIgnore), each by both
						// TrackDatabaseID and sourceID.
						if(m_nextExpectedTrack != null 
						&&	(int)((IITTrack)iTrack).TrackDatabaseID == (int)m_nextExpectedTrack.TrackID
						&&	(int)((IITTrack)iTrack).sourceID == (int)m_nextExpectedTrack.sourceID
						||	(m_nextExpectedLibraryTrackToIgnore != null 
						&&	(int)((IITTrack)iTrack).TrackDatabaseID == (int)m_nextExpectedLibraryTrackToIgnore.TrackID
						&&	(int)((IITTrack)iTrack).sourceID == (int)m_nextExpectedLibraryTrackToIgnore.sourceID))
						{
							// IgnoreStop is set before pausing, so a stop notification arriving
							// after this pause is swallowed.
							IgnoreStop = true;
							try
							{
								iTunesMutex.WaitOne();
								m_iTunes.Pause();
							}
							catch(Exception ex)
							{
								Trace.WriteLine("Error: " + ex.Message + " StackTrace: " + ex.StackTrace);
							}
							finally
							{
								iTunesMutex.ReleaseMutex();
							}
							try
							{
								Trace.WriteLine("Paused the playing track: " + ((IITTrack)iTrack).Name, "iTunes_OnPlayerPlayEvent");
							}
							catch
							{
								Trace.WriteLine("Paused the playing track", "iTunes_OnPlayerPlayEvent");
							}
							// The early return happens only when there is a subscriber; without
							// one, the paused track continues through the normal handling below.
							if(OnTrackPassiveFinish != null)
							{
								OnTrackPassiveFinish(new TrackEntry());
								m_closeToEnd = false;
								tmrPassiveFinish.Change(Timeout.Infinite, Timeout.Infinite);
								tmrIgnoreStop.Change(Timeout.Infinite, Timeout.Infinite);
								return;
							}
						}
					}
					catch(Exception ex)
					{
						Trace.WriteLine("Tried to pause the playing track: Error: " + ex.Message);
					}
				
					m_getRecs = true;
					Trace.WriteLine("GetRecs: " + m_getRecs.ToString());

					if(m_iTunes == null) {return;}

					// A fresh collection is made each time, so OnPlayerPlay subscribers get only
					// this track.
					m_currentlyPlaying	= new TrackCollection();

					// Podcasts (by genre or URL flag) and videos return here, before the
					// passive-finish timer is armed and before OnTrackPlayStarted.
					if((((IITTrack)iTrack).Genre != null && ((IITTrack)iTrack).Genre.ToUpper().Equals(iTunesInterface.GENRE_PODCASTS)) 
					||	(((IITTrack)iTrack).Kind == ITTrackKind.ITTrackKindURL && ((IITURLTrack)iTrack).Podcast)
					||	(((IITTrack)iTrack).KindAsString != null && ((IITTrack)iTrack).KindAsString.ToUpper().IndexOf("VIDEO") >= 0))
					{
						return;
					}
					else
					{	
						IITTrack itTrack = (IITTrack)iTrack;

						track = new TrackEntry((int)itTrack.TrackDatabaseID,
										   itTrack.trackID,
										   itTrack.Name,
										   itTrack.Artist,
										   itTrack.Album,
										   itTrack.PlayedDate,
										   itTrack.DateAdded,
										   itTrack.Rating,
										   itTrack.Size,
										   itTrack.TrackNumber,
										   itTrack.Duration,
										   iTunesConversion.totalSeconds(itTrack.Time),
										   (itTrack.Kind == ITTrackKind.ITTrackKindURL ? 
										   ((IITURLTrack)itTrack).URL : ""),
											(itTrack.Kind == ITTrackKind.ITTrackKindFile ? 
											((IITFileOrCDTrack)itTrack).Location : ""),
											itTrack.Enabled);
						track.PlayOrderIndex = itTrack.PlayOrderIndex;
						track.sourceID = (int)itTrack.sourceID;
						track.PlaylistID = (int)itTrack.playlistID;
						string sharedName;
						if(isShared(itTrack, out sharedName))
						{
							track.SharedLibraryName = sharedName;
							track.shared = true;
						}
						Trace.WriteLine("Itunes says playing track PlayOrderIndex = " + itTrack.PlayOrderIndex);
						m_currentlyPlaying.Add(track, false);

						if(OnPlayerPlay != null)
						{
							Trace.WriteLine("Raising OnPlayerPlay event", "iTunes_OnPlayerPlayEvent");
							OnPlayerPlay(m_currentlyPlaying);
						}

						// Just in case it got muted after we set the volume (when "Next Song" played early).
						if(m_volume > -1)
						{
							m_iTunes.SoundVolume = m_volume;
							m_volume = -1;
						}
					}
				}
				catch(Exception ex)
				{
					// A failure above is reported through ChangeStatusMessage; the handler still
					// goes on to arm the timer and raise OnTrackPlayStarted.
					ChangeStatusMessage("Potential communication problem with iTunes, please restart iTunes.");
					Trace.WriteLine("Error in iTunes_OnPlayerPlayEvent:\n" + ex.Message);
				}
			}
			else
			{
				Trace.WriteLine("IgnorePlayCount = " + m_ignorePlayCount + ", decrementing by one");
				m_ignorePlayCount--;
				// Example: with a count of 1, this play brings it to 0 and IgnorePlay is cleared,
				// which also disarms tmrIgnorePlay; with a count of 2, it drops to 1 and plays
				// stay ignored.
				if(m_ignorePlayCount <= 0)
				{
					IgnorePlay = false;
				}
				try
				{
					Trace.WriteLine("iTunes_OnPlayerPlayEvent ignored. IgnorePlayCount = " + m_ignorePlayCount + " PlayOrderIndex = " + ((IITTrack)iTrack).PlayOrderIndex);
				}
				catch
				{
					Trace.WriteLine("iTunes_OnPlayerPlayEvent ignored.");
				}
			}
			try 
			{
				try
				{
					m_currTotalTime = ((IITTrack)iTrack).Duration;
				}
				catch {}
			}
			finally
			{
				// Arming in finally makes polling start even when reading Duration fails.
				tmrPassiveFinish.Change(1000, 1000);
			}

			// The entry is built here when the play was ignored or the handling above failed
			// before building it, so OnTrackPlayStarted still receives a track.
			if(track == null)
			{
				try
				{
					IITTrack itTrack = (IITTrack)iTrack;

					track = new TrackEntry((int)itTrack.TrackDatabaseID,
										   itTrack.trackID,
										   itTrack.Name,
										   itTrack.Artist,
										   itTrack.Album,
										   itTrack.PlayedDate,
										   itTrack.DateAdded,
										   itTrack.Rating,
										   itTrack.Size,
										   itTrack.TrackNumber,
										   itTrack.Duration,
										   iTunesConversion.totalSeconds(itTrack.Time),
											(itTrack.Kind == ITTrackKind.ITTrackKindURL ? 
											((IITURLTrack)itTrack).URL : ""),
											(itTrack.Kind == ITTrackKind.ITTrackKindFile ? 
											((IITFileOrCDTrack)itTrack).Location : ""),
											itTrack.Enabled);
					track.PlayOrderIndex = itTrack.PlayOrderIndex;
					track.sourceID = (int)itTrack.sourceID;
					track.PlaylistID = (int)itTrack.playlistID;
					string sharedName;
					if(isShared(itTrack, out sharedName))
					{
						track.SharedLibraryName = sharedName;
						track.shared = true;
					}
				}
				catch {}
			}
			try
			{
				if(track != null && OnTrackPlayStarted != null)
				{
					// Exceptions from the subscriber are swallowed along with conversion errors.
					OnTrackPlayStarted(track, ((IITTrack)iTrack).Start);
				}
			}
			catch{}

		}

		/// <summary>
		/// Returns match data for the next enabled track after the current one in the current
		/// track's playlist: artist, album, name, size, minutes:seconds of the UTC date added,
		/// source, database ID and position. An empty TrackEntry comes back when nothing is current
		/// or no enabled track follows. There is no COM-enabled check or mutex, and the first calls
		/// sit outside the try, so their errors reach the caller.
		/// </summary>
		public TrackEntry GetNextPlayOrderIndexTrack(TrackEntry notUsedTrack)
		{
			IITTrack currentTrack = m_iTunes.CurrentTrack;
			if(currentTrack == null)
			{
				return new TrackEntry();
			}
			int playOrderIndex = currentTrack.PlayOrderIndex;
			TrackEntry retVal = new TrackEntry();
			IITPlaylist playList = (IITPlaylist)m_iTunes.GetITObjectByID(
										currentTrack.sourceID, 
										currentTrack.playlistID, 0, 0);
			try
			{
				if(playList != null)
				{
					IITTrack track = null;
					// Steps forward, skipping disabled tracks. Example: current position 3,
					// position 4 disabled and 5 enabled gives 5; if position 4 does not exist, the
					// lookup returns null and the loop ends with the empty result.
					while(track == null || (track != null && !track.Enabled))
					{
						playOrderIndex++;
						track = playList.Tracks.get_ItemByPlayOrder(playOrderIndex);
						if(track == null)
						{
							break;
						}
					}
					if(track != null)
					{
						retVal.Artist	= track.Artist;
						retVal.Album = track.Album;
						retVal.Name	= track.Name;
						retVal.Size = track.Size;
						retVal.DateAdded = track.DateAdded.ToUniversalTime().ToString("mm:ss");
						retVal.sourceID = (int)track.sourceID;
						retVal.TrackID = (int)track.TrackDatabaseID;
						retVal.PlayOrderIndex = track.PlayOrderIndex;
					}
				}
			}
			catch(Exception ex)
			{
				Trace.WriteLine("Error = " + ex.Message + " StackTrace = " + ex.StackTrace);
			}
			return retVal;
		}

		/// <summary>
		/// True when the track's source is a shared library with a library-kind playlist, whose
		/// name is returned. The out value starts empty, so callers always get a string. Takes the
		/// mutex, which callers already holding it may re-acquire.
		/// </summary>
		public bool isShared(IITTrack track, out string sharedLibraryName)
		{
			bool retVal = false;
			iTunesLib.IITSource sharedSource = null;
			sharedLibraryName = string.Empty;
			try
			{
				iTunesMutex.WaitOne();
				foreach(iTunesLib.IITSource src in m_iTunes.Sources)
				{
					if(src.Kind == iTunesLib.ITSourceKind.ITSourceKindSharedLibrary)
					{
						if(track.sourceID == src.sourceID)
						{
							sharedSource = src;
							break;
						}
					}
				}
				if(sharedSource != null)
				{
					foreach(iTunesLib.IITPlaylist p in sharedSource.Playlists)
					{
						if(p.Kind == iTunesLib.ITPlaylistKind.ITPlaylistKindLibrary)
						{
							retVal = true;
							sharedLibraryName = p.Name;
							break;
						}
					}
				}
			}
			catch(Exception ex)
			{
				Trace.WriteLine("Error: " + ex.Message + " StackTrace: " + ex.StackTrace);
			}
			finally
			{
				iTunesMutex.ReleaseMutex();
			}
			return retVal;
		}

		/// <summary>
		/// Stops its own timer for the duration of the tick so runs cannot overlap, and re-arms for
		/// one second in finally unless a forced stop ended polling. The first test uses the cached
		/// m_currTrackPosition; once near the end, a fresh PlayerPosition read also refreshes that
		/// cache. Example: duration 200 and cached 190 leave 10, at most 13, so m_closeToEnd is
		/// set; a fresh position of 199 leaves 1, so the volume, say 80, is saved to m_volume and
		/// set to 0.
		/// </summary>
		public void tmrPassiveFinish_Tick(object state)
		{
			bool timerAgain = true;
			try
			{
				tmrPassiveFinish.Change(Timeout.Infinite, Timeout.Infinite);
				if((m_currTotalTime - m_currTrackPosition) <= 13)
				{
					Trace.WriteLine("Playback is close to end of track");
					// Clearing IgnoreStop near the end lets the real end-of-track stop reach the
					// stop handler and be reported.
					if(IgnoreStop)
					{
						IgnoreStop = false;
					}
					m_closeToEnd = true;

					int remainingTime = 0;

					if(m_comCallsEnabled)
					{
						remainingTime = m_currTotalTime - PlayerPosition;
						Trace.WriteLine("RemainingTime = " + remainingTime);
						if(m_comCallsEnabled && remainingTime <= 1)
						{
							// Saving only when nothing is saved keeps the next tick from
							// overwriting the saved level with the muted 0.
							if(m_volume < 0)
							{
								m_volume = m_iTunes.SoundVolume;
								m_iTunes.SoundVolume = 0;
								Trace.WriteLine("Sound volume to 0");
							}
							// When a forced stop was requested, the player is stopped here and the
							// timer stays disarmed until the next play.
							if(m_forceStopEvent)
							{
								m_forceStopEvent = false;
								StopPlayer();
								timerAgain = false;
							}
						}
					}
				}
			}
			catch(Exception ex)
			{
				Trace.WriteLine("Error: " + ex.Message + " StackTrace: " + ex.StackTrace);
			}
			finally
			{
				if(timerAgain)
				{
					tmrPassiveFinish.Change(1000, 1000);
				}
			}
		}

		/// <summary>
		/// Disarms itself, clears the flag directly rather than through the setter, and writes back
		/// any saved volume; errors are swallowed.
		/// </summary>
		public void tmrIgnoreStop_Tick(object state)
		{
			try
			{
				tmrIgnoreStop.Change(Timeout.Infinite, Timeout.Infinite);
				Trace.WriteLine("setting ignorestop back to false on end of timer");
				m_ignoreStop = false;
				if(m_volume > -1)
				{
					m_iTunes.SoundVolume = m_volume;
					m_volume = -1;
				}
			}
			catch{}
		}

		/// <summary>
		/// Counts down one pending ignored play per tick. Example: a count of 2 drops to 1, and
		/// setting IgnorePlay re-arms the 14 s timer; the next tick drops it to 0 and clears
		/// IgnorePlay.
		/// </summary>
		public void tmrIgnorePlay_Tick(object state)
		{
			try
			{
				tmrIgnorePlay.Change(Timeout.Infinite, Timeout.Infinite);
				m_ignorePlayCount--;
				if(m_ignorePlayCount <= 0)
				{
					IgnorePlay = false;
				}
				else
				{
					// if we ignore it again, then this timer will be restarted
					IgnorePlay = true;
				}
			}
			catch{}
		}

		public DocPlaylistCollection GetPlaylists()
		{
			return GetPlaylists(false);
		}

		/// <summary>
		/// Builds a tree of local-library user playlists. Folders always pass the first filter;
		/// other playlists pass unless userEditableOnly is set and they are smart. Top-level
		/// playlists are added directly, folders only when some user playlist names them as parent,
		/// and nested playlists are attached beneath a parent that was already collected.
		/// </summary>
		public DocPlaylistCollection GetPlaylists(bool userEditableOnly)
		{
			DocPlaylistCollection docPlaylists = new DocPlaylistCollection();

			if(m_comCallsEnabled)
			{
				try
				{
					iTunesMutex.WaitOne();
					iTunesLib.IITSource librarySource				= m_iTunes.LibrarySource;
					iTunesLib.IITPlaylistCollection playlists		= librarySource.Playlists;
					foreach(iTunesLib.IITPlaylist p in playlists)
					{
						// we don't want Library playlists, only user created ones, also user editable playlists
						if(p.Kind == iTunesLib.ITPlaylistKind.ITPlaylistKindUser 
							&& (((iTunesLib.IITUserPlaylist)p).SpecialKind == iTunesLib.ITUserPlaylistSpecialKind.ITUserPlaylistSpecialKindFolder
							    || (!userEditableOnly	
								|| (userEditableOnly && !((IITUserPlaylist)p).Smart))))
						{
							// Party Shuffle, Podcasts, Purchased and Videos playlists are excluded
							// whatever userEditableOnly says. A playlist with no tracks, folders
							// included, is skipped too.
							if(((iTunesLib.IITUserPlaylist)p).SpecialKind != iTunesLib.ITUserPlaylistSpecialKind.ITUserPlaylistSpecialKindPartyShuffle
							&&	((iTunesLib.IITUserPlaylist)p).SpecialKind != iTunesLib.ITUserPlaylistSpecialKind.ITUserPlaylistSpecialKindPodcasts
							&&	((iTunesLib.IITUserPlaylist)p).SpecialKind != iTunesLib.ITUserPlaylistSpecialKind.ITUserPlaylistSpecialKindPurchasedMusic
							&&	((iTunesLib.IITUserPlaylist)p).SpecialKind != iTunesLib.ITUserPlaylistSpecialKind.ITUserPlaylistSpecialKindVideos
							&&	p.Tracks.Count > 0)
							{
								IITUserPlaylist up = (IITUserPlaylist)p;
								if(up.Parent == null)
								{
									DocPlaylist docPlaylist	= new DocPlaylist();
									docPlaylist.Name		= p.Name;
									docPlaylist.SerenadePlaylistId = p.playlistID;
									// IsSmart starts true and is cleared for folders and non-smart
									// playlists.
									docPlaylist.IsSmart = true;
									bool add = false;
									if(p.Kind == ITPlaylistKind.ITPlaylistKindUser)
									{
										if(((IITUserPlaylist)p).SpecialKind == iTunesLib.ITUserPlaylistSpecialKind.ITUserPlaylistSpecialKindFolder || !((IITUserPlaylist)p).Smart)
										{
											docPlaylist.IsSmart = false;
										}
										if(((IITUserPlaylist)p).SpecialKind == iTunesLib.ITUserPlaylistSpecialKind.ITUserPlaylistSpecialKindFolder)
										{
											// A folder is listed only when at least one user
											// playlist has it as parent; this rescans the whole
											// collection for each top-level folder.
											foreach(iTunesLib.IITPlaylist folderCheck in playlists)
											{
												if(folderCheck.Kind == ITPlaylistKind.ITPlaylistKindUser)
												{
													IITUserPlaylist folderCheckUp = (IITUserPlaylist)folderCheck;
													IITUserPlaylist fP = folderCheckUp.Parent;
													if(fP != null && fP.playlistID == p.playlistID)
													{
														add = true;
														break;
													}
												}
											}
										}
										else
										{
											add = true;
										}
									}
									if(add)
									{
										docPlaylists.Add(docPlaylist);
									}
								}
								else
								{
									IITUserPlaylist prt = up.Parent;
									int prtId = prt.playlistID;
									// A child is attached only if its parent was already collected
									// earlier in this enumeration. One whose parent was skipped,
									// or has not yet been seen, is left out.
									DocPlaylist parentPlaylist = FindParentPlaylist(docPlaylists, prtId);
									if(parentPlaylist != null)
									{
										DocPlaylist dp = new DocPlaylist();
										dp.Name = p.Name;
										dp.SerenadePlaylistId = p.playlistID;
										dp.IsSmart = true;
										if(p.Kind == ITPlaylistKind.ITPlaylistKindUser)
										{
											if(((IITUserPlaylist)p).SpecialKind == iTunesLib.ITUserPlaylistSpecialKind.ITUserPlaylistSpecialKindFolder || !((IITUserPlaylist)p).Smart)
											{
												dp.IsSmart = false;
											}
										}
										if(parentPlaylist.Playlists == null)
										{
											parentPlaylist.Playlists = new DocPlaylistCollection();
										}
										parentPlaylist.Playlists.Add(dp);
									}
								}
							}
						}
					}
				}
				catch(Exception ex)
				{
					Trace.WriteLine("Error: " + ex.Message + " StackTrace: " + ex.StackTrace);
				}
				finally
				{
					iTunesMutex.ReleaseMutex();
				}
			}
			return docPlaylists;
		}
		
		/// <summary>
		/// Depth-first search of the collected tree for the entry whose SerenadePlaylistId equals
		/// parentID, checking each node before its children; null when absent.
		/// </summary>
		public DocPlaylist FindParentPlaylist(DocPlaylistCollection dpc, int parentID)
		{
			DocPlaylist childList = null;
			foreach(DocPlaylist parent in dpc)
			{
				if(parent.SerenadePlaylistId == parentID)
				{
					return parent;
				}
				childList = (parent.Playlists == null ? null : FindParentPlaylist(parent.Playlists, parentID));
				if(childList != null)
				{
					return childList;
				}
			}
			return childList;
		}

		private void iTunes_OnPlayerPlayingTrackChangedEvent(object iTrack)
		{
			Trace.WriteLine("", "OnPlayerPlayingTrackChangedEvent");
		}

		/// <summary>
		/// Records when the library last changed, then forwards both ID collections unchanged.
		/// </summary>
		private void iTunes_OnDatabaseChangedEvent(object deletedObjectIDs, object changedObjectIDs)
		{
			m_iTunesLastEventTime = DateTime.Now;
			if(OnPlayerDatabaseChanged != null)
			{
				OnPlayerDatabaseChanged(deletedObjectIDs, changedObjectIDs);
			}
		}

		public void playFile(string location)
		{
			if(m_comCallsEnabled)
			{
				try
				{
					iTunesMutex.WaitOne();
					// Writes back any saved volume before starting the file.
					if(m_volume > -1)
					{
						m_iTunes.SoundVolume = m_volume;
						m_volume = -1;
					}
					m_iTunes.PlayFile(location);
				}
				catch(Exception ex)
				{
					Trace.WriteLine("Error: " + ex.Message + " StackTrace: " + ex.StackTrace);
				}
				finally
				{
					iTunesMutex.ReleaseMutex();
				}
			}			
		}

		public bool ForceStopEvent
		{
			set {m_forceStopEvent = value;}
		}

		/// <summary>
		/// Plays track, trying in order: do nothing if it is already playing; the main library when
		/// useMainLibrary is set; the URL for http locations; the track's own playlist; then a
		/// library search by artist, album and name. Each path that starts playback sets IgnorePlay
		/// from ignorePlay. If the player was playing, it also stops passive-finish polling and
		/// sets IgnoreStop, so the switch is not reported as the old track stopping. Errors show a
		/// modeless message and return false.
		/// </summary>
		public bool playTrack(TrackEntry track, bool ignorePlay, bool useMainLibrary, bool forceStopEvent)
		{
			bool retVal			= false;
			// Stored before the COM check, so the request applies to the next passive-finish tick
			// even when nothing is played.
			m_forceStopEvent	= forceStopEvent;
			if(m_comCallsEnabled)
			{
				// Play file to itunes
				try
				{
					iTunesMutex.WaitOne();
					// if track is alrady playing, then we don't need to do anything
					iTunesLib.IITTrack currentTrack = m_iTunes.CurrentTrack;
					if(currentTrack != null && 
					    m_iTunes.PlayerState == iTunesLib.ITPlayerState.ITPlayerStatePlaying &&
					    track != null)
					{
						// && binds tighter than ||: the track counts as already playing when the
						// URL matches, or the file location matches, or the track has no location
						// and its database and source IDs match.
						if((currentTrack.Kind == ITTrackKind.ITTrackKindURL && ((IITURLTrack)currentTrack).URL.Length > 0 && track.Location != null && 
							track.Location.Length > 0 && ((IITURLTrack)currentTrack).URL == track.Location) ||
							(currentTrack.Kind == ITTrackKind.ITTrackKindFile && ((IITFileOrCDTrack)currentTrack).Location.Length > 0 && 
							track.Location != null && track.Location.Length > 0 && ((IITFileOrCDTrack)currentTrack).Location == track.Location) ||
							(track.Location == null || track.Location.Length == 0) 
							&& (track.TrackID == currentTrack.TrackDatabaseID 
							&& track.sourceID == currentTrack.sourceID))
							{
							Trace.WriteLine("No need to do anything, track is already playing", "playTrack");
							retVal = true;
						}
					}

					IITPlaylist mainPlaylist = null;
					IITTrack aTrack			= null;
					if(!retVal && useMainLibrary)
					{
						Trace.WriteLine("Using main library to play track", "playTrack");
						mainPlaylist = (IITPlaylist)GetMusicPlaylist();

						// The ID3 name is preferred when non-empty. get_ItemByName yields a single
						// track, which must also match in size and in the minutes:seconds of
						// DateAdded.
						aTrack				= mainPlaylist.Tracks.get_ItemByName(track.NameID3.Length > 0 ? track.NameID3 : track.Name);
						if(aTrack != null && aTrack.Size == track.Size)
						{
							if(aTrack.DateAdded.ToString("mm:ss") == track.DateAdded)
							{
								Trace.WriteLine("Play track found in main library = " + mainPlaylist.Name, "playTrack");
								if(m_volume > -1)
								{
									m_iTunes.SoundVolume = m_volume;
									m_volume = -1;
									Trace.WriteLine("Resetting volume");
								}
								IgnorePlay = ignorePlay;
								if(m_iTunes.PlayerState == iTunesLib.ITPlayerState.ITPlayerStatePlaying)
								{
									// We do not need to ignore, attempting to ignore now
									tmrPassiveFinish.Change(Timeout.Infinite, Timeout.Infinite);
									IgnoreStop = true;
								}
								aTrack.Play();
								retVal = true;
							}
						}
					}

					if(!retVal)
					{
						if(track.Location != null && track.Location.Length > 0)
						{
							// Locations starting with http, in any letter case, are opened as
							// URLs.
							if(track.Location.ToUpper().StartsWith("HTTP:"))
							{
								// Play URL
								Trace.WriteLine("Getting track Location: " + track.Location, "playTrack()");
								IgnorePlay = ignorePlay;
								if(m_iTunes.PlayerState == iTunesLib.ITPlayerState.ITPlayerStatePlaying)
								{
									// We do not need to ignore, attempting to ignore now
									tmrPassiveFinish.Change(Timeout.Infinite, Timeout.Infinite);
									IgnoreStop = true;
								}
								m_iTunes.OpenURL(track.Location);
								retVal = true;
							}
							else
							{
								bool foundTrackInPlaylist	= false;

								// If the track is a playlist track, then we need to determine which
								// playlist for the track so that we can ensure the correct track is
								// selected.
								if(track.TrackType == TrackCollection.TrackType.Playlist)
								{
									// Library and Music playlists go straight to the search below;
									// Party Shuffle is scanned by database ID; any other playlist
									// is tried by play-order position first, then by location.
									IITPlaylist playList = (IITPlaylist)GetPlaylistByID(track.sourceID, track.PlaylistID);
									// Library or Music: the track is looked up by name further down
									if(playList.Kind == ITPlaylistKind.ITPlaylistKindLibrary
									   || (playList.Kind == ITPlaylistKind.ITPlaylistKindUser
									   && playList.Name == "Music"))
									{
										foundTrackInPlaylist = false;

									}
									// Party Shuffle, Cynolor parses down to the TrackID for 
									// track selection.
									else if(playList.Kind == ITPlaylistKind.ITPlaylistKindUser 
												&& ((IITUserPlaylist)playList).SpecialKind == ITUserPlaylistSpecialKind.ITUserPlaylistSpecialKindPartyShuffle)
									{
										// Scans from the last position back to 1 and plays the
										// first hit, which is the occurrence nearest the end.
										for(int i = playList.Tracks.Count; i > 0 && !foundTrackInPlaylist; i--)
										{
											iTunesLib.IITTrack partyShuffleTrack = playList.Tracks[i];
											if(partyShuffleTrack.TrackDatabaseID == track.TrackID)
											{
												foundTrackInPlaylist = true;
												if(m_volume > -1)
												{
													m_iTunes.SoundVolume = m_volume;
													m_volume = -1;
												}
												IgnorePlay = ignorePlay;
												if(m_iTunes.PlayerState == iTunesLib.ITPlayerState.ITPlayerStatePlaying)
												{
													// We do not need to ignore, attempting to ignore now
													tmrPassiveFinish.Change(Timeout.Infinite, Timeout.Infinite);
													IgnoreStop = true;
												}
												partyShuffleTrack.Play();
												retVal = true;
												break;
											}
										}
									}
									else
									{
										// This uses index to find track, most reliable
										IITTrack trackByIndex = playList.Tracks.get_ItemByPlayOrder(track.PlayOrderIndex);
										// convertLocation gives a lower-cased local path, so
										// track.Location must be a plain path for this equality to
										// hold. The cast assumes a file track and throws
										// otherwise, which ends in the outer catch.
										if(trackByIndex != null && convertLocation(((IITFileOrCDTrack)trackByIndex).Location) == track.Location.ToLower())
										{
											Trace.WriteLine("Play track found in a playlist in correct play order index", "playTrack");
											foundTrackInPlaylist = true;
											if(m_volume > -1)
											{
												m_iTunes.SoundVolume = m_volume;
												m_volume = -1;
											}
											IgnorePlay = ignorePlay;
											if(m_iTunes.PlayerState == iTunesLib.ITPlayerState.ITPlayerStatePlaying)
											{
												// We do not need to ignore, attempting to ignore now
												tmrPassiveFinish.Change(Timeout.Infinite, Timeout.Infinite);
												IgnoreStop = true;
											}
											trackByIndex.Play();
											retVal = true;
										}
										else	// The playlist might contain more than one reference to the track, use
										// the first one see
										{
											// Scans from the end, so among several entries with
											// the same location, the one nearest the end of the
											// playlist is played.
											for(int i = playList.Tracks.Count; i > 0 && !foundTrackInPlaylist; i--)
											{
												iTunesLib.IITTrack playListtrack = playList.Tracks[i];
												if(convertLocation(((IITFileOrCDTrack)playListtrack).Location) == track.Location.ToLower())
												{
													Trace.WriteLine("Play track found in a playlist", "playTrack");

													foundTrackInPlaylist = true;
													if(m_volume > -1)
													{
														m_iTunes.SoundVolume = m_volume;
														m_volume = -1;
													}
													IgnorePlay = ignorePlay;
													if(m_iTunes.PlayerState == iTunesLib.ITPlayerState.ITPlayerStatePlaying)
													{
														// We do not need to ignore, attempting to ignore now
														tmrPassiveFinish.Change(Timeout.Infinite, Timeout.Infinite);
														IgnoreStop = true;
													}
													playListtrack.Play();
													retVal = true;
													break;
												}
											}
										}
									}
								}

								if(!foundTrackInPlaylist)
								{
									iTunesLib.IITTrack itrack = null;
									Trace.WriteLine("Getting track by name.", "playTrack()");
									// Searches the local library's library playlist for "artist
									// album name", preferring ID3 values when they are non-empty.
									iTunesLib.IITTrackCollection itrackCollection = 
										PlayTrackSearch(m_iTunes.LibrarySource.sourceID, (track.ArtistID3.Length > 0 ? track.ArtistID3 : track.Artist) + " " + (track.AlbumID3.Length > 0 ? track.AlbumID3 : track.Album) + " " + (track.NameID3.Length > 0 ? track.NameID3 : track.Name), SearchFieldType.All);
									if(itrackCollection != null)
									{
										// With several hits, only an exact match on artist, album,
										// name and size is played; with exactly one hit, it is
										// taken without further checks.
										if(itrackCollection.Count > 1)
										{
											foreach(iTunesLib.IITTrack tr in itrackCollection)
											{
												string artist = (tr.Artist == null ? String.Empty : tr.Artist);
												string album  = (tr.Album == null ? String.Empty : tr.Album);
												string title  = (tr.Name == null ? String.Empty : tr.Name);
												if(artist == (track.ArtistID3.Length > 0 ? track.ArtistID3 : track.Artist))
												{
													if(album == (track.AlbumID3.Length > 0 ? track.AlbumID3 : track.Album))
													{
														if(title == (track.NameID3.Length > 0 ? track.NameID3 : track.Name))
														{
															if(tr.Size == track.Size)
															{	
																itrack = tr;
																break;
															}
														}
													}
												}
											}
										}
										else
										{
											itrack = itrackCollection.get_Item(1);
										}
									}
									if(itrack != null)
									{
										if(m_volume > -1)
										{
											m_iTunes.SoundVolume = m_volume;
											m_volume = -1;
										}
										IgnorePlay = ignorePlay;
										if(m_iTunes.PlayerState == iTunesLib.ITPlayerState.ITPlayerStatePlaying)
										{
											// We do not need to ignore, attempting to ignore now
											tmrPassiveFinish.Change(Timeout.Infinite, Timeout.Infinite);
											IgnoreStop = true;
										}
										itrack.Play();
										retVal = true;
									}
									else
									{
										Trace.WriteLine("iTunes couldn't find track.", "playTrack()");
									}
								}
							}
						}
						else
						{
							// don't know how, but sometimes track.Location is null here, but
							// in the iTunes library helper we check to see if location is empty
							iTunesLib.IITTrack itrack = null;
							Trace.WriteLine("Getting track by name.", "playTrack()");
							// Without a location, the search runs in the track's own source using
							// the plain tag fields, and the same selection rule applies.
							iTunesLib.IITTrackCollection itrackCollection = 
								PlayTrackSearch(track.sourceID, track.Artist + " " + track.Album + " " + track.Name, SearchFieldType.All);
							if(itrackCollection != null)
							{
								if(itrackCollection.Count > 1)
								{
									foreach(iTunesLib.IITTrack tr in itrackCollection)
									{
										string artist = (tr.Artist == null ? String.Empty : tr.Artist);
										string album  = (tr.Album == null ? String.Empty : tr.Album);
										string title  = (tr.Name == null ? String.Empty : tr.Name);
										if(artist == track.Artist)
										{
											if(album == track.Album)
											{
												if(title == track.Name)
												{
													if(tr.Size == track.Size)
													{	
														itrack = tr;
														break;
													}
												}
											}
										}
									}
								}
								else
								{
									itrack = itrackCollection.get_Item(1);
								}
							}
							if(itrack != null)
							{
								if(m_volume > -1)
								{
									m_iTunes.SoundVolume = m_volume;
									m_volume = -1;
								}
								IgnorePlay = ignorePlay;
								if(m_iTunes.PlayerState == iTunesLib.ITPlayerState.ITPlayerStatePlaying)
								{
									// We do not need to ignore, attempting to ignore now
									tmrPassiveFinish.Change(Timeout.Infinite, Timeout.Infinite);
									IgnoreStop = true;
								}
								itrack.Play();
								retVal = true;
							}
							else
							{
								Trace.WriteLine("iTunes couldn't find track.", "playTrack()");
							}

						}
					}
				}
				catch(Exception ex)
				{
					Trace.WriteLine("Error: " + ex.Message + " StackTrace: " + ex.StackTrace);
					// Any failure is reported to the host as a modeless error box and turns into
					// false.
					if(OnModelessBoxOK != null)
					{
						OnModelessBoxOK("iTunes is unable to play the track: " + track.Name, 
							System.Windows.Forms.MessageBoxIcon.Error);
					}
					retVal	= false;
				}
				finally
				{
					iTunesMutex.ReleaseMutex();
				}
			}

			return retVal;
		}

		/// <summary>
		/// Turns an iTunes location into a lower-cased local path for comparison; null, empty or
		/// unparsable input gives an empty string. A plain path such as "C:\Music\A.mp3" comes back
		/// as "c:\music\a.mp3".
		/// </summary>
		public string convertLocation(string location)
		{	
			if(location != null && location.Length > 0)
			{
				try
				{
					// In one case, Location starts with file://localhost then ends with a "/" an additional "/". Trying to check for location
					// becomes confusing, so we remove them. Should not rely on any implementation hack such as this, but there is no known
					// way to check on this right now in iTunes 4.7?
					// 
					// method: Remove(startIndex, length) with start-index = 5, and length = 11
					if(location.StartsWith("file://localhost"))
					{
						location	= location.Remove(5, 11);
					}

					Uri aUri = new Uri(location);
					return aUri.LocalPath.Length > 0 ? aUri.LocalPath.ToLower() : String.Empty;
				}
				catch(Exception)
				{
					Trace.WriteLine("Error converting location = " + (location != null ? location : ""));
					return String.Empty;
				}
			}
			else
			{
				return String.Empty;
			}
		}

		/// <summary>
		/// Looks the playlist up by ID in the local library. Only when it is named Party Shuffle,
		/// scans from the end for track's database ID and returns that entry's play-order position.
		/// Defaults to 1 when the playlist, name or track does not match.
		/// </summary>
		public int GetCurrentPartyShuffleIndex(TrackEntry track)
		{
			int currentTrackInPartyShuffle = 1;
			IITPlaylist pList	= (IITPlaylist)GetPlaylistByID(track.PlaylistID);
			if(pList != null)
			{
				if(pList.Name == iTunesInterface.PARTY_SHUFFLE)
				{
					for(int i = pList.Tracks.Count; i >= 1; i--)
					{
						if(pList.Tracks[i].TrackDatabaseID == track.TrackID)
						{
							currentTrackInPartyShuffle = pList.Tracks[i].PlayOrderIndex;
							break;
						}
					}
				}
			}
			Trace.WriteLine("New party shuffle current play order index = " + currentTrackInPartyShuffle);
			return currentTrackInPartyShuffle;
		}

		/// <summary>
		/// Waits for a loading playlist, then clears both expected tracks so the play handler does
		/// not pause the first track as one of them. It restores any saved volume and plays the
		/// first track. Disabled COM calls or a null playlist raise a message about a possible open
		/// dialog instead.
		/// </summary>
		public void PlayFirstTrack(object playlist, int totalTracks)
		{
			if(m_comCallsEnabled && playlist != null)
			{
				try
				{
					// this is important for reliability and may break if I don't wait while the
					// playlist is loaded. A file that fails to load never arrives, so the wait
					// ends once a second passes with no new track.
					int loadedTracks = -1;
					// Example: totalTracks 10 with counts 0, 4, 4 seen a second apart. 0 exceeds
					// -1, and 4 exceeds 0, but then 4 equals the last count, so the wait ends
					// short of 10.
					while(((IITPlaylist)playlist).Tracks.Count < totalTracks && ((IITPlaylist)playlist).Tracks.Count > loadedTracks)
					{
						loadedTracks = ((IITPlaylist)playlist).Tracks.Count;
						Thread.Sleep(1000);
					}
					if(totalTracks > 0)
					{
						foreach(iTunesLib.IITTrack track in ((iTunesLib.IITPlaylist)playlist).Tracks)
						{
							int playOrderIndex = track.PlayOrderIndex;
						}
					}
					if(m_volume > -1)
					{
						m_iTunes.SoundVolume = m_volume;
						m_volume = -1;
					}
					try
					{
						m_nextExpectedTrack = null;
						m_nextExpectedLibraryTrackToIgnore = null;
						((iTunesLib.IITPlaylist)playlist).PlayFirstTrack();
					}
					catch
					{
						Trace.WriteLine("Can't play the first track of playlist", "PlayFirstTrack");
						if(OnMessageBoxOK != null)
						{
							OnMessageBoxOK("Cynolor DJ cannot play the first track of the playlist in iTunes.", System.Windows.Forms.MessageBoxIcon.Warning);
						}
					}
				}
				catch
				{
					Trace.WriteLine("Can't play the first track of playlist", "PlayFirstTrack");
					if(OnMessageBoxOK != null)
					{
						OnMessageBoxOK("Cynolor DJ cannot play the first track of the playlist in iTunes.", System.Windows.Forms.MessageBoxIcon.Warning);
					}
				}
			}
			else if(OnMessageBoxOK != null)
			{
				OnMessageBoxOK("Cynolor DJ cannot play the song in iTunes.\r\n\r\nThis may be because a dialog box is open in iTunes. Please close the dialog box and try again.", System.Windows.Forms.MessageBoxIcon.Warning);
			}
		}

		/// <summary>
		/// Adds the file only when it exists on disk and otherwise warns the host. There is no
		/// COM-enabled check or mutex, and any error is shown as a warning.
		/// </summary>
		public void AddTrackToPlaylist(TrackEntry track, object playlist)
		{
			try
			{
				if(File.Exists(track.Location))
				{
					((IITUserPlaylist)playlist).AddFile(track.Location);
				}
				else
				{
					if(OnMessageBoxOK != null)
					{
						OnMessageBoxOK("The song located at " + track.Location + " cannot be found there now.\r\n\r\nThis song cannot be added to the playlist.\r\n\r\nYou may need to delete and add the song back in to iTunes.", System.Windows.Forms.MessageBoxIcon.Warning);
					}
				}
			}
			catch(Exception ex)
			{
				Trace.WriteLine("Error: " + ex.Message + " StackTrack: " + ex.StackTrace);
				if(OnMessageBoxOK != null)
				{
					OnMessageBoxOK("The song cannot be added to the playlist.\r\n\r\nError details: " + ex.Message, System.Windows.Forms.MessageBoxIcon.Warning);
				}
			}
		}

		public void ChangeStatusMessage(string message)
		{
			if(OnStatusMessage != null)
			{
				OnStatusMessage(message);
			}
		}

		public void BuyTrack(string buyURL)
		{
			if(m_comCallsEnabled)
			{
				try
				{
					iTunesMutex.WaitOne();
					// Opens the given address in iTunes while holding the mutex.
					m_iTunes.OpenURL(buyURL);
				}	
				catch (Exception ex)
				{
					Trace.WriteLine("Error: " + ex.Message + " StackTrace: " + ex.StackTrace);
				}
				finally
				{
					iTunesMutex.ReleaseMutex();
				}
			}
		}

		public void LoadLibrary(xmlMediaPlayerLibrary trackLibrary)
		{
			
		}

		/// <summary>
		/// Handles a stop notification for iTrack. When stops are not being ignored, podcast stops
		/// return at once; other tracks are converted and reported as OnTrackPassiveFinish when the
		/// tick marked them close to the end, or else as OnPlayerStop with keepPlaying. An ignored
		/// stop clears IgnoreStop, so one stop is swallowed per setting, and writes back any saved
		/// volume. Every path except the podcast return then resets m_closeToEnd and disarms both
		/// timers.
		/// </summary>
		private void iTunes_OnPlayerStopEvent(object iTrack)
		{
			bool keepPlaying = false;
			Trace.WriteLine("track stopped playing: " + ((IITTrack)iTrack).Name);
			if(!this.IgnoreStop)
			{
				m_forceStopEvent = false;
				TrackEntry track = null;
				try
				{
					// Returning here also skips the reset at the end, leaving m_closeToEnd and the
					// timers as they were.
					if(((IITTrack)iTrack).Genre != null && ((IITTrack)iTrack).Genre.ToUpper().Equals(iTunesInterface.GENRE_PODCASTS) 
					||	((IITTrack)iTrack).Kind == ITTrackKind.ITTrackKindURL && ((IITURLTrack)iTrack).Podcast)
					{
						return;
					}
					IITTrack itTrack = (IITTrack)iTrack;

					track = new TrackEntry((int)itTrack.TrackDatabaseID,
										   itTrack.trackID,
										   itTrack.Name,
										   itTrack.Artist,
										   itTrack.Album,
										   itTrack.PlayedDate,
										   itTrack.DateAdded,
										   itTrack.Rating,
										   itTrack.Size,
										   itTrack.TrackNumber,
										   itTrack.Duration,
										   iTunesConversion.totalSeconds(itTrack.Time),
										   (itTrack.Kind == ITTrackKind.ITTrackKindURL ? 
										   ((IITURLTrack)itTrack).URL : ""),
											(itTrack.Kind == ITTrackKind.ITTrackKindFile ? 
											((IITFileOrCDTrack)itTrack).Location : ""),
											itTrack.Enabled);
					track.PlayOrderIndex = (int)itTrack.PlayOrderIndex;
					
					if(m_comCallsEnabled)
					{
						try
						{
							iTunesMutex.WaitOne();
							bool previousEnabled;
							ITPlayButtonState playButtonState;
							bool nextEnabled;
							m_iTunes.GetPlayerButtonsState(out previousEnabled, out playButtonState, out nextEnabled);

							// keepPlaying is true only when the play button state reads as
							// play-enabled; it is passed unchanged to OnPlayerStop.
							if(playButtonState == ITPlayButtonState.ITPlayButtonStatePlayEnabled)
							{
								keepPlaying = true;
							}
						}
						catch(Exception ex)
						{
							Trace.WriteLine("Error: " + ex.Message + " StackTrace: " + ex.StackTrace);
						}
						finally
						{
							iTunesMutex.ReleaseMutex();
						}
					}

					// m_closeToEnd will be false when the currently	
					// playing track is stopped prematurely		
					if(m_closeToEnd && OnTrackPassiveFinish != null)
					{
						m_closeToEnd = false;
						Trace.WriteLine("Raising OnTrackPassiveFinish event", "iTunes_OnPlayerStopEvent");
						OnTrackPassiveFinish(track);
					}
					// We raise the OnPlayerStop event, if the close to end
					// timeout (which catches a lot of bad calls to the OnPlayerStop
					// event) is not true.
					else if(OnPlayerStop != null) 
					{
						Trace.WriteLine("Raising OnPlayerStop event", "iTunes_OnPlayerStopEvent");
						OnPlayerStop(track, keepPlaying);
					}
				}
				catch(Exception ex)
				{
					Trace.WriteLine("Error in iTunes_OnPlayerStopEvent:\n" + ex.Message);
					// If conversion failed, a placeholder named "(unknown)" is reported instead,
					// with the same choice between passive finish and stop.
					if(track == null)
					{
						track = new TrackEntry();
						track.Name = "(unknown)";
					}
					if(m_closeToEnd && OnTrackPassiveFinish != null)
					{
						Trace.WriteLine("Raising OnTrackPassiveFinish event from catch{}", "iTunes_OnPlayerStopEvent");
						OnTrackPassiveFinish(track);
					}
					else if(OnPlayerStop != null)
					{
						Trace.WriteLine("Raising OnPlayerStop event from catch{}", "iTunes_OnPlayerStopEvent");
						OnPlayerStop(track, keepPlaying);
					}
				}
			}
			else
			{
				IgnoreStop = false;
				Trace.WriteLine("track stop ignored");
				// Just in case we are in the other buggy scenario (when manually prematurely stopping an
				// iTunes track), that we were changing the sound volume to 0.
				if(m_volume > -1)
				{
					m_iTunes.SoundVolume = m_volume;
					m_volume = -1;
				}
			}

			m_closeToEnd = false;

			// Polling restarts only with the next handled play event.
			tmrPassiveFinish.Change(Timeout.Infinite, Timeout.Infinite);
			tmrIgnoreStop.Change(Timeout.Infinite, Timeout.Infinite);
		}

		private void iTunes_OnAboutToPromptUserToQuitEvent()
		{
			if(OnPlayerQuitting != null)
			{
				OnPlayerQuitting();
			}
		}

		private void m_iTunesApp_OnCOMCallsDisabledEvent(ITCOMDisabledReason reason)
		{
			// These two handlers are the only writers of m_comCallsEnabled.
			m_comCallsEnabled = false;
		}

		private void m_iTunesApp_OnCOMCallsEnabledEvent()
		{
			m_comCallsEnabled = true;
		}

		/// <summary>
		/// Maps the search type onto the iTunes search field, keeping All for any unlisted value.
		/// Then searches the first library-kind playlist of the source with that sourceID. Returns
		/// null when the source or such a playlist is missing, or a call fails. It does not check
		/// m_comCallsEnabled.
		/// </summary>
		public iTunesLib.IITTrackCollection PlayTrackSearch(int sourceID, string searchText, SearchFieldType searchType)
		{
			iTunesLib.IITSource source = null;
			iTunesLib.IITTrackCollection tracks = null;
			ITPlaylistSearchField field = ITPlaylistSearchField.ITPlaylistSearchFieldAll;
			switch(searchType)
			{
				case SearchFieldType.Album:
					field = ITPlaylistSearchField.ITPlaylistSearchFieldAlbums;
					break;
				case SearchFieldType.All:
					field = ITPlaylistSearchField.ITPlaylistSearchFieldAll;
					break;
				case SearchFieldType.Artist:
					field = ITPlaylistSearchField.ITPlaylistSearchFieldArtists;
					break;
				case SearchFieldType.Composer:
					field = ITPlaylistSearchField.ITPlaylistSearchFieldComposers;
					break;
				case SearchFieldType.Song:
					field = ITPlaylistSearchField.ITPlaylistSearchFieldSongNames;
					break;
				case SearchFieldType.Visible:
					field = ITPlaylistSearchField.ITPlaylistSearchFieldVisible;
					break;
			}
			try
			{
				iTunesMutex.WaitOne();
				foreach(iTunesLib.IITSource src in m_iTunes.Sources)
				{
					if(sourceID == (int)src.sourceID)
					{
						source = src;
						break;
					}
				}
				if(source != null)
				{
					foreach(iTunesLib.IITPlaylist p in source.Playlists)
					{
						if(p.Kind == ITPlaylistKind.ITPlaylistKindLibrary)
						{
							tracks = p.Search(searchText, field);
							break;
						}
					}
				}
			}
			catch(Exception ex)
			{
				Trace.WriteLine("Error: " + ex.Message + " StackTrace: " + ex.StackTrace);
			}
			finally
			{
				iTunesMutex.ReleaseMutex();
			}
			return tracks;
		}

		/// <summary>
		/// Searches the local library playlist and converts each hit; a hit that fails to convert
		/// is traced and skipped, so the result may be partial. A null Time becomes "00:00", which
		/// the single-colon rule turns into "0:00:00", 0 s. Disabled COM calls or an outer failure
		/// show a warning and return the collection as it stands.
		/// </summary>
		public TrackCollection TrackSearch(string searchText, SearchFieldType searchType)
		{
			TrackCollection tracks = new TrackCollection();
			try
			{
				if(m_comCallsEnabled)
				{
					ITPlaylistSearchField field = ITPlaylistSearchField.ITPlaylistSearchFieldAll;
					switch(searchType)
					{
						case SearchFieldType.Album:
							field = ITPlaylistSearchField.ITPlaylistSearchFieldAlbums;
							break;
						case SearchFieldType.All:
							field = ITPlaylistSearchField.ITPlaylistSearchFieldAll;
							break;
						case SearchFieldType.Artist:
							field = ITPlaylistSearchField.ITPlaylistSearchFieldArtists;
							break;
						case SearchFieldType.Composer:
							field = ITPlaylistSearchField.ITPlaylistSearchFieldComposers;
							break;
						case SearchFieldType.Song:
							field = ITPlaylistSearchField.ITPlaylistSearchFieldSongNames;
							break;
						case SearchFieldType.Visible:
							field = ITPlaylistSearchField.ITPlaylistSearchFieldVisible;
							break;
					}
					iTunesLib.IITLibraryPlaylist lib = m_iTunes.LibraryPlaylist;
					iTunesLib.IITTrackCollection itTracks = lib.Search(searchText, field);
					if(itTracks != null)
					{
						try
						{
							foreach(IITTrack itTrack in itTracks)
							{
								try 
								{
									string trackTime;
									if(itTrack.Time == null)
									{
										trackTime = "00:00";
									}
									else
									{
										trackTime = itTrack.Time;
									}
									if(trackTime.IndexOf(":") == trackTime.LastIndexOf(":"))
									{
										trackTime = "0:" + trackTime;
									}
									TrackEntry track = new TrackEntry((int)itTrack.TrackDatabaseID,
										itTrack.trackID,
										itTrack.Name,
										itTrack.Artist,
										itTrack.Album,
										itTrack.PlayedDate,
										itTrack.DateAdded,
										itTrack.Rating,
										itTrack.Size,
										itTrack.TrackNumber,
										itTrack.Duration,
										(int)TimeSpan.Parse(trackTime).TotalSeconds,
										(itTrack.Kind == ITTrackKind.ITTrackKindURL ? ((IITURLTrack)itTrack).URL : ""),
										(itTrack.Kind == ITTrackKind.ITTrackKindFile ? ((IITFileOrCDTrack)itTrack).Location : ""),
										itTrack.Enabled);
									track.PlayOrderIndex = itTrack.PlayOrderIndex;
									track.sourceID = (int)itTrack.sourceID;
									track.PlaylistID = (int)itTrack.playlistID;
									if(itTrack.Kind == ITTrackKind.ITTrackKindURL)
									{
										track.IsPodcast = ((IITURLTrack)itTrack).Podcast;
									}
									else
									{
										track.IsPodcast = false;
									}
									tracks.Add(track);
								}
								catch(Exception ex)
								{
									Trace.WriteLine("Error: " + ex.Message + " StackTrace: " + ex.StackTrace, "TrackSearch");
								}
							}
						}
						catch(Exception ex)
						{
							Trace.WriteLine("Error: " + ex.Message + " StackTrace: " + ex.StackTrace, "TrackSearch");
						}
					}
				}
				else if(OnMessageBoxOK != null)
				{
					OnMessageBoxOK("Cynolor DJ cannot get search results from iTunes right now.\r\n\r\nThere may be a dialog box open in iTunes. If so, please close the dialog box and try the search again.", System.Windows.Forms.MessageBoxIcon.Warning);
				}
			}
			catch
			{	
				if(OnMessageBoxOK != null)
				{
					OnMessageBoxOK("Cynolor DJ cannot get search results from iTunes right now.\r\n\r\nThere may be a problem with iTunes. If so, please stop iTunes and restart Cynolor DJ.", System.Windows.Forms.MessageBoxIcon.Warning);
				}
			}
			return tracks;
		}
		
		private void xmlFileWatcher_Changed(object sender, FileSystemEventArgs e)
		{
			Trace.WriteLine("Media Player XML file changed", "xmlFileWatcher_Changed");
			if(OnXmlFileChanged != null)
			{
				OnXmlFileChanged();
			}
		}

		/// <summary>
		/// Track count of the first playlist in the matching shared source that is library-kind, or
		/// a user playlist named Music (&amp;&amp; binds tighter than ||). Returns 0 when the
		/// source or such a playlist is not found; there is no COM-enabled check or mutex.
		/// </summary>
		public int SharedLibTrackCount(int sourceID)
		{
			foreach(iTunesLib.IITSource s in m_iTunes.Sources)
			{
				if(s.Kind == iTunesLib.ITSourceKind.ITSourceKindSharedLibrary)
				{
					if(sourceID == (int)s.sourceID)
					{
						foreach(iTunesLib.IITPlaylist p in s.Playlists)
						{
							if(p.Kind == iTunesLib.ITPlaylistKind.ITPlaylistKindLibrary 
							   || p.Kind == iTunesLib.ITPlaylistKind.ITPlaylistKindUser 
							   && p.Name == "Music")
							{
								return p.Tracks.Count;
							}
						}
					}
				}
			}
			return 0;
		}

		/// <summary>
		/// Always returns -1.
		/// </summary>
		public int GetPlayOrderIndex(string currPlaylistName, string persistentID)
		{
			return -1;
		}
		#endregion
		#endregion
	}
}
