/*
 * Shows one side of a horizontal album-cover strip: m_wingSize slots of 120 pixels each, placed
 * left to right for the right wing and right to left from the far edge for the left wing.
 * UpdateAlbumCovers paints every track's background, banner, cover and text into one off-screen
 * bitmap, m_albumSet, and OnPaint copies a window of it, shifted by the scroll fields, to animate
 * sliding. Transparent boxes over each slot catch the mouse and pass the slot index to the public
 * handler fields. Callers on other threads use reDraw, prepMove, reDrawDownloadProgress and the
 * setters, which move the work onto the UI thread.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Windows.Forms;
using NorvoRa.SerenadeLibrary;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Security.Cryptography;

namespace NorvoRa.SerenadeControl
{
    /// <summary>
    /// The LeftWing setter has to run before the first paint. It sizes the control and makes sure
    /// m_albumSet exists, and OnPaint draws that bitmap without checking it for null.
    /// </summary>
    public class WingControl : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Declares the Win32 LockWindowUpdate function from user32. It stops drawing in the given
        /// window, and a zero handle lets drawing resume.
        /// </summary>
        [DllImport("user32")]
        public static extern int LockWindowUpdate(IntPtr hWnd);

        private Label labelSongName;
        private Label labelArtist;
        private Label labelClickToPlay;
        /// <summary>
        /// One overlay box per slot, with the array index equal to the slot number.
        /// SetupAlbumCovers allocates a fresh array each time it runs.
        /// </summary>
        public TransparentPictureBox[] picAlbums;
        /// <summary>
        /// One small playlist box per slot, indexed the same way as picAlbums and rebuilt by
        /// SetupPlaylists.
        /// </summary>
        public TransparentPictureBox[] picPlaylists;

        /// <summary>
        /// Stays false until the LeftWing setter assigns it. The constructor runs SetupAlbumCovers
        /// while it is still false, and that is the only path that allocates the per-slot arrays.
        /// </summary>
        private bool m_leftWing = false;
        private int m_PreviousLocation = 0;
        /// <summary>
        /// Spans the whole strip once the LeftWing setter has sized it. Left-wing layout reads its
        /// Width to find where the rightmost slot begins.
        /// </summary>
        private TransparentPictureBox picAlbumCovers = null;
        /// <summary>
        /// Transparent box that covers the whole control. It is added before picAlbumCovers, so
        /// picAlbumCovers and the slot boxes stack above it.
        /// </summary>
        private TransparentPictureBox clickToPlayBack = null;

        /// <summary>
        /// Cached rendering of the strip. UpdateAlbumCovers repaints only while this is null, so
        /// every full redraw sets it to null first.
        /// </summary>
        private Bitmap m_albumSet = null;

        /// <summary>
        /// Badge drawn on the cover's right edge for Song, ScheduleVenue and Advert tracks.
        /// </summary>
        private Bitmap wingHeader;
        /// <summary>
        /// Fallback picture for playlist tracks with no user image, also used as the placeholder in
        /// the playlist boxes.
        /// </summary>
        private Bitmap playlistBackground;
        /// <summary>
        /// Banner backgrounds and arrows drawn at the top of a slot (y = 5). Download progress bars
        /// are sized from getThisSong.
        /// </summary>
        private Bitmap getThisSong;
        private Bitmap getThisSongArrow;
        private Bitmap getThisSongArrowDown;
        private Bitmap sharedSong;

        /// <summary>
        /// Cover substitutes for placeholder tracks, undefined (end-of-playlist) tracks and empty
        /// slots, also handed to each overlay box.
        /// </summary>
        private Bitmap placeHolderAlbum;
        private Bitmap endAlbum;
        private Bitmap emptyAlbum;

        /// <summary>
        /// Edge overlays drawn over the strip on every paint: the right-side image for the right
        /// wing, the left-side image for the left wing.
        /// </summary>
        private Bitmap rightScrollingBuffer;
        private Bitmap leftScrollingBuffer;

        /// <summary>
        /// Number of slots. It sizes the control width, the strip bitmap and all per-slot arrays.
        /// </summary>
        public int m_wingSize;

        /// <summary>
        /// Each handler receives the slot index raised by an overlay box. A null field is skipped
        /// by the forwarding methods.
        /// </summary>
        public transAlbumCoverEventHandler OnAlbumCoverDblClick;
        public transAlbumCoverEventHandler OnAlbumCoverClick;
        public transAlbumCoverEventHandler OnAlbumCoverRightClick;
        public transAlbumCoverEventHandler OnAlbumCoverEnter;
        public transAlbumCoverEventHandler OnAlbumCoverHover;
        public transAlbumCoverEventHandler OnAlbumCoverLeave;

        /// <summary>
        /// Belongs to components, so disposing the control also disposes it.
        /// </summary>
        private ToolTip toolTip;

        /// <summary>
        /// Parallel per-slot records filled only on the right wing while needsHighlighting is set:
        /// an 80x80 cover copy, the track type, and the track and siren IDs, with -1 meaning no
        /// track.
        /// </summary>
        public Image[] currImages;
        public TrackCollection.TrackType[] imageTrackTypes;
        public int[] imageTrackIDs;
        public int[] imageSirenIDs;

        /// <summary>
        /// Divides the 7-point label font size; for example, a ratio of 1.25 gives 5.6 points.
        /// m_heightRatio is stored alongside it.
        /// </summary>
        public float m_widthRatio;
        public float m_heightRatio;

        public int WingCount
        {
            get { return m_wingSize; }
        }
        /// <summary>
        /// Slot count plus 10 extra tracks; for example, 5 slots give 15.
        /// </summary>
        public int WingLookAhead
        {
            get { return m_wingSize + LOOKAHEAD_EXTRA_TRACKS; }
        }

        /// <summary>
        /// Horizontal pixel offset into m_albumSet that OnPaint applies. Callers advance it to
        /// slide the strip.
        /// </summary>
        private int _deltaScroll = 0;
        public int DeltaScroll
        {
            get { return _deltaScroll; }
        }
        /// <summary>
        /// Writes the field directly on the calling thread. The move-amount and scroll-direction
        /// setters below marshal through Invoke instead.
        /// </summary>
        public void SetDeltaScroll(int intValue)
        {
            _deltaScroll = intValue;
        }
        private void _SetDeltaScroll(int intValue)
        {
            _deltaScroll = intValue;
        }

        /// <summary>
        /// Number of extra slots painted beyond the visible ones for a move. OnPaint multiplies it
        /// by 120 when scrolling right.
        /// </summary>
        private int _moveAmount = 0;
        public int AlbumMoveAmount
        {
            get { return _moveAmount; }
        }
        /// <summary>
        /// Off the UI thread, Invoke runs the private setter there and blocks until it finishes,
        /// then this call returns without writing a second time.
        /// </summary>
        public void SetAlbumMoveAmount(int intValue)
        {
            if (InvokeRequired)
            {
                Invoke(new dg_Int(_SetAlbumMoveAmount), new object[] { intValue });
                return;
            }

            _moveAmount = intValue;
        }
        private void _SetAlbumMoveAmount(int intValue)
        {
            _moveAmount = intValue;
        }

        /// <summary>
        /// Selects which source-rectangle formula OnPaint uses. _reDraw resets it to true.
        /// </summary>
        private bool _leftScroll = true;
        public bool LeftScroll
        {
            get { return _leftScroll; }
        }
        /// <summary>
        /// Marshals the same way as SetAlbumMoveAmount.
        /// </summary>
        public void SetLeftScroll(bool boolValue)
        {
            if (InvokeRequired)
            {
                Invoke(new dg_bool(_SetLeftScroll), new object[] { boolValue });
                return;
            }

            _leftScroll = boolValue;
        }
        private void _SetLeftScroll(bool boolValue)
        {
            _leftScroll = boolValue;
        }

        /// <summary>
        /// Vertical offset of the animated download arrow. One counter is shared by every slot.
        /// </summary>
        private int m_downloadIndex = 0;

        /// <summary>
        /// Set only inside _reDraw from its clearAlbums argument. While it is true, the right wing
        /// records per-slot data and replaced overlay boxes are reset.
        /// </summary>
        private bool needsHighlighting = false;

        /// <summary>
        /// Setting this lays out the whole control for one side, so m_wingSize must already hold
        /// the final slot count.
        /// </summary>
        public bool LeftWing
        {
            get { return m_leftWing; }
            set 
            { 
                m_leftWing = value;
                m_PreviousLocation = m_wingSize;

                // The height is fixed at 146, and the width follows the slot count; for example, 4
                // slots give 480 pixels.
                this.Height = 146;
                this.Width = m_wingSize * ALBUMCOVER_WIDTH;
                
                this.clickToPlayBack.Size = new Size(this.Width, this.Height);
                // Fully transparent bitmap sized to the control, shown by clickToPlayBack.
                Bitmap clickToPlay = new Bitmap(this.Width, this.Height);
                Graphics clickToPlayGraphics = Graphics.FromImage(clickToPlay);
                SolidBrush clear = new SolidBrush(Color.Transparent);
                clickToPlayGraphics.FillRectangle(clear, 0, 0, this.Width, this.Height);
                clickToPlayBack.Image = clickToPlay;
                clickToPlayGraphics.Dispose();

                // The width must be set before SetupAlbumCovers and SetupPlaylists run, because
                // left-wing positions are computed from it.
                picAlbumCovers.Width = (m_wingSize) * ALBUMCOVER_WIDTH;
                picAlbumCovers.Height = this.Height;
                // Called with an empty collection, so if no strip exists yet this paints a
                // background-only one that OnPaint can draw. An existing strip is returned
                // unchanged.
                UpdateAlbumCovers(new PlaystreamObjects(), 0, true, true, 0, false);
                // Both sides start at the origin, and only the anchor edge differs.
                if (m_leftWing)
                {
                    picAlbumCovers.Location = new Point(0, 0);
                    picAlbumCovers.Anchor = AnchorStyles.Right;
                }
                else
                {
                    picAlbumCovers.Location = new Point(0, 0);
                    picAlbumCovers.Anchor = AnchorStyles.Left;
                }
                this.Refresh();

                picAlbumCovers.Visible = true;
                picAlbumCovers.BringToFront();
                // The offset runs forwards on the right wing and backwards on the left wing,
                // matching the slot order.
                picAlbumCovers.ForwardsOffset = !m_leftWing;
                picAlbumCovers.AlbumCoverBlockLocation = new Point(0, 0);
                // A 120-pixel slot minus 20 pixels of padding on each side leaves an 80x80 cover.
                picAlbumCovers.AlbumCoverSize = new Size(ALBUMCOVER_WIDTH-ALBUMCOVER_INDENT*2, ALBUMCOVER_WIDTH-ALBUMCOVER_INDENT*2);
                picAlbumCovers.AlbumCoverPadding = new Point(ALBUMCOVER_INDENT,ALBUMCOVER_INDENT);

                // Builds new overlay and playlist boxes using the side and width set above.
                SetupAlbumCovers();
                SetupPlaylists();
            }
        }

        private Container components = null;

        /// <summary>
        /// Slot pitch. With ALBUMCOVER_INDENT, a cover sits 20 pixels in from its slot edge and is
        /// 80 pixels square.
        /// </summary>
        public const int ALBUMCOVER_WIDTH = 120;
        public const int ALBUMCOVER_INDENT = 20;
        public const int BORDER_WIDTH = 1;
        public const int ALBUMCOVER_TOP_PADDING = 19;
        /// <summary>
        /// The first text line starts at y = 106, just below covers that occupy y = 20 to 100.
        /// </summary>
        public const int SONGTEXT_TOP = 106;
        public const int TEST_TRACKTYPE_TEXT = 6;
        public const int GETTHISSONG_TOP = 5;

        /// <summary>
        /// Added to m_wingSize by WingLookAhead.
        /// </summary>
        public const int LOOKAHEAD_EXTRA_TRACKS = 10;
                
        /// <summary>
        /// Playlist boxes are 24 pixels square, and playlist user images are drawn at 22 pixels.
        /// </summary>
        public const int PICPLAYLIST_SIZE = 24;
        public const int PLAYLIST_IMAGE_SIZE = 22;
        
        /// <summary>
        /// newWidth is a slot count, not pixels.
        /// </summary>
        public WingControl(int newWidth, float widthRatio, float heightRatio)
        {
            // Must be assigned first, because the arrays and boxes created below are sized from
            // it.
            m_wingSize = newWidth;

            m_widthRatio = widthRatio;
            m_heightRatio = heightRatio;

            // Double buffering with all painting done in WM_PAINT, so the strip blit does not
            // flicker.
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.DoubleBuffer, true);
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);

            InitializeComponent();

            // These labels are never added to Controls. They only supply fonts and fixed sizes for
            // measuring and drawing text on the strip.
            labelSongName = new Label();
            labelArtist = new Label();
            labelClickToPlay = new Label();

            labelSongName.Size = new Size(105, 14);
            labelSongName.TextAlign = ContentAlignment.MiddleCenter;
            // The font shrinks as widthRatio grows; for example, a ratio of 2 gives 3.5 points.
            labelSongName.Font = new Font("Arial", 7 / m_widthRatio, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            labelSongName.ForeColor = Color.FromArgb(50, 50, 50);

            labelArtist.Size = new Size(105, 14);
            labelArtist.TextAlign = ContentAlignment.MiddleCenter;
            labelArtist.Font = new Font("Arial", 7 / m_widthRatio, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            labelArtist.ForeColor = Color.FromArgb(50, 50, 50);

            labelClickToPlay.Size = new Size(100, 12);
            labelClickToPlay.TextAlign = ContentAlignment.MiddleCenter;
            labelClickToPlay.Font = new Font("Arial", 7 / m_widthRatio, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            labelClickToPlay.ForeColor = Color.FromArgb(50, 50, 50);

            // Hidden until the LeftWing setter makes it visible and gives it its real size.
            picAlbumCovers = new TransparentPictureBox();
            picAlbumCovers.BackColor= Color.Transparent;
            picAlbumCovers.Visible = false;
            picAlbumCovers.NumberOfAlbumCovers = m_wingSize;
            // Every bitmap below is read from an embedded resource in this assembly by its
            // manifest name.
            string resource = "SerenadeControl.Resources.wing_cherry.png";
            System.IO.Stream resourceStream;
            resourceStream = this.GetType().Assembly.GetManifestResourceStream(resource);
            wingHeader = new Bitmap(resourceStream);
            
            resource = "SerenadeControl.Resources.playlist.png";
            resourceStream = this.GetType().Assembly.GetManifestResourceStream(resource);
            playlistBackground = new Bitmap(resourceStream);

            resource = "SerenadeControl.Resources.getthissong_base.png";
            resourceStream = this.GetType().Assembly.GetManifestResourceStream(resource);
            getThisSong = new Bitmap(resourceStream);

            resource = "SerenadeControl.Resources.getthis_arrow.png";
            resourceStream = this.GetType().Assembly.GetManifestResourceStream(resource);
            getThisSongArrow = new Bitmap(resourceStream);

            resource = "SerenadeControl.Resources.down_arrow.png";
            resourceStream = this.GetType().Assembly.GetManifestResourceStream(resource);
            getThisSongArrowDown = new Bitmap(resourceStream);

            resource = "SerenadeControl.Resources.sharedsong_base.png";
            resourceStream = this.GetType().Assembly.GetManifestResourceStream(resource);
            sharedSong = new Bitmap(resourceStream);

            resource = "SerenadeControl.Resources.place_holder.png";
            resourceStream = this.GetType().Assembly.GetManifestResourceStream(resource);
            placeHolderAlbum = new Bitmap(resourceStream);

            resource = "SerenadeControl.Resources.end_of_playlist.png";
            resourceStream = this.GetType().Assembly.GetManifestResourceStream(resource);
            endAlbum = new Bitmap(resourceStream);

            resource = "SerenadeControl.Resources.empty_image.png";
            resourceStream = this.GetType().Assembly.GetManifestResourceStream(resource);
            emptyAlbum = new Bitmap(resourceStream);                        

            resource = "SerenadeControl.Resources.right_side_dock.png";
            resourceStream = this.GetType().Assembly.GetManifestResourceStream(resource);
            rightScrollingBuffer = new Bitmap(resourceStream);

            resource = "SerenadeControl.Resources.left_side_dock.png";
            resourceStream = this.GetType().Assembly.GetManifestResourceStream(resource);
            leftScrollingBuffer = new Bitmap(resourceStream);

            // Sized to the default control size here, then resized by the LeftWing setter.
            clickToPlayBack = new TransparentPictureBox();
            clickToPlayBack.BackColor = Color.Transparent;
            clickToPlayBack.Location = new Point(0, 0);
            clickToPlayBack.Size = new Size(this.Width, this.Height);
            this.Controls.Add(clickToPlayBack);

            // Added after clickToPlayBack and brought to the front, so it stacks above it.
            this.Controls.Add(picAlbumCovers);
            picAlbumCovers.BringToFront();

            // Runs while m_leftWing is false, so it also allocates currImages and the type and ID
            // arrays that later left-wing setups reuse.
            SetupAlbumCovers();
            SetupPlaylists();

            // Attached to components, so Dispose releases it.
            toolTip = new ToolTip(components);
            
        }

        /// <summary>
        /// Creates one overlay box per slot, wires its events to the forwarding methods, and places
        /// it over its cover.
        /// </summary>
        private void SetupAlbumCovers()
        {
            picAlbums = null;
            picAlbums = new TransparentPictureBox[m_wingSize];

            // On the left wing, slot 0 is the rightmost slot and each following slot sits 120
            // pixels further left.
            int currentAlbumPos;
            if (!m_leftWing)
                currentAlbumPos = 0;
            else
                currentAlbumPos = picAlbumCovers.Width - ALBUMCOVER_WIDTH;

            int currentAlbumHeight = ALBUMCOVER_INDENT;
            
            //cover of existing song images and tracktypes
            if (!m_leftWing)
            {
                // Reallocated only on the right wing. The left wing keeps the arrays built by the
                // constructor's call.
                currImages = null;
                currImages = new Image[m_wingSize];

                imageTrackTypes = new TrackCollection.TrackType[m_wingSize];

                imageTrackIDs = new int[m_wingSize];
                imageSirenIDs = new int[m_wingSize];
            }

            // Example on the left wing with 3 slots (width 360): slot 0 at x = 260, slot 1 at x =
            // 140, slot 2 at x = 20, all at y = 20.
            for (int i = 0; i < m_wingSize; i++)
            {
                picAlbums[i] = new TransparentPictureBox();
                picAlbums[i].BackColor = Color.Transparent;
                picAlbums[i].OnTransPicMouseEnter += new transAlbumCoverEventHandler(picAlbums_OnMouseEnter);
                picAlbums[i].OnTransPicMouseLeave += new transAlbumCoverEventHandler(picAlbums_OnMouseLeave);
                picAlbums[i].OnAlbumCoverClick += new transAlbumCoverEventHandler(picAlbums_OnAlbumCoverClick);
                picAlbums[i].OnAlbumCoverRightClick += new transAlbumCoverEventHandler(picAlbums_OnAlbumCoverRightClick);
                picAlbums[i].OnAlbumCoverDblClick += new transAlbumCoverEventHandler(picAlbums_OnAlbumCoverDblClick);
                // The slot index is stored on the box as well as being reported by its events.
                picAlbums[i].Tag = i;
                picAlbums[i].Size = new Size(ALBUMCOVER_WIDTH - ALBUMCOVER_INDENT * 2, ALBUMCOVER_WIDTH - ALBUMCOVER_INDENT * 2);
                picAlbums[i].Cursor = Cursors.Hand;
                picAlbums[i].Location = new Point(currentAlbumPos + ALBUMCOVER_INDENT, currentAlbumHeight);
                this.Controls.Add(picAlbums[i]);
                picAlbums[i].BringToFront();

                // Every box shares the same fallback bitmaps rather than holding its own copies.
                picAlbums[i].BitmapPlaceHolder = placeHolderAlbum;
                picAlbums[i].BitmapEndOfPlaylist = endAlbum;
                picAlbums[i].BitmapEmpty = emptyAlbum;

                if (m_leftWing)
                    currentAlbumPos -= ALBUMCOVER_WIDTH;
                else
                    currentAlbumPos += ALBUMCOVER_WIDTH;

                //cover of tracktypes
                imageTrackTypes[i] = TrackCollection.TrackType.Empty;

                // -1 means no track in this slot. On the left wing these writes go into the arrays
                // allocated during construction.
                imageTrackIDs[i] = -1;
                imageSirenIDs[i] = -1;
            }
        }
        /// <summary>
        /// Creates one disabled playlist box per slot, stepped in the same direction as the covers.
        /// </summary>
        private void SetupPlaylists()
        {
            picPlaylists = null;
            picPlaylists = new TransparentPictureBox[m_wingSize];

            int currentPlaylistPos;
            if (!m_leftWing)
                currentPlaylistPos = 0;
            else
                currentPlaylistPos = picAlbumCovers.Width - ALBUMCOVER_WIDTH;

            // Row 84 places each box near the bottom of its 20-to-100 cover.
            int currentPlaylistHeight = 84;

            for (int i = 0; i < m_wingSize; i++)
            {
                picPlaylists[i] = new TransparentPictureBox();
                picPlaylists[i].EnableAffectsVisible = true;
                picPlaylists[i].Visible = true;
                picPlaylists[i].BackColor = Color.Transparent;
                picPlaylists[i].Tag = i;
                picPlaylists[i].Size = new Size(PICPLAYLIST_SIZE, PICPLAYLIST_SIZE);
                picPlaylists[i].Cursor = Cursors.Hand;
                // x = slot start + 20 + 80 - 12, so the 24-pixel box is centred on the cover's
                // right edge; for slot 0 on the right wing, it spans 88 to 112.
                picPlaylists[i].Location = new Point(currentPlaylistPos + ALBUMCOVER_INDENT + 80 - 12, currentPlaylistHeight);
                picPlaylists[i].BitmapPlaceHolder = playlistBackground;
                this.Controls.Add(picPlaylists[i]);
                picPlaylists[i].BringToFront();
                // Starts disabled. Nothing in this control enables it.
                picPlaylists[i].Enabled = false;

                if (m_leftWing)
                    currentPlaylistPos -= ALBUMCOVER_WIDTH;
                else
                    currentPlaylistPos += ALBUMCOVER_WIDTH;

            }
        }

        /// <summary>
        /// Paints the strip only when m_albumSet is null, otherwise it returns the cached bitmap.
        /// deltaScroll here counts extra slots, not pixels. Slot order follows the wing side,
        /// starting from startingIndex in tracks.
        /// </summary>
        private Bitmap UpdateAlbumCovers(PlaystreamObjects tracks, int startingIndex, bool leftScroll, bool isnormalization, int deltaScroll, bool autoDownload)
        {
            int currentAlbumPos = 0;
            if (m_albumSet == null)
            {
                // The strip holds the visible slots plus deltaScroll extra ones; for example, 4
                // slots and a move of 2 give 720 pixels.
                m_albumSet = new Bitmap((m_wingSize + deltaScroll) * ALBUMCOVER_WIDTH, picAlbumCovers.Height);
                Graphics newAlbumSetGraphics = Graphics.FromImage(m_albumSet);

                // Caps the drawn tracks at the tracks remaining and at the strip's slots. For
                // example, with 25 tracks, start 20, 4 slots and a move of 2, the limit is min(5,
                // 6) = 5. An empty collection draws none.
                int lastTrackToDisplay = tracks.Count - startingIndex;
                if (lastTrackToDisplay > (m_wingSize + deltaScroll))
                    lastTrackToDisplay = (m_wingSize + deltaScroll);

                int currentTrack = startingIndex;
                // The left wing starts at the strip's last slot and moves left.
                if (!m_leftWing)
                    currentAlbumPos = 0;
                else
                    currentAlbumPos = m_albumSet.Width - ALBUMCOVER_WIDTH;

                int currentAlbumHeight = ALBUMCOVER_INDENT;

                // Text and smoothing settings apply to every later draw on this strip.
                newAlbumSetGraphics.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
                newAlbumSetGraphics.SmoothingMode = SmoothingMode.None;
                Pen penAlbumSetOutline = new Pen(new SolidBrush(Color.FromArgb(240, 240, 240)), 1);
                Pen penAlbumSetBorder = new Pen(new SolidBrush(Color.FromArgb(103, 103, 103)), 1);
                Pen penScanline = new Pen(new SolidBrush(Color.FromArgb(100, 255, 255, 255)), 1);

                // Both gradients are sized to the control's client area, not to the strip bitmap.
                LinearGradientBrush bgTopBrush = new LinearGradientBrush(this.ClientRectangle, Color.FromArgb(228, 228, 228), Color.FromArgb(172, 172, 172), LinearGradientMode.Vertical);
                LinearGradientBrush bgBottomBrush = new LinearGradientBrush(this.ClientRectangle, Color.FromArgb(205, 205, 205), Color.FromArgb(195, 195, 195), LinearGradientMode.Vertical);
                // The upper half gets the 205-to-195 grey brush, with one extra row to close the
                // seam. The lower half gets the 228-to-172 brush.
                newAlbumSetGraphics.FillRectangle(bgBottomBrush, 0, 0, m_albumSet.Width, (m_albumSet.Height / 2) + 1);
                newAlbumSetGraphics.FillRectangle(bgTopBrush, 0, m_albumSet.Height / 2, m_albumSet.Width, (m_albumSet.Height / 2));

                // A light line along the top row and a dark line along the bottom row of the
                // control height.
                newAlbumSetGraphics.DrawLine(penAlbumSetOutline, new Point(0, 0), new Point(m_albumSet.Width - 1, 0));
                newAlbumSetGraphics.DrawLine(penAlbumSetBorder, new Point(0, this.Height - 1), new Point(m_albumSet.Width - 1, this.Height - 1));
                int i;
                // Semi-transparent white lines on every second row; with a height of 146, these
                // are rows 2, 4, …, 144.
                for (i = 2; i <= this.Height - 2; i += 2)
                {
                    newAlbumSetGraphics.DrawLine(penScanline, new Point(0, i), new Point(m_albumSet.Width - 1, i));
                }

                // When scrolling left outside a full redraw, recorded per-slot data is shifted
                // back one slot (track i goes to slot i - 1). Otherwise track i goes to slot i.
                int startDrawPosition = 0;
                if (leftScroll == true && isnormalization == false)
                {
                    startDrawPosition = 1;
                }

                // Stops at the end of tracks or after lastTrackToDisplay tracks past
                // startingIndex, whichever comes first.
                for (i = currentTrack; i < tracks.Count && i - startingIndex < lastTrackToDisplay; i++)
                {
                    IPlaystreamObject track = tracks[i];

                    // A free-song advert, or a published playlist identified by siren ID, that is
                    // not already a free song gets the "buy this song" banner.
                    if (((track.TrackType == TrackCollection.TrackType.Advert && track.AdvertType == TrackCollection.AdvertType.FreeSong) ||
                        (track.TrackType == TrackCollection.TrackType.PublishedPlaylist && track.IDType == TrackCollection.TrackIDType.sirenID)) && !track.IsFreeSong)
                    {
                        newAlbumSetGraphics.DrawImage(getThisSong, currentAlbumPos + ALBUMCOVER_INDENT, 5, getThisSong.Width, getThisSong.Height);
                        StringFormat trackInfoFormat = new StringFormat(StringFormat.GenericDefault);
                        trackInfoFormat.Alignment = StringAlignment.Near;
                        newAlbumSetGraphics.DrawString("buy this song", labelClickToPlay.Font, new SolidBrush(Color.FromArgb(255, 255, 255)), new Rectangle(currentAlbumPos + ALBUMCOVER_INDENT + 12, 6, 100, 12), trackInfoFormat);
                    }
                    else if (track.TrackType == TrackCollection.TrackType.Advert || track.TrackType == TrackCollection.TrackType.PublishedPlaylist || track.TrackType == TrackCollection.TrackType.ScheduleVenue || track.TrackType == TrackCollection.TrackType.Profile || track.DownloadPercent > 0)
                    {
                        // Free songs get a progress bar instead: a dark red base with a green
                        // fill. At 100 percent the up arrow replaces the down arrow.
                        if (track.IsFreeSong) // Streaming a free song
                        {
                            newAlbumSetGraphics.SmoothingMode = SmoothingMode.None;
                            SolidBrush pbEmpty = new SolidBrush(Color.FromArgb(117, 30, 30));
                            newAlbumSetGraphics.FillRectangle(pbEmpty, currentAlbumPos + ALBUMCOVER_INDENT, 5, getThisSong.Width, getThisSong.Height);
                            SolidBrush pbProgress = new SolidBrush(Color.FromArgb(30, 117, 30));
                            // Integer width is percent × banner width / 100; for example, 40
                            // percent of a 100-pixel banner fills 40 pixels.
                            newAlbumSetGraphics.FillRectangle(pbProgress, currentAlbumPos + ALBUMCOVER_INDENT, 5, track.DownloadPercent * getThisSong.Width / 100, getThisSong.Height);
                            if (track.DownloadPercent == 100)
                            {
                                newAlbumSetGraphics.DrawImage(getThisSongArrow, currentAlbumPos + ALBUMCOVER_INDENT, 5, getThisSongArrowDown.Width, getThisSongArrowDown.Height);
                            }
                            else
                            {
                                newAlbumSetGraphics.DrawImage(getThisSongArrowDown, currentAlbumPos + ALBUMCOVER_INDENT, 5, getThisSongArrowDown.Width, getThisSongArrowDown.Height);
                            }

                            StringFormat trackInfoFormat = new StringFormat(StringFormat.GenericDefault);
                            trackInfoFormat.Alignment = StringAlignment.Near;
                            int xpos = 12;
                            string downloadText;
                            // Shows the free label for 0 or -1 (shifted 2 pixels left when a click
                            // is needed to download), and "FREE song!" at 100 once a track ID
                            // exists. It shows "please wait..." at 100 without an ID and
                            // "downloading..." in between.
                            if (track.DownloadPercent == 0 || track.DownloadPercent == -1)
                            {
                                if (autoDownload) downloadText = "FREE song";
                                else
                                {
                                    downloadText = "get FREE song";
                                    xpos = 10;
                                }
                            }
                            else if (track.DownloadPercent == 100 && track.TrackID > 0)
                                downloadText = "FREE song!";
                            else if (track.DownloadPercent == 100)
                                downloadText = "please wait...";
                            else downloadText = "downloading...";
                            newAlbumSetGraphics.DrawString(downloadText, labelClickToPlay.Font, new SolidBrush(Color.FromArgb(255, 255, 255)), new Rectangle(currentAlbumPos + ALBUMCOVER_INDENT + xpos, 6, 100, 12), trackInfoFormat);
                        }
                        else if (track.TrackType == TrackCollection.TrackType.Advert && track.AdvertType != TrackCollection.AdvertType.FreeSong)
                        {
                            // Banner ad
                            newAlbumSetGraphics.DrawImage(getThisSong, currentAlbumPos + ALBUMCOVER_INDENT, 5, getThisSong.Width, getThisSong.Height);
                            // Other advert types get the "check this out" banner. Tracks reaching
                            // this branch that match none of these cases get no banner.
                            StringFormat trackInfoFormat = new StringFormat(StringFormat.GenericDefault);
                            trackInfoFormat.Alignment = StringAlignment.Near;
                            newAlbumSetGraphics.DrawString("check this out", labelClickToPlay.Font, new SolidBrush(Color.FromArgb(255, 255, 255)), new Rectangle(currentAlbumPos + ALBUMCOVER_INDENT + 12, 6, 100, 12), trackInfoFormat);
                        }
                        else if (track.TrackType == TrackCollection.TrackType.ScheduleVenue || track.TrackType == TrackCollection.TrackType.Profile)
                        {
                            // Venue and profile tracks share the "shared song" banner.
                            newAlbumSetGraphics.DrawImage(sharedSong, currentAlbumPos + ALBUMCOVER_INDENT, 5, sharedSong.Width, sharedSong.Height);
                            StringFormat trackInfoFormat = new StringFormat(StringFormat.GenericDefault);
                            trackInfoFormat.Alignment = StringAlignment.Near;
                            newAlbumSetGraphics.DrawString("shared song", labelClickToPlay.Font, new SolidBrush(Color.FromArgb(255, 255, 255)), new Rectangle(currentAlbumPos + ALBUMCOVER_INDENT + 12, 6, 100, 12), trackInfoFormat);
                        }
                    }
                    // The playlist and badge code further down switches to anti-aliasing, so each
                    // track starts again with it off.
                    newAlbumSetGraphics.SmoothingMode = SmoothingMode.None;

                    if (!m_leftWing) //less CPU usage on the left side
                    {
                        // Only the right wing with needsHighlighting set records each slot's
                        // image, type and IDs. The bounds check keeps the slot index inside the
                        // arrays when there are more tracks than slots.
                        if (needsHighlighting && i >= startDrawPosition && (i - startDrawPosition) < currImages.Length)
                        {
                            // record the tracktype
                            imageTrackTypes[i - startDrawPosition] = track.TrackType;

                            // The IDs recorded here are what the slot maps back to for the right
                            // wing.
                            imageTrackIDs[i - startDrawPosition] = track.TrackID;
                            imageSirenIDs[i - startDrawPosition] = track.SirenID;

                            if (track.IsPlaceHolder)
                            {
                                // Stores an 80x80 copy of the cover for the slot and draws that
                                // copy, so later code can reuse the exact image shown.
                                currImages[i - startDrawPosition] = new Bitmap(placeHolderAlbum, new Size(80, 80));
                                newAlbumSetGraphics.DrawImage(currImages[i - startDrawPosition], new Rectangle(currentAlbumPos + ALBUMCOVER_INDENT, currentAlbumHeight, 80, 80));
                            }
                            else if (track.TrackType == TrackCollection.TrackType.undefined)
                            {
                                currImages[i - startDrawPosition] = new Bitmap(endAlbum, new Size(80, 80));
                                newAlbumSetGraphics.DrawImage(currImages[i - startDrawPosition], new Rectangle(currentAlbumPos + ALBUMCOVER_INDENT, currentAlbumHeight, 80, 80));
                            }
                            else if (track.TrackType != TrackCollection.TrackType.Empty)
                            {
                                // Load local image if exists else obtain url
                                currImages[i - startDrawPosition] = new Bitmap(track.LoadImage(new Size(80, 80), true), new Size(80, 80));
                                newAlbumSetGraphics.DrawImage(currImages[i - startDrawPosition], new Rectangle(currentAlbumPos + ALBUMCOVER_INDENT, currentAlbumHeight, 80, 80));
                            }
                            else
                            {
                                // An empty track with no stream image is not drawn, and its
                                // currImages entry keeps whatever it held before.
                                if (track.TrackType == TrackCollection.TrackType.Empty && track.PlaystreamImage(new Size(80, 80), true) != null)
                                {
                                    currImages[i - startDrawPosition] = new Bitmap(track.PlaystreamImage(new Size(80, 80), true), new Size(80, 80));
                                    newAlbumSetGraphics.DrawImage(currImages[i - startDrawPosition], new Rectangle(currentAlbumPos + ALBUMCOVER_INDENT, currentAlbumHeight, 80, 80));
                                }
                            }
                        }
                        else
                        {
                            // Same cover choice as above, drawn without recording anything per
                            // slot.
                            if (track.IsPlaceHolder)
                            {
                                newAlbumSetGraphics.DrawImage(placeHolderAlbum, new Rectangle(currentAlbumPos + ALBUMCOVER_INDENT, currentAlbumHeight, 80, 80));
                            }
                            else if (track.TrackType == TrackCollection.TrackType.undefined)
                            {
                                newAlbumSetGraphics.DrawImage(endAlbum, new Rectangle(currentAlbumPos + ALBUMCOVER_INDENT, currentAlbumHeight, 80, 80));
                            }
                            else if (track.TrackType != TrackCollection.TrackType.Empty)
                            {
                                // Load local image if exists else obtain url
                                newAlbumSetGraphics.DrawImage(track.LoadImage(new Size(80, 80), true), new Rectangle(currentAlbumPos + ALBUMCOVER_INDENT, currentAlbumHeight, 80, 80));
                            }
                            else
                            {
                                if (track.TrackType == TrackCollection.TrackType.Empty && track.PlaystreamImage(new Size(80, 80), true) != null)
                                    newAlbumSetGraphics.DrawImage(track.PlaystreamImage(new Size(80, 80), true), new Rectangle(currentAlbumPos + ALBUMCOVER_INDENT, currentAlbumHeight, 80, 80));
                            }
                        }
                    }
                    else //m_leftWing ==true
                    {
                        // The left wing uses the same cover choice and never records per-slot
                        // data.
                        if (track.IsPlaceHolder)
                        {
                            newAlbumSetGraphics.DrawImage(placeHolderAlbum, new Rectangle(currentAlbumPos + ALBUMCOVER_INDENT, currentAlbumHeight, 80, 80));
                        }
                        else if (track.TrackType == TrackCollection.TrackType.undefined)
                        {
                            newAlbumSetGraphics.DrawImage(endAlbum, new Rectangle(currentAlbumPos + ALBUMCOVER_INDENT, currentAlbumHeight, 80, 80));
                        }
                        else if (track.TrackType != TrackCollection.TrackType.Empty)
                        {
                            // Load local image if exists else obtain url
                            newAlbumSetGraphics.DrawImage(track.LoadImage(new Size(80, 80), true), new Rectangle(currentAlbumPos + ALBUMCOVER_INDENT, currentAlbumHeight, 80, 80));
                        }
                        else
                        {
                            if (track.TrackType == TrackCollection.TrackType.Empty && track.PlaystreamImage(new Size(80, 80), true) != null)
                                newAlbumSetGraphics.DrawImage(track.PlaystreamImage(new Size(80, 80), true), new Rectangle(currentAlbumPos + ALBUMCOVER_INDENT, currentAlbumHeight, 80, 80));
                        }
                    }

                    // Draw out the extra service graphics
                    StringFormat textStringFormat = new StringFormat(StringFormat.GenericDefault);
                    textStringFormat.Alignment = StringAlignment.Near;
                    Color textColor;
                    // Song, venue and advert text is dark red, and all other types are dark grey.
                    if (track.TrackType == TrackCollection.TrackType.Song || track.TrackType == TrackCollection.TrackType.ScheduleVenue || track.TrackType == TrackCollection.TrackType.Advert)
                    {
                        textColor = Color.FromArgb(117, 30, 30);
                    }
                    else
                    {
                        textColor = Color.FromArgb(50, 50, 50);
                    }
                    // Non-free adverts show artist and venue lines. Diary events instead show a
                    // two-line description.
                    if (track.TrackType == TrackCollection.TrackType.Advert && track.AdvertType != TrackCollection.AdvertType.FreeSong)
                    {
                        if (track.AdvertType != TrackCollection.AdvertType.DiaryEvent)
                        {
                            // TruncateText receives the measuring label and a line count, and its
                            // result becomes the label text that is drawn.
                            labelArtist.Text = ControlHelper.TruncateText(labelArtist, track.Artist, 1, false);
                            newAlbumSetGraphics.DrawString(labelArtist.Text, labelArtist.Font, new SolidBrush(textColor), new Rectangle(currentAlbumPos + ALBUMCOVER_INDENT - 3, SONGTEXT_TOP, labelArtist.ClientRectangle.Width, labelArtist.ClientRectangle.Height), textStringFormat);
                            labelSongName.Text = ControlHelper.TruncateText(labelSongName, track.Venue, 1, false);
                            newAlbumSetGraphics.DrawString(labelSongName.Text, labelSongName.Font, new SolidBrush(textColor), new Rectangle(currentAlbumPos + ALBUMCOVER_INDENT - 3, SONGTEXT_TOP + labelArtist.Height - 1, labelSongName.ClientRectangle.Width, labelSongName.ClientRectangle.Height), textStringFormat);
                            textStringFormat.Alignment = StringAlignment.Center;
                            // Weekday and date are drawn in white inside the bottom of the cover:
                            // with 14-pixel labels, the weekday at y = 100 - 28 + 3 = 75 and the
                            // date at y = 86.
                            newAlbumSetGraphics.DrawString(track.EventDate.ToString("dddd"), labelSongName.Font, new SolidBrush(Color.FromArgb(255, 255, 255)), new Rectangle(currentAlbumPos + ALBUMCOVER_INDENT, currentAlbumHeight + 80 - (labelSongName.Height * 2) + 3, 80, labelArtist.ClientRectangle.Height), textStringFormat);
                            newAlbumSetGraphics.DrawString(track.EventDate.ToString("MMMM dd"), labelSongName.Font, new SolidBrush(Color.FromArgb(255, 255, 255)), new Rectangle(currentAlbumPos + ALBUMCOVER_INDENT, currentAlbumHeight + 80 - labelSongName.Height, 80, labelArtist.ClientRectangle.Height), textStringFormat);
                            textStringFormat.Alignment = StringAlignment.Near;
                        }
                        else
                        {
                            // The description rectangle is two label heights tall, matching the
                            // two-line truncation.
                            labelArtist.Text = ControlHelper.TruncateText(labelArtist, track.Description, 2, false);
                            newAlbumSetGraphics.DrawString(labelArtist.Text, labelArtist.Font, new SolidBrush(textColor), new Rectangle(currentAlbumPos + ALBUMCOVER_INDENT - 3, SONGTEXT_TOP, labelArtist.ClientRectangle.Width, labelArtist.ClientRectangle.Height * 2), textStringFormat);
                        }
                    }
                    else if (track.TrackType != TrackCollection.TrackType.Empty)
                    {
                        // All other non-empty tracks, including free-song adverts, show artist and
                        // name lines. Empty tracks get no text.
                        labelArtist.Text = ControlHelper.TruncateText(labelArtist, track.Artist,1,false);
                        newAlbumSetGraphics.DrawString(labelArtist.Text, labelArtist.Font, new SolidBrush(textColor), new Rectangle(currentAlbumPos + ALBUMCOVER_INDENT - 3, SONGTEXT_TOP, labelArtist.ClientRectangle.Width, labelArtist.ClientRectangle.Height), textStringFormat);
                        labelSongName.Text = ControlHelper.TruncateText(labelSongName, track.Name, 1, false);
                        newAlbumSetGraphics.DrawString(labelSongName.Text, labelSongName.Font, new SolidBrush(textColor), new Rectangle(currentAlbumPos + ALBUMCOVER_INDENT - 3, SONGTEXT_TOP + labelArtist.Height - 1, labelSongName.ClientRectangle.Width, labelSongName.ClientRectangle.Height), textStringFormat);

                        if (track.TrackType == TrackCollection.TrackType.Song || track.TrackType == TrackCollection.TrackType.ScheduleVenue || track.TrackType == TrackCollection.TrackType.Advert)
                        {
                            newAlbumSetGraphics.SmoothingMode = SmoothingMode.AntiAlias;
                            // Centres the badge on the cover's right edge (x = slot + 100) and 11
                            // pixels above the cover's bottom.
                            newAlbumSetGraphics.DrawImage(wingHeader, currentAlbumPos + ALBUMCOVER_INDENT + 80 - wingHeader.Width / 2, currentAlbumHeight + 80 - (wingHeader.Height / 2) - 11, wingHeader.Width, wingHeader.Height);
                        }
                        else if (track.TrackType == TrackCollection.TrackType.Playlist || track.TrackType == TrackCollection.TrackType.PublishedPlaylist)
                        {
                            newAlbumSetGraphics.SmoothingMode = SmoothingMode.AntiAlias;
                            // The user image is loaded at 22 pixels. If it comes back null, the
                            // playlist background is used and no border is drawn.
                            Image userImage = DocPublishedPlaylist.LoadImage(((TrackEntry)track).userImageURL, track.PlaylistID, new Size(PLAYLIST_IMAGE_SIZE, PLAYLIST_IMAGE_SIZE), true, true);
                            if (userImage == null)
                                userImage = playlistBackground;
                            else
                            {
                                Graphics gr = newAlbumSetGraphics;
                                Pen penAlbumSetBorder2 = new Pen(new SolidBrush(Color.FromArgb(107, 165, 0)), 1);
                                // Green border one pixel outside the image. For slot x = 0, the
                                // image covers 89–110 by 85–106 and the border runs 88–111 by
                                // 84–107.
                                Point[] points = {new Point(currentAlbumPos + ALBUMCOVER_INDENT + 80 - PLAYLIST_IMAGE_SIZE / 2 - 1,
                                                            currentAlbumHeight + 80 - PLAYLIST_IMAGE_SIZE / 2 - 5),
                                                  new Point(currentAlbumPos + ALBUMCOVER_INDENT + 80 + PLAYLIST_IMAGE_SIZE / 2,
                                                            currentAlbumHeight + 80 - PLAYLIST_IMAGE_SIZE / 2 - 5),
                                                  new Point(currentAlbumPos + ALBUMCOVER_INDENT + 80 + PLAYLIST_IMAGE_SIZE / 2,
                                                            currentAlbumHeight + 80 + PLAYLIST_IMAGE_SIZE / 2 - 5 + 1),
                                                  new Point(currentAlbumPos + ALBUMCOVER_INDENT + 80 - PLAYLIST_IMAGE_SIZE / 2 - 1,
                                                            currentAlbumHeight + 80 + PLAYLIST_IMAGE_SIZE / 2 - 5 + 1),
                                                  new Point(currentAlbumPos + ALBUMCOVER_INDENT + 80 - PLAYLIST_IMAGE_SIZE / 2 - 1,
                                                            currentAlbumHeight + 80 - PLAYLIST_IMAGE_SIZE / 2 - 5)};
                                gr.DrawLines(penAlbumSetBorder2, points);
                            }
                            newAlbumSetGraphics.DrawImage(userImage, currentAlbumPos + ALBUMCOVER_INDENT + 80 - PLAYLIST_IMAGE_SIZE / 2, currentAlbumHeight + 80 - PLAYLIST_IMAGE_SIZE / 2 - 4, PLAYLIST_IMAGE_SIZE, PLAYLIST_IMAGE_SIZE);
                        }
                    }

                    // Steps to the next slot in the wing's direction.
                    if (m_leftWing)
                        currentAlbumPos -= ALBUMCOVER_WIDTH;
                    else
                        currentAlbumPos += ALBUMCOVER_WIDTH;
                }
                // Right wing only: continues from the first undrawn slot and marks every remaining
                // slot as Empty with -1 IDs, so slots past the last track lose their old data.
                // currImages is left as it was.
                if (!m_leftWing)
                {
                    for (; i - startDrawPosition < imageTrackTypes.Length; i++)
                    {
                        if (i >= startDrawPosition)
                        {
                            imageTrackTypes[i - startDrawPosition] = TrackCollection.TrackType.Empty;

                            imageTrackIDs[i - startDrawPosition] = -1;
                            imageSirenIDs[i - startDrawPosition] = -1;
                        }
                    }
                }

                // Releases the pens and the first gradient brush created above.
                penAlbumSetOutline.Dispose();
                penAlbumSetBorder.Dispose();
                penScanline.Dispose();
                bgTopBrush.Dispose();

                newAlbumSetGraphics.Dispose();
            }
            // Callers mostly use this for its side effect of filling m_albumSet.
            return m_albumSet;
        }
        /// <summary>
        /// The child boxes are disposed by the base control. components holds the tooltip.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// The 150x135 default size is replaced by the LeftWing setter.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.SuspendLayout();
            this.BackColor = System.Drawing.Color.Transparent;
            this.Name = "WingControl";
            this.Size = new System.Drawing.Size(150, 135);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Queues the work with BeginInvoke and returns at once, so the strip may not be rebuilt
        /// yet when this returns.
        /// </summary>
        public void prepMove(PlaystreamObjects tracks, int startingIndex, bool leftScroll, int albumMoveAmount, bool autoDownload)
        {
            UIThread_prepMove cvd = new UIThread_prepMove(uiPrepMove);
            this.BeginInvoke(cvd, new object[] { tracks, startingIndex, leftScroll, albumMoveAmount, autoDownload });
        }
        /// <summary>
        /// Rebuilds the strip with albumMoveAmount extra slots and resets the pixel offset. It does
        /// not repaint, which leaves DeltaScroll and DoRefresh to the caller.
        /// </summary>
        public void uiPrepMove(PlaystreamObjects tracks, int startingIndex, bool leftScroll, int albumMoveAmount, bool autoDownload)
        {
            // Dropping the cache forces UpdateAlbumCovers to repaint rather than return the old
            // strip.
            m_albumSet = null;
            _deltaScroll = 0;
            _moveAmount = albumMoveAmount;
            this.UpdateAlbumCovers(tracks,startingIndex,leftScroll,false, albumMoveAmount, autoDownload);
           
        }

	    /// <summary>
	    /// Returns 0 whatever the control's state.
	    /// </summary>
	    public int exposedPixels()
	    {
		    return 0;
	    }
        /// <summary>
        /// Queues a repaint on the UI thread without waiting for it.
        /// </summary>
        public void DoRefresh()
        {
            MethodInvoker dgRefresh = new MethodInvoker(uiRefresh);
            this.BeginInvoke(dgRefresh);
        }
        public void uiRefresh()
        {
            this.Refresh();
        }

        /// <summary>
        /// Unlike prepMove, this blocks through Invoke until the redraw has finished.
        /// </summary>
        public void reDraw(PlaystreamObjects tracks, bool clearAlbums, bool autoDownload)
        {
            if (InvokeRequired)
            {
                Invoke(new UIThread_reDraw(_reDraw), new object[] { tracks, clearAlbums, autoDownload });
                return;
            }

            _reDraw(tracks, clearAlbums, autoDownload);
        }
        /// <summary>
        /// Full redraw from the first track at zero scroll. clearAlbums decides whether the right
        /// wing records per-slot images and IDs on this pass. Any exception is caught and dropped,
        /// leaving whatever state was reached.
        /// </summary>
        private void _reDraw(PlaystreamObjects tracks, bool clearAlbums, bool autoDownload)
        {
            try
            {
                m_albumSet = null;
                _leftScroll = true;
                _deltaScroll = 0;
                needsHighlighting = clearAlbums;
                // isnormalization is true, so startDrawPosition stays 0 and track i is recorded in
                // slot i.
                this.UpdateAlbumCovers(tracks, 0, true, true, 0, autoDownload);


                // Clears the replacement state on overlay boxes marked JustReplaced, then turns
                // highlighting off before the repaint.
                if (needsHighlighting)
                {
                    for (int i = 0; i < picAlbums.Length; i++)
                    {
                        if (picAlbums[i].JustReplaced)
                        {
                            picAlbums[i].PreviousImage = null;
                            picAlbums[i].NewAlbumCover = null;
                            picAlbums[i].JustReplaced = false;
                        }
                    }
                    needsHighlighting = false;
                }
                // Repaints synchronously from the new strip.
                this.Refresh();
            }
            catch (Exception)
            {
            }

        }

        public delegate void UIThread_reDrawDownloadProgress(int index, bool rightWing, TrackEntry track, bool autoDownload);
        /// <summary>
        /// Queues a progress update for one slot and returns without waiting.
        /// </summary>
        public void reDrawDownloadProgress(int index, bool rightWing, TrackEntry track, bool autoDownload)
        {
            UIThread_reDrawDownloadProgress cvddp = new UIThread_reDrawDownloadProgress(UIThread_reDrawDownloadProgress_);
            this.BeginInvoke(cvddp, new object[] { index, rightWing, track, autoDownload });
        }
        /// <summary>
        /// Repaints only one slot's banner area directly on the existing strip, so m_albumSet must
        /// already exist. rightWing, not m_leftWing, decides how position maps to pixels.
        /// </summary>
        private void UIThread_reDrawDownloadProgress_(int position, bool rightWing, TrackEntry track, bool autoDownload)
        {
            int currentAlbumPos = 0;

            if (rightWing)
            {
                // On the right wing, slot n starts at 120 × n.
                currentAlbumPos = ALBUMCOVER_WIDTH * position;
            }
            else
            {
                // On the left wing, slots count back from the strip's end; for example, in a
                // 480-pixel strip, position 0 starts at 360 and position 1 at 240.
                currentAlbumPos = m_albumSet.Width - ALBUMCOVER_WIDTH * (position + 1);
            }

            // Draws over the cached bitmap without setting it to null, so the rest of the strip is
            // kept.
            Graphics newAlbumSetGraphics = Graphics.FromImage(m_albumSet);
            newAlbumSetGraphics.SmoothingMode = SmoothingMode.None;
            SolidBrush pbEmpty = new SolidBrush(Color.FromArgb(117, 30, 30));
            newAlbumSetGraphics.FillRectangle(pbEmpty, currentAlbumPos + ALBUMCOVER_INDENT, 5, getThisSong.Width, getThisSong.Height);
            SolidBrush pbProgress = new SolidBrush(Color.FromArgb(30, 117, 30));
            // The same fill arithmetic as in UpdateAlbumCovers: 40 percent of a 100-pixel banner
            // is 40 pixels.
            newAlbumSetGraphics.FillRectangle(pbProgress, currentAlbumPos + ALBUMCOVER_INDENT, 5, track.DownloadPercent * getThisSong.Width / 100, getThisSong.Height);
            newAlbumSetGraphics.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
            StringFormat trackInfoFormat = new StringFormat(StringFormat.GenericDefault);
            trackInfoFormat.Alignment = StringAlignment.Near;
            // At 0 or 100 percent the arrow is drawn still and the animation counter restarts at
            // 0.
            if (track.DownloadPercent == 0 || track.DownloadPercent == 100)
            {
                if (track.DownloadPercent == 100)
                {
                    newAlbumSetGraphics.DrawImage(getThisSongArrow, currentAlbumPos + ALBUMCOVER_INDENT, 5, getThisSongArrowDown.Width, getThisSongArrowDown.Height);
                }
                else
                {
                    newAlbumSetGraphics.DrawImage(getThisSongArrowDown, currentAlbumPos + ALBUMCOVER_INDENT, 5, getThisSongArrowDown.Width, getThisSongArrowDown.Height);
                }
                m_downloadIndex = 0;
            }
            else
            {
                // Clips to the arrow's box so the shifted arrow cannot spill outside the banner,
                // then restores the previous clip.
                Region oldClip = newAlbumSetGraphics.Clip;
                newAlbumSetGraphics.Clip = new Region(new Rectangle(currentAlbumPos + ALBUMCOVER_INDENT, 5, getThisSongArrowDown.Width, getThisSongArrowDown.Height));
                newAlbumSetGraphics.DrawImage(getThisSongArrowDown, currentAlbumPos + ALBUMCOVER_INDENT, 5 + m_downloadIndex, getThisSongArrowDown.Width, getThisSongArrowDown.Height);
                newAlbumSetGraphics.Clip = oldClip;

                // Each call moves the arrow down one pixel. After offset 6 the counter jumps to
                // -9, so the arrow re-enters from above in a 16-frame cycle of -9 to 6.
                m_downloadIndex++;
                if (m_downloadIndex >= 7)
                    m_downloadIndex = -9;
            }
            // Same label rules as the banner text in UpdateAlbumCovers.
            int xpos = 12;
            string downloadText;
            if (track.DownloadPercent == 0 || track.DownloadPercent == -1)
            {
                if (autoDownload) downloadText = "FREE song";
                else
                {
                    downloadText = "get FREE song";
                    xpos = 10;
                }
            }
            else if (track.DownloadPercent == 100 && track.TrackID > 0)
                downloadText = "FREE song!";
            else if (track.DownloadPercent == 100)
                downloadText = "please wait...";
            else downloadText = "downloading...";
            newAlbumSetGraphics.DrawString(downloadText, labelClickToPlay.Font, new SolidBrush(Color.FromArgb(255, 255, 255)), new Rectangle(currentAlbumPos + ALBUMCOVER_INDENT + xpos, 6, 100, 12), trackInfoFormat);
            // Repaints synchronously, because this already runs on the UI thread.
            this.Refresh();
        }

        /// <summary>
        /// The forwarding methods pass an overlay box's slot index to the matching public handler,
        /// if one is set.
        /// </summary>
        public void picAlbums_OnAlbumCoverDblClick(int index)
        {
            if (OnAlbumCoverDblClick != null)
            {
                OnAlbumCoverDblClick(index);
            }
        }
        public void picAlbums_OnAlbumCoverClick(int index)
        {
            if (OnAlbumCoverClick != null)
            {
                OnAlbumCoverClick(index);
            }
        }
        public void picAlbums_OnAlbumCoverRightClick(int index)
        {
            if (OnAlbumCoverRightClick != null)
            {
                OnAlbumCoverRightClick(index);
            }
        }
        public void picAlbums_OnMouseEnter(int index)
        {
            if (OnAlbumCoverEnter != null)
            {
                OnAlbumCoverEnter(index);
            }
        }
        /// <summary>
        /// Passes the index to OnAlbumCoverHover when a caller subscribes this method to a box.
        /// </summary>
        public void picAlbums_OnMouseHover(int index)
        {
            if (OnAlbumCoverHover != null)
            {
                OnAlbumCoverHover(index);
            }
        }
        public void picAlbums_OnMouseLeave(int index)
        {
            if (OnAlbumCoverLeave != null)
            {
                OnAlbumCoverLeave(index);
            }
        }

        public void picPlaylists_OnMouseEnter(int index)
        {
        }
        public void picPlaylists_OnMouseLeave(int index)
        {
        }
        /// <summary>
        /// Screen rectangle of a slot, 120 pixels square starting 19 pixels down. On the left wing
        /// it is mirrored; for example, with a width of 480, index 1 starts at client x = 240.
        /// </summary>
        public Rectangle ScreenAlbumCoordinates(int albumIndex)
        {
            Point screenPoint;
            if (!m_leftWing)
                screenPoint = PointToScreen(new Point(albumIndex * ALBUMCOVER_WIDTH, ALBUMCOVER_TOP_PADDING));
            else
                screenPoint = PointToScreen(new Point(this.Width - (albumIndex + 1) * ALBUMCOVER_WIDTH, ALBUMCOVER_TOP_PADDING));

            return new Rectangle(screenPoint.X, screenPoint.Y, ALBUMCOVER_WIDTH, ALBUMCOVER_WIDTH);
        }
        /// <summary>
        /// Same mapping as ScreenAlbumCoordinates, returning only the x value.
        /// </summary>
        public int ScreenAlbumX(int albumIndex)
        {
            Point screenPoint;
            if (!m_leftWing)
                screenPoint = PointToScreen(new Point(albumIndex * ALBUMCOVER_WIDTH, ALBUMCOVER_TOP_PADDING));
            else
                screenPoint = PointToScreen(new Point(this.Width - (albumIndex + 1) * ALBUMCOVER_WIDTH, ALBUMCOVER_TOP_PADDING));

            return screenPoint.X;
        }
        /// <summary>
        /// Same mapping, returning only the y value.
        /// </summary>
        public int ScreenAlbumY(int albumIndex)
        {
            Point screenPoint;
            if (!m_leftWing)
                screenPoint = PointToScreen(new Point(albumIndex * ALBUMCOVER_WIDTH,ALBUMCOVER_TOP_PADDING));
            else
                screenPoint = PointToScreen(new Point(this.Width - (albumIndex + 1) * ALBUMCOVER_WIDTH, ALBUMCOVER_TOP_PADDING));

            return screenPoint.Y;
        }

        /// <summary>
        /// Left empty because OnPaint covers the visible area with the strip, so erasing first
        /// would only add flicker.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs pevent)
        {

        }


        /// <summary>
        /// Draws the strip window, then the dock overlay on top of it.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            // Runs only while needsHighlighting is true. It also clears the box image and repaints
            // each replaced box.
            if (needsHighlighting)
            {
                for (int i = 0; i < picAlbums.Length; i++)
                {
                    if (picAlbums[i].JustReplaced)
                    {
                        picAlbums[i].Image = null;
                        picAlbums[i].PreviousImage = null;
                        picAlbums[i].NewAlbumCover = null;
                        picAlbums[i].JustReplaced = false;
                        picAlbums[i].Refresh();
                    }
                }
                needsHighlighting = false;
            }

            // Scrolling left, the window starts _deltaScroll pixels in. For example, with a move
            // of 2, raising the offset from 0 to 240 slides the last slots into view.
            if (_leftScroll == true)
            {
                e.Graphics.DrawImage(m_albumSet, 0, 0, new Rectangle(_deltaScroll, 0, picAlbumCovers.Width, picAlbumCovers.Height), GraphicsUnit.Pixel);
            }
            else
            {
                // Scrolling right, the window starts at the strip's extra slots and moves back.
                // With a move of 2, an offset of 0 shows x = 240, and an offset of 240 shows x =
                // 0.
                e.Graphics.DrawImage(m_albumSet, 0, 0, new Rectangle(ALBUMCOVER_WIDTH*_moveAmount-_deltaScroll, 0, picAlbumCovers.Width, picAlbumCovers.Height), GraphicsUnit.Pixel);
            }

            // The left wing puts its overlay against its right edge, and the right wing puts its
            // overlay against its left edge.
            if (m_leftWing)
            {
                e.Graphics.DrawImage(leftScrollingBuffer, picAlbumCovers.Width - leftScrollingBuffer.Width, 0, leftScrollingBuffer.Width, leftScrollingBuffer.Height);
            }
            else
            {
                e.Graphics.DrawImage(rightScrollingBuffer, 0, 0, rightScrollingBuffer.Width, rightScrollingBuffer.Height);
            }
        }

        /// <summary>
        /// Entry i becomes the tooltip of slot i. Extra entries or extra slots are ignored.
        /// </summary>
        public void setupTooltips(string[] tooltipText)
        {
            // Clears the old tips first, so a null array leaves every slot without one.
            toolTip.RemoveAll();

            if (tooltipText != null)
            {
                for (int i = 0; i < tooltipText.Length && i < picAlbums.Length; i++)
                {
                    try
                    {
                        // Empty strings set no tip. A null entry throws here, and the catch skips
                        // only that slot.
                        if (tooltipText[i].Length > 0)
                        {
                            toolTip.SetToolTip(picAlbums[i], tooltipText[i]);
                        }
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Delegate shapes used when marshaling the setters and redraw calls onto the UI thread.
        /// </summary>
        private delegate void dg_bool(bool enable);
        public delegate void UIThread_prepMove(PlaystreamObjects tracks, int startingIndex, bool leftScroll, int albumMoveAmount, bool autoDownload);
        public delegate void UIThread_reDraw(PlaystreamObjects tracks, bool clearAlbums, bool autoDownload);
        private delegate void dg_Int(int intValue);
    }
}
