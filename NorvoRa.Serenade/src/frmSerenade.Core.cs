/*
 * Runs the main window around the playstream, a list whose CenterIndex is the playing item, with
 * what played before on the left and places still to fill on the right. Player and controller
 * events come from other threads and are passed to the UI thread; playerControl_OnPlayerPlay
 * starts a new run around a song and asks for its playlist's next songs, and the replies to that
 * and to recommendation requests are kept in collections keyed by run and seed group.
 * DisplayPlaystreamTracks adds placeholders up to the right wing's look-ahead, swaps each for a
 * playlist song or a recommendation through fillPlace, and draws the result with showDisplay.
 * Changes to the list take m_lockingTrack, and the list's own lock around each insert or removal.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using NorvoRa.SerenadeControl;
using NorvoRa.SerenadeLibrary;

namespace NorvoRa.Serenade
{
    /// <summary>
    /// The main window's core: the playstream around the centre ball, its two wings of covers,
    /// the menus, and the player's and the controller's events that move it.
    /// </summary>
    public partial class frmSerenade : System.Windows.Forms.Form
    {
        /// <summary>
        /// The size of m_recIDsRecentlyUsed.
        /// </summary>
        public const int MAX_HISTORY_TRACKS = 50;
        /// <summary>
        /// The starting value of m_refGroupSize.
        /// </summary>
        private const int REF_GROUP_SIZE = 5;
        /// <summary>
        /// Each wing shows 1 to 5 covers; the constructor, ResizeWing and the Expand button all
        /// clamp to this.
        /// </summary>
        private const int MAX_WING_COVERS = 5;
        /// <summary>
        /// Vertical offset in pixels of both wings and both tabs inside the panel.
        /// </summary>
        private const int WING_TOP = 54;
        /// <summary>
        /// The margin left of the left wing and right of the right wing, where the tabs sit.
        /// </summary>
        private const int TAB_WIDTH = 9;

        public frmMain m_mainForm;
        public CenterBall centerBall;
        public WingControl leftWing;
        public WingControl rightWing;
        private WingTab leftTab;
        private WingTab rightTab;
        private Panel pnlSerenade;
        public ActionsContextMenu cmuActions;
        public TrackContextMenu cmuTrack;
        private IContainer components = null;

        /// <summary>
        /// The playstream itself; only the UI thread and code holding m_lockingTrack change it.
        /// </summary>
        private PlaystreamObjects m_playstreamCollection = new PlaystreamObjects();
        /// <summary>
        /// Recommendations per run: first found by the playlist run's ID, then by the seed group's
        /// ID, through recCollection.
        /// </summary>
        private TrackCollectionArray m_recTracksMine = new TrackCollectionArray();
        private TrackCollectionArray m_recTracksWorld = new TrackCollectionArray();
        private TrackCollectionArray m_recTracksFreeSongs = new TrackCollectionArray();
        /// <summary>
        /// Adverts per run and seed group, found the same way through advertCollection.
        /// </summary>
        private PlaystreamObjectsArray m_recAdverts = new PlaystreamObjectsArray();
        /// <summary>
        /// The identified songs of each playlist run, found by that run's ID.
        /// </summary>
        private TrackCollections m_playlistTracks = new TrackCollections();
        /// <summary>
        /// Used in place of the per-run collections while m_singleRefTrackIndex is set.
        /// </summary>
        private TrackCollection m_singleRecTracksMine = new TrackCollection();
        private TrackCollection m_singleRecTracksWorld = new TrackCollection();
        private TrackCollection m_singleRecTracksFreeSongs = new TrackCollection();
        /// <summary>
        /// Used in place of the per-run collections while m_forcedToFullFlavorizer is set.
        /// </summary>
        private TrackCollection m_forcedFullFlavorTracksMine = new TrackCollection();
        private TrackCollection m_forcedFullFlavorTracksWorld = new TrackCollection();
        private TrackCollection m_forcedFullFlavorTracksFreeSongs = new TrackCollection();
        private TrackCollection m_recsLocal = new TrackCollection();
        private PlaystreamObjects m_singleRecAdverts = new PlaystreamObjects();
        private PlaystreamObjects m_forcedFullFlavorAdverts = new PlaystreamObjects();
        /// <summary>
        /// Takes adverts from replies that carry no seed song.
        /// </summary>
        private PlaystreamObjects m_genericAdverts = new PlaystreamObjects();
        private string m_recsLocalCriteria = string.Empty;
        /// <summary>
        /// Recommendation IDs used recently, kept to MAX_HISTORY_TRACKS entries.
        /// </summary>
        private HistoryHashtable m_recIDsRecentlyUsed = new HistoryHashtable(MAX_HISTORY_TRACKS);

        /// <summary>
        /// -1 when no single seed is set; a flavour of 4 sets it to the centre's index.
        /// </summary>
        private int m_singleRefTrackIndex = -1;
        private int m_forcedFullFlavorRefTrackIndex = -1;
        private int m_refGroupSize = REF_GROUP_SIZE;
        private int m_ticketAdRatio;
        private int m_freeSongAdRatio;
        private int m_flavorizer;
        private int m_userPreviousFlavorizer;
        private int m_timesDisposed = 0;
        private int stepToDoInAnimation = 0;
        private bool m_forcedToFullFlavorizer = false;
        private bool m_fullFlavorizerRecsNeeded = false;
        public bool m_allowTrackDetails = true;
        public bool m_sliding = false;
        public bool m_flipping = false;
        private bool m_displayPlaystreamTracks = false;
        private bool m_multipleSlides = false;

        // Where the placeholders of the playing playlist's run stand
        private int m_playlistCollectionID = 0;
        /// <summary>
        /// These run counters are passed by reference to putInPlaceHolders, so each call goes on
        /// where the last stopped; a new play resets them.
        /// </summary>
        private int m_refTracksCollectionID = 0;
        private int m_refTracksCount = 0;
        private int m_playOrderIndex = 0;
        private int m_lastAdIndex = -1;
        // the kinds that determineAdvertInfo gives the three advert counters, and getBestRecTrack reads
        private TrackCollection.AdvertType[] m_adTypeAllowed = { TrackCollection.AdvertType.Ticket, TrackCollection.AdvertType.WebLink, TrackCollection.AdvertType.WebLinkForFreeSong };
        /// <summary>
        /// One entry per kind in m_adTypeAllowed, in the same order, each counting for that kind; a
        /// new play replaces both arrays.
        /// </summary>
        private int[] m_adCollID = new int[3];
        private int[] m_adCollCount = new int[3];

        /// <summary>
        /// Guards the playstream's content across the UI thread and the controller's callbacks.
        /// </summary>
        private object m_lockingTrack = new object();
        private Queue m_flipQueue = new Queue();
        private AutoResetEvent m_flipEvent = new AutoResetEvent(false);
        private Thread m_slideRightThread;
        private Thread m_slideLeftThread;
        private Thread m_flipThread;
        /// <summary>
        /// Ticks each second while a song or clip plays and moves the position slider.
        /// </summary>
        public System.Threading.Timer tmrTrackPosition;
        private System.Threading.Timer tmrSlideOutAnimation;
        private Bitmap bmRotatingCherryBase;
        private DateTime m_clipStarted;
        /// <summary>
        /// -1 while no playlist position is set.
        /// </summary>
        private int m_currPlayOrderIndex = -1;
        private int m_currPlaylistID = -1;
        private bool m_partyShuffleCheckForMorePlaylist = false;
        private Point m_tabMove;

        private frmTrackDetails m_trackDetailsForm;
        private frmSearch m_searchDlg;
        private frmPlaylist playlistDlg;
        private frmManagePubPlaylists managePlaylistsDlg;

        public frmSerenade(frmMain mainForm)
        {
            InitializeComponent();
            m_mainForm = mainForm;
            // Read once here; later changes go through the controls and SaveOptions.
            Options options = mainForm.playerControl.UserOptions;
            m_flavorizer = options.Flavorizer;
            m_ticketAdRatio = options.TicketRatio;
            m_freeSongAdRatio = options.FreeSongRatio;
            bmRotatingCherryBase = new Bitmap(80, 80);

            float widthRatio = 1, heightRatio = 1;
            mainForm.getDPI(ref widthRatio, ref heightRatio);
            pnlSerenade = new Panel();
            pnlSerenade.BackColor = Color.Lime;
            pnlSerenade.Location = new Point(0, 0);
            this.Controls.Add(pnlSerenade);

            centerBall = new CenterBall(1, 1);
            centerBall.SetPlayerControl(mainForm.playerControl);
            centerBall.SetFlavorizer(m_flavorizer);
            centerBall.OnPlayClick += new transPicBoxEventHandler(centerBall_OnPlayClick);
            centerBall.OnNextClick += new transPicBoxEventHandler(centerBall_OnNextClick);
            centerBall.OnPreviousClick += new transPicBoxEventHandler(centerBall_OnPreviousClick);
            centerBall.OnActionsClick += new transPicBoxEventHandler(centerBall_OnActionsClick);
            centerBall.OnExpandClick += new transPicBoxEventHandler(centerBall_OnExpandClick);
            centerBall.OnCloseClick += new transPicBoxEventHandler(centerBall_OnCloseClick);
            centerBall.OnMinimizeClick += new transPicBoxEventHandler(centerBall_OnMinimizeClick);
            centerBall.OnMouseEvent += new transPicBoxMouseHandler(centerBall_OnMouseEvent);
            centerBall.OnMouseDoneMoving += new transPicBoxEventHandler(centerBall_OnMouseDoneMoving);
            centerBall.OnUserChangedPosition += new centerPositionEventHandler(centerBall_OnUserChangedPosition);
            centerBall.OnFlavorizerClick += new transAlbumCoverEventHandler(centerBall_OnFlavorizerClick);
            centerBall.OnAlbumCoverClick += new transAlbumCoverEventHandler(centerBall_OnAlbumCoverClick);
            centerBall.OnAlbumCoverRightClick += new transAlbumCoverEventHandler(centerBall_OnAlbumCoverRightClick);
            centerBall.OnPlaySongClick += new transPicBoxEventHandler(cmuActions_OnSearchMenu);
            // The ball's Play Song goes to the search window and Play Playlist opens the actions
            // menu.
            centerBall.OnPlayPlaylistClick += new transPicBoxEventHandler(centerBall_OnActionsClick);
            pnlSerenade.Controls.Add(centerBall);

            // A saved count outside 1 to 5 is clamped, so 0 gives one cover and 9 gives five.
            leftWing = createWing(true, Math.Max(1, Math.Min(MAX_WING_COVERS, options.LeftWing)));
            rightWing = createWing(false, Math.Max(1, Math.Min(MAX_WING_COVERS, options.RightWing)));
            leftTab = new WingTab(true, leftWing.WingCount);
            rightTab = new WingTab(false, rightWing.WingCount);
            // A tab drag adds up its horizontal movement in m_tabMove.X; on release ResizeWing
            // turns it into covers at 120 pixels each and resets the total.
            leftTab.OnMouseEvent += new transPicBoxMouseHandler(delegate(Point delta) { m_tabMove.X += delta.X; });
            rightTab.OnMouseEvent += new transPicBoxMouseHandler(delegate(Point delta) { m_tabMove.X += delta.X; });
            // Dragging the left tab outward, to the left, widens that wing: a 250 px drag gives X
            // = -250, Math.Round(-2.08) = -2, so two covers are added. Math.Round rounds halves to
            // even, so 180 px gives 2 and 60 px gives 0.
            leftTab.OnMouseDoneMoving += new transPicBoxEventHandler(delegate { ResizeWing(true, leftWing.WingCount - (int)Math.Round(m_tabMove.X / 120.0)); });
            // The right tab grows its wing when dragged right: 130 px gives Math.Round(1.08) = 1
            // more cover.
            rightTab.OnMouseDoneMoving += new transPicBoxEventHandler(delegate { ResizeWing(false, rightWing.WingCount + (int)Math.Round(m_tabMove.X / 120.0)); });
            pnlSerenade.Controls.Add(leftTab);
            pnlSerenade.Controls.Add(rightTab);

            cmuActions = new ActionsContextMenu();
            cmuActions.OnSearchMenu += new ActionsContextMenu.ActionsMenuEventHandler(cmuActions_OnSearchMenu);
            cmuActions.OnPickPlaylistActivated += new PickPlaylistActivatedEventHandler(cmuActions_OnPickPlaylistActivated);
            cmuActions.OnMakePlaylistActivated += new ActionsContextMenu.MakePlaylistActivatedEventHandler(cmuActions_OnMakePlaylistActivated);
            cmuActions.OnPublishPlaylistActivated += new PickPlaylistActivatedEventHandler(cmuActions_OnPublishPlaylistActivated);
            cmuActions.OnManagePlaylistMenu += new ActionsContextMenu.ActionsMenuEventHandler(cmuActions_OnManagePlaylistMenu);
            cmuActions.OnOptionsMenu += new ActionsContextMenu.ActionsMenuEventHandler(cmuActions_OnOptionsMenu);
            cmuActions.OnLatestNewsMenu += new ActionsContextMenu.ActionsMenuEventHandler(cmuActions_OnLatestNewsMenu);
            cmuActions.OnAboutMenu += new ActionsContextMenu.ActionsMenuEventHandler(cmuActions_OnAboutMenu);
            cmuActions.OnHelpMenu += new ActionsContextMenu.ActionsMenuEventHandler(cmuActions_OnMenuHelp);
            cmuActions.OnExitMenu += new ActionsContextMenu.ActionsMenuEventHandler(cmuActions_OnExitMenu);

            cmuTrack = new TrackContextMenu();
            cmuTrack.OnPlayMenu += new TrackContextMenu.TrackMenuEventHandler(cmuTrack_OnPlayMenu);
            cmuTrack.OnDownloadMenu += new TrackContextMenu.TrackMenuEventHandler(cmuTrack_OnDownloadMenu);
            cmuTrack.OnRemoveMenu += new TrackContextMenu.TrackMenuEventHandler(cmuTrack_OnRemoveMenu);
            cmuTrack.OnBuySongMenu += new TrackContextMenu.TrackMenuEventHandler(cmuTrack_OnBuySongMenu);
            cmuTrack.OnBuyAlbumMenu += new TrackContextMenu.TrackMenuEventHandler(cmuTrack_OnBuySongMenu);
            cmuTrack.OnBuyCDMenu += new TrackContextMenu.TrackMenuEventHandler(cmuTrack_OnBuyCDMenu);
            cmuTrack.OnGetInfoMenu += new TrackContextMenu.TrackMenuEventHandler(cmuTrack_OnGetInfoMenu);
            cmuTrack.OnAddPlaylistActivated += new TrackContextMenu.AddPlaylistActivatedEventHandler(cmuTrack_OnAddPlaylistActivated);
            cmuTrack.OnMakePlaylistActivated += new TrackContextMenu.MakePlaylistActivatedEventHandler(cmuTrack_OnMakePlaylistActivated);

            SerenadeControl.SerenadeControl playerControl = mainForm.playerControl;
            // These events come from the controller's threads; each handler passes itself to the
            // UI thread before touching the window.
            playerControl.OnLibraryFastScanStarting += new OnLibraryFastScanStartingHandler(playerControl_OnLibraryFastScanStarting);
            playerControl.OnLibrarySlowScanStarting += new OnLibrarySlowScanStartingHandler(playerControl_OnLibrarySlowScanStarting);
            playerControl.OnPlayerPlay += new playerControlEventHandler(playerControl_OnPlayerPlay);
            playerControl.OnPlayerStop += new playerStopEventHandler(playerControl_OnPlayerStop);
            playerControl.OnRecsProcessed += new playerRecPlaylistEventHandler(playerControl_OnRecsProcessed);
            playerControl.OnPlaylistTracksIdentified += new playerPlaylistTracksIdentHandler(playerControl_OnPlaylistTracksIdentified);
            playerControl.OnNewTrackAdded += new playerNewTrackAddedHandler(playerControl_OnNewTrackAdded);

            // Both timers are made stopped and are started later through Change.
            tmrTrackPosition = new System.Threading.Timer(new TimerCallback(tmrTrackPosition_Tick), null, Timeout.Infinite, Timeout.Infinite);
            tmrSlideOutAnimation = new System.Threading.Timer(new TimerCallback(tmrSlideOutAnimation_Tick), null, Timeout.Infinite, Timeout.Infinite);

            layoutWings();
            // -999999999 and -1 both mean no saved place; then the window is centred over all
            // screens' working area.
            if (options.X != -999999999 && options.X != -1)
            {
                this.Location = new Point(options.X, options.Y);
            }
            else
            {
                Point center;
                getTotalWorkingArea(out center);
                this.Location = new Point(center.X - this.Width / 2, center.Y - this.Height / 2);
            }
            // Deferred to Load, once the window exists, so the ball shows its empty image from the
            // start.
            this.Load += new EventHandler(delegate { centerBall.startupEmptyImage(); });
        }

        #region Layout

        /// <summary>
        /// Each wing's handlers capture its side; a resize makes a new wing with handlers of its
        /// own instead of altering this one.
        /// </summary>
        private WingControl createWing(bool left, int covers)
        {
            WingControl wing = new WingControl(covers, 1, 1);
            wing.LeftWing = left;
            wing.OnAlbumCoverClick += new transAlbumCoverEventHandler(delegate(int index) { wingCoverClicked(left, index, false); });
            wing.OnAlbumCoverDblClick += new transAlbumCoverEventHandler(delegate(int index) { wingCoverClicked(left, index, true); });
            // A right click on a cover opens the track menu for that cover's place in the
            // playstream.
            wing.OnAlbumCoverRightClick += new transAlbumCoverEventHandler(delegate(int index) { showTrackMenu(playstreamIndex(left, index), wing.picAlbums[index]); });
            pnlSerenade.Controls.Add(wing);
            return wing;
        }

        // [left tab][left wing][centre ball][right wing][right tab]; the wings sit halfway down
        // the ball
        private void layoutWings()
        {
            leftWing.Location = new Point(TAB_WIDTH, WING_TOP);
            centerBall.Location = new Point(leftWing.Right, 0);
            rightWing.Location = new Point(centerBall.Right, WING_TOP);
            leftTab.Location = new Point(leftWing.Left - leftTab.Width, WING_TOP);
            rightTab.Location = new Point(rightWing.Right, WING_TOP);
            // The panel is one TAB_WIDTH wider than the right wing's edge, for the right tab, and
            // as tall as the ball; the window's client area follows it.
            pnlSerenade.Size = new Size(rightWing.Right + TAB_WIDTH, centerBall.Height);
            this.ClientSize = pnlSerenade.Size;
            // The ball sits above the wings where they overlap it.
            centerBall.BringToFront();
        }

        public int LeftWingCount
        {
            get { return leftWing.WingCount; }
        }

        public int RightWingCount
        {
            get { return rightWing.WingCount; }
        }

        public int FlavorizerValue
        {
            get { return m_flavorizer; }
        }

        /// <summary>
        /// A wing of 1 to 5 covers, as its tab was dragged.
        /// </summary>
        public void ResizeWing(bool left, int covers)
        {
            // The drag total is reset first, so it is cleared even when the count does not change.
            m_tabMove = Point.Empty;
            covers = Math.Max(1, Math.Min(MAX_WING_COVERS, covers));
            WingControl old = left ? leftWing : rightWing;
            // A drag that rounds to the same count, or clamps back to it, changes nothing.
            if (covers == old.WingCount)
                return;
            // The old wing is removed and disposed and one of the new count is built, and the tab
            // is drawn for that count.
            pnlSerenade.Controls.Remove(old);
            old.Dispose();
            if (left)
            {
                leftWing = createWing(true, covers);
                leftTab.initGraphics(covers);
            }
            else
            {
                rightWing = createWing(false, covers);
                rightTab.initGraphics(covers);
            }
            layoutWings();
            // The new wing starts empty, so the playstream is shown again to fill it.
            DisplayPlaystreamTracks(null, 1, false, 0);
        }

        /// <summary>
        /// The working area of all screens together, and its centre.
        /// </summary>
        public static Rectangle getTotalWorkingArea(out Point center)
        {
            // The first screen is taken as it is, since a union with the empty rectangle would
            // stretch the area to the point (0,0).
            Rectangle area = Rectangle.Empty;
            foreach (Screen screen in Screen.AllScreens)
            {
                area = area.IsEmpty ? screen.WorkingArea : Rectangle.Union(area, screen.WorkingArea);
            }
            // Two screens at (0,0,1920,1040) and (-1280,0,1280,984) give the area
            // (-1280,0,3200,1040) and the centre (320,520).
            center = new Point(area.X + area.Width / 2, area.Y + area.Height / 2);
            return area;
        }

        #endregion

        #region Properties

        public PlaystreamObjects PlaystreamCollection
        {
            get { return m_playstreamCollection; }
        }

        /// <summary>
        /// Sets the value and the ball only; unlike a click on the flavorizer, it does not lay the
        /// places ahead again.
        /// </summary>
        public int Flavorizer
        {
            set
            {
                m_flavorizer = value;
                centerBall.SetFlavorizer(value);
            }
        }

        public int CurrPlayOrderIndex
        {
            get { return m_currPlayOrderIndex; }
            set { m_currPlayOrderIndex = value; }
        }

        public int CurrPlaylistID
        {
            get { return m_currPlaylistID; }
            set { m_currPlaylistID = value; }
        }

        public bool PartyShuffleCheckForMorePlaylist
        {
            get { return m_partyShuffleCheckForMorePlaylist; }
            set { m_partyShuffleCheckForMorePlaylist = value; }
        }

        /// <summary>
        /// Null when nothing is at the centre: an empty playstream or a CenterIndex of -1.
        /// </summary>
        private IPlaystreamObject CenterTrack
        {
            get
            {
                int center = m_playstreamCollection.CenterIndex;
                return center >= 0 && center < m_playstreamCollection.Count ? m_playstreamCollection[center] : null;
            }
        }

        #endregion

        #region The player's and the controller's events

        /// <summary>
        /// Matches by TrackID when it is positive, otherwise by a non-empty Location; only a
        /// TrackEntry has a Location, so anything else matches by ID alone.
        /// </summary>
        private static bool sameTrack(IPlaystreamObject a, TrackEntry b)
        {
            string location = a is TrackEntry ? ((TrackEntry)a).Location : null;
            return (a.TrackID > 0 && a.TrackID == b.TrackID) || (location != null && location.Length > 0 && location == b.Location);
        }

        /// <summary>
        /// The player plays a song. The playstream's own song only resumes; any other starts a new
        /// playstream around it: its playlist's next songs and, between them, recommendations at
        /// the flavorizer's ratio.
        /// </summary>
        public void playerControl_OnPlayerPlay(TrackCollection tracks)
        {
            // An empty event is ignored before any thread switch.
            if (tracks == null || tracks.Count == 0)
                return;
            // Called from the player's thread: the call is queued for the UI thread and this one
            // returns.
            if (InvokeRequired)
            {
                BeginInvoke(new playerControlEventHandler(playerControl_OnPlayerPlay), new object[] { tracks });
                return;
            }
            // Only the first track of the event counts.
            TrackEntry playing = tracks[0];
            lock (m_lockingTrack)
            {
                IPlaystreamObject center = CenterTrack;
                if (center == null)
                {
                    // the first song: the centre ball's buttons come into use
                    centerBall.SetupControlsForUse();
                    EnableControls();
                }
                // A play of the centre's own song, a resume or a play this window started, keeps
                // the stream; any other song starts a new run around it.
                if (center == null || !sameTrack(center, playing))
                {
                    // the program's own announcement of a published playlist's clip leaves it playing
                    if (playing != m_mainForm.sendPlayEventTrack)
                        StopClipPlaying();
                    // The playing track is handed by reference to the controller's ID lookup
                    // before it is placed in the stream.
                    m_mainForm.playerControl.getSirenIdFromLocationOrTrackId(ref playing);
                    displayTracksCleanUp(true, false);
                    clearSingleRec(true);
                    // Every new run gets the next ID, which its placeholders and its reply
                    // collections carry, so replies for an older run land in that run's
                    // collections and fill no place of this one.
                    playing.PlaylistCollectionID = ++m_playlistCollectionID;
                    bool scrollLeft = false;
                    displayTracksAddPlayingTrack(playing, ref scrollLeft);
                    // The run counters start again at the new song, so placeholders after it are
                    // laid from its play order.
                    m_refTracksCollectionID = 0;
                    m_refTracksCount = 1;
                    m_playOrderIndex = playing.PlayOrderIndex;
                    m_lastAdIndex = -1;
                    // New arrays rather than cleared ones, so the adverts' counts start from zero
                    // in the new run.
                    m_adCollID = new int[3];
                    m_adCollCount = new int[3];
                    // Asks for the playlist's next songs, as many as the right wing looks ahead;
                    // they arrive in playerControl_OnPlaylistTracksIdentified.
                    m_mainForm.playerControl.queuePlaylistTracksRequest(playing, rightWing.WingLookAhead, false);
                    // Lays the placeholders now, so the wing fills as replies come in.
                    DisplayPlaystreamTracks(null, 1, false, 0);
                    // Read again, because adding the playing track moved the centre.
                    center = CenterTrack;
                }
                // The slider restarts on every play, a resume included.
                SetupTrackPosition(center.TotalTime);
                loadPlayButtonImage(true);
                setNextExpected();
            }
        }

        private void playerControl_OnPlayerStop(TrackEntry stoppedTrack, bool keepPlaying)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new playerStopEventHandler(playerControl_OnPlayerStop), new object[] { stoppedTrack, keepPlaying });
                return;
            }
            // While a clip plays the player is paused for it, so its stop leaves the slider
            // running and the button as it is.
            if (!m_mainForm.IsClipPlaying())
            {
                tmrTrackPosition.Change(Timeout.Infinite, Timeout.Infinite);
                loadPlayButtonImage(false);
            }
        }

        /// <summary>
        /// The playing playlist's next songs, identified: they take their places in the playstream.
        /// </summary>
        private void playerControl_OnPlaylistTracksIdentified(TrackCollection playlistTracks, int trackID, int playlistID)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new playerPlaylistTracksIdentHandler(playerControl_OnPlaylistTracksIdentified), new object[] { playlistTracks, trackID, playlistID });
                return;
            }
            // With nothing at the centre there is no run to place the songs in, and the reply is
            // dropped.
            IPlaystreamObject center = CenterTrack;
            if (center == null)
                return;
            foreach (TrackEntry track in playlistTracks)
            {
                // Each song is labelled with the centre's current run, so fillPlace finds it among
                // that run's songs.
                track.PlaylistCollectionID = center.PlaylistCollectionID;
                AddPlaylistSong(track);
            }
            // fillPlace leaves a song's place empty until this counter is above zero, so counting
            // this reply lets places be filled.
            m_playlistTracks.FindByID(center.PlaylistCollectionID).ReceivedMoreRecs++;
            DisplayPlaystreamTracks(null, 1, false, 0);
        }

        /// <summary>
        /// A song iTunes gained while the program runs, identified (a free song downloaded): its
        /// entries in the playstream become the user's song, downloaded.
        /// </summary>
        private void playerControl_OnNewTrackAdded(TrackEntry newTrack)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new playerNewTrackAddedHandler(playerControl_OnNewTrackAdded), new object[] { newTrack });
                return;
            }
            lock (m_lockingTrack)
            {
                // Every entry of that song is updated, in history as well as ahead, matched by a
                // positive SirenID or by sameTrack.
                foreach (IPlaystreamObject item in m_playstreamCollection)
                {
                    TrackEntry entry = item as TrackEntry;
                    if (entry != null && ((newTrack.SirenID > 0 && entry.SirenID == newTrack.SirenID) || sameTrack(entry, newTrack)))
                    {
                        entry.TrackID = newTrack.TrackID;
                        entry.Location = newTrack.Location;
                        entry.TotalTime = newTrack.TotalTime;
                        entry.DownloadPercent = 100;
                        // Retyped as a recommendation, so it counts as one of the user's songs
                        // with a file to play.
                        entry.TrackType = TrackCollection.TrackType.Recommendation;
                    }
                }
            }
            // Called after the lock is released; DisplayPlaystreamTracks takes it itself.
            DisplayPlaystreamTracks(null, 1, false, 0);
        }

        /// <summary>
        /// Recommendations came back: they are kept where the request's seeds say, and fill the
        /// playstream's empty places.
        /// </summary>
        private void playerControl_OnRecsProcessed(TrackCollection myTracks, TrackCollection worldTracks, PlaystreamObjects advertTracks, TrackCollection freeSongTracks, TrackCollection refTracks)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new playerRecPlaylistEventHandler(playerControl_OnRecsProcessed), new object[] { myTracks, worldTracks, advertTracks, freeSongTracks, refTracks });
                return;
            }
            // The reply's first seed song tells where its results are kept; without seeds the run
            // and group IDs are 0.
            TrackEntry seed = refTracks != null && refTracks.Count > 0 ? refTracks[0] : null;
            int playlistCollectionID = seed != null ? seed.PlaylistCollectionID : 0;
            int refID = seed != null ? seed.RefTracksCollectionID : 0;
            TrackCollection mine, world, free;
            PlaystreamObjects adverts;
            if (seed == null)
            {
                // With no seed the songs go into one throwaway collection, so they fill no place;
                // only adverts are kept, in the generic collection.
                mine = world = free = new TrackCollection();
                adverts = m_genericAdverts;
            }
            else if (seed.DoingSingleRec)
            {
                mine = m_singleRecTracksMine; world = m_singleRecTracksWorld; free = m_singleRecTracksFreeSongs; adverts = m_singleRecAdverts;
            }
            else if (seed.DoingFullFlavor)
            {
                mine = m_forcedFullFlavorTracksMine; world = m_forcedFullFlavorTracksWorld; free = m_forcedFullFlavorTracksFreeSongs; adverts = m_forcedFullFlavorAdverts;
            }
            else
            {
                mine = recCollection(m_recTracksMine, playlistCollectionID, refID);
                world = recCollection(m_recTracksWorld, playlistCollectionID, refID);
                free = recCollection(m_recTracksFreeSongs, playlistCollectionID, refID);
                adverts = advertCollection(playlistCollectionID, refID);
            }
            // A reply carries one kind: free songs, else adverts, else the user's and the world's
            // songs.
            if (freeSongTracks != null)
            {
                foreach (TrackEntry track in freeSongTracks)
                    if (track.TrackType != TrackCollection.TrackType.LockedDummy)
                        free.Add(track, false);
                free.ReceivedMoreRecs++;
            }
            else if (advertTracks != null)
            {
                foreach (IPlaystreamObject advert in advertTracks)
                    if (advert.TrackType != TrackCollection.TrackType.LockedDummy)
                        adverts.Add(advert);
                adverts.ReceivedMoreRecs++;
            }
            else
            {
                // Dummy entries are skipped among the user's songs and LockedDummy among the
                // others.
                foreach (TrackEntry track in myTracks)
                    if (track.TrackType != TrackCollection.TrackType.Dummy)
                        mine.Add(track, false);
                foreach (TrackEntry track in worldTracks)
                    if (track.TrackType != TrackCollection.TrackType.LockedDummy)
                        world.Add(track, false);
                // Both counters grow even when every entry was a dummy, so the reply still counts
                // as received.
                mine.ReceivedMoreRecs++;
                world.ReceivedMoreRecs++;
            }
            DisplayPlaystreamTracks(null, 1, false, 0);
        }

        // The recommendations kept for one playlist run and seed group; made on first use
        private static TrackCollection recCollection(TrackCollectionArray array, int playlistCollectionID, int refID)
        {
            // A collection not yet added is flagged and added on first use, so every later reply
            // and place for that run and group finds the same collection: the first reply for run
            // 3, group 0 adds it, the second finds Existing set.
            TrackCollections collections = array.FindByID(playlistCollectionID, true);
            TrackCollection tracks = collections.FindByID(refID);
            if (!tracks.Existing)
            {
                tracks.Existing = true;
                collections.Add(tracks);
            }
            return tracks;
        }

        private PlaystreamObjects advertCollection(int playlistCollectionID, int refID)
        {
            // The same rule as recCollection, for adverts.
            PlaystreamObjectsColl collections = m_recAdverts.FindByID(playlistCollectionID, true);
            PlaystreamObjects adverts = collections.FindByID(refID);
            if (!adverts.Existing)
            {
                adverts.Existing = true;
                collections.Add(adverts);
            }
            return adverts;
        }

        /// <summary>
        /// 2: the quick scan starts, 1: the slow scan, 0: the library is ready; the centre ball
        /// shows the scan's state.
        /// </summary>
        public void SetScanStatus(int scan)
        {
            // Passed to the UI thread through a delegate type that takes one int, the shape this
            // method has.
            if (InvokeRequired)
            {
                BeginInvoke(new CallThread_centerBall_OnFlavorizerClick(SetScanStatus), new object[] { scan });
                return;
            }
            centerBall.RefreshInfoPanel();
            // Once the library can be used, an empty playstream asks for a song or a playlist.
            if (scan != 2 && CenterTrack == null)
                centerBall.PlayTrackInstructions();
        }

        #endregion

        #region Playstream

        /// <summary>
        /// Keeps the playstream's places ahead filled: the playing playlist's songs in their
        /// places, recommendations, free songs and adverts in theirs, then shows it.
        /// </summary>
        public void DisplayPlaystreamTracks(PlaystreamObjects newTracks, int startDisplayCount, bool scrollLeft, int moveAmount)
        {
            lock (m_lockingTrack)
            {
                // Nothing is laid before the first song gives the stream a centre.
                int center = m_playstreamCollection.CenterIndex;
                if (center < 0 || m_playstreamCollection.Count == 0)
                    return;
                // places ahead, to the look-ahead of the right wing
                int last = m_playstreamCollection.Count - 1;
                // Places must reach the centre plus the right wing's look-ahead: with the centre
                // at 10, a look-ahead of 6 and 14 items, the last index 13 is below 16, so
                // placeholders go at 14 to 16, numbered on from the last item's display count.
                if (last < center + rightWing.WingLookAhead)
                {
                    IPlaystreamObject lastItem = m_playstreamCollection[last];
                    int playlistCollectionID = lastItem.PlaylistCollectionID;
                    // The run ID is a local copy of the last item's, so the field
                    // m_playlistCollectionID stays as it is; the other counters are fields and
                    // keep what putInPlaceHolders leaves in them.
                    putInPlaceHolders(last + 1, center + rightWing.WingLookAhead, m_flavorizer, lastItem.DisplayCount + 1, ref playlistCollectionID,
                        ref m_refTracksCollectionID, ref m_refTracksCount, ref m_playOrderIndex, m_forcedToFullFlavorizer, m_adTypeAllowed, m_adCollID, m_adCollCount, ref m_lastAdIndex);
                }
                // Every placeholder ahead is tried on each call; one that cannot be filled yet
                // waits for a later reply, which calls this method again.
                for (int j = center + 1; j < m_playstreamCollection.Count; j++)
                {
                    IPlaystreamObject slot = m_playstreamCollection[j];
                    if (!slot.IsPlaceHolder)
                        continue;
                    IPlaystreamObject filler = fillPlace(slot, j);
                    if (filler != null)
                    {
                        // The filler takes the placeholder's run, group and display numbers, so
                        // later replies and placeholders still match this place.
                        filler.DisplayCount = slot.DisplayCount;
                        filler.FlavorizerValue = slot.FlavorizerValue;
                        filler.PlaylistCollectionID = slot.PlaylistCollectionID;
                        filler.RefTracksCollectionID = slot.RefTracksCollectionID;
                        filler.RefTracksCount = slot.RefTracksCount;
                        // The removal and insertion happen under the list's lock, so no other
                        // holder of that lock sees the place missing.
                        lock (m_playstreamCollection)
                        {
                            m_playstreamCollection.RemoveAt(j);
                            m_playstreamCollection.Add(filler, j);
                        }
                    }
                }
                // The shown window reaches back by the left wing's count and ahead by the right
                // wing's look-ahead.
                showDisplay(null, m_playstreamCollection.Copy(leftWing.WingCount, rightWing.WingLookAhead), null, moveAmount, scrollLeft, false, false, false);
                setNextExpected();
            }
            // Runs after the lock is released.
            handleFreeSongDownload();
        }

        // What takes an empty place: the playlist's song for its place, else a recommendation
        private IPlaystreamObject fillPlace(IPlaystreamObject slot, int index)
        {
            TrackCollection playlistTracks = m_playlistTracks.FindByID(slot.PlaylistCollectionID);
            // a place that may take the playlist's song waits for its songs to reach the window
            if (slot.TrackType != TrackCollection.TrackType.PlaceHolderAdvert && playlistTracks.ReceivedMoreRecs == 0)
                return null;
            // A playlist place takes the song whose PlayOrderIndex equals the place's, unless that
            // song is already at the centre or ahead: a place with index 7 takes the playlist's
            // seventh song.
            if (slot.TrackType == TrackCollection.TrackType.PlaceHolder)
            {
                foreach (TrackEntry track in playlistTracks)
                {
                    if (track.PlayOrderIndex == slot.PlayOrderIndex && !inPlaystream(track))
                        return track.Copy();
                }
                // While identification is still going, the song for this place may yet arrive, so
                // the place waits; once it is finished the place takes a recommendation instead.
                if (!m_mainForm.playerControl.FinishedPlaylistIdent)
                    return null;
            }
            TrackCollection world, free;
            PlaystreamObjects adverts;
            // The same order of sources as playerControl_OnRecsProcessed: the single seed first,
            // then the forced full flavour, then the place's run and group.
            if (m_singleRefTrackIndex >= 0)
            {
                world = m_singleRecTracksWorld; free = m_singleRecTracksFreeSongs; adverts = m_singleRecAdverts;
            }
            else if (m_forcedToFullFlavorizer)
            {
                world = m_forcedFullFlavorTracksWorld; free = m_forcedFullFlavorTracksFreeSongs; adverts = m_forcedFullFlavorAdverts;
            }
            else
            {
                world = recCollection(m_recTracksWorld, slot.PlaylistCollectionID, slot.RefTracksCollectionID);
                free = recCollection(m_recTracksFreeSongs, slot.PlaylistCollectionID, slot.RefTracksCollectionID);
                adverts = advertCollection(slot.PlaylistCollectionID, slot.RefTracksCollectionID);
            }
            bool getRecs, waitForPlaylist = false;
            TrackCollection.AdvertType usedAdType = TrackCollection.AdvertType.NONE_SELECTED;
            IPlaystreamObject rec = null;
            if (slot.TrackType != TrackCollection.TrackType.PlaceHolderAdvert)
            {
                // the user's own songs first
                rec = getBestRecTrack(m_playstreamCollection, index, world, null, free, adverts, true, playlistTracks, out getRecs, ref usedAdType, ref waitForPlaylist);
                if (rec != null)
                {
                    // A copy, so no two places share one entry of the collection; it is retyped as
                    // a recommendation.
                    TrackEntry mine = (TrackEntry)rec.Copy();
                    mine.TrackType = TrackCollection.TrackType.Recommendation;
                    return mine;
                }
                // else the playing playlist's next song that the stream doesn't hold yet, so that a
                // song the player can play stays ahead
                foreach (TrackEntry track in playlistTracks)
                {
                    if (track.IsPlayable && !inPlaystream(track))
                        return track.Copy();
                }
            }
            // Advert places, and song places where neither pass found anything, ask again with
            // false in place of true.
            rec = getBestRecTrack(m_playstreamCollection, index, world, null, free, adverts, false, playlistTracks, out getRecs, ref usedAdType, ref waitForPlaylist);
            return rec == null ? null : rec.Copy();
        }

        // whether the song is at the centre or ahead of it
        private bool inPlaystream(TrackEntry track)
        {
            // Math.Max makes a CenterIndex of -1 start the search at 0.
            for (int i = Math.Max(m_playstreamCollection.CenterIndex, 0); i < m_playstreamCollection.Count; i++)
            {
                if (sameTrack(m_playstreamCollection[i], track))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Shows the playstream: the centre ball its centre, the left wing what played before it,
        /// the right wing what comes.
        /// </summary>
        public void showDisplay(PlaystreamObjects previous, PlaystreamObjects current, object unused, int moveCount, bool scrollLeft, bool redrawWings, bool flipExtraSide, bool animate)
        {
            // Invoke, not BeginInvoke: the caller waits until the window is drawn.
            if (InvokeRequired)
            {
                Invoke(new ShowDisplayHandler(showDisplay), new object[] { previous, current, unused, moveCount, scrollLeft, redrawWings, flipExtraSide, animate });
                return;
            }
            if (current == null || current.CenterIndex < 0 || current.CenterIndex >= current.Count)
                return;
            PlaystreamObjects history = new PlaystreamObjects();
            // The history runs from the centre outward, nearest first: with the centre at 3 it
            // holds items 2, 1 and 0.
            for (int i = current.CenterIndex - 1; i >= 0; i--)
                history.Add(current[i]);
            PlaystreamObjects future = new PlaystreamObjects();
            for (int i = current.CenterIndex + 1; i < current.Count; i++)
                future.Add(current[i]);
            centerBall.loadSingleCover(current[current.CenterIndex]);
            // The wings get the user's automatic download setting with the items they draw.
            leftWing.reDraw(history, true, m_mainForm.playerControl.UserOptions.DownloadSongs);
            rightWing.reDraw(future, true, m_mainForm.playerControl.UserOptions.DownloadSongs);
            // the centre moved: free songs that came into the wing download as DisplayPlaystreamTracks has them
            if (previous != null)
                handleFreeSongDownload();
        }

        private delegate void ShowDisplayHandler(PlaystreamObjects previous, PlaystreamObjects current, object unused, int moveCount, bool scrollLeft, bool redrawWings, bool flipExtraSide, bool animate);

        public void RefreshWings()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(RefreshWings));
                return;
            }
            DisplayPlaystreamTracks(null, 1, false, 0);
        }

        /// <summary>
        /// Whether the song is at the centre or ahead of it, within the right wing.
        /// </summary>
        public bool IsAhead(TrackEntry track)
        {
            // Counts from the centre to as many places past it as the right wing shows covers; a
            // CenterIndex of -1 runs no loop and gives false. A match is the same object or the
            // same positive SirenID.
            for (int i = m_playstreamCollection.CenterIndex; i >= 0 && i < m_playstreamCollection.Count && i <= m_playstreamCollection.CenterIndex + rightWing.WingCount; i++)
            {
                if (m_playstreamCollection[i] == track || (track.SirenID > 0 && m_playstreamCollection[i].SirenID == track.SirenID))
                    return true;
            }
            return false;
        }

        // The player is told which songs come next, so it can tell the end of a song from a
        // user's choice
        private void setNextExpected()
        {
            int center = m_playstreamCollection.CenterIndex;
            if (center < 0 || center >= m_playstreamCollection.Count)
                return;
            // With nothing after the centre the expected next song is null.
            m_mainForm.playerControl.NextExpectedTrack = center + 1 < m_playstreamCollection.Count ? (TrackEntry)m_playstreamCollection[center + 1] : null;
            // A failed lookup leaves the player's previous value in place.
            try
            {
                m_mainForm.playerControl.NextExpectedLibraryTrackToIgnore = m_mainForm.playerControl.GetNextPlayOrderIndexTrack((TrackEntry)m_playstreamCollection[center]);
            }
            catch
            {
            }
        }

        public void CallThread_NextTrackPlaying(int trackIndex, bool forcePlay, bool passiveFinish, bool overrideClipPlay)
        {
            // Queued for the UI thread; the caller returns at once, from any thread.
            BeginInvoke(new UIThread_NextTrackPlaying(NextTrackPlaying), new object[] { trackIndex, forcePlay, passiveFinish, overrideClipPlay });
        }

        public void CallThread_PreviousTrackPlaying(int trackIndex, bool forcePlay, bool overrideClipPlay)
        {
            BeginInvoke(new UIThread_PreviousTrackPlaying(PreviousTrackPlaying), new object[] { trackIndex, forcePlay, overrideClipPlay });
        }

        /// <summary>
        /// Steps the centre back trackIndex + 1 places, to a song that can play, and plays it.
        /// </summary>
        private void PreviousTrackPlaying(int trackIndex, bool forcePlay, bool overrideClipPlay)
        {
            lock (m_lockingTrack)
            {
                // trackIndex 0 means the place just before the centre; places that cannot play are
                // passed over, so with the centre at 8 and an advert at 7 the target is 6.
                int target = m_playstreamCollection.CenterIndex - 1 - trackIndex;
                while (target >= 0 && !m_playstreamCollection[target].IsPlayable)
                    target--;
                // With nothing playable behind, nothing changes.
                if (target < 0)
                    return;
                StopClipPlaying();
                lock (m_playstreamCollection)
                {
                    // The centre moves before the play, so the player's play event matches the
                    // centre's song and keeps the stream instead of starting a new run.
                    m_playstreamCollection.CenterIndex = target;
                }
                TrackEntry track = (TrackEntry)m_playstreamCollection[target];
                SetupTrackPosition(track.TotalTime);
                playMediaPlayerTrack(track, true, false, m_mainForm.ForceStopEvents);
                DisplayPlaystreamTracks(null, 1, false, 0);
            }
            // Called after the lock is released.
            checkInfoFormTrackPlaystreamPosition();
        }

        /// <summary>
        /// Plays the song in the player; its own play event is not taken for a user's choice.
        /// </summary>
        public bool playMediaPlayerTrack(TrackEntry track, bool ignorePlay, bool useMainLibrary, bool forceStopEvent)
        {
            // The slider starts only when the player took the song.
            bool played = m_mainForm.playerControl.playMediaPlayerTrack(track, ignorePlay, useMainLibrary, forceStopEvent);
            if (played)
            {
                loadPlayButtonImage(true);
                tmrTrackPosition.Change(1000, 1000);
            }
            return played;
        }

        /// <summary>
        /// The position slider runs over the song's length (milliseconds) from its start.
        /// </summary>
        public void SetupTrackPosition(int totalTime)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new CallFormThread_SetupTrackPosition(SetupTrackPosition), new object[] { totalTime });
                return;
            }
            // The length comes in milliseconds and the slider counts seconds, never under 1:
            // 245300 gives 245, and 0 gives 1.
            centerBall.SetMaxPosition(Math.Max(1, totalTime / 1000));
            centerBall.SetPlayerPosition(0);
            // A clip's position is counted from this time, not read from the clip player.
            m_clipStarted = DateTime.Now;
            tmrTrackPosition.Change(1000, 1000);
        }

        // Each second: the player's position on the slider; a clip ends after its length
        private void tmrTrackPosition_Tick(object state)
        {
            // Runs on a timer thread; any error is dropped, so the tick comes again next second.
            try
            {
                if (m_mainForm.IsClipPlaying())
                {
                    int seconds = (int)(DateTime.Now - m_clipStarted).TotalSeconds;
                    centerBall.SetPlayerPosition(seconds);
                    // A clip that reached the slider's end stops the timer, is unloaded, and the
                    // stream moves on as when a song ends by itself.
                    if (seconds >= centerBall.MaxPosition)
                    {
                        tmrTrackPosition.Change(Timeout.Infinite, Timeout.Infinite);
                        UnloadClip();
                        CallThread_NextTrackPlaying(0, true, true, false);
                    }
                }
                else if (m_mainForm.playerControl.IsPlayerPlaying)
                {
                    centerBall.SetPlayerPosition(m_mainForm.playerControl.PlayerPosition);
                }
            }
            catch
            {
            }
        }

        public void loadPlayButtonImage(bool playing)
        {
            centerBall.loadPlayButtonImage(playing);
        }

        public void StopClipPlaying()
        {
            // A paused clip counts as well; the open details, when they show a song, are told
            // first so their clip state follows.
            if (m_mainForm.IsClipPlaying() || m_mainForm.IsClipPaused())
            {
                if (m_trackDetailsForm != null && !m_trackDetailsForm.IsDisposed && m_trackDetailsForm.CurrentTrack != null)
                    m_trackDetailsForm.clipStoppedPlaying();
                m_mainForm.StopClipPlaying();
            }
        }

        public void UnloadClip()
        {
            // Unlike StopClipPlaying, the details window is not told.
            m_mainForm.StopClipPlaying();
        }

        /// <summary>
        /// The open track details follow the song they show when it moves in the playstream.
        /// </summary>
        public void checkInfoFormTrackPlaystreamPosition()
        {
            // The details are given their own song again, so they read its new place.
            if (m_trackDetailsForm != null && !m_trackDetailsForm.IsDisposed && m_trackDetailsForm.Visible && m_trackDetailsForm.CurrentTrack != null)
                m_trackDetailsForm.TrackChanged(m_trackDetailsForm.CurrentTrack);
        }

        /// <summary>
        /// A rating given in the track details: every place of that song in the playstream shows it.
        /// </summary>
        public void SetRating(TrackEntry track, int rating)
        {
            foreach (IPlaystreamObject item in m_playstreamCollection)
            {
                TrackEntry entry = item as TrackEntry;
                // An entry matches by a positive TrackID or a positive SirenID; the rating and its
                // type are taken from the track itself.
                if (entry != null && ((track.TrackID > 0 && entry.TrackID == track.TrackID) || (track.SirenID > 0 && entry.SirenID == track.SirenID)))
                {
                    entry.Rating = track.Rating;
                    entry.RatingType = track.RatingType;
                }
            }
        }

        // The place in the playstream of a wing's cover: the left wing counts back from the centre
        private int playstreamIndex(bool left, int cover)
        {
            // Cover 0 is next to the centre on either side: with the centre at 10, left cover 2 is
            // place 7 and right cover 2 is place 13.
            return left ? m_playstreamCollection.CenterIndex - 1 - cover : m_playstreamCollection.CenterIndex + 1 + cover;
        }

        // A click on a cover opens its details; a double click plays it. An advert's cover opens
        // its page.
        private void wingCoverClicked(bool left, int cover, bool play)
        {
            int index = playstreamIndex(left, cover);
            if (index < 0 || index >= m_playstreamCollection.Count)
                return;
            // Every advert cover counts as a ticket click and opens its purchase page.
            if (m_playstreamCollection[index] is AdvertEntry)
            {
                m_mainForm.appStats.TicketClicks++;
                m_mainForm.openURLResource(m_playstreamCollection[index].PurchaseURL, false);
            }
            else if (play)
            {
                // A left double click steps back cover + 1 places, which is the same place
                // playstreamIndex gives for that cover.
                if (left)
                    CallThread_PreviousTrackPlaying(cover, true, false);
                else
                    CallThread_NextTrackPlaying(cover, true, false, true);
            }
            else
            {
                WingControl wing = left ? leftWing : rightWing;
                // The cover's screen position places the details window beside it.
                Point screen = wing.picAlbums[cover].PointToScreen(Point.Empty);
                // the user's click allows the details to show
                m_allowTrackDetails = true;
                showTrackDetails((TrackEntry)m_playstreamCollection[index], screen, wing.picAlbums[cover].Width, left ? DisplayWing.Left : DisplayWing.Right, cover);
            }
        }

        private void showTrackDetails(TrackEntry track, Point cover, int coverWidth, DisplayWing wing, int index)
        {
            // Placeholders get no details, nor any song while m_allowTrackDetails is false.
            if (track.IsPlaceHolder || !m_allowTrackDetails)
                return;
            // One details window is reused until it is disposed.
            if (m_trackDetailsForm == null || m_trackDetailsForm.IsDisposed)
                m_trackDetailsForm = new frmTrackDetails(m_mainForm.playerControl, this);
            m_trackDetailsForm.InitMainForm(track, cover.X, cover.Y, coverWidth, wing, index, this.Top, this.Bottom);
            m_trackDetailsForm.Show();
        }

        #endregion

        #region Centre ball

        private void centerBall_OnPlayClick()
        {
            // Checked in order: a playing clip pauses, a paused clip resumes, a playing song
            // pauses, a playable centre resumes at the slider's position, and otherwise the player
            // is told to play.
            IPlaystreamObject center = CenterTrack;
            if (m_mainForm.IsClipPlaying())
            {
                m_mainForm.PauseClip();
                loadPlayButtonImage(false);
            }
            else if (m_mainForm.IsClipPaused())
            {
                m_mainForm.ResumeClip(m_mainForm.PlayingClipOwner);
                loadPlayButtonImage(true);
            }
            else if (m_mainForm.playerControl.IsPlayerPlaying)
            {
                // Set before pausing, as playClip does when it pauses the player.
                m_mainForm.playerControl.IgnoreStop = true;
                m_mainForm.playerControl.PausePlayer();
                tmrTrackPosition.Change(Timeout.Infinite, Timeout.Infinite);
                loadPlayButtonImage(false);
            }
            else if (center != null && center.IsPlayable)
            {
                m_mainForm.playerControl.UnPauseTrack((TrackEntry)center, centerBall.PlayerPosition);
                tmrTrackPosition.Change(1000, 1000);
                loadPlayButtonImage(true);
            }
            else
            {
                m_mainForm.playerControl.PlayPlayer();
            }
        }

        private void centerBall_OnNextClick()
        {
            // Already on the UI thread, so the step runs directly and not through
            // CallThread_NextTrackPlaying.
            NextTrackPlaying(0, true, false, false);
        }

        private void centerBall_OnPreviousClick()
        {
            PreviousTrackPlaying(0, true, false);
        }

        private void centerBall_OnActionsClick()
        {
            // the Make Playlist items make their playlists around the centre's song
            foreach (MakePlaylistCategories category in Enum.GetValues(typeof(MakePlaylistCategories)))
                cmuActions.SetMakePlaylistItemEnabled(category, CenterTrack != null);
            // The player's playlists and the published ones are loaded again each time the menu
            // opens.
            cmuActions.LoadPlaylists(m_mainForm.playerControl.GetPlaylists(), m_mainForm.playerControl.TrackLibrary.PublishedPlaylists);
            cmuActions.Show(centerBall, centerBall.PointToClient(Cursor.Position));
        }

        // Expand shows the wings at their widest; again, back at one cover each
        private void centerBall_OnExpandClick()
        {
            // Either wing below five expands both to five: 3 and 5 give 5 and 5; 5 and 5 give 1
            // and 1.
            bool expand = leftWing.WingCount < MAX_WING_COVERS || rightWing.WingCount < MAX_WING_COVERS;
            ResizeWing(true, expand ? MAX_WING_COVERS : 1);
            ResizeWing(false, expand ? MAX_WING_COVERS : 1);
        }

        private void centerBall_OnCloseClick()
        {
            m_mainForm.ExitApplication();
        }

        private void centerBall_OnMinimizeClick()
        {
            this.WindowState = FormWindowState.Minimized;
        }

        private void centerBall_OnMouseEvent(Point delta)
        {
            // The window follows the ball's drag by each movement reported.
            this.Location = new Point(this.Left + delta.X, this.Top + delta.Y);
        }

        private void centerBall_OnMouseDoneMoving()
        {
            // The place is saved once the drag ends; only the location is given, the other three
            // values are -1.
            m_mainForm.playerControl.SaveOptions(this.Location, -1, -1, -1);
        }

        private void centerBall_OnUserChangedPosition(int position)
        {
            m_mainForm.playerControl.PlayerPosition = position;
        }

        /// <summary>
        /// A new flavour: the places ahead are laid again at its ratio. The full flavour runs its
        /// animation first.
        /// </summary>
        private void centerBall_OnFlavorizerClick(int flavour)
        {
            m_flavorizer = flavour;
            // Flavour 4 makes the centre the single seed unless the full flavour is already
            // forced; any flavour below 4 clears that seed.
            if (flavour == 4 && !m_forcedToFullFlavorizer)
            {
                m_singleRefTrackIndex = m_playstreamCollection.CenterIndex;
            }
            else if (flavour < 4)
            {
                clearSingleRec(true);
            }
            lock (m_lockingTrack)
            {
                lock (m_playstreamCollection)
                {
                    // Everything ahead is deleted, so the placeholders laid next follow the new
                    // flavour.
                    m_playstreamCollection.DeleteFuture(true);
                }
            }
            DisplayPlaystreamTracks(null, 1, false, 0);
        }

        private void centerBall_OnAlbumCoverClick(int index)
        {
            IPlaystreamObject center = CenterTrack;
            m_allowTrackDetails = true;
            if (center != null)
                showTrackDetails((TrackEntry)center, centerBall.PointToScreen(new Point(centerBall.ScreenAlbumX() - centerBall.PointToScreen(Point.Empty).X, 0)), CenterBall.ALBUMCOVER_WIDTH, DisplayWing.Center, 0);
        }

        private void centerBall_OnAlbumCoverRightClick(int index)
        {
            showTrackMenu(m_playstreamCollection.CenterIndex, centerBall);
        }

        #endregion

        #region Track menu

        private int m_menuTrackIndex = -1;

        private TrackEntry MenuTrack
        {
            // Null when the index stored when the menu opened lies outside the list.
            get { return m_menuTrackIndex >= 0 && m_menuTrackIndex < m_playstreamCollection.Count ? (TrackEntry)m_playstreamCollection[m_menuTrackIndex] : null; }
        }

        private void showTrackMenu(int index, Control over)
        {
            // Placeholders and places outside the list get no menu.
            if (index < 0 || index >= m_playstreamCollection.Count || m_playstreamCollection[index].IsPlaceHolder)
                return;
            m_menuTrackIndex = index;
            TrackEntry track = MenuTrack;
            // Whether the song has a clip decides the play item for songs the player cannot play.
            bool clip = track.IsClipPlayable(true, true, true);
            bool isClipTrack = clip && m_mainForm.PlayingClipOwner == frmMain.ClipOwner.PublishedPlaylist;
            cmuTrack.SetMenuItemsVisible(track.IsPlayable || clip, isClipTrack && m_mainForm.IsClipPlaying(), isClipTrack && m_mainForm.IsClipPaused(), false, track.IsPlayable,
                track.SirenID > 0, track.IsPlayable, true, track.VendorTrackURL.Length > 0, track.VendorAlbumURL.Length > 0, true,
                index != m_playstreamCollection.CenterIndex, track.IsFreeSong && track.DownloadPercent <= 0, track.IsFreeSong);
            cmuTrack.LoadPlaylists(m_mainForm.playerControl.GetUserPlaylists());
            cmuTrack.Show(over, over.PointToClient(Cursor.Position));
        }

        private void cmuTrack_OnPlayMenu()
        {
            TrackEntry track = MenuTrack;
            if (track == null)
                return;
            if (track.IsPlayable)
            {
                int index = m_menuTrackIndex;
                int center = m_playstreamCollection.CenterIndex;
                // A place ahead becomes a step count for NextTrackPlaying and one behind for
                // PreviousTrackPlaying: with the centre at 10, place 13 gives 2 and place 8 gives
                // 1, whose target is 10 - 1 - 1 = 8. The centre itself does nothing.
                if (index > center)
                    NextTrackPlaying(index - center - 1, true, false, true);
                else if (index < center)
                    PreviousTrackPlaying(center - index - 1, true, false);
            }
            else if (m_mainForm.IsClipPlaying())
            {
                // A song the player cannot play works its clip instead: pause, resume, or start
                // it.
                m_mainForm.PauseClip();
            }
            else if (m_mainForm.IsClipPaused())
            {
                m_mainForm.ResumeClip(frmMain.ClipOwner.PublishedPlaylist);
            }
            else if (m_mainForm.playClip(track.ClipURL, frmMain.ClipOwner.PublishedPlaylist, track.SirenID, track))
            {
                // Only a clip that started counts.
                m_mainForm.appStats.PlayClipClicks++;
            }
        }

        private void cmuTrack_OnDownloadMenu()
        {
            if (MenuTrack != null)
                m_mainForm.startFreeSongDownload(MenuTrack, true);
        }

        private void cmuTrack_OnRemoveMenu()
        {
            lock (m_lockingTrack)
            {
                // A place ahead is simply removed; the centre itself cannot be removed.
                if (m_menuTrackIndex > m_playstreamCollection.CenterIndex && m_menuTrackIndex < m_playstreamCollection.Count)
                {
                    lock (m_playstreamCollection)
                    {
                        m_playstreamCollection.RemoveAt(m_menuTrackIndex);
                    }
                }
                else if (m_menuTrackIndex >= 0 && m_menuTrackIndex < m_playstreamCollection.CenterIndex)
                {
                    // Removing a place behind moves the centre back by one so it stays on the same
                    // song: with the centre at 10, removing place 4 makes it 9.
                    lock (m_playstreamCollection)
                    {
                        m_playstreamCollection.RemoveAt(m_menuTrackIndex);
                        m_playstreamCollection.CenterIndex--;
                    }
                }
            }
            // Refills the places ahead, one fewer after a removal there.
            DisplayPlaystreamTracks(null, 1, false, 0);
        }

        private void cmuTrack_OnBuySongMenu()
        {
            if (MenuTrack != null)
                m_mainForm.openURLResource(MenuTrack.VendorTrackURL, false);
        }

        private void cmuTrack_OnBuyCDMenu()
        {
            if (MenuTrack != null)
                m_mainForm.openURLResource(MenuTrack.VendorAlbumURL, false);
        }

        private void cmuTrack_OnGetInfoMenu()
        {
            m_allowTrackDetails = true;
            if (MenuTrack != null)
                showTrackDetails(MenuTrack, Cursor.Position, 0, DisplayWing.Center, 0);
        }

        private void cmuTrack_OnAddPlaylistActivated(DocPlaylist playlist)
        {
            if (MenuTrack != null)
                m_mainForm.playerControl.AddTrackToPlaylist(MenuTrack, playlist);
        }

        private void cmuTrack_OnMakePlaylistActivated(MakePlaylistCategories category)
        {
            TrackEntry track = MenuTrack;
            if (track == null)
                return;
            // The menu's song is the seed.
            PlaystreamObjects center = new PlaystreamObjects();
            center.Add(track);
            makePlaylist(category, center);
        }

        #endregion

        #region Actions menu

        private void cmuActions_OnSearchMenu()
        {
            // One search window is reused until it is closed or disposed.
            if (m_searchDlg == null || m_searchDlg.IsDisposed || m_searchDlg.FormClosed)
                m_searchDlg = new frmSearch(m_mainForm);
            m_searchDlg.Location = LocationForNewChildForm(m_searchDlg.Size);
            m_searchDlg.Show();
        }

        private void cmuActions_OnMakePlaylistActivated(MakePlaylistCategories category)
        {
            PlaystreamObjects center = new PlaystreamObjects();
            if (CenterTrack != null)
                center.Add(CenterTrack);
            makePlaylist(category, center);
        }

        /// <summary>
        /// Makes a playlist of the category around the seed songs and shows it in the playlist
        /// window, from which it is saved to the player.
        /// </summary>
        private void makePlaylist(MakePlaylistCategories category, PlaystreamObjects center)
        {
            // The playstream before the centre goes along as history.
            PlaystreamObjects history = m_playstreamCollection.Copy(0, m_playstreamCollection.CenterIndex, false);
            TrackCollection tracks = m_mainForm.playerControl.MakePlaylist(category, center, history);
            // Counted before the result is known, so a request that finds nothing still counts.
            switch (category)
            {
                case MakePlaylistCategories.FromSoundsLike: m_mainForm.appStats.SoundsLikePlaylists++; break;
                case MakePlaylistCategories.FromHistory: m_mainForm.appStats.HistoryPlaylists++; break;
                case MakePlaylistCategories.FromEra: m_mainForm.appStats.EraPlaylists++; break;
                case MakePlaylistCategories.FromGenre: m_mainForm.appStats.StylePlaylists++; break;
            }
            if (tracks == null || tracks.Count == 0)
            {
                m_mainForm.ApplicationMessageBoxOK("SelteZo could not find songs of your library for this playlist.");
                return;
            }
            // The name is the seed's name and the category without "From": a centre named "Blue"
            // with FromEra gives "Blue (Era)", and with no seed FromHistory gives "History
            // (History)".
            string seed = center.Count > 0 ? center[0].Name : "History";
            // Only one playlist window is open at a time; the old one closes first.
            if (playlistDlg != null && !playlistDlg.IsDisposed)
                playlistDlg.Close();
            playlistDlg = new frmPlaylist(m_mainForm, seed + " (" + category.ToString().Replace("From", string.Empty) + ")", tracks);
            playlistDlg.Location = LocationForNewChildForm(playlistDlg.Size);
            playlistDlg.Show();
        }

        /// <summary>
        /// Posts the playlist to the web site, where others can find it.
        /// </summary>
        private void cmuActions_OnPublishPlaylistActivated(DocPlaylist playlist)
        {
            // A guest, with no password, is offered registration instead, and the playlist is not
            // posted even when registration succeeds.
            if (m_mainForm.playerControl.UserOptions.PasswordDeCode.Length == 0)
            {
                // A guest: this feature needs a registered account
                frmFirstTime registration = new frmFirstTime(m_mainForm, false, true);
                registration.StartPosition = FormStartPosition.CenterScreen;
                registration.ShowDialog();
                if (registration.doRegister)
                    m_mainForm.register(false);
                return;
            }
            int id = m_mainForm.playerControl.publishPlaylist(playlist);
            // A positive ID means the site took the playlist.
            if (id > 0)
            {
                m_mainForm.appStats.PlaylistsShared++;
                m_mainForm.ApplicationMessageBoxOK("The playlist \"" + playlist.Name + "\" is posted on the SelteZo web site.", true);
            }
            else
            {
                m_mainForm.ApplicationMessageBoxOK("SelteZo could not post the playlist \"" + playlist.Name + "\" right now.");
            }
        }

        private void cmuActions_OnManagePlaylistMenu()
        {
            if (managePlaylistsDlg == null || managePlaylistsDlg.IsDisposed || managePlaylistsDlg.FormClosed)
                managePlaylistsDlg = new frmManagePubPlaylists(m_mainForm);
            managePlaylistsDlg.Location = LocationForNewChildForm(managePlaylistsDlg.Size);
            managePlaylistsDlg.Show();
        }

        private void cmuActions_OnOptionsMenu()
        {
            frmFirstSettings settings = new frmFirstSettings(m_mainForm);
            settings.Location = LocationForNewChildForm(settings.Size);
            // Modal: the window waits until the settings close.
            settings.ShowDialog();
        }

        private void cmuActions_OnLatestNewsMenu()
        {
            m_mainForm.openURLResource("http://" + m_mainForm.playerControl.UserOptions.Website, false);
        }

        private void cmuActions_OnAboutMenu()
        {
            // The version comes from the main form's assembly.
            m_mainForm.ApplicationMessageBoxOK("Cynolor DJ " + m_mainForm.m_version, true);
        }

        private void cmuActions_OnMenuHelp()
        {
            frmTutorial help = new frmTutorial(m_mainForm, string.Empty);
            help.Location = LocationForNewChildForm(help.Size);
            help.Show();
        }

        private void cmuActions_OnExitMenu()
        {
            m_mainForm.ExitApplication();
        }

        #endregion
    }
}
