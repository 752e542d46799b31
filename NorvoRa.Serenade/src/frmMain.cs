namespace NorvoRa.Serenade
{
	using System;
	using System.Drawing;
	using System.IO;
	using System.Net;
	using System.Threading;
	using System.Windows.Forms;

	using AxShockwaveFlashObjects;
	using NorvoRa.SerenadeControl;
	using NorvoRa.SerenadeLibrary;

	/// <summary>
	/// The program's start: a hidden form that starts the controller, the player and the main
	/// window, runs the first-run and account flow, plays clips, downloads free songs and shows
	/// the program's messages, and on exit saves and closes it all.
	/// </summary>
	public class frmMain : System.Windows.Forms.Form
	{
		public enum ClipOwner { None, PublishedPlaylist, TrackDetails }

		/// <summary>
		/// Days a guest may try the program before registering.
		/// </summary>
		public const int TRIAL_DAYS = 7;
		public const string FREE_SONG_PLAYLIST = "Free Songs From Cynolor";

		public NorvoRa.SerenadeControl.SerenadeControl playerControl;
		public frmAccount settingsDlg;
		public frmOptions optionsDlg;
		public frmSerenade serenadeDlg;
		public AppStats appStats;
		public AxShockwaveFlash flashPlayer;
		public Version m_version;
		public Thread m_freeSongDLThread;
		public bool ForceStopEvents = false;
		public TrackEntry sendPlayEventTrack;
		public System.Threading.Timer tmrSendPlayEvent;

		private ClipOwner m_clipOwner = ClipOwner.None;
		private string m_publishedPlaylistID;
		private TrackEntry m_downloadTrack;
		private bool m_exiting = false;
		private bool m_loggedOn, m_libraryReady;

		[STAThread]
		static void Main(string[] args)
		{
			// A playlist link opens the program with the published playlist's ID.
			Application.Run(new frmMain(args.Length > 0 ? args[0] : null));
		}

		public frmMain(string publishedPlaylistID)
		{
			m_publishedPlaylistID = publishedPlaylistID;
			this.Text = "Cynolor DJ";
			this.FormBorderStyle = FormBorderStyle.None;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.Manual;
			this.Location = new Point(-2000, -2000);
			this.Size = new Size(1, 1);
			this.Shown += new EventHandler(frmMain_Shown);
		}

		#region Start and exit

		private void frmMain_Shown(object sender, EventArgs e)
		{
			this.Hide();
			m_version = this.GetType().Assembly.GetName().Version;
			string previousVersion = null;
			playerControl = new NorvoRa.SerenadeControl.SerenadeControl();
			playerControl.LoadOptions(m_version.ToString(), ref previousVersion);
			appStats = new AppStats();
			appStats.StartTime = DateTime.Now;
			tmrSendPlayEvent = new System.Threading.Timer(new TimerCallback(tmrSendPlayEvent_Tick), null, Timeout.Infinite, Timeout.Infinite);
			flashPlayer = new AxShockwaveFlash();
			this.Controls.Add(flashPlayer);

			serenadeDlg = new frmSerenade(this);
			serenadeDlg.Show();

			playerControl.OnMessageBoxOK += new NorvoRa.SerenadeControl.messageBoxOKHandler(player_OnMessageBoxOK);
			playerControl.OnModelessBoxOK += new NorvoRa.SerenadeControl.messageBoxOKHandler(player_OnMessageBoxOK);
			playerControl.OnTrackFinishedPlaying += new playerPassiveFinishEventHandler(player_OnTrackFinishedPlaying);
			playerControl.OnSendError += new playerSendErrorHandler(player_OnSendError);
			playerControl.OnLogonFailure += new playerEventHandler(player_OnLogonFailure);
			playerControl.OnLibraryReady += new playerEventHandler(player_OnLibraryReady);
			// iTunes's changes to its library go to the controller's queue, which follows them
			playerControl.OnPlayerDatabaseChanged += new playerDatabaseEventHandler(playerControl.queueDatabaseChanges);
			Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);

			playerControl.StartThreads();
			if (!playerControl.StartUpPlayer(serenadeDlg))
			{
				ApplicationMessageBoxOK("Cynolor DJ cannot connect to iTunes.\r\n\r\nPlease start iTunes and then Cynolor DJ again.");
				ExitApplication();
				return;
			}
			playerControl.Initialize(true);

			if (!firstRunAndAccount())
			{
				ExitApplication();
				return;
			}
			playerControl.SirenLogin(m_version.ToString());
			m_loggedOn = true;
			playPublishedPlaylist();
		}

		/// <summary>
		/// The published playlist the program was opened with plays once the user has logged on
		/// and the library's songs have their IDs, so that the user's own songs play from iTunes.
		/// </summary>
		private void playPublishedPlaylist()
		{
			if (m_publishedPlaylistID != null && m_loggedOn && m_libraryReady)
			{
				serenadeDlg.GetPublishedPlaylist(m_publishedPlaylistID);
				m_publishedPlaylistID = null;
			}
		}

		/// <summary>
		/// The first run offers registering or a guest trial of TRIAL_DAYS; once the trial is over a
		/// guest must register to go on. Returns false when the user leaves without an account
		/// the program may use.
		/// </summary>
		private bool firstRunAndAccount()
		{
			Options options = playerControl.UserOptions;
			bool registered = options.Username.Length > 0 && options.PasswordDeCode.Length > 0;
			if (registered)
			{
				options.NeverRemind = true;
			}
			else if (options.FirstTimeInvoked || options.Username.Length == 0)
			{
				frmFirstTime welcome = new frmFirstTime(this, false, false);
				welcome.StartPosition = FormStartPosition.CenterScreen;
				welcome.ShowDialog();
				if (welcome.doGuestAccount)
				{
					// A guest account is a username with no password.
					string guest = Guid.NewGuid().ToString();
					if (playerControl.SirenCreateUser(guest, string.Empty, options.Country, options.ZipCode, options.BirthDate, ' ') != 0)
					{
						return false;
					}
					options.Username = guest;
					options.PasswordDeCode = string.Empty;
					options.FirstUse = DateTime.Now;
					options.UpgradeReminder = DateTime.Now.AddDays(TRIAL_DAYS);
				}
				else if (welcome.doRegister && register(false))
				{
					options.NeverRemind = true;
				}
				else if (!(welcome.doLogon && settingsDlg != null && !settingsDlg.doAgain && options.PasswordDeCode.Length > 0))
				{
					return false;
				}
			}
			else if (!options.NeverRemind && DateTime.Now >= options.UpgradeReminder)
			{
				// The trial is over: register, or leave.
				frmFirstTime reminder = new frmFirstTime(this, true, false);
				reminder.StartPosition = FormStartPosition.CenterScreen;
				reminder.ShowDialog();
				if (reminder.doRegister && register(true))
				{
					options.NeverRemind = true;
				}
				else if (!(reminder.doLogon && settingsDlg != null && !settingsDlg.doAgain && options.PasswordDeCode.Length > 0))
				{
					return false;
				}
			}
			options.FirstTimeInvoked = false;
			playerControl.SaveOptions(new Point(-1, -1), -1, -1, -1);
			return true;
		}

		// The registration dialog: a new account, or the guest's turned into a registered one
		public bool register(bool guestMustRegister)
		{
			frmAccount account = new frmAccount(this, playerControl.UserOptions);
			account.SetProperties(false, false, false, guestMustRegister, !guestMustRegister);
			account.StartPosition = FormStartPosition.CenterScreen;
			account.ShowDialog();
			if (account.doLogon)
			{
				// "Already Registered?": the logon instead
				showLogon();
				return playerControl.UserOptions.PasswordDeCode.Length > 0 && !settingsDlg.doAgain;
			}
			return playerControl.UserOptions.PasswordDeCode.Length > 0 && !account.doAgain;
		}

		/// <summary>
		/// Saves the settings and the library, sends the playlists, ratings, genre print and usage
		/// stats while logged in, stops the workers and lets go of the player.
		/// </summary>
		public void ExitApplication()
		{
			if (m_exiting)
				return;
			m_exiting = true;
			Application.ThreadException -= new ThreadExceptionEventHandler(Application_ThreadException);
			try
			{
				StopClipPlaying();
				if (serenadeDlg != null)
				{
					playerControl.SaveOptions(serenadeDlg.Location, serenadeDlg.LeftWingCount, serenadeDlg.RightWingCount, serenadeDlg.FlavorizerValue);
				}
				if (playerControl.IsLoggedIn)
				{
					// the user's playlists and ratings, the style of the identified songs, the stats
					playerControl.uploadPlaylists();
					playerControl.uploadRatings();
					// (the recommender passes over the IDs it doesn't know, those of unidentified songs)
					short[] subGenreIDs;
					float[] weights;
					playerControl.MakeGenrePrint(NorvoRa.SerenadeControl.Convert.ToTrackIds(playerControl.TrackLibrary.Tracks), out subGenreIDs, out weights);
					playerControl.uploadGenrePrints(subGenreIDs, weights);
					appStats.EndTime = DateTime.Now;
					appStats.ElapsedTime = (int)(appStats.EndTime - appStats.StartTime).TotalSeconds;
					appStats.OSVersion = Environment.OSVersion.ToString();
					appStats.SFDJVersion = m_version.ToString();
					playerControl.uploadAppStats(appStats);
				}
				playerControl.ThreadSaveLibrary();
				playerControl.StopThreads();
				playerControl.Quit(true);
			}
			catch (Exception)
			{
			}
			// The loop of this thread only: iTunes (its stand-in runs in this process) stays up.
			Application.ExitThread();
		}

		#endregion

		#region Player and controller events

		/// <summary>
		/// The player finished the song: the playstream moves on.
		/// </summary>
		public void player_OnTrackFinishedPlaying(TrackEntry track)
		{
			if (serenadeDlg != null)
				serenadeDlg.CallThread_NextTrackPlaying(0, true, true, false);
		}

		public void player_OnLibraryReady()
		{
			player_OnLibraryReady(0);
		}

		/// <summary>
		/// 2: the quick scan of the library starts; 1: the slow scan starts; 0: it is ready.
		/// </summary>
		public void player_OnLibraryReady(int scan)
		{
			if (serenadeDlg != null)
				serenadeDlg.SetScanStatus(scan);
			if (scan != 2)
			{
				m_libraryReady = true;
				BeginInvoke(new MethodInvoker(playPublishedPlaylist));
			}
		}

		private void player_OnMessageBoxOK(string message, MessageBoxIcon icon)
		{
			if (message == "ExitApplication")
			{
				this.BeginInvoke(new MethodInvoker(ExitApplication));
				return;
			}
			ApplicationMessageBoxOK(message, MessageBoxButtons.OK, icon, false, false);
		}

		private void player_OnLogonFailure()
		{
			this.BeginInvoke(new MethodInvoker(showLogon));
		}

		private void showLogon()
		{
			if (settingsDlg == null || settingsDlg.IsDisposed)
				settingsDlg = new frmAccount(this, playerControl.UserOptions);
			else if (settingsDlg.Visible)
				return;		// the logon is open already, and refused what was typed there
			settingsDlg.SetProperties(true, false, false, false, false);
			settingsDlg.StartPosition = FormStartPosition.CenterScreen;
			settingsDlg.ShowDialog();
		}

		private void player_OnSendError(Exception ex)
		{
			this.BeginInvoke(new ThreadExceptionEventHandler(Application_ThreadException), new object[] { this, new ThreadExceptionEventArgs(ex) });
		}

		/// <summary>
		/// The crash report: sent to the web service when the user agrees.
		/// </summary>
		private void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
		{
			frmSendException report = new frmSendException(this, e.Exception.Message);
			report.StartPosition = FormStartPosition.CenterScreen;
			report.ShowDialog();
			if (report.SendReport)
			{
				playerControl.uploadAppException(m_version.ToString(), Environment.OSVersion.ToString(), Environment.Version.ToString(), e.Exception.Message, e.Exception.StackTrace);
			}
		}

		// A play the program started itself, reported as the player reports a play
		private void tmrSendPlayEvent_Tick(object state)
		{
			TrackCollection tracks = new TrackCollection();
			tracks.Add(sendPlayEventTrack, false);
			serenadeDlg.playerControl_OnPlayerPlay(tracks);
		}

		#endregion

		#region Messages, pages and display

		public void ApplicationMessageBoxOK(string message)
		{
			ApplicationMessageBoxOK(message, MessageBoxButtons.OK, MessageBoxIcon.Information, true, false);
		}

		public void ApplicationMessageBoxOK(string message, bool showLink)
		{
			ApplicationMessageBoxOK(message, MessageBoxButtons.OK, MessageBoxIcon.Information, true, showLink);
		}

		/// <summary>
		/// Shows the program's message window, modal or not; showLink adds the link to the web
		/// site.
		/// </summary>
		public void ApplicationMessageBoxOK(string message, MessageBoxButtons buttons, MessageBoxIcon icon, bool modal, bool showLink)
		{
			if (this.InvokeRequired)
			{
				this.Invoke(new ShowMessage(ApplicationMessageBoxOK), new object[] { message, buttons, icon, modal, showLink });
				return;
			}
			frmMessage box = new frmMessage(this);
			box.lblMessage.Text = message;
			box.linkLabel1.Visible = showLink;
			box.StartPosition = FormStartPosition.CenterScreen;
			if (modal)
				box.ShowDialog();
			else
				box.Show();
		}

		private delegate void ShowMessage(string message, MessageBoxButtons buttons, MessageBoxIcon icon, bool modal, bool showLink);

		/// <summary>
		/// Opens the page in the desktop's browser.
		/// </summary>
		public void openURLResource(string url, bool accountPage)
		{
			try
			{
				System.Diagnostics.Process.Start(Environment.OSVersion.Platform == PlatformID.Unix ? "xdg-open" : url, Environment.OSVersion.Platform == PlatformID.Unix ? "\"" + url + "\"" : null);
			}
			catch (Exception)
			{
				ApplicationMessageBoxOK("Cynolor DJ could not open a web browser for:\r\n\r\n" + url);
			}
		}

		/// <summary>
		/// The display's scale against 96 dpi: 1 at 96 dpi, 1.25 at 120.
		/// </summary>
		public void getDPI(ref float widthRatio, ref float heightRatio)
		{
			using (Graphics g = this.CreateGraphics())
			{
				widthRatio = g.DpiX / 96f;
				heightRatio = g.DpiY / 96f;
			}
		}

		#endregion

		#region Clips

		public string flashPlayerURL
		{
			get { return flashPlayer == null ? string.Empty : flashPlayer.Movie; }
			set
			{
				// An empty URL clears the indicator image from the flash player.
				if (flashPlayer != null && !IsClipPlaying())
					flashPlayer.Movie = value;
			}
		}

		public ClipOwner PlayingClipOwner
		{
			get { return m_clipOwner; }
		}

		public bool playClip(string clipURL, ClipOwner owner, int sirenID, TrackEntry track)
		{
			if (flashPlayer == null || clipURL == null || clipURL.Length == 0)
				return false;
			if (playerControl.IsPlayerPlaying)
			{
				playerControl.IgnoreStop = true;
				playerControl.PausePlayer();
			}
			flashPlayer.Movie = clipURL;
			flashPlayer.Play();
			m_clipOwner = owner;
			return true;
		}

		public void PauseClip()
		{
			if (flashPlayer != null && flashPlayer.Playing)
				flashPlayer.StopPlay();
		}

		public void ResumeClip(ClipOwner owner)
		{
			if (IsClipPaused())
			{
				m_clipOwner = owner;
				flashPlayer.Play();
			}
		}

		public void StopClipPlaying()
		{
			if (flashPlayer != null)
			{
				flashPlayer.StopPlay();
				flashPlayer.Movie = string.Empty;
			}
			m_clipOwner = ClipOwner.None;
		}

		public bool IsClipPlaying()
		{
			return flashPlayer != null && flashPlayer.Playing;
		}

		public bool IsClipPaused()
		{
			return flashPlayer != null && !flashPlayer.Playing && flashPlayer.Movie.Length > 0 && m_clipOwner != ClipOwner.None;
		}

		#endregion

		#region Free songs

		/// <summary>
		/// Downloads a free song into the download folder and adds it to iTunes. The first
		/// download asks whether free songs should be downloaded on their own from now on. Returns
		/// whether a download started.
		/// </summary>
		public bool startFreeSongDownload(TrackEntry track, bool userAsked)
		{
			Options options = playerControl.UserOptions;
			if (m_freeSongDLThread != null || track.FreeSongURL == null || track.FreeSongURL.Length == 0)
				return false;
			if (options.FirstDownload)
			{
				options.FirstDownload = false;
				frmPrettyMessage ask = new frmPrettyMessage(this, "Yes", "No");
				ask.formTitle = "Free songs";
				ask.formMsg = "Cynolor DJ finds free songs that fit what you play.";
				ask.formQuestion = "Should Cynolor DJ download them for you from now on?";
				ask.StartPosition = FormStartPosition.CenterScreen;
				ask.ShowDialog();
				if (!options.DownloadSongs && !userAsked)
					return false;
			}
			m_downloadTrack = track;
			track.DownloadPercent = 1;
			m_freeSongDLThread = new Thread(new ThreadStart(downloadFreeSong));
			m_freeSongDLThread.Name = "FreeSongDownload";
			m_freeSongDLThread.IsBackground = true;
			m_freeSongDLThread.Start();
			return true;
		}

		/// <summary>
		/// Stops the download when its song is no longer in the playstream ahead.
		/// </summary>
		public void stopDownloadIfNotNeeded()
		{
			if (m_freeSongDLThread != null && m_downloadTrack != null && !serenadeDlg.IsAhead(m_downloadTrack))
			{
				m_freeSongDLThread.Abort();
				m_downloadTrack.DownloadPercent = 0;
				m_freeSongDLThread = null;
			}
		}

		private void downloadFreeSong()
		{
			TrackEntry track = m_downloadTrack;
			try
			{
				string folder = playerControl.UserOptions.DownloadFolder;
				Directory.CreateDirectory(folder);
				string file = Path.Combine(folder, (track.Artist + " - " + track.Name + ".mp3").Replace(Path.DirectorySeparatorChar, '_'));
				WebRequest request = WebRequest.Create(track.FreeSongURL);
				using (WebResponse response = request.GetResponse())
				using (Stream input = response.GetResponseStream())
				using (Stream output = File.Create(file))
				{
					long length = response.ContentLength;
					byte[] buffer = new byte[16384];
					long done = 0;
					for (int read; (read = input.Read(buffer, 0, buffer.Length)) > 0; )
					{
						output.Write(buffer, 0, read);
						done += read;
						if (length > 0)
							track.DownloadPercent = (int)Math.Max(1, Math.Min(99, done * 100 / length));
					}
				}
				playerControl.LoadTrack(FREE_SONG_PLAYLIST, file);
				track.DownloadPercent = 100;
				track.Location = file;
				appStats.DownloadedTrackIDs.Add(track.SirenID);
				serenadeDlg.deleteFreeSong(track.SirenID);
			}
			catch (ThreadAbortException)
			{
			}
			catch (Exception)
			{
				// failed: not started again on its own, only when the user asks
				track.DownloadPercent = -1;
			}
			finally
			{
				m_freeSongDLThread = null;
			}
			serenadeDlg.RefreshWings();
		}

		#endregion
	}
}
