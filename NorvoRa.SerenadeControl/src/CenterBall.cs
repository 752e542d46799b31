/*
 * Builds and drives a skinned player panel. It shows a strip of album covers cropped from an
 * off-screen bitmap, transport buttons, a five-level flavor slider, a position slider with
 * elapsed-time text, a two-label scrolling title marquee and a scan-status page. Most public
 * methods can be called from any thread: they marshal to the UI thread through Invoke or
 * BeginInvoke and hand off to a matching ui-prefixed method that does the work. uiPrepMove or
 * uiLoadSingleCover builds the cover bitmap through bufferCurrentImage. OnPaint then draws the
 * slice chosen by the scroll offset, direction and move amount, and layers the flavor artwork on
 * top. Clicks on child boxes are re-raised through the public handler fields, and the transport
 * controls stay disabled until SetupControlsForUse runs.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using UtilityLibrary.WinControls;
using NorvoRa.SerenadeLibrary;
using System.Threading;

namespace NorvoRa.SerenadeControl
{
	/// <summary>
	/// Summary description for CenterBall.
	/// </summary>
	public class CenterBall : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Every cover in the strip bitmap is this many pixels wide and starts at x 1, so cover i
		/// begins at 1 + 120 * i. OnPaint also crops exactly this width when it copies the strip
		/// into the cover area.
		/// </summary>
		public const int ALBUMCOVER_WIDTH = 120;
		public const int SLOW_MOVE_AMOUNT = 3;
		/// <summary>
		/// Also sets the 15 by 15 pixel size of the position slider's tracker images in
		/// LoadControlImages.
		/// </summary>
		public const int FAST_MOVE_AMOUNT = 15;
		/// <summary>
		/// Width of the marquee panel and the fixed label width. A title that measures wider than
		/// this switches the labels to AutoSize and lets the timer scroll them, and the leapfrog
		/// test in timerMarquee_Tick measures against this same width.
		/// </summary>
		public const int MARQUEE_WIDTH = 114;
		public const int MARQUEE_WIDTH_CHERRY = 90;
		public const int MARQUEE_LOCATION = 24;
		public const int MARQUEE_LOCATION_CHERRY = 48;
		/// <summary>
		/// START_PAD and TOP_PAD offset the covers inside the strip bitmap: covers start at x 1 and
		/// y 1, and the bottom border is drawn at the cover height plus TOP_PAD, one row below the
		/// last cover row.
		/// </summary>
		public const int START_PAD = 1; //Padding for start location
		public const int TOP_PAD = 1; //Padding for top
		/// <summary>
		/// PICPLAYLIST_SIZE is the square reserved in a cover's bottom-right corner for the
		/// playlist badge and its frame; PLAYLIST_IMAGE_SIZE is the badge image drawn inside that
		/// square.
		/// </summary>
		public const int PICPLAYLIST_SIZE = 24;
		public const int PLAYLIST_IMAGE_SIZE = 22;

		#region graphic members
		/// <summary>
		/// Full-size 163 by 254 box created in InitializeComponent. Its click, double-click and
		/// drag notifications are re-raised through the public handler fields, and the flavor
		/// animation invalidates and refreshes it for each frame.
		/// </summary>
		private TransparentPictureBox picBall;
		/// <summary>
		/// Box over the area where OnPaint draws the cover slice, at the box's Left and Top. Its
		/// cover click, right-click, enter, hover and leave notifications are forwarded to the
		/// public handler fields.
		/// </summary>
		public TransparentPictureBox picScroll;
		private TransparentPictureBox picNext;
		private TransparentPictureBox picPrevious;
		private TransparentPictureBox picPlay;
		private TransparentPictureBox picActions;
		private TransparentPictureBox picExpand;
		private TransparentPictureBox picSongTime;
		private TransparentPictureBox picClose;
		private TransparentPictureBox picMinimize;
		private TransparentPictureBox picScanStatusToggle;
		/// <summary>
		/// Playlist badge hit area that picPlaylistScroll places over the bottom-right corner of
		/// the visible cover. It starts disabled and is switched through picPlaylistEnable.
		/// </summary>
		public TransparentPictureBox picPlaylist;
		private TransparentPictureBox picPlayTrackButton;
		private TransparentPictureBox picPlayPlaylistButton;
		/// <summary>
		/// Scan-status page that holds the library counts, the time remaining and a progress
		/// marker. ShowInfoPanel and HideInfoPanel move picScanStatusToggle between this panel and
		/// the control itself.
		/// </summary>
		public System.Windows.Forms.Panel pnlStatus;
		/// <summary>
		/// Two labels that always hold the same title. When the title is too wide, both scroll left
		/// together and leapfrog each other in timerMarquee_Tick, so the text comes round again
		/// with a 10 pixel gap.
		/// </summary>
		private Label[] epArrMarques;

		/// <summary>
		/// Five base images indexed directly by csFlavorizer.Value in OnPaint, so the slider value
		/// has to stay between 0 and 4.
		/// </summary>
		private Bitmap[] m_arrFlavorizer;
		/// <summary>
		/// Off-screen strip that OnPaint crops into the cover area. bufferCurrentImage fills it
		/// only while it is null, so callers set it to null before a rebuild. The message screens
		/// replace it with a single panel the size of picScroll.
		/// </summary>
		private Bitmap m_bmpBalancing = null;
		/// <summary>
		/// Together with m_bmpImageEmpty, this is the backdrop of every status message drawn into
		/// m_bmpBalancing.
		/// </summary>
		private Bitmap m_bmpInnerBorder = null;
		private Bitmap m_bmpImageEmpty = null;

	    private Bitmap m_bmpPlaylistImage = null;
        private Bitmap m_bmpRedCherry = null;
	    private Bitmap m_bmpGreyCherry = null;
        /// <summary>
        /// Glow badge drawn in the bottom-right corner of covers whose advert type is RandomAdvert.
        /// </summary>
        private Bitmap m_cherry;

        /// <summary>
        /// Forms timer, so its ticks run on the UI thread and can move the labels directly. It is
        /// enabled only while the title needs scrolling, which is signalled by the first label's
        /// AutoSize flag.
        /// </summary>
        private System.Windows.Forms.Timer timerMarquee;
        private Panel pnlMarquee;
        /// <summary>
        /// Curve slider with levels 0 to 4. csFlavorizer_ValueChanged filters every change through
        /// m_flavForced and m_sliding before reporting it through OnFlavorizerClick.
        /// </summary>
        public UtilityLibrary.WinControls.CurveSkinnedSlider csFlavorizer;
        /// <summary>
        /// Position slider whose value ValueToTime reads as seconds. Its Enabled state also acts as
        /// the flag that tells uiSetupControlsForUse and uiDisableControls whether the controls are
        /// already live.
        /// </summary>
        private UtilityLibrary.WinControls.HSkinnedSlider hsPosition;
        private Label lblStatus_Top;
        private Label lblIdentifiedNum;
        private Label lblTotalLibraryNum;
        private Label lblIdentifiedLabel;
        private Label lblTotalIdentifiedNum;
        private Label lblRemainingLabel;
        private Label lblTotalTimeRemaining;
        private Label lblCherry;
        private TransparentPictureBox picToFullFlavorizer;
        /// <summary>
        /// Background thread that runs HandleToFullFlavorizer. Dispose aborts it, and that abort is
        /// what ends its otherwise endless loop.
        /// </summary>
        public Thread m_toFullFlavThread;

	    /// <summary>
	    /// Horizontal offset into m_bmpBalancing that OnPaint reads on every paint. uiPrepMove
	    /// resets it to 1, and SetDeltaScroll changes it between paints.
	    /// </summary>
	    private int m_deltaScroll = 0;
		/// <summary>
		/// Chooses between the forward and backward cropping formulas in OnPaint.
		/// </summary>
		private bool m_leftScroll=true;
		/// <summary>
		/// Number of covers a move spans. When scrolling right, OnPaint starts its crop at 120
		/// times this value and subtracts the offset.
		/// </summary>
		private int m_albumMoveAmount = 0;
		/// <summary>
		/// While true, flavor slider changes are put back to the previous value, and the tooltip
		/// says that songs are being scrolled.
		/// </summary>
		private bool m_sliding = false;
		private Bitmap m_bmpFlavorizerActivate=null;
		/// <summary>
		/// Position of the red fill in slider units. OnPaint maps it to a pixel x between 31 and
		/// 130.
		/// </summary>
		private int m_flavAnimPosition=0;
		/// <summary>
		/// One-shot flag for the red fill animation. The next paint consumes it, skipping the
		/// background, covers and artwork for that one frame.
		/// </summary>
		private bool m_flavAnimate = false;
		/// <summary>
		/// While true, the flavor slider is pinned to level 4 with an explanatory tooltip, both in
		/// the value handler and in the tooltip routine.
		/// </summary>
		private bool m_flavForced = false;
		/// <summary>
		/// Counts timer ticks since resetMarquee. Scrolling waits until the count passes 10, which
		/// is about 1.1 s at the 100 ms interval.
		/// </summary>
		private int m_marqueeTimerDelay = 0;
        private bool m_ballMoving = false;
	    private ImageList m_trackerImages;
		private ImageList m_flavorizerTrackerImages;

	    /// <summary>
	    /// True between MouseDown and MouseUp on the flavor slider. csFlavorizer_MouseMove updates
	    /// the tooltip and m_flavorValue only while it is set.
	    /// </summary>
	    private bool m_mouseDown = false;
		/// <summary>
		/// True while the user presses or clicks the position slider. setPlayerPosition ignores
		/// playback updates during that time, so the thumb is not moved out from under the pointer.
		/// </summary>
		private bool m_comingFromMove = false;
		private bool m_panelIsOpen = false;
		/// <summary>
		/// Chooses the arrow image for the closed status toggle: 1 for a grey title, 2 for a red
		/// advert title, and 3, the starting value, for the splash arrow used before any title is
		/// set.
		/// </summary>
		private int marqueeColor = 3;
		private string m_mediaPlayerName = String.Empty;
		#endregion

        #region events
        /// <summary>
        /// These are public delegate fields rather than events. Each private redirect checks its
        /// field for null before calling it, so any of them may be left unassigned.
        /// </summary>
        public transPicBoxMouseHandler OnMouseEvent;
        public transPicBoxEventHandler OnMouseDoneMoving;
        public transPicBoxEventHandler OnMouseClick;
        public transPicBoxEventHandler OnMouseDblClick;
        public transPicBoxEventHandler OnNextClick;
        public transPicBoxEventHandler OnPreviousClick;
        public transPicBoxEventHandler OnPlayClick;
        public transPicBoxEventHandler OnActionsClick;
        public transPicBoxEventHandler OnExpandClick;
        public transPicBoxEventHandler OnCloseClick;
        public transPicBoxEventHandler OnMinimizeClick;
        public transPicBoxEventHandler OnPlaySongClick;
        public transPicBoxEventHandler OnPlayPlaylistClick;
        public transAlbumCoverEventHandler OnAlbumCoverClick;
        public transAlbumCoverEventHandler OnAlbumCoverRightClick;
        public transAlbumCoverEventHandler OnAlbumCoverEnter;
        public transAlbumCoverEventHandler OnAlbumCoverHover;
        public transAlbumCoverEventHandler OnAlbumCoverLeave;
        public transAlbumCoverEventHandler OnFlavorizerClick;
        public transAlbumCoverEventHandler OnFlavorizerChangedForStats;
        public centerPositionEventHandler OnUserChangedPosition;
        #endregion
		
        #region member variables
        /// <summary>
        /// Every font size in the control is divided by this ratio, so a ratio of 1.25 turns the
        /// 8.5 pt marquee font into 6.8 pt and the 7 pt status font into 5.6 pt.
        /// </summary>
        private float width_ratio;
        private float height_ratio;
		private System.ComponentModel.Container components = null;
		#endregion 

        /// <summary>
        /// Supplies the scan statistics for the status page. It stays null until SetPlayerControl
        /// runs; until then uiRefreshInfoPanel's catch leaves the labels as they were.
        /// </summary>
        private SerenadeControl playerControl = null;
        #region background buffer crap
        /// <summary>
        /// Guards the one-time attachment of the slider and button handlers in
        /// uiSetupControlsForUse, so enabling the controls again after a disable does not subscribe
        /// them a second time.
        /// </summary>
        private bool m_firstCalculation = true;


        private SolidBrush m_grayWhiteBrush = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(149, 149, 149));
        private SolidBrush m_redBrush = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(178, 66, 66));
        /// <summary>
        /// Holds the same five points that the animated red fill in OnPaint reaches at its largest
        /// position, x 130.
        /// </summary>
        private System.Drawing.Drawing2D.GraphicsPath gpWhiteBackground = new System.Drawing.Drawing2D.GraphicsPath(
            new System.Drawing.Point[]{ 
              new System.Drawing.Point(31, 30), new System.Drawing.Point(56, 19), new System.Drawing.Point(130, 19), new System.Drawing.Point(130, 37), new System.Drawing.Point(31, 37)}, 
              new  byte[]{ 
             (byte)System.Drawing.Drawing2D.PathPointType.Start, (byte)System.Drawing.Drawing2D.PathPointType.Line, (byte)System.Drawing.Drawing2D.PathPointType.Line, (byte)System.Drawing.Drawing2D.PathPointType.Line, (byte)System.Drawing.Drawing2D.PathPointType.Line});
        /// <summary>
        /// Last flavor level chosen, either through uiSetFlavorizer or through the tracker-position
        /// buckets in uiSetFlavorizerTooltip. While songs are sliding, the slider is held at this
        /// level.
        /// </summary>
        int m_flavorValue = 0;
        #endregion
		private System.Windows.Forms.ToolTip tipInfo;

        /// <summary>
        /// Creates every child control in code, loads their skins and leaves the transport controls
        /// disabled. InitializeComponent has to run first because it creates picBall, whose
        /// handlers are attached later. The boxes and sliders also have to exist before
        /// LoadControlImages, which assigns their bitmaps. widthRatio scales the fonts.
        /// </summary>
        public CenterBall(float widthRatio, float heightRatio)
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            InitializeComponent();

            width_ratio = widthRatio;
            height_ratio = heightRatio;
            tipInfo = new System.Windows.Forms.ToolTip(components);
            picNext = new TransparentPictureBox(true);
            picPrevious = new TransparentPictureBox(true);
            picPlay = new TransparentPictureBox(true);
            picNext.Cursor = Cursors.Hand;
            picPrevious.Cursor = Cursors.Hand;
            picPlay.Cursor = Cursors.Hand;
            picNext.Size = new Size(32, 21);
            picNext.Location = new Point(110, 221);
            picPrevious.Size = new Size(33, 21);
            picPrevious.Location = new Point(21, 221);
            picPlay.Size = new Size(50, 23);
            picPlay.Location = new Point(57, 221);



            picActions = new TransparentPictureBox(true);
            picActions.Size = new Size(18, 19);
            picActions.Location = new Point(123, 195);
            picActions.Cursor = Cursors.Hand;

            picExpand = new TransparentPictureBox(true);
            picExpand.Size = new Size(18, 19);
            picExpand.Location = new Point(23, 195);
            picExpand.Cursor = Cursors.Hand;

            picClose = new TransparentPictureBox(true);
            picClose.Size = new Size(8, 12);
            picClose.Location = new Point(149,16);
            picClose.OnMouseClick+=new transPicBoxEventHandler(picClose_OnMouseClick);
            picClose.Cursor = Cursors.Hand;

            picMinimize = new TransparentPictureBox(true);
            picMinimize.Size = new Size(8, 12);
            picMinimize.Location = new Point(139,17);
            picMinimize.OnMouseClick +=new transPicBoxEventHandler(picMinimize_OnMouseClick);
            picMinimize.Cursor = Cursors.Hand;

            picPlayTrackButton = new TransparentPictureBox();
            picPlayPlaylistButton = new TransparentPictureBox();
            picPlayTrackButton.Cursor = Cursors.Hand;
            picPlayPlaylistButton.Cursor = Cursors.Hand;
            // These two hit areas sit under the underlined words drawn by uiPlayTrackInstructions.
            // The cover area starts at (21, 43), so text drawn at (37, 112) and (78, 112) in the
            // strip lands near (58, 155) and (99, 155) in the control, next to these boxes.
            picPlayTrackButton.Size = new Size(25, 14);
            picPlayTrackButton.Location = new Point(59, 154);
            picPlayTrackButton.OnMouseClick += new transPicBoxEventHandler(picPlayTrackButton_OnMouseClick);

            picPlayPlaylistButton.Size = new Size(38, 14);
            picPlayPlaylistButton.Location = new Point(98, 154);
            picPlayPlaylistButton.OnMouseClick += new transPicBoxEventHandler(picPlayPlaylistButton_OnMouseClick);

            // They stay disabled until uiPlayTrackInstructions enables them, and uiLoadSingleCover
            // disables them again once a track is shown.
            this.picPlayTrackButton.Enabled = false;
            this.picPlayPlaylistButton.Enabled = false;


            picSongTime = new TransparentPictureBox(true);
            picSongTime.Size = new Size(35, 8);
            picSongTime.Location = new Point(65, 209);
            picSongTime.Font = new Font("Arial", 6f / this.width_ratio);
            picSongTime.CenterText = true;
            picSongTime.TextChangeRefresh = true;
            picSongTime.BackColor = Color.FromArgb(189, 189, 189);


            csFlavorizer = new UtilityLibrary.WinControls.CurveSkinnedSlider();
            csFlavorizer.BackColor = System.Drawing.Color.Transparent;
            csFlavorizer.Name = "csFlavorizer";
            csFlavorizer.Size = new System.Drawing.Size(124, 33);
            csFlavorizer.Location = new Point(20, 0);
            // Five levels, 0 to 4, one for each base image loaded into m_arrFlavorizer.
            csFlavorizer.Maximum = 4;
            csFlavorizer.Minimum = 0;
            csFlavorizer.TransBackground = true;

            hsPosition = new UtilityLibrary.WinControls.HSkinnedSlider();
            hsPosition.Name = "hsPosition";
            hsPosition.Size = new Size(67, 11);
            hsPosition.Location = new Point(49, 197);
            // The range stays 0 to 100 until SetMaxPosition sets a new upper bound. ValueToTime
            // reads the value as seconds.
            hsPosition.Maximum = 100;
            hsPosition.Minimum = 0;

            // Must come after the boxes and sliders above exist, because it assigns their idle and
            // active bitmaps, tracker images and curve points.
            LoadControlImages();

            picBall.OnMouseClick += new transPicBoxEventHandler(picBall_OnMouseClick);
            picBall.OnMouseDblClick += new transPicBoxEventHandler(picBall_OnMouseDblClick);
            picBall.OnMouseEvent += new transPicBoxMouseHandler(picBall_OnMouseEvent);
            picBall.OnMouseDoneMoving += new transPicBoxEventHandler(picBall_OnMouseDoneMoving);

            picScroll = new TransparentPictureBox();
            picScroll.ForwardsOffset = true;
            picScroll.AlbumCoverBlockLocation = new System.Drawing.Point(0, 0);
            picScroll.AlbumCoverPadding = new System.Drawing.Point(0, 0);
            picScroll.AlbumCoverSize = new System.Drawing.Size(ALBUMCOVER_WIDTH, ALBUMCOVER_WIDTH);
            // One pixel wider than a cover, and 148 tall, so the caption box under the cover (y
            // 126 to 142) fits inside.
            picScroll.Size = new Size(121, 148);
            picScroll.BackColor = Color.Transparent;
            picScroll.Cursor = Cursors.Hand;
            picScroll.Tag = 0;
            picScroll.Location = new Point(21, 43);
            picScroll.OnTransPicMouseEnter += new transAlbumCoverEventHandler(picScroll_OnAlbumCoverEnter);
            picScroll.OnTransPicMouseHover += new transAlbumCoverEventHandler(picScroll_OnAlbumCoverHover);
            picScroll.OnTransPicMouseLeave += new transAlbumCoverEventHandler(picScroll_OnAlbumCoverLeave);
            picScroll.OnAlbumCoverRightClick += new transAlbumCoverEventHandler(picScroll_OnAlbumCoverRightClick);
            // Needs m_bmpImageEmpty and m_bmpInnerBorder from LoadControlImages and the picScroll
            // size set just above. It paints the "Initializing..." panel into m_bmpBalancing.
            startupEmptyImage();
			
            #region initialize track name marquee
			// Both labels start at x 0 with the fixed width. uiSetSingleTrackText later sets their
			// text, size and alignment, and resetMarquee places the second label after the first.
			epArrMarques = new Label[2];
			for(int i=0;i<epArrMarques.Length;i++)
			{
				epArrMarques[i]=  new Label();
				epArrMarques[i].Name="lblMarquee"+i;
				epArrMarques[i].BorderStyle = System.Windows.Forms.BorderStyle.None;
				epArrMarques[i].BackColor=Color.Transparent;
				epArrMarques[i].Font=new Font("Arial",8.5f / this.width_ratio);
				epArrMarques[i].ForeColor=Color.FromArgb(29,29,29);
				epArrMarques[i].Size = new Size(MARQUEE_WIDTH,20);
				epArrMarques[i].Location=new Point(0,0);
				epArrMarques[i].TextAlign=ContentAlignment.BottomLeft;
			}
			pnlMarquee=new Panel();
			pnlMarquee.BackColor = Color.FromArgb(149,149,149);
			pnlMarquee.Name="pnlMarquee";
			pnlMarquee.BorderStyle=BorderStyle.None;
			pnlMarquee.Size = new Size(MARQUEE_WIDTH,23);
			pnlMarquee.Location=new Point(24,165);
			pnlMarquee.Controls.Add(epArrMarques[0]);
			pnlMarquee.Controls.Add(epArrMarques[1]);
			// Stays hidden until uiLoadSingleCover or uiMarqueeCleanup makes it visible after a
			// title is set.
			pnlMarquee.Visible=false;


			// The 100 ms interval sets the scroll speed: 2 pixels per tick, or about 20 pixels a
			// second.
			timerMarquee=new System.Windows.Forms.Timer();
			timerMarquee.Enabled=false;
			timerMarquee.Interval=100;
			timerMarquee.Tick+=new EventHandler(timerMarquee_Tick);
            #endregion

            Controls.Add(this.picSongTime);
            Controls.Add(csFlavorizer);
            Controls.Add(hsPosition);
            Controls.Add(pnlMarquee);
            Controls.Add(picScroll);
            Controls.Add(picNext);
            Controls.Add(picPrevious);
            Controls.Add(picPlay);
            Controls.Add(picActions);
            Controls.Add(picExpand);
            Controls.Add(picClose);
            Controls.Add(picMinimize);
            Controls.Add(picPlayTrackButton);
            Controls.Add(picPlayPlaylistButton);


            //SO THAT THE FLAVORIZER REMAINS ON TOP
            this.picSongTime.BringToFront();
            // BringToFront puts each control above those brought forward before it, so this order
            // sets the final stacking. The flavor slider ends up above the cover and the marquee,
            // and the buttons brought later end up above the slider.
            this.picScroll.BringToFront();
            this.pnlMarquee.BringToFront();
            this.picNext.BringToFront();
            this.picPrevious.BringToFront();
            this.picPlay.BringToFront();
            this.picActions.BringToFront();
            this.csFlavorizer.BringToFront();
            this.hsPosition.BringToFront();
            this.picExpand.BringToFront();
            this.picClose.BringToFront();
            this.picMinimize.BringToFront();
            this.picPlayTrackButton.BringToFront();
            this.picPlayPlaylistButton.BringToFront();

            // Animated cherry image laid over the cover area at (57, 54). It starts hidden at the
            // back; uiShowToFullFlavorizer brings it forward while HandleToFullFlavorizer animates
            // it.
            this.picToFullFlavorizer = new TransparentPictureBox();
            this.picToFullFlavorizer.Name = "picToFullFlavorizer";
            this.picToFullFlavorizer.Size = new Size(57, 100);
            this.picToFullFlavorizer.Location = new Point(picScroll.Left + 36, picScroll.Top + 11);
            this.picToFullFlavorizer.Visible = false;
            this.Controls.Add(this.picToFullFlavorizer);
            this.picToFullFlavorizer.SendToBack();
            // Each of the four image properties gets its own Bitmap built from a fresh resource
            // stream, so they are separate objects.
            string resourceName = "SerenadeControl.Resources.cherry_rotating.png";
            Stream dataStream = this.GetType().Assembly.GetManifestResourceStream(resourceName);
            this.picToFullFlavorizer.BitmapPlaceHolder = new Bitmap(dataStream);
            this.picToFullFlavorizer.BitmapEmpty = new Bitmap(this.GetType().Assembly.GetManifestResourceStream(resourceName));
            this.picToFullFlavorizer.NewAlbumCover = new Bitmap(this.GetType().Assembly.GetManifestResourceStream(resourceName));
            this.picToFullFlavorizer.PreviousImage = new Bitmap(this.GetType().Assembly.GetManifestResourceStream(resourceName));
            this.picToFullFlavorizer.FlipBackColor = Color.White;
            this.picToFullFlavorizer.BackColor = Color.White;
			

            //Initialize to false by default.
            picPlay.Tag = false;
            #region scanning page
            // These tooltips last until setupTooltips calls RemoveAll, which clears them together
            // with every other tooltip on this component.
            this.tipInfo = new System.Windows.Forms.ToolTip(this.components);
            this.tipInfo.InitialDelay = 1000;
            this.tipInfo.ShowAlways = true;
            this.tipInfo.SetToolTip(this.picExpand, "Expand/Collapse wings");
            this.tipInfo.SetToolTip(this.hsPosition, "Song position");
            this.tipInfo.SetToolTip(this.picActions, "Menu");
            this.tipInfo.SetToolTip(this.picPrevious, "Previous song");
            this.tipInfo.SetToolTip(this.picNext, "Next song");
            this.tipInfo.SetToolTip(this.picPlay, "Play/Pause");
            this.tipInfo.SetToolTip(this.picClose, "Exit");
            this.tipInfo.SetToolTip(this.picMinimize, "Minimize");

            pnlStatus = new System.Windows.Forms.Panel();
            this.pnlStatus.Size = new System.Drawing.Size(119, 64);
            this.pnlStatus.Location = new System.Drawing.Point(22, 126);
            this.pnlStatus.Visible = false;
            this.pnlStatus.Paint += new System.Windows.Forms.PaintEventHandler(pnlStatus_Paint);
            this.pnlStatus.BackgroundImage = new System.Drawing.Bitmap(this.GetType().Assembly.GetManifestResourceStream("SerenadeControl.Resources.scanning_base.png"));
            this.Controls.Add(this.pnlStatus);

            // Toggle arrow that sits on the control while the status page is closed and inside
            // pnlStatus while it is open. It stays hidden until ShowInfoPanel, HideInfoPanel or
            // uiMarqueeCleanup shows it.
            picScanStatusToggle = new TransparentPictureBox(true);
            this.picScanStatusToggle.Size = new System.Drawing.Size(21, 8);
            this.picScanStatusToggle.Visible = false;
            this.picScanStatusToggle.OnMouseClick += new transPicBoxEventHandler(picScanStatusToggle_OnMouseClick);
            this.picScanStatusToggle.Cursor = System.Windows.Forms.Cursors.Hand;

            lblStatus_Top = new System.Windows.Forms.Label();
            this.lblStatus_Top.Size = new System.Drawing.Size(120, 12);
            this.lblStatus_Top.Location = new Point(0, 7);
            this.lblStatus_Top.Text = "Quick Scanning Library";
            this.lblStatus_Top.TextAlign = ContentAlignment.MiddleCenter;
            this.lblStatus_Top.Font = new System.Drawing.Font("Arial", 7f / this.width_ratio);
            this.lblStatus_Top.ForeColor = System.Drawing.Color.Black;
            this.lblStatus_Top.BackColor = System.Drawing.Color.Transparent;
            

            lblIdentifiedNum = new System.Windows.Forms.Label();
            this.lblIdentifiedNum.Size = new System.Drawing.Size(10, 12);
            this.lblIdentifiedNum.Location = new Point(6, 29);
            this.lblIdentifiedNum.Text = "0";
            this.lblIdentifiedNum.Font = new System.Drawing.Font("Arial", 7f / this.width_ratio);
            this.lblIdentifiedNum.ForeColor = System.Drawing.Color.Black;
            this.lblIdentifiedNum.BackColor = System.Drawing.Color.Transparent;

            // The label texts set here are replaced by uiRefreshInfoPanel. uiShowInfoPanel
            // refreshes before making the panel visible, so a successful refresh means these first
            // texts never appear.
            lblTotalLibraryNum = new System.Windows.Forms.Label();
            this.lblTotalLibraryNum.Size = new System.Drawing.Size(40, 12);
            this.lblTotalLibraryNum.Location = new Point(74, 29);
            this.lblTotalLibraryNum.TextAlign = ContentAlignment.MiddleRight;
            this.lblTotalLibraryNum.Text = "3051";
            this.lblTotalLibraryNum.Font = new System.Drawing.Font("Arial", 7f / this.width_ratio);
            this.lblTotalLibraryNum.ForeColor = System.Drawing.Color.Black;
            this.lblTotalLibraryNum.BackColor = System.Drawing.Color.Transparent;
            

            lblIdentifiedLabel = new System.Windows.Forms.Label();
            this.lblIdentifiedLabel.Size = new System.Drawing.Size(52, 12);
            this.lblIdentifiedLabel.Location = new Point(1, 40);
            this.lblIdentifiedLabel.Text = "Identified:";
            this.lblIdentifiedLabel.TextAlign = ContentAlignment.MiddleRight;
            this.lblIdentifiedLabel.Font = new System.Drawing.Font("Arial", 7f / this.width_ratio);
            this.lblIdentifiedLabel.ForeColor = System.Drawing.Color.Black;
            this.lblIdentifiedLabel.BackColor = System.Drawing.Color.Transparent;

            lblTotalIdentifiedNum = new System.Windows.Forms.Label();
            this.lblTotalIdentifiedNum.Size = new System.Drawing.Size(60, 12);
            this.lblTotalIdentifiedNum.Location = new Point(55, 40);
            this.lblTotalIdentifiedNum.Text = "2900";
            this.lblTotalIdentifiedNum.TextAlign = ContentAlignment.MiddleLeft;
            this.lblTotalIdentifiedNum.Font = new System.Drawing.Font("Arial", 7f / this.width_ratio);
            this.lblTotalIdentifiedNum.ForeColor = System.Drawing.Color.Black;
            this.lblTotalIdentifiedNum.BackColor = System.Drawing.Color.Transparent;
            

            lblRemainingLabel = new System.Windows.Forms.Label();
            this.lblRemainingLabel.Size = new System.Drawing.Size(52,12);
            this.lblRemainingLabel.Location = new Point(1, 51);
            this.lblRemainingLabel.Text = "Remaining:";
            this.lblRemainingLabel.TextAlign = ContentAlignment.MiddleRight;
            this.lblRemainingLabel.Font = new System.Drawing.Font("Arial", 7f / this.width_ratio);
            this.lblRemainingLabel.ForeColor = System.Drawing.Color.Black;
            this.lblRemainingLabel.BackColor = System.Drawing.Color.Transparent;

            lblTotalTimeRemaining = new System.Windows.Forms.Label();
            this.lblTotalTimeRemaining.Size = new System.Drawing.Size(60, 12);
            this.lblTotalTimeRemaining.Location = new Point(55, 51);
            this.lblTotalTimeRemaining.Text = "00:35";
            this.lblTotalTimeRemaining.TextAlign = ContentAlignment.MiddleLeft;
            this.lblTotalTimeRemaining.Font = new System.Drawing.Font("Arial", 7f / this.width_ratio);
            this.lblTotalTimeRemaining.ForeColor = System.Drawing.Color.Black;
            this.lblTotalTimeRemaining.BackColor = System.Drawing.Color.Transparent;
            

            // A 3 by 6 black marker whose Left is set by uiRefreshInfoPanel from the identified
            // percentage. The starting location here is overwritten there.
            lblCherry = new System.Windows.Forms.Label();
            this.lblCherry.Size = new System.Drawing.Size(3, 6);
            this.lblCherry.Location = new System.Drawing.Point(CenterBall.MARQUEE_WIDTH_CHERRY, CenterBall.PLAYLIST_IMAGE_SIZE);
            this.lblCherry.BackColor = System.Drawing.Color.Black;
            this.lblTotalIdentifiedNum.BringToFront();
            this.lblTotalTimeRemaining.BringToFront();
            this.lblCherry.BringToFront();
            
            this.pnlStatus.Controls.Add(this.lblStatus_Top);
            this.pnlStatus.Controls.Add(this.lblIdentifiedNum);
            this.pnlStatus.Controls.Add(this.lblTotalLibraryNum);
            this.pnlStatus.Controls.Add(this.lblIdentifiedLabel);
            this.pnlStatus.Controls.Add(this.lblTotalIdentifiedNum);
            this.pnlStatus.Controls.Add(this.lblRemainingLabel);
            this.pnlStatus.Controls.Add(this.lblTotalTimeRemaining);
            this.pnlStatus.Controls.Add(this.lblCherry);
            #endregion

            // Every control a user could act on starts disabled. uiSetupControlsForUse enables
            // them, swaps in the normal skins and attaches the handlers.
            csFlavorizer.Enabled = false;
            hsPosition.Enabled = false;
            picExpand.Enabled = false;
            picActions.Enabled = false;
            picPlay.Enabled = false;
            picPrevious.Enabled = false;
            picNext.Enabled = false;

            // Runs last, so the playlist badge is added after, and brought in front of, every
            // other child control.
            picPlaylistScroll();
        }//end constructor

        /// <summary>
        /// Only stores the reference. The status page cannot show figures until this has been
        /// called.
        /// </summary>
        public void SetPlayerControl(SerenadeControl playerControl)
        {
            this.playerControl = playerControl;
        }
		#region public methods

        /// <summary>
        /// Places the badge in the bottom-right corner of the visible cover: x = 21 + 1 + 120 - 24
        /// - 1 = 117 and y = 43 + 1 + 120 - 24 = 140. bufferCurrentImage uses the same offsets for
        /// the badge frame drawn into the strip.
        /// </summary>
        private void picPlaylistScroll()
        {
            picPlaylist = null;
            picPlaylist = new TransparentPictureBox();
            picPlaylist.EnableAffectsVisible = true;
            picPlaylist.Enabled = false;
            picPlaylist.BackColor = Color.Transparent;
            picPlaylist.Tag = 0;
            picPlaylist.Size = new Size(PICPLAYLIST_SIZE, PICPLAYLIST_SIZE);
            picPlaylist.Cursor = Cursors.Hand;

            picPlaylist.Location = new Point(picScroll.Left + START_PAD + ALBUMCOVER_WIDTH - PICPLAYLIST_SIZE - START_PAD, picScroll.Top + TOP_PAD + ALBUMCOVER_WIDTH - PICPLAYLIST_SIZE);
            Controls.Add(picPlaylist);
            picPlaylist.BringToFront();
        }

        /// <summary>
        /// Uses Invoke, so the calling thread waits until the controls are enabled. The Set methods
        /// further down only post their change.
        /// </summary>
        public void SetupControlsForUse()
        {
            if (InvokeRequired)
            {
                MethodInvoker mi = new MethodInvoker(uiSetupControlsForUse);
                Invoke(mi, new object[] { });
            }
            else
                uiSetupControlsForUse();
        }
        public void uiSetupControlsForUse()
        {
            try
            {
                // hsPosition.Enabled marks the live state, so a second call returns here before it
                // can attach the cover click handler again.
                if (this.hsPosition.Enabled)
                    return;

                // Attached on every enable and detached in uiDisableControls, so cover clicks
                // reach OnAlbumCoverClick only while the controls are live.
                picScroll.OnAlbumCoverClick += new transAlbumCoverEventHandler(picScroll_OnAlbumCoverClick);

                this.picExpand.Enabled = true;
                this.picActions.Enabled = true;
                this.picPlay.Enabled = true;
                this.picPrevious.Enabled = true;
                this.picNext.Enabled = true;

                // Replaces the disabled idle skins loaded in LoadControlImages with the normal
                // ones. The active skins do not change.
                string resourceName = "SerenadeControl.Resources.button_prev_idle.png";
                Stream dataStream = GetType().Assembly.GetManifestResourceStream(resourceName);
                picPrevious.BitmapIdle = new Bitmap(dataStream);

                resourceName = "SerenadeControl.Resources.button_next_idle.png";
                dataStream = GetType().Assembly.GetManifestResourceStream(resourceName);
                picNext.BitmapIdle = new Bitmap(dataStream);

                resourceName = "SerenadeControl.Resources.button_play_idle.png";
                dataStream = GetType().Assembly.GetManifestResourceStream(resourceName);
                picPlay.BitmapIdle = new Bitmap(dataStream);

                resourceName = "SerenadeControl.Resources.button_actions_idle.png";
                dataStream = GetType().Assembly.GetManifestResourceStream(resourceName);
                picActions.BitmapIdle = new Bitmap(dataStream);

                resourceName = "SerenadeControl.Resources.button_expand_idle.png";
                dataStream = GetType().Assembly.GetManifestResourceStream(resourceName);
                picExpand.BitmapIdle = new Bitmap(dataStream);

                // Slider and button handlers stay attached across later disables; the disabled
                // controls keep them from firing. Only the first enable subscribes them.
                if (this.m_firstCalculation)
                {
                    m_firstCalculation = false;
                    this.hsPosition.MouseMove += new MouseEventHandler(hsPosition_MouseMove);
                    this.hsPosition.Click += new EventHandler(hsPosition_Click);
                    this.hsPosition.MouseUp += new MouseEventHandler(hsPosition_MouseUp);
                    this.hsPosition.MouseDown += new MouseEventHandler(hsPosition_MouseDown);
                    this.csFlavorizer.MouseUp += new MouseEventHandler(csFlavorizer_MouseUp);
                    this.csFlavorizer.MouseMove += new MouseEventHandler(csFlavorizer_MouseMove);
                    this.csFlavorizer.ValueChanged += new EventHandler(csFlavorizer_ValueChanged);
                    this.csFlavorizer.MouseDown += new MouseEventHandler(csFlavorizer_MouseDown);
                    this.picNext.OnMouseClick += new transPicBoxEventHandler(picNext_OnMouseClick);
                    this.picPrevious.OnMouseClick += new transPicBoxEventHandler(picPrevious_OnMouseClick);
                    this.picPlay.OnMouseClick += new transPicBoxEventHandler(picPlay_OnMouseClick);
                    this.picExpand.OnMouseClick += new transPicBoxEventHandler(picExpand_OnMouseClick);
                    this.picActions.OnMouseClick += new transPicBoxEventHandler(picActions_OnMouseClick);
                }

                // Set last because hsPosition.Enabled is the live flag checked at the top. If an
                // earlier step throws, the catch swallows it and the flag stays false, so a later
                // call runs the routine again.
                this.hsPosition.Enabled = true;
                this.csFlavorizer.Enabled=true;
            }
            catch { }
        }

        public void DisableControls()
        {
            if (InvokeRequired)
            {
                MethodInvoker mi = new MethodInvoker(uiDisableControls);
                Invoke(mi, new object[] { });
            }
            else
                uiDisableControls();
        }
        /// <summary>
        /// Mirror of uiSetupControlsForUse. It returns at once if the controls are already
        /// disabled; otherwise it detaches the cover click handler, restores the disabled skins and
        /// disables the controls, ending with the two sliders.
        /// </summary>
        public void uiDisableControls()
        {
            if (!this.hsPosition.Enabled)
                return;

            // Removing with a new delegate instance works because delegate equality compares the
            // target and the method.
            picScroll.OnAlbumCoverClick -= new transAlbumCoverEventHandler(picScroll_OnAlbumCoverClick);

            string resourceName = "SerenadeControl.Resources.button_prev_disabled.png";
            Stream dataStream = GetType().Assembly.GetManifestResourceStream(resourceName);
            picPrevious.BitmapIdle = new Bitmap(dataStream);

            resourceName = "SerenadeControl.Resources.button_next_disabled.png";
            dataStream = GetType().Assembly.GetManifestResourceStream(resourceName);
            picNext.BitmapIdle = new Bitmap(dataStream);

            resourceName = "SerenadeControl.Resources.button_play_disabled.png";
            dataStream = GetType().Assembly.GetManifestResourceStream(resourceName);
            picPlay.BitmapIdle = new Bitmap(dataStream);

            resourceName = "SerenadeControl.Resources.button_actions_disabled.png";
            dataStream = GetType().Assembly.GetManifestResourceStream(resourceName);
            picActions.BitmapIdle = new Bitmap(dataStream);

            resourceName = "SerenadeControl.Resources.button_expand_disabled.png";
            dataStream = GetType().Assembly.GetManifestResourceStream(resourceName);
            picExpand.BitmapIdle = new Bitmap(dataStream);

            this.picExpand.Enabled = false;
            this.picActions.Enabled = false;
            this.picPlay.Enabled = false;
            this.picPrevious.Enabled = false;
            this.picNext.Enabled = false;

            this.hsPosition.Enabled = false;
            this.csFlavorizer.Enabled = false;
        }

        /// <summary>
        /// Posts with BeginInvoke and returns at once, so the badge changes only when the UI thread
        /// handles the message. BeginInvoke needs the control's window handle to exist.
        /// </summary>
        public void picPlaylistEnable(bool enable)
        {
            delegate_bool edpl = new delegate_bool(uiControlsPicPlaylistEnable);
            BeginInvoke(edpl, new object[] { enable });
        }
        private void uiControlsPicPlaylistEnable(bool enable)
        {
            picPlaylist.Enabled = enable;
        }
        /// <summary>
        /// Also posted, so IgnoreValue changes only after messages already queued on the UI thread
        /// have run.
        /// </summary>
        public void csFlavorizerIgnoreValue(bool ignore)
        {
            delegate_bool edpl = new delegate_bool(uiFlavorizerIgnoreValue);
            BeginInvoke(edpl, new object[] { ignore });
        }
        public void uiFlavorizerIgnoreValue(bool ignore)
        {
            csFlavorizer.IgnoreValue = ignore;
        }

        public bool Sliding
        {
            get { return m_sliding; }
        }
        /// <summary>
        /// Each Set method in this group posts its change with BeginInvoke. Reading the matching
        /// property right after a Set can therefore still return the old value, even on the UI
        /// thread.
        /// </summary>
        public void SetSliding(bool boolValue)
        {
            delegate_bool edbl = new delegate_bool(uiSetSliding);
            BeginInvoke(edbl, new object[] { boolValue });
        }
        private void uiSetSliding(bool boolValue)
        {
            m_sliding = boolValue;
        }
        /// <summary>
        /// OnPaint reads this offset on every paint, so a new value shows only after the next
        /// paint, such as one posted by DoRefresh.
        /// </summary>
        public int DeltaScroll
        {
            get { return m_deltaScroll; }
		}
		public void SetDeltaScroll(int intValue)
		{
			delegate_int edint=new delegate_int(uiSetDeltaScroll);
			BeginInvoke(edint,new object[] {intValue});
		}
		private void uiSetDeltaScroll(int intValue)
		{
			m_deltaScroll=intValue;
		}

        /// <summary>
        /// OnPaint uses this only for right scrolling, as the count of cover widths it counts back
        /// from.
        /// </summary>
        public int AlbumMoveAmount
        {
            get { return m_albumMoveAmount; }
		}
		public void SetAlbumMoveAmount(int intValue)
		{
			delegate_int edint=new delegate_int(uiSetAlbumMoveAmount);
			BeginInvoke(edint,new object[] {intValue});
		}
		private void  uiSetAlbumMoveAmount(int intValue)
		{
			m_albumMoveAmount=intValue;
		}
        public bool LeftScroll
        {
            get { return m_leftScroll; }
		}
		public void SetLeftScroll(bool boolValue)
		{
			delegate_bool edbl=new delegate_bool(uiSetLeftScroll);
			BeginInvoke(edbl,new object[] {boolValue});
		}
		private void uiSetLeftScroll(bool boolValue)
		{
			m_leftScroll=boolValue;
		}

        /// <summary>
        /// When this is true, both the value handler and the tooltip routine force the slider to
        /// level 4.
        /// </summary>
        public bool FlavorizerForced
        {
			get{return m_flavForced;}
		}
		public void SetFlavorizerForced(bool boolValue)
		{
			delegate_bool edbl=new delegate_bool(uiSetFlavorizerForced);
			this.BeginInvoke(edbl,new object[]{boolValue});
		}
		//flavorizer enforced.
		private void uiSetFlavorizerForced(bool boolValue)
		{
			m_flavForced=boolValue;
            // Runs the tooltip logic straight away by pretending the button is held. m_mouseDown
            // is forced true so csFlavorizer_MouseMove does not return early, and then it is put
            // back to the real button state.
            bool forceBkup = m_mouseDown;
            m_mouseDown = true;
            csFlavorizer_MouseMove(this, new MouseEventArgs(System.Windows.Forms.MouseButtons.Left, 0, 0, 0, 0));
            m_mouseDown = forceBkup;

		}
        public int PlayerPosition
        {
            get { return hsPosition.Value; }
		}
		/// <summary>
		/// Posted, so a stream of position updates from a playback thread never blocks that thread
		/// on the UI.
		/// </summary>
		public void SetPlayerPosition(int intValue)
		{
			delegate_int edint=new delegate_int(setPlayerPosition);
			BeginInvoke(edint,new object[] {intValue});
		}
		/// <summary>
		/// Called from within a delegate.
		/// </summary>
		/// <param name="intValue"></param>
		private void setPlayerPosition(int intValue)
		{
            try
            {
                // Skipped while the user presses or clicks the slider. Any exception from the
                // write is swallowed and that update is dropped.
                if (!m_comingFromMove)
                {
                    hsPosition.Value = intValue;
                    picSongTime.Text = ValueToTime();
                }
            }
            catch (System.Exception)
            {
            }

        }

        /// <summary>
        /// Uses Invoke, so a caller on another thread waits until the time text has been repainted.
        /// </summary>
        public void picTrackTimeRefresh()
        {
            if (InvokeRequired)
            {
                MethodInvoker mi = new MethodInvoker(uiPicTrackTimeRefresh);
                Invoke(mi, new object[] { });
            }
            else
                uiPicTrackTimeRefresh();
        }
        public void uiPicTrackTimeRefresh()
        {
            this.picSongTime.Refresh();
        }

        /// <summary>
        /// Formats the position value as seconds. 3725 is 1 h 2 min 5 s and gives "01:02:05", while
        /// 125 gives "02:05" with no hour part. It returns an empty string only when the flavor
        /// slider's Maximum is 100.
        /// </summary>
        public string ValueToTime()
        {

            if (csFlavorizer.Maximum == 100)
            {
                return String.Empty;
            }
            // The value times 1000 is an int, so positions up to 2,147,483 seconds convert without
            // overflow.
            TimeSpan ts = new TimeSpan(0, 0, 0, 0, hsPosition.Value * 1000);
            ts = ts.Subtract(new TimeSpan(0, 0, 0, 0, ts.Milliseconds));
            //get rid of milliseconds
            string str = string.Empty;
            if (ts.Hours > 0)
            {
                str = String.Format("{0:00}:", ts.Hours); //00:01:02 
            }
            // Minutes and seconds are taken from the totals modulo 60, so time already shown as
            // hours is not counted again: 3725 gives 62 % 60 = 2 minutes and 3725 % 60 = 5
            // seconds.
            str += String.Format("{0:00}:{1:00}", ((int)ts.TotalMinutes) % 60, ((int)ts.TotalSeconds) % 60);
            return str;
        }
        public int MaxPosition
        {
            get { return hsPosition.Maximum; }
		}
		/// <summary>
		/// Posted like the other setters. A setPlayerPosition value above the old maximum that
		/// arrives first is written before this new maximum applies.
		/// </summary>
		public void SetMaxPosition(int intValue)
		{
			delegate_int edint=new delegate_int(uiSetMaxPosition);
			BeginInvoke(edint,new object[] {intValue});
		}
		private void uiSetMaxPosition(int intValue)
		{
			hsPosition.Maximum=intValue;
		}
        /// <summary>
        /// Has a direct setter as well as the posted SetIsPanelOpen. Both only store the flag and
        /// change no control.
        /// </summary>
        public bool IsPanelOpen
        {
            get { return m_panelIsOpen; }
            set { m_panelIsOpen = value; }
		}
		public void SetIsPanelOpen(bool boolValue)
		{
			delegate_bool edbl=new delegate_bool(uiSetIsPanelOpen);
			BeginInvoke(edbl,new object[] {boolValue});
		}
		private void uiSetIsPanelOpen(bool boolValue)
		{
			m_panelIsOpen=boolValue;
		}
        /// <summary>
        /// Calls Invoke without checking InvokeRequired, which also works on the UI thread, and
        /// waits until the panel is shown.
        /// </summary>
        public void ShowInfoPanel(int pageNumber)
        {
            delegate_int mi = new delegate_int(uiShowInfoPanel);
            Invoke(mi, new object[] { pageNumber });
        }
        public void uiShowInfoPanel(int pageNumber)
        {
            try
            {
                this.Controls.Remove(this.picScanStatusToggle);
            }
            catch (System.Exception)
            {
            }
            
            this.pnlStatus.Controls.Add(this.picScanStatusToggle);
            // The toggle moves into the panel's top edge at (50, 1) and points up, offering to
            // close the page.
            this.picScanStatusToggle.Location = new System.Drawing.Point(50, 1);
            this.picScanStatusToggle.Image= new System.Drawing.Bitmap(this.GetType().Assembly.GetManifestResourceStream("SerenadeControl.Resources.top_arrow.png"));
            this.tipInfo.SetToolTip(this.picScanStatusToggle, "Hide song scanning status");
            this.picScanStatusToggle.Visible = true;
            this.picScanStatusToggle.BringToFront();
			// Refreshes the figures before the panel becomes visible, so when the refresh succeeds
			// the page first appears with current numbers.
			RefreshInfoPanel();
            this.pnlStatus.Visible = true;
            this.pnlStatus.BringToFront();


        }

        public void RefreshInfoPanel()
        {
            if (this.InvokeRequired)
            {
                MethodInvoker mi = new MethodInvoker(uiRefreshInfoPanel);
                this.Invoke(mi);
            }
            else
            {
                uiRefreshInfoPanel();
            }
        }
        /// <summary>
        /// Chooses one of three phases: quick scanning, background matching or finished. It fills
        /// the time label for that phase, then updates the counts and the marker. Any exception in
        /// the outer try, including a null playerControl, leaves the labels as they were.
        /// </summary>
        private void uiRefreshInfoPanel()
        {
            try
            {

                Options settingsFile = new Options();

                if (playerControl.InQuickScanningPhase)
                {
                    lblStatus_Top.Text = "Quick Scanning Library";

                    if (playerControl.MillisecondsForOneGetSirenIDLoop > 0)
                    {
                        // Remaining time counts whole loops of 500 tracks using integer division.
                        // With 1,250 tracks left and 4,000 ms per loop, 1250 / 500 = 2 loops and
                        // 8,000 ms, which shows "0 min 8 sec". With fewer than 500 left the
                        // estimate is 0. Hours are not shown.
                        TimeSpan remainingTimeToScan = new TimeSpan(0, 0, 0, 0, playerControl.Library.library.RemainingToQuickScan / 500 * playerControl.MillisecondsForOneGetSirenIDLoop);
                        lblTotalTimeRemaining.Text = remainingTimeToScan.Minutes.ToString("0") + " min " + remainingTimeToScan.Seconds.ToString("0") + " sec";
                    }
                    else
                    {
                        lblTotalTimeRemaining.Text = "unknown";
                    }
                }
                else if(playerControl.TrackLibrary.MatchInProgess)
                {
                    lblStatus_Top.Text = "Background Scanning";
                    try
                    {
                        // Waits until more than five tracks have been processed so the average
                        // fingerprinting time has some basis. Until then, or on any error inside,
                        // the time reads "unknown".
                        if (playerControl.m_totalTracksProcessed > 5)
                        {
                            int tracksDone = playerControl.Library.library.RemainingToBackgroundScan;
                            int msToProcessTracks = (int)(playerControl.m_totalFingerPrintingTimeSpan.TotalMilliseconds / playerControl.m_totalTracksProcessed);

                            TimeSpan tRemaining = new TimeSpan(0, 0, 0, 0, playerControl.Library.library.RemainingToBackgroundScan * msToProcessTracks);

                            // Hours appear only above 1: 300 tracks at 2,000 ms each is 10 min and
                            // reads "10 min", 9,000 tracks gives 5 h and reads "5 hrs 0 min", and
                            // 80 min reads "20 min". Under a minute reads "< 1 min".
                            lblTotalTimeRemaining.Text = ((tRemaining.Hours > 1) ? tRemaining.Hours.ToString("0") + " hrs " : "") + ((tRemaining.Hours == 0 && tRemaining.Minutes == 0) ? "< 1 min" : tRemaining.Minutes.ToString("0") + " min");
                        }
                        else
                        {
                            lblTotalTimeRemaining.Text = "unknown";
                        }
                    }
                    catch
                    {
                        lblTotalTimeRemaining.Text = "unknown";
                    }
                    
                }
                else
                {
                    lblStatus_Top.Text = "Scanning is finished";
                    lblTotalTimeRemaining.Text = "finished";
                }

                // Counts are formatted with the group separators of the current culture.
                int ident = playerControl.TrackLibrary.MatchedCount;
                int tot = playerControl.TrackLibrary.Tracks.Count;
                lblTotalLibraryNum.Text = tot.ToString("N0");
                lblTotalIdentifiedNum.Text = ident.ToString("N0");

                //cherry placement
                int percentIdent = (tot > 0) ? (int)(((float)ident/(float)tot)*100.00) : 0;
                // Marker x is 10 plus the truncated identified percentage: 1,500 of 2,000 is 75
                // and gives Left 85. A full library gives 110, which is capped at 109, and an
                // empty one gives 10.
                this.lblCherry.Left = 10+percentIdent;
                if (this.lblCherry.Left >= 110)
                    this.lblCherry.Left = 109;



                this.pnlStatus.Refresh();
                
            }
            catch { }
        }

        /// <summary>
        /// Uses Invoke from other threads, so the caller waits until the panel is hidden and the
        /// toggle has moved.
        /// </summary>
        public void HideInfoPanel()
        {
            if (InvokeRequired)
            {
                MethodInvoker mi = new MethodInvoker(uiHideInfoPanel);
                Invoke(mi, new object[] { });
            }
            else
                uiHideInfoPanel();
        }
        public void uiHideInfoPanel()
        {
            this.pnlStatus.Visible = false;
            this.pnlStatus.SendToBack();
            
            try
            {
                this.pnlStatus.Controls.Remove(this.picScanStatusToggle);
            }
            catch (System.Exception)
            {
            }

            this.Controls.Add(picScanStatusToggle);
            // Called after the panel is hidden, so uiSetPanelButtonImage takes the marqueeColor
            // branch and not the up arrow. The toggle then moves onto the control at (71, 182).
            this.SetPanelButtonImage();
            this.picScanStatusToggle.Location = new System.Drawing.Point(71, 182);
            this.tipInfo.SetToolTip(this.picScanStatusToggle, "Show song scanning status");
            this.picScanStatusToggle.Visible = true;
            this.picScanStatusToggle.BringToFront();

            //Redraw the marquee once this goes away.
            this.picScroll.Invalidate(true);
            this.pnlMarquee.Invalidate(true);
            this.picBall.Invalidate(true);
            this.picBall.Refresh();
        }
        public void SetPanelButtonImage()
        {
            if (InvokeRequired)
            {
                MethodInvoker mi = new MethodInvoker(uiSetPanelButtonImage);
                Invoke(mi, new object[] { });
            }
            else
                uiSetPanelButtonImage();
        }

        /// <summary>
        /// An open panel shows the up arrow. Otherwise the down arrow matches the marquee colour:
        /// grey for a normal title, red for an advert title, and the splash arrow for the starting
        /// value 3. Any other marqueeColor leaves the image as it is.
        /// </summary>
        private void uiSetPanelButtonImage()
        {
            if (this.pnlStatus.Visible)
            {
                this.picScanStatusToggle.Image = new System.Drawing.Bitmap(this.GetType().Assembly.GetManifestResourceStream("SerenadeControl.Resources.top_arrow.png"));
                return;
            }
            //otherwise show the opposite button
            switch (marqueeColor)
            {
                case 1:
                    this.picScanStatusToggle.Image = new System.Drawing.Bitmap(this.GetType().Assembly.GetManifestResourceStream("SerenadeControl.Resources.bottom_arrow_gray.png"));
                    break;
                case 2:
                    this.picScanStatusToggle.Image = new System.Drawing.Bitmap(this.GetType().Assembly.GetManifestResourceStream("SerenadeControl.Resources.bottom_arrow_red.png"));
                    break;
                case 3:
                    this.picScanStatusToggle.Image = new System.Drawing.Bitmap(this.GetType().Assembly.GetManifestResourceStream("SerenadeControl.Resources.bottom_arrow_Splash.png"));
                    break;
            }
        }

        /// <summary>
        /// Uses Invoke from other threads, so the caller waits until the message panel has been
        /// painted.
        /// </summary>
        public void AccessingPlayerMessage(int progress, Options.MediaPlayerTypes playerType)
        {
            if (InvokeRequired)
            {
                delegate_int_MediaPlayerTypes ed = new delegate_int_MediaPlayerTypes(uiAccessingPlayerMessage);
                Invoke(ed, new object[] { progress, playerType });
            }
            else
            {
                uiAccessingPlayerMessage(progress, playerType);
            }
        }
        /// <summary>
        /// Replaces the cover strip with a single panel: the startup image, the inner border and
        /// two centred lines at y 112 and 126 that name the player. Only the two known player types
        /// set a name and draw text; any other type keeps the previous name and paints just the
        /// backdrop. The cover cursor goes back to Default.
        /// </summary>
        private void uiAccessingPlayerMessage(int progress, Options.MediaPlayerTypes playerType)
        {
            picScroll.Cursor = Cursors.Default;
            if (playerType == Options.MediaPlayerTypes.iTunes)
            {
                m_mediaPlayerName = "iTunes";
            }
            else if (playerType == Options.MediaPlayerTypes.WMP)
            {
                m_mediaPlayerName = "Windows Media Player";
            }
                
            m_bmpBalancing = new Bitmap(picScroll.Width, picScroll.Height);
            Graphics g = Graphics.FromImage(m_bmpBalancing);
            g.DrawImage(m_bmpImageEmpty, 0, 0, picScroll.Width, picScroll.Height);
            g.DrawImage(m_bmpInnerBorder, 0, 0, picScroll.Width, picScroll.Height);

            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
            StringFormat strFormat = new StringFormat(StringFormat.GenericDefault);

            strFormat.Alignment = StringAlignment.Center;
            if (playerType == Options.MediaPlayerTypes.iTunes)
            {
                g.DrawString("please wait", new Font("Arial", 7.0f / this.width_ratio, FontStyle.Bold, GraphicsUnit.Point), 
                    new SolidBrush(Color.FromArgb(234, 213, 213)), new Rectangle(0, 112, picScroll.Width, 14), strFormat);

                g.DrawString("accessing " + m_mediaPlayerName, new Font("Arial", 7.0f / this.width_ratio, FontStyle.Bold, GraphicsUnit.Point), 
                    new SolidBrush(Color.FromArgb(234, 213, 213)), new Rectangle(0, 126, picScroll.Width, 14), strFormat);
            }
            else if (playerType == Options.MediaPlayerTypes.WMP)
            {
                g.DrawString("please wait, accessing", new Font("Arial", 7.0f / this.width_ratio, FontStyle.Bold, GraphicsUnit.Point), 
                    new SolidBrush(Color.FromArgb(234, 213, 213)), new Rectangle(0, 112, picScroll.Width, 14), strFormat);
                
                g.DrawString(m_mediaPlayerName, new Font("Arial", 7.0f / this.width_ratio, FontStyle.Bold, GraphicsUnit.Point), 
                    new SolidBrush(Color.FromArgb(234, 213, 213)), new Rectangle(0, 126, picScroll.Width, 14), strFormat);
            }
            g.Dispose();
            Refresh();
        }
        /// <summary>
        /// Same marshalling as AccessingPlayerMessage, with the caller waiting on Invoke.
        /// </summary>
        public void LaunchPlayerMessage(Options.MediaPlayerTypes playerType)
        {
            if (InvokeRequired)
            {
                delegate_MediaPlayerTypes ed = new delegate_MediaPlayerTypes(uiLaunchPlayerMessage);
                Invoke(ed, new object[] { playerType });
            }
            else
            {
               
                uiLaunchPlayerMessage(playerType);
            }
        }
        /// <summary>
        /// Same layout and player-type handling as uiAccessingPlayerMessage, with "launching" in
        /// place of "accessing".
        /// </summary>
        private void uiLaunchPlayerMessage(Options.MediaPlayerTypes playerType)
        {
            picScroll.Cursor = Cursors.Default;
            if (playerType == Options.MediaPlayerTypes.iTunes)
            {
                m_mediaPlayerName = "iTunes";
            }
            else if (playerType == Options.MediaPlayerTypes.WMP)
            {
                m_mediaPlayerName = "Windows Media Player";
            }
                
            m_bmpBalancing = new Bitmap(picScroll.Width, picScroll.Height);
            Graphics g = Graphics.FromImage(m_bmpBalancing);
            g.DrawImage(m_bmpImageEmpty, 0, 0, picScroll.Width, picScroll.Height);
            g.DrawImage(m_bmpInnerBorder, 0, 0, picScroll.Width, picScroll.Height);

            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
            StringFormat strFormat = new StringFormat(StringFormat.GenericDefault);

            strFormat.Alignment = StringAlignment.Center;
            if (playerType == Options.MediaPlayerTypes.iTunes)
            {
                g.DrawString("please wait", new Font("Arial", 7.0f / this.width_ratio, FontStyle.Bold, GraphicsUnit.Point), 
                    new SolidBrush(Color.FromArgb(234, 213, 213)), new Rectangle(0, 112, picScroll.Width, 14), strFormat);

                g.DrawString("launching " + m_mediaPlayerName, new Font("Arial", 7.0f / this.width_ratio, FontStyle.Bold, GraphicsUnit.Point), 
                    new SolidBrush(Color.FromArgb(234, 213, 213)), new Rectangle(0, 126, picScroll.Width, 14), strFormat);
            }
            else if (playerType == Options.MediaPlayerTypes.WMP)
            {
                g.DrawString("please wait, launching", new Font("Arial", 7.0f / this.width_ratio, FontStyle.Bold, GraphicsUnit.Point), 
                    new SolidBrush(Color.FromArgb(234, 213, 213)), new Rectangle(0, 112, picScroll.Width, 14), strFormat);

                g.DrawString(m_mediaPlayerName, new Font("Arial", 7.0f / this.width_ratio, FontStyle.Bold, GraphicsUnit.Point), 
                    new SolidBrush(Color.FromArgb(234, 213, 213)), new Rectangle(0, 126, picScroll.Width, 14), strFormat);
            }
            g.Dispose();
            Refresh();
        }
        /// <summary>
        /// When InvokeRequired is false the method is called directly. That lets the constructor
        /// use it before the control has a window handle.
        /// </summary>
        public void startupEmptyImage()
        {
            if (InvokeRequired)
            {
                MethodInvoker mi = new MethodInvoker(uiStartupEmptyImage);
                Invoke(mi, new object[] { });
            }
            else
            {
                uiStartupEmptyImage();
            }
        }
        /// <summary>
        /// Single-line version of the message panel, showing "Initializing...". Like the other
        /// messages, it drops any cover strip held in m_bmpBalancing.
        /// </summary>
        private void uiStartupEmptyImage()
        {
            picScroll.Cursor = Cursors.Default;
            m_bmpBalancing = new Bitmap(picScroll.Width, picScroll.Height);
            Graphics g = Graphics.FromImage(m_bmpBalancing);
            g.DrawImage(m_bmpImageEmpty, 0, 0, picScroll.Width, picScroll.Height);
            g.DrawImage(m_bmpInnerBorder, 0, 0, picScroll.Width, picScroll.Height);

            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
            StringFormat strFormat = new StringFormat(StringFormat.GenericDefault);

            strFormat.Alignment = StringAlignment.Center;
            g.DrawString("Initializing...", new Font("Arial", 7.0f / this.width_ratio, FontStyle.Bold, GraphicsUnit.Point), 
                new SolidBrush(Color.FromArgb(234, 213, 213)), new Rectangle(0, 112, picScroll.Width, 14), strFormat);
            g.Dispose();
            Refresh();
        }
        public void PlayTrackInstructions()
        {
            if (InvokeRequired)
            {
                MethodInvoker mi = new MethodInvoker(uiPlayTrackInstructions);
                Invoke(mi, new object[] { });
            }
            else
            {
                uiPlayTrackInstructions();
            }
        }
        /// <summary>
        /// Draws the first line with spaces where the words go, then draws the underlined "song"
        /// and "playlist" over those gaps at x 37 and 78 with left alignment. The matching hit
        /// boxes are enabled afterwards so they respond only once the prompt is visible.
        /// </summary>
        private void uiPlayTrackInstructions()
        {
            m_bmpBalancing = new Bitmap(picScroll.Width, picScroll.Height);
            Graphics g = Graphics.FromImage(m_bmpBalancing);
            g.DrawImage(m_bmpImageEmpty, 0, 0, picScroll.Width, picScroll.Height);
            g.DrawImage(m_bmpInnerBorder, 0, 0, picScroll.Width, picScroll.Height);

            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
            StringFormat strFormat = new StringFormat(StringFormat.GenericDefault);

            
            strFormat.Alignment = StringAlignment.Center;
            StringFormat strFormat2 = new StringFormat(StringFormat.GenericDefault);

            strFormat2.Alignment = StringAlignment.Near;
            g.DrawString("play a           or         ", new Font("Arial", 7.0f / this.width_ratio, FontStyle.Bold, GraphicsUnit.Point), 
                new SolidBrush(Color.FromArgb(234, 213, 213)), new Rectangle(6, 112, picScroll.Width, 14), strFormat2);
            g.DrawString("song", new Font("Arial", 7.0f / this.width_ratio, FontStyle.Bold | FontStyle.Underline, GraphicsUnit.Point), 
                new SolidBrush(Color.FromArgb(234, 213, 213)), new Rectangle(37, 112, picScroll.Width, 14), strFormat2);
            g.DrawString("playlist", new Font("Arial", 7.0f / this.width_ratio, FontStyle.Bold | FontStyle.Underline, GraphicsUnit.Point), 
                new SolidBrush(Color.FromArgb(234, 213, 213)), new Rectangle(78, 112, picScroll.Width, 14), strFormat2);

            g.DrawString("to start Cynolor DJ", new Font("Arial", 7.0f / this.width_ratio, FontStyle.Bold, GraphicsUnit.Point), 
                new SolidBrush(Color.FromArgb(234, 213, 213)), new Rectangle(0, 126, picScroll.Width, 14), strFormat);
            g.Dispose();
            // These are the hit boxes that sit under the underlined words. uiLoadSingleCover
            // disables them again once a cover is shown.
            this.picPlayTrackButton.Enabled = true;
            this.picPlayPlaylistButton.Enabled = true;
            Refresh();
        }

        /// <summary>
        /// Uses Invoke from other threads, so the caller waits until the slider has repainted.
        /// </summary>
        public void changeVolume(int newVolume)
        {
            if (InvokeRequired)
            {
                delegate_int ed = new delegate_int(uiChangeVolume);
                Invoke(ed, new object[] { newVolume });
            }
            else
            {
                uiChangeVolume(newVolume);
            }
        }
       
        /// <summary>
        /// Writes newVolume into hsPosition, the same slider that shows track position, and
        /// repaints it immediately.
        /// </summary>
        private void uiChangeVolume(int newVolume)
        {
            hsPosition.Value = newVolume;
            hsPosition.Refresh();
        }

        /// <summary>
        /// Posted with BeginInvoke. It shows the marquee that uiPrepMove hides, and starts or stops
        /// scrolling according to the AutoSize flag left by the last uiSetSingleTrackText.
        /// </summary>
        public void marqueeCleanup()
        {
            MethodInvoker mi = new MethodInvoker(uiMarqueeCleanup);
            BeginInvoke(mi, new object[] { });
        }
        private void uiMarqueeCleanup()
        {
            //Clean this up by resetting the marquee
            if (this.epArrMarques[0].AutoSize)//text width is -wider-  than label width
            {
                timerMarquee.Enabled = true;
            }
            else
            {
                timerMarquee.Enabled = false;
            }
            pnlMarquee.Visible = true;
            // Also brings back the status toggle that uiPrepMove hides while the status page is
            // closed.
            picScanStatusToggle.Visible = true;
        }

        /// <summary>
        /// Exposes the actions button itself, so callers can read its position or size directly.
        /// </summary>
        public TransparentPictureBox ActionsPic
        {
            get { return picActions; }
        }
		
		#endregion

		
		/// <summary>
		/// Loads every skin from embedded resources by manifest name. A name that is not found
		/// gives a null stream, and building a Bitmap from it throws, which escapes the
		/// constructor. Previous, next, play, actions and expand start with their disabled idle
		/// skins; uiSetupControlsForUse swaps in the normal ones.
		/// </summary>
		private void LoadControlImages()
		{
            #region Embedded Resources

            // Array slot n holds baseflav n, so flavor level 0 through 4 indexes its artwork
            // directly.
            m_arrFlavorizer = new Bitmap[5];
            string resourceName = "SerenadeControl.Resources.baseflav0.png";
            Stream dataStream = this.GetType().Assembly.GetManifestResourceStream(resourceName);
            m_arrFlavorizer[0] = new Bitmap(dataStream);

            resourceName = "SerenadeControl.Resources.baseflav1.png";
            dataStream = this.GetType().Assembly.GetManifestResourceStream(resourceName);
            m_arrFlavorizer[1] = new Bitmap(dataStream);

            resourceName = "SerenadeControl.Resources.baseflav2.png";
            dataStream = this.GetType().Assembly.GetManifestResourceStream(resourceName);
            m_arrFlavorizer[2] = new Bitmap(dataStream);

            resourceName = "SerenadeControl.Resources.baseflav3.png";
            dataStream = this.GetType().Assembly.GetManifestResourceStream(resourceName);
            m_arrFlavorizer[3] = new Bitmap(dataStream);

            resourceName = "SerenadeControl.Resources.baseflav4.png";
            dataStream= this.GetType().Assembly.GetManifestResourceStream(resourceName);
            m_arrFlavorizer[4] = new Bitmap(dataStream);
            
            // Only the idle skins change between enabled and disabled states; the active skins
            // loaded here stay for the whole lifetime of the control.
            resourceName = "SerenadeControl.Resources.button_prev_disabled.png";
            dataStream = this.GetType().Assembly.GetManifestResourceStream(resourceName);
            picPrevious.BitmapIdle = new Bitmap(dataStream);

            resourceName = "SerenadeControl.Resources.button_prev_active.png";
            dataStream = this.GetType().Assembly.GetManifestResourceStream(resourceName);
            picPrevious.BitmapActive = new Bitmap(dataStream);

            resourceName = "SerenadeControl.Resources.button_next_disabled.png";
            dataStream = this.GetType().Assembly.GetManifestResourceStream(resourceName);
            picNext.BitmapIdle = new Bitmap(dataStream);

            resourceName = "SerenadeControl.Resources.button_next_active.png";
            dataStream = this.GetType().Assembly.GetManifestResourceStream(resourceName);
            picNext.BitmapActive = new Bitmap(dataStream);

            resourceName = "SerenadeControl.Resources.button_play_disabled.png";
            dataStream = this.GetType().Assembly.GetManifestResourceStream(resourceName);
            picPlay.BitmapIdle = new Bitmap(dataStream);

            resourceName = "SerenadeControl.Resources.button_play_active.png";
            dataStream = this.GetType().Assembly.GetManifestResourceStream(resourceName);
            picPlay.BitmapActive = new Bitmap(dataStream);

            resourceName = "SerenadeControl.Resources.button_actions_disabled.png";
            dataStream = this.GetType().Assembly.GetManifestResourceStream(resourceName);
            picActions.BitmapIdle = new Bitmap(dataStream);

            resourceName = "SerenadeControl.Resources.button_actions_active.png";
            dataStream = this.GetType().Assembly.GetManifestResourceStream(resourceName);
            picActions.BitmapActive = new Bitmap(dataStream);

            resourceName = "SerenadeControl.Resources.button_expand_disabled.png";
            dataStream = this.GetType().Assembly.GetManifestResourceStream(resourceName);
            picExpand.BitmapIdle = new Bitmap(dataStream);

            resourceName = "SerenadeControl.Resources.button_expand_active.png";
            dataStream = this.GetType().Assembly.GetManifestResourceStream(resourceName);
            picExpand.BitmapActive = new Bitmap(dataStream);

            resourceName = "SerenadeControl.Resources.exit_idle.png";
            dataStream = this.GetType().Assembly.GetManifestResourceStream(resourceName);
            picClose.BitmapIdle = new Bitmap(dataStream);

            resourceName = "SerenadeControl.Resources.exit_active.png";
            dataStream = this.GetType().Assembly.GetManifestResourceStream(resourceName);
            picClose.BitmapActive = new Bitmap(dataStream);

            resourceName = "SerenadeControl.Resources.minimize_idle.png";
            dataStream = this.GetType().Assembly.GetManifestResourceStream(resourceName);
            picMinimize.BitmapIdle = new Bitmap(dataStream);

            resourceName = "SerenadeControl.Resources.minimize_active.png";
            dataStream = this.GetType().Assembly.GetManifestResourceStream(resourceName);
            picMinimize.BitmapActive = new Bitmap(dataStream);

            resourceName = "SerenadeControl.Resources.center_cherry_glow.png";
            dataStream = this.GetType().Assembly.GetManifestResourceStream(resourceName);
            m_cherry = new Bitmap(dataStream);
            
            resourceName = "SerenadeControl.Resources.playlist.png";
            dataStream = this.GetType().Assembly.GetManifestResourceStream(resourceName);
            m_bmpPlaylistImage = new Bitmap(dataStream);
            
            resourceName = "SerenadeControl.Resources.cherry_red.png";
            dataStream = this.GetType().Assembly.GetManifestResourceStream(resourceName);
            m_bmpRedCherry = new Bitmap(dataStream);
            resourceName = "SerenadeControl.Resources.cherry_grey.png";
            dataStream = this.GetType().Assembly.GetManifestResourceStream(resourceName);
            m_bmpGreyCherry = new Bitmap(dataStream);

            resourceName = "SerenadeControl.Resources.base_inner_border.png";
            dataStream = this.GetType().Assembly.GetManifestResourceStream(resourceName);
            m_bmpInnerBorder= new Bitmap(dataStream);

            resourceName = "SerenadeControl.Resources.center_startup.png";
            dataStream = this.GetType().Assembly.GetManifestResourceStream(resourceName);
            m_bmpImageEmpty= new Bitmap(dataStream);

            resourceName = "SerenadeControl.Resources.flavorizer_opening.png";
            dataStream = this.GetType().Assembly.GetManifestResourceStream(resourceName);
            m_bmpFlavorizerActivate= new Bitmap(dataStream);

            #region flavorizer tracker
            // Four copies of the same 24 by 18 tracker image, each built from its own stream.
            m_trackerImages = new ImageList();

            m_trackerImages.ImageSize = new Size(24, 18);

            resourceName = "SerenadeControl.Resources.button_flavorizer.png";
            dataStream = this.GetType().Assembly.GetManifestResourceStream(resourceName);
            m_trackerImages.Images.Add(new Bitmap(dataStream));
            m_trackerImages.Images.Add(new Bitmap(this.GetType().Assembly.GetManifestResourceStream(resourceName)));
            m_trackerImages.Images.Add(new Bitmap(this.GetType().Assembly.GetManifestResourceStream(resourceName)));
            m_trackerImages.Images.Add(new Bitmap(this.GetType().Assembly.GetManifestResourceStream(resourceName)));
            csFlavorizer.TrackerImageList = m_trackerImages;
            // The curve runs from (0, 22) up to (105, 8), rising toward the right across the
            // slider's 124 by 33 area.
            csFlavorizer.CurvePoints = new System.Drawing.Point[]{
                new Point(0,22),
                new Point(24,16),
                new Point(51,12),
                new Point(78,10),
                new Point(105,8)};
            // Five marker values, the same count as the flavor levels 0 to 4.
            csFlavorizer.MarkerPoints = new int[] { 12, 50, 75, 100, 122 };
            resourceName = "SerenadeControl.Resources.trackpos_base.png";
            dataStream = this.GetType().Assembly.GetManifestResourceStream(resourceName);
            hsPosition.BackgroundImage = new Bitmap(dataStream);
            resourceName = "SerenadeControl.Resources.trackpos_base_light_tick.png";
            dataStream = this.GetType().Assembly.GetManifestResourceStream(resourceName);
            hsPosition.LightTick = new Bitmap(dataStream);
            resourceName = "SerenadeControl.Resources.trackpos_base_dark_tick.png";
            dataStream = this.GetType().Assembly.GetManifestResourceStream(resourceName);
            hsPosition.DarkTick = new Bitmap(dataStream);

            #endregion
            #region flavorizer selector thing
            // The position slider gets four copies of one 15 by 15 tracker image, each from its
            // own stream.
            m_flavorizerTrackerImages = new ImageList();

            m_flavorizerTrackerImages.ImageSize = new Size(FAST_MOVE_AMOUNT, FAST_MOVE_AMOUNT);

            resourceName = "SerenadeControl.Resources.trackpos_button_bigger.ico";
            dataStream = this.GetType().Assembly.GetManifestResourceStream(resourceName);
            m_flavorizerTrackerImages.Images.Add(new Bitmap(dataStream));
            m_flavorizerTrackerImages.Images.Add(new Bitmap(this.GetType().Assembly.GetManifestResourceStream(resourceName)));
            m_flavorizerTrackerImages.Images.Add(new Bitmap(this.GetType().Assembly.GetManifestResourceStream(resourceName)));
            m_flavorizerTrackerImages.Images.Add(new Bitmap(this.GetType().Assembly.GetManifestResourceStream(resourceName)));
            hsPosition.TrackerImageList = m_flavorizerTrackerImages;


            #endregion


            #endregion
		}
        /// <summary>
        /// Skips the background during an animation frame, so the red fill is drawn over the
        /// previous frame instead of over a cleared area.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
            if (!m_flavAnimate)
            {
                base.OnPaintBackground(pevent);
            }
        }
		/// <summary>
		/// A normal paint copies a 120 pixel wide slice of m_bmpBalancing into the cover area, then
		/// draws the base artwork for the current level and the flavor slider on top. An animation
		/// paint draws only the red fill and the activation overlay.
		/// </summary>
		protected override void OnPaint(PaintEventArgs pevent)
		{
            if (!m_flavAnimate)
            {
                if (m_leftScroll)
                {
                    // When the offset sits one pixel past a multiple of 120, except at the very
                    // first position, the crop starts one pixel earlier. Offset 121 crops from x
                    // 120 and offset 241 from x 240, while offset 1 crops from x 1.
                    if (m_deltaScroll % ALBUMCOVER_WIDTH == 1 && m_deltaScroll!=1)
                    {
                        pevent.Graphics.DrawImage(m_bmpBalancing, picScroll.Left, picScroll.Top, new Rectangle(m_deltaScroll - 1, 0, ALBUMCOVER_WIDTH, picScroll.Height), GraphicsUnit.Pixel);
                    }
                    else
                    {
                        pevent.Graphics.DrawImage(m_bmpBalancing, picScroll.Left, picScroll.Top, new Rectangle(m_deltaScroll, 0, ALBUMCOVER_WIDTH, picScroll.Height), GraphicsUnit.Pixel);
                    }
                }
                else
                {
                    // Right scrolling reads the strip backwards from its far end. With a move of 2
                    // covers, offset 1 crops from x 239, and offset 121 hits the one-pixel case
                    // and crops from 240 - 121 + 1 = 120.
                    if (m_deltaScroll % ALBUMCOVER_WIDTH == 1 && m_deltaScroll!=1)
                    {
                        pevent.Graphics.DrawImage(m_bmpBalancing, picScroll.Left, picScroll.Top, new Rectangle(ALBUMCOVER_WIDTH * m_albumMoveAmount - m_deltaScroll + 1, 0, ALBUMCOVER_WIDTH, picScroll.Height), GraphicsUnit.Pixel);
                    }
                    else
                    {
                        pevent.Graphics.DrawImage(m_bmpBalancing, picScroll.Left, picScroll.Top, new Rectangle(ALBUMCOVER_WIDTH * m_albumMoveAmount - m_deltaScroll, 0, ALBUMCOVER_WIDTH, picScroll.Height), GraphicsUnit.Pixel);
                    }
                }

                // Draws the artwork for the current level only over the region being repainted. A
                // Value outside 0 to 4 indexes past the array and throws IndexOutOfRangeException.
                pevent.Graphics.DrawImage(m_arrFlavorizer[csFlavorizer.Value], pevent.ClipRectangle, pevent.ClipRectangle, GraphicsUnit.Pixel); //PLAYER FLAVOR

                // The slider is drawn on the same Graphics after the artwork, so its curve and
                // tracker appear above it.
                csFlavorizer.ManualDraw(pevent.Graphics);
            }
            else
            {
                // Clears the flag so only this paint draws an animation frame; the next ordinary
                // paint goes back to covers and artwork.
                m_flavAnimate = false;
                m_flavAnimPosition--;
                // Maps the slider position to a pixel x between 31 and 130. The loop's last value,
                // 125, becomes 124 and then 31 + 124 * 99 / 124 = 130, while position 1 becomes
                // 31. Integer division truncates, so 32 gives 31 + 3069 / 124 = 55.
                m_flavAnimPosition = 31 + m_flavAnimPosition * 99 / 124;

                System.Drawing.Point p3, p4;
                // Below x 56 the top corner is a single point at (x, 30 + (56 - x) / 2), so x 50
                // gives (50, 33). From 56 onward the top edge runs flat along y 19 from x 56 to
                // the current x.
                if (m_flavAnimPosition < 56)
                {
                    p3 = new System.Drawing.Point(m_flavAnimPosition, 30 + ((56 - m_flavAnimPosition) / 2));
                    p4 = new System.Drawing.Point(p3.X, p3.Y);
                }
                else
                {
                    p3 = new System.Drawing.Point(56, 19);
                    p4 = new System.Drawing.Point(m_flavAnimPosition, 19);
                }
                System.Drawing.Point p5 = new System.Drawing.Point(m_flavAnimPosition, 37);

                // The path is closed back to (31, 37), so the fill spans from the fixed left edge
                // to the current x.
                pevent.Graphics.FillPath(m_redBrush, 
                  new System.Drawing.Drawing2D.GraphicsPath(
                  new System.Drawing.Point[] { 
                    new System.Drawing.Point(31, 30), 
                    p3, 
                    p4, 
                    p5, 
                    new System.Drawing.Point(31, 37)
                  }, 
                  new byte[] { 
                    (byte)System.Drawing.Drawing2D.PathPointType.Start, 
                    (byte)System.Drawing.Drawing2D.PathPointType.Line, 
                    (byte)System.Drawing.Drawing2D.PathPointType.Line, 
                    (byte)System.Drawing.Drawing2D.PathPointType.Line, 
                    (byte)(System.Drawing.Drawing2D.PathPointType.Line | System.Drawing.Drawing2D.PathPointType.CloseSubpath)
                  }));

                // The activation overlay is drawn at full size over the fill at (30, 18), the same
                // rectangle that uiSetFlavorizer and the animation loop invalidate.
                pevent.Graphics.DrawImage(m_bmpFlavorizerActivate, 
                   new Rectangle(30, 18, m_bmpFlavorizerActivate.Width, m_bmpFlavorizerActivate.Height),
                   new Rectangle(0, 0, m_bmpFlavorizerActivate.Width, m_bmpFlavorizerActivate.Height), GraphicsUnit.Pixel);
            }
		}
		
		/// <summary>
		/// Marshals with Invoke from other threads. On the UI thread it updates only once picPlay
		/// has a window handle. Any exception is swallowed.
		/// </summary>
		public void loadPlayButtonImage(bool playing)
		{
			try
			{
                if (this.InvokeRequired)
                {
                    delegate_bool edbl = new delegate_bool(uiLoadPlayButtonImage);
                    this.Invoke(edbl, new object[] { playing});
                }
                else if ((object) this.picPlay != null && (this.picPlay.IsHandleCreated))
                {
                    uiLoadPlayButtonImage(playing);
                }
			}
			catch
			{}
		}
		private void uiLoadPlayButtonImage(bool playing)
		{
			try
			{
                // Nothing changes while the play button is disabled, so a play state reported
                // before SetupControlsForUse leaves both the disabled skin and the Tag as they
                // were.
                if (picPlay != null && !picPlay.IsDisposed && picPlay.Enabled)
				{
                    string idleImage;
                    string activeImage;

                    if (playing)
					{
                        idleImage = "SerenadeControl.Resources.button_pause_idle.png";
                        activeImage = "SerenadeControl.Resources.button_pause_active.png";
					}
					else
					{
                        idleImage = "SerenadeControl.Resources.button_play_idle.png";
                        activeImage = "SerenadeControl.Resources.button_play_active.png";
					}
                    Stream dataStream = GetType().Assembly.GetManifestResourceStream(idleImage);
                    picPlay.BitmapIdle = new Bitmap(dataStream);
                    dataStream = GetType().Assembly.GetManifestResourceStream(activeImage);
                    picPlay.BitmapActive = new Bitmap(dataStream);
                    // Tag records which skin is now shown: false after loading the pause skin,
                    // true after loading the play skin.
                    if(playing)
                        picPlay.Tag=false;
                    else
                        picPlay.Tag=true;
				}
			}
			catch(System.Exception)
			{
			}
		}

        /// <summary>
        /// True while the play skin is showing. The constructor sets Tag to false, so this reads
        /// false until uiLoadPlayButtonImage loads the play skin on an enabled button.
        /// </summary>
        public bool PlayImageOnPlayButton
        {
            get{ return (bool)picPlay.Tag;}
		}
        /// <summary>
        /// Posted with BeginInvoke, so the cover appears after the caller has returned.
        /// </summary>
        public void loadSingleCover(IPlaystreamObject track)
        {
            UIThread_loadSingleCover ts = new UIThread_loadSingleCover(uiLoadSingleCover);
            base.BeginInvoke(ts, new object[] { track });
        }
		#region private methods
        /// <summary>
        /// Shows one track as a still cover: it builds the strip, repaints, sets the marquee title
        /// and starts or stops scrolling. The play-choice buttons are disabled because the
        /// instructions panel is replaced.
        /// </summary>
        private void uiLoadSingleCover(IPlaystreamObject track)
        {
            picPlayPlaylistButton.Enabled = false;
            picPlayTrackButton.Enabled = false;
            PlaystreamObjects tracks = new PlaystreamObjects();

            // The same track is added twice, so whichever end of the list uiPrepMove reads for the
            // title, it names this track. With a move amount of 0 the strip is 121 pixels wide, so
            // only the first copy at x 1 fits.
            tracks.Add(track);
            tracks.Add(track);
            // uiPrepMove sets the offset to 1 after this, so the cover is shown from x 1.
            m_deltaScroll = 0;
            m_leftScroll = true;
            m_bmpBalancing = null;
            uiPrepMove(tracks, true, 0);

            Refresh();
            picScroll.Cursor = Cursors.Hand;

            // Here only three advert types count and DocPublished does not. For such a track, this
            // call replaces uiPrepMove's red name-only title with a grey "artist - name" one.
            bool trackIsAdvert =
                (bool)(track.TrackType == NorvoRa.SerenadeLibrary.TrackCollection.TrackType.Advert ||
                track.TrackType == NorvoRa.SerenadeLibrary.TrackCollection.TrackType.ShopAdvert ||
                track.TrackType == NorvoRa.SerenadeLibrary.TrackCollection.TrackType.DocPublishedAdvert);

            uiSetSingleTrackText(track.Artist + " - " + track.Name, trackIsAdvert);
            // AutoSize was set by uiSetSingleTrackText only when the title is wider than the
            // marquee, so it decides whether the timer runs.
            if(epArrMarques[0].AutoSize)//text width is -WIDER- THAN label width
            {
                timerMarquee.Enabled=true;
            }
            else
            {
                timerMarquee.Enabled=false;
            }
            pnlMarquee.Visible=true;
        }
		/// <summary>
		/// Disposing components also disposes tipInfo, which was created in that container.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
            // The animation thread is aborted whether the control is being disposed or finalized;
            // its catch and finally then post the hide to the UI thread.
            if (m_toFullFlavThread != null)
            {
                m_toFullFlavThread.Abort();
            }
			base.Dispose( disposing );
		}
		
		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            this.picBall = new TransparentPictureBox();
            this.SuspendLayout();
            // 
            // picBall
            // 
            this.picBall.BackColor = System.Drawing.Color.Transparent;
            this.picBall.Location = new System.Drawing.Point(0, 0);
            this.picBall.Name = "picBall";
            this.picBall.Size = new System.Drawing.Size(163, 254);
            this.picBall.TabIndex = 0;
            this.picBall.TabStop = false;
            // 
            // CenterBall
            // 
            this.BackColor = System.Drawing.Color.Lime;
            this.Controls.Add(this.picBall);
            this.Name = "CenterBall";
            this.Size = new System.Drawing.Size(163, 254);
            this.ResumeLayout(false);

		}
		#endregion
		#region circular redirects
		/// <summary>
		/// Each redirect in this region re-raises a child's notification through the matching
		/// public field, and does nothing when that field is null.
		/// </summary>
		private void picBall_OnMouseClick()
		{
			if(OnMouseClick!=null)
			{
				OnMouseClick();
			}
		}
		private void picBall_OnMouseDblClick()
		{
			if(OnMouseDblClick!=null)
			{
				OnMouseDblClick();
			}
		}
		/// <summary>
		/// Marks the ball as moving before passing the drag point on. picBall_OnMouseDoneMoving
		/// clears the mark and repaints.
		/// </summary>
		private void picBall_OnMouseEvent(System.Drawing.Point p)
		{
			m_ballMoving=true;
			if(OnMouseEvent!=null)
			{
				OnMouseEvent(p);
			}
		}
		/// <summary>
		/// Repaints after the handler runs, so the control is redrawn at its final position.
		/// </summary>
		private void picBall_OnMouseDoneMoving()
		{
			if(OnMouseDoneMoving!=null)
			{
				OnMouseDoneMoving();
			}
			m_ballMoving=false;
            Refresh();
		}
		
		
		private void picNext_OnMouseClick()
		{
			if(OnNextClick!=null)
			{
				OnNextClick();
			}
		}
		private void picPrevious_OnMouseClick()
		{
			if(OnPreviousClick!=null)
			{
				OnPreviousClick();
			}
		}

		
        private void picActions_OnMouseClick()
        {
            if (OnActionsClick != null)
            {
                OnActionsClick();
            }
        }

		private void picExpand_OnMouseClick()
		{
			if(OnExpandClick!=null)
			{
				OnExpandClick();
			}
		}
		private void picPlay_OnMouseClick()
		{
			if(OnPlayClick!=null)
			{
				OnPlayClick();
			}
		}

        private void picClose_OnMouseClick()
        {
            if (OnCloseClick != null)
            {
                OnCloseClick();
            }
        }
        private void picMinimize_OnMouseClick()
        {
            if (OnMinimizeClick != null)
            {
                OnMinimizeClick();
            }
        }

        private void picPlayTrackButton_OnMouseClick()
        {
            if (OnPlaySongClick != null)
            {
                OnPlaySongClick();
            }
        }
        private void picPlayPlaylistButton_OnMouseClick()
        {
            if (OnPlayPlaylistClick != null)
            {
                OnPlayPlaylistClick();
            }
        }


		/// <summary>
		/// Uses Invoke and returns right afterwards, so a caller on another thread waits until the
		/// level is applied and OnFlavorizerChangedForStats has run on the UI thread.
		/// </summary>
		public void SetFlavorizer(int intValue)
		{
			if(this.InvokeRequired)
			{
				delegate_int edint=new delegate_int(uiSetFlavorizer);
				Invoke(edint,new object[]{intValue});
				return;
			}
			uiSetFlavorizer(intValue);
		}
		/// <summary>
		/// Clears the animation flag first so the invalidated area repaints normal artwork instead
		/// of a red fill frame. The area is the activation image's rectangle at (30, 18). Update
		/// makes that paint happen now, before m_flavorValue is stored and the statistics handler
		/// is called.
		/// </summary>
		private void uiSetFlavorizer(int intValue)
		{
			csFlavorizer.Value = intValue;
            m_flavAnimate = false;
			picBall.Invalidate(new Rectangle(30, 18, m_bmpFlavorizerActivate.Width, m_bmpFlavorizerActivate.Height), false);
            picBall.Update();
			csFlavorizer.Refresh();

            m_flavorValue = intValue;
			if(OnFlavorizerChangedForStats!=null)
			{
                OnFlavorizerChangedForStats(intValue);
			}
		}
		/// <summary>
		/// Click and right-click pass the cover index on unchanged.
		/// </summary>
		private void picScroll_OnAlbumCoverClick(int albumCoverVersion)
		{
			if(OnAlbumCoverClick!=null)
			{
				OnAlbumCoverClick(albumCoverVersion);
			}
		}
		
		private void picScroll_OnAlbumCoverRightClick(int albumCoverVersion)
		{
			if(OnAlbumCoverRightClick!=null)
			{
				OnAlbumCoverRightClick(albumCoverVersion);
			}
		}
		#endregion
		
		/// <summary>
		/// Builds the strip only when m_bmpBalancing is null; otherwise it returns the cached
		/// bitmap and ignores its arguments. Width is picScroll.Width times (albumMoveAmount + 1),
		/// so a move of 2 gives 363 pixels with covers at x 1, 121 and 241; later covers fall
		/// outside. Backgrounds are drawn first, then the full-width bottom border at y 121, then
		/// covers and captions, so no background covers the border.
		/// </summary>
		private Bitmap bufferCurrentImage(PlaystreamObjects tracks,bool leftScroll,int albumMoveAmount)
		{
			int pictureWidth=0;
			if(m_bmpBalancing==null)
			{
                m_bmpBalancing = new Bitmap(picScroll.Width * (albumMoveAmount + 1), picScroll.Height);
                int i;
				Graphics g = Graphics.FromImage(m_bmpBalancing);
				pictureWidth=1;
                int tempStartY = 1;
				
                SolidBrush grayBg = new SolidBrush(Color.FromArgb(149, 149, 149));
                SolidBrush coralBg = new SolidBrush(Color.FromArgb(151, 43, 43));
                // Advert types and DocPublished get a coral background, all others grey. Each fill
                // is 121 wide and overlaps the next slot by one pixel.
                for (i = 0; i < tracks.Count; i++)
                {
                    if (tracks[i].TrackType == NorvoRa.SerenadeLibrary.TrackCollection.TrackType.Advert ||
                       tracks[i].TrackType == NorvoRa.SerenadeLibrary.TrackCollection.TrackType.ShopAdvert ||
                       tracks[i].TrackType == NorvoRa.SerenadeLibrary.TrackCollection.TrackType.DocPublishedAdvert ||
                       tracks[i].TrackType == NorvoRa.SerenadeLibrary.TrackCollection.TrackType.DocPublished)
                    {
                        g.FillRectangle(coralBg, pictureWidth, 0, picScroll.Width, picScroll.Height);
                    }
                    else
                    {
                        g.FillRectangle(grayBg, pictureWidth, 0, picScroll.Width, picScroll.Height);
                    }
                    pictureWidth = pictureWidth + ALBUMCOVER_WIDTH;
                }
                //Bottom Border
                g.DrawLine(new Pen(Color.FromArgb(91, 26, 26), 1), 0, picScroll.AlbumCoverSize.Height + TOP_PAD, m_bmpBalancing.Width, picScroll.AlbumCoverSize.Height + TOP_PAD);

				SolidBrush whitebrush = new SolidBrush(Color.FromArgb(234, 213, 213));
                SolidBrush blackbrush = new SolidBrush(Color.FromArgb(29, 29, 29));
				StringFormat strFormat = new StringFormat(StringFormat.GenericDefault);
				strFormat.Alignment=StringAlignment.Center;
				StringFormat strAlbumCrap = new StringFormat(StringFormat.GenericDefault);
				strAlbumCrap.Alignment=StringAlignment.Center;
				// NoWrap keeps each caption on one line inside its 118 by 16 box at y 126 under
				// the cover; text past the box edge is clipped.
				strAlbumCrap.FormatFlags=StringFormatFlags.NoWrap;
				pictureWidth=1;
				for(i=0; i<tracks.Count;i++)
				{
                    IPlaystreamObject track = tracks[i];
                   
                    // DocPublished entries take their picture from PlaystreamImage, and all others
                    // from LoadImage, both at 120 by 120.
                    if (tracks[i].TrackType == NorvoRa.SerenadeLibrary.TrackCollection.TrackType.DocPublished)
				    {
                        g.DrawImage(track.PlaystreamImage(new Size(ALBUMCOVER_WIDTH, ALBUMCOVER_WIDTH), true), new Rectangle(pictureWidth , tempStartY, ALBUMCOVER_WIDTH, ALBUMCOVER_WIDTH));
				    }
				    else
				    {
                        g.DrawImage(track.LoadImage(new Size(ALBUMCOVER_WIDTH, ALBUMCOVER_WIDTH), true), new Rectangle(pictureWidth, tempStartY, ALBUMCOVER_WIDTH, ALBUMCOVER_WIDTH));
				    }
					// In this branch the caption is white. DocPublished shows its name; non-random
					// adverts show artist and venue with the event date, or the description for
					// the DocPublished advert type; random adverts get the cherry badge and artist
					// with name.
					if(tracks[i].TrackType == NorvoRa.SerenadeLibrary.TrackCollection.TrackType.Advert ||
                        tracks[i].TrackType == NorvoRa.SerenadeLibrary.TrackCollection.TrackType.ShopAdvert ||
                        tracks[i].TrackType == NorvoRa.SerenadeLibrary.TrackCollection.TrackType.DocPublishedAdvert||
                        tracks[i].TrackType == NorvoRa.SerenadeLibrary.TrackCollection.TrackType.DocPublished) //is -track- an advert?
					{
                        if (tracks[i].TrackType == NorvoRa.SerenadeLibrary.TrackCollection.TrackType.DocPublished)
                        {
                            g.DrawString(track.Name, epArrMarques[0].Font, whitebrush, new Rectangle(pictureWidth, picScroll.AlbumCoverSize.Height + 6, ALBUMCOVER_WIDTH - (START_PAD * 2), 16), strAlbumCrap);
                        }
					    else if (track.AdvertType != TrackCollection.AdvertType.RandomAdvert)
                        {
                            if (track.AdvertType != TrackCollection.AdvertType.DocPublished)
                            {
                                g.DrawString(track.Artist + " - " + track.Venue, epArrMarques[0].Font, whitebrush, new Rectangle(pictureWidth, picScroll.AlbumCoverSize.Height + 6, ALBUMCOVER_WIDTH - (START_PAD * 2), 16), strAlbumCrap);
                                // The weekday and a "MMMM dd" date are drawn in white over the
                                // lower part of the cover, spaced by the first marquee label's
                                // height: the weekday two heights above the cover bottom and the
                                // date one height above. Both names follow the current culture.
                                g.DrawString(track.EventDate.ToString("dddd"), epArrMarques[0].Font, new SolidBrush(Color.FromArgb(255, 255, 255)), new Rectangle(pictureWidth, tempStartY + ALBUMCOVER_WIDTH - epArrMarques[0].ClientRectangle.Height * 2, ALBUMCOVER_WIDTH, epArrMarques[0].ClientRectangle.Height), strFormat);
                                g.DrawString(track.EventDate.ToString("MMMM dd"), epArrMarques[0].Font, new SolidBrush(Color.FromArgb(255, 255, 255)), new Rectangle(pictureWidth, tempStartY + ALBUMCOVER_WIDTH - epArrMarques[0].Height, ALBUMCOVER_WIDTH, epArrMarques[0].ClientRectangle.Height), strFormat);
                            }
                            else
                            {
                                g.DrawString(track.Description, epArrMarques[0].Font, whitebrush, new Rectangle(pictureWidth, picScroll.AlbumCoverSize.Height + 6, ALBUMCOVER_WIDTH - (START_PAD * 2), 16), strAlbumCrap);
                            }
                        }
                        else
                        {
                            // The badge's bottom-right corner meets the cover's bottom-right
                            // corner. Anti-aliasing is on only for this image and is switched off
                            // again before the caption.
                            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                            g.DrawImage(this.m_cherry, pictureWidth + ALBUMCOVER_WIDTH - m_cherry.Width, tempStartY + ALBUMCOVER_WIDTH - m_cherry.Height, m_cherry.Width, m_cherry.Height);
                            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;

                            g.DrawString(track.Artist + " - " + track.Name, epArrMarques[0].Font, whitebrush, new Rectangle(pictureWidth, picScroll.AlbumCoverSize.Height + 6, ALBUMCOVER_WIDTH - (START_PAD * 2), 16), strAlbumCrap);
                        }
					}
					else if(tracks[i].TrackType == NorvoRa.SerenadeLibrary.TrackCollection.TrackType.DocPublishedPlaylist 
						||tracks[i].TrackType == NorvoRa.SerenadeLibrary.TrackCollection.TrackType.PublishedPlaylist)
					{
						// Playlist entries get a 22 by 22 image in the cover's bottom-right corner
						// with a black caption. If no image loads, the built-in playlist image is
						// used without a frame; otherwise a green frame outlines the 24 by 24
						// badge square.
						g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                        // The cast requires playlist entries to be TrackEntry objects; any other
                        // implementation throws InvalidCastException here.
                        TrackEntry te = ((TrackEntry)track);
                        System.Drawing.Image isuck = NorvoRa.SerenadeLibrary.DocPublishedPlaylist.LoadImage(te.userImageURL, track.PlaylistID, new Size(PLAYLIST_IMAGE_SIZE, PLAYLIST_IMAGE_SIZE), true, true);
                        #region draw decals on playlist images
                        if (isuck == null)
                        {
                            isuck = m_bmpPlaylistImage;
                        }
                        else
                        {
                            // For the first cover (pictureWidth 1) the frame runs from x 96 to 119
                            // and from y 97 to 120, ending where it started.
                            g.DrawLines(new Pen(new SolidBrush(Color.FromArgb(107, 165, 0)),1), new System.Drawing.Point[] {
                                new System.Drawing.Point(pictureWidth + ALBUMCOVER_WIDTH - PICPLAYLIST_SIZE - START_PAD, tempStartY + ALBUMCOVER_WIDTH - PICPLAYLIST_SIZE),
                                new System.Drawing.Point(pictureWidth + ALBUMCOVER_WIDTH - START_PAD * 2, tempStartY + ALBUMCOVER_WIDTH - PICPLAYLIST_SIZE),
                                new System.Drawing.Point(pictureWidth + ALBUMCOVER_WIDTH - START_PAD * 2, tempStartY + ALBUMCOVER_WIDTH - START_PAD), 
                                new System.Drawing.Point(pictureWidth + ALBUMCOVER_WIDTH - PICPLAYLIST_SIZE - START_PAD, tempStartY + ALBUMCOVER_WIDTH - START_PAD), 
                                new System.Drawing.Point(pictureWidth + ALBUMCOVER_WIDTH - PICPLAYLIST_SIZE - START_PAD, tempStartY + ALBUMCOVER_WIDTH - PICPLAYLIST_SIZE),
                             });
                        }
                        #endregion
						// For the first cover the image lands at (97, 98), one pixel inside the
						// frame.
						g.DrawImage(isuck, pictureWidth + ALBUMCOVER_WIDTH - PICPLAYLIST_SIZE, tempStartY + ALBUMCOVER_WIDTH - PICPLAYLIST_SIZE + 1, PLAYLIST_IMAGE_SIZE , PLAYLIST_IMAGE_SIZE);
                        

						g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
                        g.DrawString(track.Artist + " - " + track.Name, epArrMarques[0].Font, blackbrush, new Rectangle(pictureWidth, picScroll.AlbumCoverSize.Height + 6, ALBUMCOVER_WIDTH - (START_PAD * 2), 16), strAlbumCrap);
					}
					else
					{
                        g.DrawString(track.Artist + " - " + track.Name, epArrMarques[0].Font, blackbrush, new Rectangle(pictureWidth, picScroll.AlbumCoverSize.Height + 6, ALBUMCOVER_WIDTH - (START_PAD * 2), 16), strAlbumCrap);
					}
                    // Moves to the next 120 pixel slot, in step with the background pass.
                    pictureWidth = pictureWidth + ALBUMCOVER_WIDTH;
				}
				
				grayBg.Dispose();
				coralBg.Dispose();
				whitebrush.Dispose();
				blackbrush.Dispose();
				g.Dispose();
			}
            return m_bmpBalancing;
		}
        /// <summary>
        /// Posts Refresh to the UI thread and returns at once, so it can be called from any thread
        /// that needs the latest offset painted.
        /// </summary>
        public void DoRefresh()
        {
            MethodInvoker tp = new MethodInvoker(uiRefresh);
            BeginInvoke(tp, new object[] { });
        }
        public void uiRefresh()
        {
            Refresh();
        }

        /// <summary>
        /// Posted with BeginInvoke, so the strip is rebuilt after the caller returns; the list must
        /// not change before the UI thread reads it.
        /// </summary>
        public void prepMove(PlaystreamObjects tracks, bool leftScroll, int albumMoveAmount)
		{
            UIThread_prepMove tp = new UIThread_prepMove(uiPrepMove);
			base.BeginInvoke(tp,new object[] {tracks,leftScroll,albumMoveAmount});
		}
        //Main entry point for changing pics on animation.
        public void uiPrepMove(PlaystreamObjects tracks, bool leftScroll, int albumMoveAmount)
		{
            // An empty or null list leaves everything as it was. Otherwise the old strip is
            // dropped and rebuilt, the offset starts again at 1, and the marquee stays hidden
            // until uiMarqueeCleanup or uiLoadSingleCover shows it.
            if (tracks != null && tracks.Count > 0)
			{
                m_bmpBalancing = null;
                m_deltaScroll = 1;
                m_albumMoveAmount = albumMoveAmount;
                bufferCurrentImage(tracks, leftScroll, albumMoveAmount);
                if (albumMoveAmount == 0)
                {
                    albumMoveAmount = 1;
                }
                pnlMarquee.Visible = false;
                // Left scrolling names the last track in the list and right scrolling the first. A
                // DocPublished last track shows its name alone in advert colours. The first-track
                // path always uses "artist - name" and counts only the three advert types.
                if (leftScroll && tracks[tracks.Count - 1].TrackType != TrackCollection.TrackType.DocPublished)
                {
                    this.uiSetSingleTrackText(tracks[tracks.Count - 1].Artist + " - " + tracks[tracks.Count - 1].Name,
                        (bool)(tracks[tracks.Count - 1].TrackType == NorvoRa.SerenadeLibrary.TrackCollection.TrackType.Advert ||
                            tracks[tracks.Count - 1].TrackType == NorvoRa.SerenadeLibrary.TrackCollection.TrackType.ShopAdvert ||
                            tracks[tracks.Count - 1].TrackType == NorvoRa.SerenadeLibrary.TrackCollection.TrackType.DocPublishedAdvert));
                }
                else if (leftScroll && tracks[tracks.Count - 1].TrackType == TrackCollection.TrackType.DocPublished)
                {
                    this.uiSetSingleTrackText(tracks[tracks.Count - 1].Name,
                        true);
                }
                else
                {
                    uiSetSingleTrackText(tracks[0].Artist + " - " + tracks[0].Name, 
                        (bool)(tracks[0].TrackType == NorvoRa.SerenadeLibrary.TrackCollection.TrackType.Advert || 
                            tracks[0].TrackType == NorvoRa.SerenadeLibrary.TrackCollection.TrackType.ShopAdvert ||
                            tracks[0].TrackType == NorvoRa.SerenadeLibrary.TrackCollection.TrackType.DocPublishedAdvert));
                }
                // The status toggle hides during the move unless the status page is open;
                // uiMarqueeCleanup shows it again.
                if (!pnlStatus.Visible)
                {
                    this.picScanStatusToggle.Visible = false;
                }
			}

		}

        /// <summary>
        /// Scrolls both labels 2 pixels left per tick once the delay has passed, and only while the
        /// first label is wider than the marquee.
        /// </summary>
        private void timerMarquee_Tick(object sender, EventArgs e)
        {
            
            // The counter stops at 11, so movement starts on the 11th tick after resetMarquee and
            // continues on every tick after that.
            if (m_marqueeTimerDelay <= 10)
                m_marqueeTimerDelay++;

            if (m_marqueeTimerDelay > 10 && epArrMarques[0].Width > MARQUEE_WIDTH)
            {
                epArrMarques[0].Left -= 2;
                epArrMarques[1].Left -= 2;

                if (epArrMarques[0].Left < epArrMarques[1].Left)
                {
                    // The leading label wraps once the trailing label's right edge has come inside
                    // the marquee. For 200-pixel labels the trailing one starts 210 to the right,
                    // so at leading Left -296 the trailing right edge is 114, and the leading
                    // label jumps to 124.
                    if (epArrMarques[0].Width * 2 + 10 + epArrMarques[0].Left <= MARQUEE_WIDTH)
                    {
                        epArrMarques[0].Left = epArrMarques[1].Right + 10;
                    }
                }
                else
                {
                    if (epArrMarques[1].Width * 2 + 10 + epArrMarques[1].Left <= MARQUEE_WIDTH)
                    {
                        epArrMarques[1].Left = epArrMarques[0].Right + 10;
                    }
                }
            }

        }
        /// <summary>
        /// Puts the first label at 0 and the second one 10-pixel gap after it, and restarts the
        /// delay. The leapfrog test in timerMarquee_Tick works from this spacing.
        /// </summary>
        private void resetMarquee()
        {
            epArrMarques[0].Left = 0;
            epArrMarques[1].Left = epArrMarques[0].Width + 10;

            m_marqueeTimerDelay = 0;
        }
        /// <summary>
        /// Sets the colours and arrow for an advert or a normal title, resets both labels to the
        /// fixed marquee width, fills in the text, chooses scrolling or centred layout by
        /// measuring, and then resets the scroll position.
        /// </summary>
        private void uiSetSingleTrackText(string val, bool trackIsAdvert)
        {
            Graphics g = null;
            if (trackIsAdvert)
            {
                this.epArrMarques[0].ForeColor = Color.FromArgb(234,213,213);
                this.epArrMarques[1].ForeColor = Color.FromArgb(234,213,213);
                this.pnlMarquee.BackColor = Color.FromArgb(151,43,43);
                marqueeColor = 2;
                SetPanelButtonImage();
                this.picScanStatusToggle.Refresh();
            }
            else
            {
                this.epArrMarques[0].ForeColor = Color.FromArgb(29, 29, 29);
                this.epArrMarques[1].ForeColor = Color.FromArgb(29, 29, 29);
                this.pnlMarquee.BackColor = Color.FromArgb(149, 149, 149);
                marqueeColor = 1;
                SetPanelButtonImage();
                this.picScanStatusToggle.Refresh();
            }
            
            this.pnlMarquee.Width=MARQUEE_WIDTH;

            this.epArrMarques[0].Width = MARQUEE_WIDTH;
            this.epArrMarques[1].Width = MARQUEE_WIDTH;

            this.pnlMarquee.Left=CenterBall.MARQUEE_LOCATION;
            // Labels treat a single & as a mnemonic marker by default, so it is doubled to show
            // literally. The width test below measures the text before doubling.
            epArrMarques[0].Text = val.Replace("&", "&&");
            epArrMarques[1].Text = val.Replace("&", "&&");
            g = epArrMarques[0].CreateGraphics();
            // Text wider than the 114-pixel panel turns on AutoSize for both labels, which
            // uiMarqueeCleanup and uiLoadSingleCover read as the signal to scroll. Narrower text
            // is centred in the fixed width.
            if (g.MeasureString(val, epArrMarques[0].Font).Width > pnlMarquee.Width)
            {
                epArrMarques[0].AutoSize = true;
                epArrMarques[1].AutoSize = true;
                epArrMarques[0].TextAlign = ContentAlignment.BottomLeft;
                epArrMarques[1].TextAlign = ContentAlignment.BottomLeft;
            }
            else
            {
                epArrMarques[0].AutoSize = false;
                epArrMarques[1].AutoSize = false;
                epArrMarques[0].TextAlign = ContentAlignment.MiddleCenter;
                epArrMarques[1].TextAlign = ContentAlignment.MiddleCenter;
            }
            g.Dispose();
            resetMarquee();
        }

		#region hsPosition region
		/// <summary>
		/// Keeps the thumb 3 below Maximum while the pointer moves, so with Maximum 240 a value of
		/// 240 becomes 237, and refreshes the elapsed text.
		/// </summary>
		private void hsPosition_MouseMove(object sender, MouseEventArgs e)
		{
            if (hsPosition.Value >= hsPosition.Maximum)
            {
                hsPosition.IgnoreValue = true;
                hsPosition.Value = hsPosition.Maximum - 3;
                hsPosition.IgnoreValue = false;

            }
            this.picSongTime.Text = this.ValueToTime();
		}
        /// <summary>
        /// Clamps the last 12 units back to Maximum - 13: with Maximum 240, any value from 228 up
        /// becomes 227. It then holds off playback updates and reports the chosen position.
        /// </summary>
        void hsPosition_Click(object sender, EventArgs e)
        {
			if(hsPosition.Value>=hsPosition.Maximum-12)
			{
				hsPosition.IgnoreValue=true;
				hsPosition.Value=hsPosition.Maximum-13;
				hsPosition.IgnoreValue=false;
			}
			m_comingFromMove=true;
            picSongTime.Text = ValueToTime();
			if(OnUserChangedPosition!=null)
			{
				OnUserChangedPosition(hsPosition.Value);
			}
        }
		

        /// <summary>
        /// Applies the same clamp as the click and reports the position again. Clearing the flag
        /// last lets playback updates move the thumb once more.
        /// </summary>
        private void hsPosition_MouseUp(object sender, MouseEventArgs e)
        {
            if (hsPosition.Value >= hsPosition.Maximum - 12)
            {
                hsPosition.IgnoreValue = true;
                hsPosition.Value = hsPosition.Maximum - 13;
                hsPosition.IgnoreValue = false;
            }
            this.picSongTime.Text = this.ValueToTime();
            if (OnUserChangedPosition != null)
            {
                OnUserChangedPosition(hsPosition.Value);
            }
            m_comingFromMove = false;
        }


		/// <summary>
		/// Holds off playback updates from the moment the button goes down, before any drag or
		/// click.
		/// </summary>
		private void hsPosition_MouseDown(object sender, MouseEventArgs e)
		{
			m_comingFromMove=true;
		}
		#endregion
        /// <summary>
        /// Screen coordinates of the cover area's top-left corner, for placing windows over the
        /// current cover.
        /// </summary>
        public int ScreenAlbumX()
        {
            return this.picScroll.PointToScreen(new Point(0, 0)).X;
        }
        public int ScreenAlbumY()
        {
            return this.picScroll.PointToScreen(new Point(0, 0)).Y;
        }


        /// <summary>
        /// Unlike click and right-click, enter, hover and leave pass 0 to the handler whatever
        /// cover index arrived.
        /// </summary>
        private void picScroll_OnAlbumCoverEnter(int albumCoverVersion)
		{
			if(OnAlbumCoverEnter!=null)
			{
				OnAlbumCoverEnter(0);
			}
		}
	
		private void picScroll_OnAlbumCoverHover(int albumCoverVersion)
		{
			if(OnAlbumCoverHover!=null)
			{
				OnAlbumCoverHover(0);
			}
		}
		
		private void picScroll_OnAlbumCoverLeave(int albumCoverVersion)
		{
			if(OnAlbumCoverLeave!=null)
			{
				OnAlbumCoverLeave(0);
			}
		}

        /// <summary>
        /// Each call starts a new thread and stores it in m_toFullFlavThread, replacing the
        /// reference to any earlier one.
        /// </summary>
        public void cherryToFullFlavorizer()
		{
            m_toFullFlavThread = new Thread(new ThreadStart(HandleToFullFlavorizer));
            m_toFullFlavThread.Name = "HandleToFullFlav";
            m_toFullFlavThread.Priority = ThreadPriority.AboveNormal;
            m_toFullFlavThread.Start();
		}
        /// <summary>
        /// Calls the slider directly without marshalling, so it belongs on the UI thread.
        /// </summary>
        public void sliderToFullFlavorizer()
        {
            csFlavorizer.ToFullFlavorizer();
        }
        public void redToFullFlavorizer()
        {
            redAreaToFullFlavorizer();
        }

        /// <summary>
        /// Shows the cherry, then flips it in an endless cycle. j runs from 10 down to -10, repeats
        /// -10, then climbs back to 10, which makes 42 frames at 25 ms, about 1.05 s per cycle.
        /// Only an exception, such as the abort from Dispose, ends it; the hide is then posted.
        /// </summary>
        private void HandleToFullFlavorizer()
        {
            int BALL_SPEED = 25;
            int j =10;
            int k = -1;
            try
            {
                this.Invoke(new MethodInvoker(uiShowToFullFlavorizer));
                while (true)
                {
                    j = 10;
                    k = -1;
                    // The inner loop ends when j reaches 11 after the upward pass, and the outer
                    // loop restarts the cycle from 10.
                    while (j < 11)
                    {
                        picToFullFlavorizer.flipImage(false, true, false, j, k);
                        j += k;
                        if (j == -11)
                        {
                            j = -10;
                            k = 1;
                        }
                        System.Threading.Thread.Sleep(BALL_SPEED);
                    }
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
                // Posted rather than invoked, so the aborting thread does not wait for the UI
                // thread.
                this.BeginInvoke(new MethodInvoker(uiHideToFullFlavorizer));
            }
            finally
            {
                // Runs on every exit, so the cherry is hidden even when an exception other than an
                // abort ends the loop.
                this.BeginInvoke(new MethodInvoker(uiHideToFullFlavorizer));
            }
            
        }

        /// <summary>
        /// Brings the box forward so it covers the cover strip while the cherry animates.
        /// </summary>
        private void uiShowToFullFlavorizer()
        {
            this.picToFullFlavorizer.Visible = true;
            this.picToFullFlavorizer.BringToFront();
        }

        private void uiHideToFullFlavorizer()
        {
            this.picToFullFlavorizer.Visible = false;
            this.picToFullFlavorizer.SendToBack();
        }

        public void redAreaToFullFlavorizer()
		{
			System.Windows.Forms.MethodInvoker mi=new System.Windows.Forms.MethodInvoker(uiRedAreaToFullFlavorizer);
			BeginInvoke(mi);
		}
        /// <summary>
        /// Runs on the UI thread and sleeps 25 ms per step, repainting the red fill from the
        /// slider's starting position to its full width. From 0 the loop makes 125 passes, about
        /// 3.1 s, and each pass sets the one-shot flag again for the next paint. Any exception ends
        /// the animation early.
        /// </summary>
        private void uiRedAreaToFullFlavorizer()
        {
            try
            {
                // The starting position is read and then reset to 0, so the next run starts from
                // the left end.
                int i = csFlavorizer.sliderStartingPos;
                csFlavorizer.sliderStartingPos = 0;
                while (i <= this.csFlavorizer.ClientRectangle.Width)
                {
                    i++;
                    m_flavAnimate = true;
                    m_flavAnimPosition = i;
                    picBall.Invalidate(new Rectangle(30, 18, m_bmpFlavorizerActivate.Width, m_bmpFlavorizerActivate.Height), false);
                    picBall.Refresh();
                    System.Threading.Thread.Sleep(25);
                }
            }
            catch (Exception)
            {
            }
		}
		
		#region flavorizer
        /// <summary>
        /// Starts the window in which csFlavorizer_MouseMove updates the level and tooltip.
        /// </summary>
        private void csFlavorizer_MouseDown(object sender, MouseEventArgs e)
        {
            m_mouseDown = true;
        }
        /// <summary>
        /// Sets only the tooltip text for the current level. Unlike uiSetFlavorizerTooltip it
        /// changes no value and does not marshal to the UI thread itself.
        /// </summary>
        public void SetFlavorizerTooltipOnly()
        {
            switch (csFlavorizer.Value)
            {
                case 0:
                    tipInfo.SetToolTip(this.csFlavorizer, "Disable Flavorizer");
                    break;
                case 1:
                    tipInfo.SetToolTip(this.csFlavorizer, "Mild Flavor");
                    break;
                case 2:
                    tipInfo.SetToolTip(this.csFlavorizer, "Medium Flavor");
                    break;
                case 3:
                    tipInfo.SetToolTip(this.csFlavorizer, "Spicy Flavor");
                    break;
                case 4:
                    tipInfo.SetToolTip(this.csFlavorizer, "Full Flavor");
                    break;
            }
        }
        /// <summary>
        /// Uses Invoke from other threads, so the caller waits until the tooltip and m_flavorValue
        /// are set.
        /// </summary>
        public void SetFlavorizerTooltip()
        {
            if (this.InvokeRequired)
            {
                MethodInvoker mi = new MethodInvoker(uiSetFlavorizerTooltip);
                this.Invoke(mi);
            }
            else
            {
                uiSetFlavorizerTooltip();
            }
        }
        /// <summary>
        /// Forced mode pins the slider to 4, and sliding mode puts back m_flavorValue. Otherwise
        /// the tracker position picks a level in bands of 25, and that level is stored in
        /// m_flavorValue with its tooltip. A position above 125 falls into no band and gives level
        /// 0.
        /// </summary>
        private void uiSetFlavorizerTooltip()
        {
            int mouseXPos = 0;
            if (m_flavForced)
            {
                csFlavorizer.IgnoreValue = true;
                csFlavorizer.Value = 4;
                tipInfo.SetToolTip(this.csFlavorizer, "Automatic DJ is engaged\r\nPlease pick new song to override");
            }
            else if (m_sliding)
            {
                csFlavorizer.IgnoreValue = true;
                csFlavorizer.Value = m_flavorValue;
                tipInfo.SetToolTip(this.csFlavorizer, "Scrolling songs in the playstream.\r\nFlavorizer disabled.");
            }
            else
            {
                // Tracker position 60 falls in the 50 to 74 band and gives level 2, "Medium
                // Flavor"; 100 to 125 gives level 4.
                if (csFlavorizer.TrackerPosition < 25)
                {
                    mouseXPos = 0;
                }
                else if (csFlavorizer.TrackerPosition >= 25 && csFlavorizer.TrackerPosition < 50)
                {
                    mouseXPos = 1;
                }
                else if (csFlavorizer.TrackerPosition >= 50 && csFlavorizer.TrackerPosition < 75)
                {
                    mouseXPos = 2;
                }
                else if (csFlavorizer.TrackerPosition >= 75 && csFlavorizer.TrackerPosition < 100)
                {
                    mouseXPos = 3;
                }
                else if (csFlavorizer.TrackerPosition >= 100 && csFlavorizer.TrackerPosition <= 125)
                {
                    mouseXPos = 4;
                }
                            
                m_flavorValue = mouseXPos;
                switch (mouseXPos)
                {
                    case 0:
                        tipInfo.SetToolTip(this.csFlavorizer, "Disable Flavorizer");
                        break;
                    case 1:
                        tipInfo.SetToolTip(this.csFlavorizer, "Mild Flavor");
                        break;
                    case 2:
                        tipInfo.SetToolTip(this.csFlavorizer, "Medium Flavor");
                        break;
                    case 3:
                        tipInfo.SetToolTip(this.csFlavorizer, "Spicy Flavor");
                        break;
                    case 4:
                        tipInfo.SetToolTip(this.csFlavorizer, "Full Flavor");
                        break;
                }
            }
        }
		/// <summary>
		/// Fires for every move over the slider but acts only while the button is held.
		/// </summary>
		private void csFlavorizer_MouseMove(object sender,MouseEventArgs e)
		{

            if (m_mouseDown)
            {
                SetFlavorizerTooltip();
                
			}

        }
        /// <summary>
        /// RemoveAll also clears the button tooltips set in the constructor. Only the first array
        /// entry is used, as the cover tooltip, and only when it is not empty.
        /// </summary>
        public void setupTooltips(string[] tooltipText)
        {
            tipInfo.RemoveAll();
            if ((tooltipText != null) && (tooltipText.Length > 0) && (tooltipText[0].Length > 0))
            {
                tipInfo.SetToolTip(this.picScroll, tooltipText[0]);
            }
        }

        /// <summary>
        /// Ends the drag window, so later moves no longer change the level or tooltip.
        /// </summary>
        private void csFlavorizer_MouseUp(object sender, MouseEventArgs e)
        {
            m_mouseDown = false;
        }
		/// <summary>
		/// Forced mode pins the slider to 4, and sliding mode puts back its previous value. In both
		/// cases nothing is reported or repainted. Otherwise the tooltip follows the level,
		/// OnFlavorizerClick is called, and the control is repainted.
		/// </summary>
		private void csFlavorizer_ValueChanged(object sender,EventArgs e)
		{
            if (m_flavForced)
            {
                csFlavorizer.IgnoreValue = true;
                csFlavorizer.Value = 4;
                tipInfo.SetToolTip(this.csFlavorizer, "Automatic DJ is engaged\r\nPlease pick new song to override");
			}
			else if(m_sliding)
			{
				csFlavorizer.IgnoreValue=true;
                // Reverts to the slider's Previous value, so a change made while covers slide is
                // undone.
                csFlavorizer.Value = csFlavorizer.Previous;
            }
			else
			{
				switch(csFlavorizer.Value)
				{
				case 0:
                    tipInfo.SetToolTip(this.csFlavorizer, "Disable Flavorizer");
				    break;
                case 1:
                    tipInfo.SetToolTip(this.csFlavorizer, "Mild Flavor");
				    break;
				case 2:
                    tipInfo.SetToolTip(this.csFlavorizer, "Medium Flavor");
				    break;
				case 3:
                    tipInfo.SetToolTip(this.csFlavorizer, "Spicy Flavor");
				    break;
				case 4:
                    tipInfo.SetToolTip(this.csFlavorizer, "Full Flavor");
				    break;
				}

				// Only user-driven changes outside forced and sliding mode reach this handler.
				if(OnFlavorizerClick!=null)
				{
					OnFlavorizerClick(csFlavorizer.Value);
                }
                // Repaints the whole control so OnPaint draws the base artwork for the new level.
                this.Refresh();
			}
		}

		#endregion
        #endregion
        private void pnlStatus_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
        }
        /// <summary>
        /// Switches the status page: an open page closes, and a closed page opens with its figures
        /// refreshed.
        /// </summary>
        private void picScanStatusToggle_OnMouseClick()
        {
            if (this.pnlStatus.Visible)
            {
                this.HideInfoPanel();
            }
            else
            {
                this.ShowInfoPanel(0);
            }
        }

        /// <summary>
        /// Delegate types for Invoke and BeginInvoke, each matching the ui method it wraps. The two
        /// public ones serve loadSingleCover and prepMove.
        /// </summary>
        private delegate void delegate_bool(bool enable);
        private delegate void delegate_int_MediaPlayerTypes(int progress, Options.MediaPlayerTypes playerType);
        public delegate void UIThread_loadSingleCover(IPlaystreamObject track);
        public delegate void UIThread_prepMove(PlaystreamObjects tracks, bool leftScroll, int albumMoveAmount);
        private delegate void delegate_int(int intValue);
        private delegate void delegate_MediaPlayerTypes(Options.MediaPlayerTypes playerType);

	}//class
}//namespace
