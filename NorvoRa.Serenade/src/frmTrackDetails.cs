/*
 * Shows a borderless popup with the details of one track: title, album and artist painted straight
 * onto the form, a cover image, a star rating, play and buy buttons, a review or artist-bio area
 * and a strip of recommended tracks. InitMainForm is the entry point. It places the form beside
 * the clicked cover, keeps a copy of the track, picks which buttons show and what they say, and
 * starts worker threads that fetch recommendations and review text. Those workers hand their
 * results back to the UI thread through Invoke, into SetrtbCDInfo or alsoRecs. m_ReviewType,
 * picMore.Text and picPlayClip.Text act as shared state that OnPaint and the click handlers branch
 * on. Clip playback, statistics and URL opening belong to the owning frmSerenade and its main
 * form, which this form only calls.
 */
using System;
using System.IO;
using System.Threading;
using System.Runtime.InteropServices;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Web;
using System.Text.RegularExpressions;

using NorvoRa.SerenadeControl;
using NorvoRa.SerenadeLibrary;

namespace NorvoRa.Serenade
{
	/// <summary>
	/// Laid out in fixed pixel positions with fonts divided by the DPI ratio. The designer sets
	/// BackColor and TransparencyKey to the same Lime, so any area the painted PNG background
	/// leaves uncovered is see-through.
	/// </summary>
	public class frmTrackDetails : System.Windows.Forms.Form
	{
		/// <summary>
		/// Records where the text in the review area came from. ReviewMessage turns it into the
		/// heading above that area, and SetrtbCDInfo decides from it whether a review URL is kept.
		/// InitMainForm resets it to Initializing for every track.
		/// </summary>
		private enum ReviewType
		{
			Initializing = 0,
			None = 1,
			AmazonEditorial = 2,
			AmazonUserReview = 3,
			AmazonPageNoReview = 4,
			GetFoundArtistBio = 5,
		}

		/// <summary>
		/// The main cover is a 120-pixel square, used both for the picture box and for LoadImage.
		/// The 60-pixel size is used only to centre the form over a recommended cover when the
		/// index is 2 or more.
		/// </summary>
		private const int MAIN_ALBUM_COVER_SIZE = 120;
		private const int RECOMMENDED_ALBUM_COVER_SIZE = 60;
		private const string ADT = "<ADT_PLACEHOLDER>";
		private const string AK = "<AMAZON_KEY_PLACEHOLDER>";

		private NorvoRa.SerenadeControl.RichTextBoxEx rtbCDInfo;
		private NorvoRa.SerenadeControl.TransparentPictureBox picBuyCD;		
		public NorvoRa.SerenadeControl.TransparentPictureBox picPlayClip;		
		private NorvoRa.SerenadeControl.TransparentPictureBox picBuySong;
		private NorvoRa.SerenadeControl.TransparentPictureBox picMore;
		
		/// <summary>
		/// Each InitMainForm aborts whichever of these threads is still running before it starts
		/// new ones, and Dispose aborts both.
		/// </summary>
		private Thread	tdLoadCDInfo			= null;
		private Thread	tdLoadTrackRecommendations	= null;
		/// <summary>
		/// Has the same signature as SetrtbCDInfo, so the workers can marshal the call with Invoke
		/// and an object[] of the two arguments.
		/// </summary>
		private delegate void SetrtbCDInfoDelegate(string htmlInfo, string url);
		/// <summary>
		/// Page opened by picMore when its label is "&lt;more&gt;". SetrtbCDInfo sets it when a
		/// review arrives with a URL, and InitMainForm and the no-review paths clear it.
		/// </summary>
		private string m_url = string.Empty;
		private frmSerenade m_serenadeDlg = null;
		private ReviewType m_ReviewType = ReviewType.Initializing;
		private Bitmap bmBackground;
		private NorvoRa.SerenadeControl.TransparentPictureBox picClose;
		private Bitmap bmLoadingIdle;
		private Bitmap bmPlayIdle;
		private Bitmap bmPauseIdle;
		private	Bitmap bmLoadingActive;
		private Bitmap bmPlayActive;
		private Bitmap bmPauseActive;
		/// <summary>
		/// bmActive and bmIdle are the shared button images for both buy buttons. The play button
		/// switches between the play and pause pairs.
		/// </summary>
		private Bitmap bmActive;
		private Bitmap bmIdle;
		private Bitmap bmRatingWordsBackground;
		/// <summary>
		/// Drawn instead of bmBackground when the recommendation strip is hidden and the form is
		/// the 172-pixel tall variant.
		/// </summary>
		private Bitmap bmBackgroundShort;

		/// <summary>
		/// Never added to Controls. It only serves as a measuring template for
		/// ControlHelper.TruncateText, and OnPaint sets its width, height and font before each
		/// call.
		/// </summary>
		private Label lblText = new Label();

		private System.Windows.Forms.PictureBox pbAlbumCover;

		/// <summary>
		/// m_oTrack is a copy that this form edits (for example its rating). m_ogTrack is the
		/// caller's own entry; OnPaint draws its text, and SetRating writes the rating back to it.
		/// </summary>
		private NorvoRa.SerenadeLibrary.TrackEntry m_oTrack = null;
		private NorvoRa.SerenadeLibrary.TrackEntry m_ogTrack = null;
        private NorvoRa.SerenadeControl.SerenadeControl playerControl = null;
        /// <summary>
        /// Filled by LoadTrackRecommendations. InitMainForm resets it to null, so a click on a
        /// recommendation slot does nothing until the new list has arrived.
        /// </summary>
        private TrackCollection m_recommendedTracks = null;
		private NorvoRa.SerenadeControl.AlsoRecs alsoRecs;
		/// <summary>
		/// True when recommendations are shown. It selects the tall or short height in InitMainForm
		/// and the matching background in OnPaint.
		/// </summary>
		private bool m_doingRecs = true;
		public bool FormClosed = false;
		private NorvoRa.SerenadeControl.StarRating starRating;
		private System.Windows.Forms.RichTextBox txtReview;

		/// <summary>
		/// getDPI in the constructor fills these ratios, and every font size is divided by
		/// m_widthRatio. For example, at 1.25 a 7.0 pt font becomes 5.6 pt.
		/// </summary>
		public float		m_widthRatio				= 1.0f;
		public float		m_heightRatio				= 1.0f;
		public float		m_heightLocRatio			= 1.0f;

		/// <summary>
		/// Set by uiLoadPromoArtistInfo; picMore_Click reads its URL when the link reads "Artist
		/// Webpage".
		/// </summary>
		public NorvoRa.SerenadeControl.PromoArtist m_promoArtist = null;

        [DllImport("user32", CharSet = CharSet.Auto)]
        public static extern bool GetScrollRange(System.IntPtr hWnd, int nBar, out int lpMinPos, out int lpMaxPos);
        /// <summary>
        /// This SendMessage overload takes a POINT. InitMainForm uses it to send EM_SETSCROLLPOS so
        /// the review box scrolls back to its top.
        /// </summary>
        [DllImport("user32", CharSet = CharSet.Auto)]
        public static extern System.IntPtr SendMessage(System.IntPtr hWnd, int msg, int wParam, POINT lParam);

		/// <summary>
		/// Sequential layout lets Win32 see two consecutive ints, x then y. Because it is a class,
		/// it is passed by reference, which is the pointer EM_SETSCROLLPOS expects in lParam.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public class POINT 
		{
			public int x;
			public int y;

			public POINT() 
			{
			}

			public POINT(int x, int y)
			{
				this.x = x; 
				this.y = y;
			}
		}

		/// <summary>
		/// Rich edit message WM_USER + 222, that is 1024 + 222 = 1246. It scrolls the control so
		/// the given point sits at its top-left corner.
		/// </summary>
		private const int EM_SETSCROLLPOS = 1246;

		/// <summary>
		/// browseTracks gains one copied track per InitMainForm. m_currCollectionID starts at -1
		/// and is incremented in that same call, so the first track is 0. LoadTrackRecommendations
		/// files its results in recTrackCollections under that ID.
		/// </summary>
		TrackCollection browseTracks = new TrackCollection();
		TrackCollections recTrackCollections = new TrackCollections();
		private int m_currCollectionID = -1;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// The DPI ratios are read before the controls are built because initControls hands
		/// m_widthRatio to AlsoRecs. initGraphics runs last because it puts images on the picture
		/// boxes that initControls creates. Fonts are rebuilt only when the ratio is not exactly 1.
		/// </summary>
		public frmTrackDetails(frmSerenade serenadeDlg)
		{
			serenadeDlg.m_mainForm.getDPI(ref m_widthRatio, ref m_heightRatio);	

			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			m_serenadeDlg = serenadeDlg;

			initControls();

			if (m_widthRatio != 1.0f)
			{
				txtReview.Font = new Font("Arial", 6.75f / m_widthRatio, System.Drawing.FontStyle.Regular, GraphicsUnit.Pixel, ((System.Byte)(0)));
				rtbCDInfo.Font = new Font("Arial", 7.0f / m_widthRatio);
				
				picMore.Font = new Font("Arial", 7.0f / m_widthRatio, System.Drawing.FontStyle.Underline);
				// The text offset scales with the font; at a ratio of 1.25, 18 / 1.25 = 14.4,
				// which truncates to 14 pixels.
				picPlayClip.TextOffset = (int)(18.0f / m_widthRatio);
				picPlayClip.Font = new Font("Arial", 7.0f / m_widthRatio);
				picBuySong.Font = new Font("Arial", 7.0f / m_widthRatio);
				picBuyCD.Font = new Font("Arial", 7.0f / m_widthRatio);
			}
			initGraphics();
		}
		
		/// <summary>
		/// Greys the play button and stops it from taking clicks; EnableControls restores the
		/// normal dark grey.
		/// </summary>
		public void DisableControls()
		{
			picPlayClip.ForeColor = Color.FromArgb(150, 150, 150);
			picPlayClip.Enabled = false;
		}

		public void EnableControls()
		{
			picPlayClip.ForeColor = Color.FromArgb(50, 50, 50);
			picPlayClip.Enabled = true;
		}


		private bool m_IsSerenadeUserOverAlbumCover = false;
		public bool IsSerenadeUserOverAlbumCover
		{
			get
			{
				return m_IsSerenadeUserOverAlbumCover;
			}
			set
			{
				m_IsSerenadeUserOverAlbumCover = value;
			}
		}

		public TrackEntry CurrentTrack
		{
			get
			{
				return m_oTrack;
			}
		}

		/// <summary>
		/// Changes only the copy m_oTrack and the stars on screen. Unlike SetRating, it notifies
		/// neither the dialog nor the player, and it leaves m_ogTrack unchanged.
		/// </summary>
		public void SetNewRating(int rating, int ratingType)
		{
			m_oTrack.RatingType = ratingType;
			m_oTrack.Rating = (float)rating;
			DisplayRating();
		}

		/// <summary>
		/// Loads each PNG from the assembly's embedded resources by its manifest name, which must
		/// match the default namespace plus the folder and file name exactly. The bitmaps are kept
		/// in fields so the play button can swap between play and pause images without reloading
		/// them.
		/// </summary>
		private void initGraphics()
		{
			string bmRes;
			System.IO.Stream bmStream;

			bmRes = "NorvoRa.Serenade.Resources.info_base.png";
			bmStream = GetType().Assembly.GetManifestResourceStream(bmRes);
			bmBackground = new Bitmap(bmStream);

			bmRes = "NorvoRa.Serenade.Resources.rating_words_background.png";
			bmStream = GetType().Assembly.GetManifestResourceStream(bmRes);
			bmRatingWordsBackground = new Bitmap(bmStream);
			
			bmRes = "NorvoRa.Serenade.Resources.info_btn_close.png";
			bmStream = GetType().Assembly.GetManifestResourceStream(bmRes);
			picClose.Image = new Bitmap(bmStream);

			bmRes = "NorvoRa.Serenade.Resources.info_btn_loading_idle.png";
			bmStream = GetType().Assembly.GetManifestResourceStream(bmRes);
			bmLoadingIdle = new Bitmap(bmStream);

			bmRes = "NorvoRa.Serenade.Resources.info_btn_play_idle.png";
			bmStream = GetType().Assembly.GetManifestResourceStream(bmRes);
			bmPlayIdle = new Bitmap(bmStream);

			bmRes = "NorvoRa.Serenade.Resources.info_btn_pause_idle.png";
			bmStream = GetType().Assembly.GetManifestResourceStream(bmRes);
			bmPauseIdle = new Bitmap(bmStream);

			bmRes = "NorvoRa.Serenade.Resources.info_btn_loading_active.png";
			bmStream = GetType().Assembly.GetManifestResourceStream(bmRes);
			bmLoadingActive = new Bitmap(bmStream);

			bmRes = "NorvoRa.Serenade.Resources.info_btn_play_active.png";
			bmStream = GetType().Assembly.GetManifestResourceStream(bmRes);
			bmPlayActive = new Bitmap(bmStream);

			bmRes = "NorvoRa.Serenade.Resources.info_btn_pause_active.png";
			bmStream = GetType().Assembly.GetManifestResourceStream(bmRes);
			bmPauseActive = new Bitmap(bmStream);

			bmRes = "NorvoRa.Serenade.Resources.info_btn_active.png";
			bmStream = GetType().Assembly.GetManifestResourceStream(bmRes);
			bmActive = new Bitmap(bmStream);

			bmRes = "NorvoRa.Serenade.Resources.info_btn_idle.png";
			bmStream = GetType().Assembly.GetManifestResourceStream(bmRes);
			bmIdle = new Bitmap(bmStream);

			bmRes = "NorvoRa.Serenade.Resources.info_base_short.png";
			bmStream = GetType().Assembly.GetManifestResourceStream(bmRes);
			bmBackgroundShort = new Bitmap(bmStream);

			picPlayClip.BitmapIdle = bmPlayIdle;
			picPlayClip.BitmapActive = bmPlayActive;

			picBuySong.BitmapIdle = bmIdle;
			picBuySong.BitmapActive = bmActive;

			picBuyCD.BitmapIdle = bmIdle;
			picBuyCD.BitmapActive = bmActive;
		}
		
		/// <summary>
		/// Builds the custom controls in code at fixed positions and calls BringToFront so they sit
		/// above txtReview and the painted background. rtbCDInfo is never added to Controls: it
		/// works off screen as an RTF-to-text converter, whose Text OnPaint draws and txtReview
		/// displays.
		/// </summary>
		private void initControls()
		{
			starRating = new NorvoRa.SerenadeControl.StarRating();
			starRating.Location = new Point(15, 136);
			starRating.OnRatingChanged += new NorvoRa.SerenadeControl.starRatingChanged(starRating_OnRatingChanged);
			Controls.Add(starRating);

			rtbCDInfo = new NorvoRa.SerenadeControl.RichTextBoxEx();
			rtbCDInfo.Size = new Size(242, 40);
			rtbCDInfo.Location = new Point(144, 84);
			rtbCDInfo.Font = new Font("Arial", 7.0F);

			alsoRecs = new NorvoRa.SerenadeControl.AlsoRecs(m_widthRatio);
			alsoRecs.Location = new Point(5, 165);
			Controls.Add(alsoRecs);
			alsoRecs.BringToFront();
			alsoRecs.OnMouseClick += new NorvoRa.SerenadeControl.transAlbumCoverEventHandler(alsoRecs_OnMouseClick);

			picClose = new NorvoRa.SerenadeControl.TransparentPictureBox();
			picClose.Size = new Size(12, 12);
			picClose.Location = new Point(389, 4);
			picClose.Cursor = Cursors.Hand;
			picClose.OnMouseClick += new NorvoRa.SerenadeControl.transPicBoxEventHandler(picClose_Click);
			Controls.Add(picClose);
			picClose.BringToFront();

			picPlayClip = new NorvoRa.SerenadeControl.TransparentPictureBox();
			picPlayClip.Location = new Point(143, 143);
			picPlayClip.Size = new Size(65, 20);
			picPlayClip.Text = "Play clip";
			picPlayClip.TextOffset = 18;
			picPlayClip.Cursor = Cursors.Hand;
			picPlayClip.OnMouseClick += new NorvoRa.SerenadeControl.transPicBoxEventHandler(picPlayClip_Click);

			picBuySong = new NorvoRa.SerenadeControl.TransparentPictureBox();
			picBuySong.Location = new Point(216, 143);
			picBuySong.Size = new Size(65, 20);
			picBuySong.Text = "Buy song";
			picBuySong.Cursor = Cursors.Hand;
			picBuySong.OnMouseClick += new NorvoRa.SerenadeControl.transPicBoxEventHandler(picBuySong_Click);

			picBuyCD = new NorvoRa.SerenadeControl.TransparentPictureBox();
			picBuyCD.Location = new Point(289, 143);
			picBuyCD.Size = new Size(65, 20);
			picBuyCD.Text = "Buy CD";
			picBuyCD.Cursor = Cursors.Hand;
			picBuyCD.OnMouseClick += new NorvoRa.SerenadeControl.transPicBoxEventHandler(picBuyCD_Click);

			picMore = new NorvoRa.SerenadeControl.TransparentPictureBox();
			picMore.Location = new Point(354, 140);
			picMore.Cursor = Cursors.Hand;
			picMore.BackColor = Color.FromArgb(196, 196, 196);
			picMore.Size = new Size(40, 14);
			picMore.Text = "<more>";
			picMore.Font = new Font("Arial", 7.0F, System.Drawing.FontStyle.Underline);
			picMore.ForeColor = Color.Blue;
			picMore.OnMouseClick += new transPicBoxEventHandler(picMore_Click);
			Controls.Add(picMore);
			picMore.BringToFront();
			// Hidden at first; InitMainForm and the review loaders decide its text, position and
			// visibility for each track.
			picMore.Visible = false;

			Controls.Add(picPlayClip);
			picPlayClip.BringToFront();

			Controls.Add(picBuySong);
			picBuySong.BringToFront();

			Controls.Add(picBuyCD);
			picBuyCD.BringToFront();

		}

		/// <summary>
		/// Paints the background every time, and the track text only once a track has been set. The
		/// title may wrap to two lines, and when it does, the album and artist rows move down 14
		/// pixels. All sizes are divided by m_widthRatio to match the scaled controls.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint (e);

			if (bmBackground == null)
			{
				return;
			}

			if (m_doingRecs)
			{
				e.Graphics.DrawImage(bmBackground, 0, 0, bmBackground.Width, bmBackground.Height);
			}
			else
			{
				e.Graphics.DrawImage(bmBackgroundShort, 0, 0, bmBackground.Width, bmBackgroundShort.Height);
			}

			e.Graphics.DrawImage(bmRatingWordsBackground, 15, 147, bmRatingWordsBackground.Width, bmRatingWordsBackground.Height);

			if (m_ogTrack != null)
			{
				StringFormat stringFormat = new StringFormat(StringFormat.GenericDefault);
				stringFormat.Alignment = StringAlignment.Near;

				e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;

				lblText.Width = 242;
				lblText.Height = 28;
				lblText.Font = new Font("Arial", 9.0F / m_widthRatio);
				int numlines;
				// Example: Name "Song", Year 1999 and a shared track from the library "Lib" give
				// "Song (1999) - From Lib". A year of 0 or less, or an empty library name, drops
				// that part.
				string tmp = m_ogTrack.Name
					+ (m_ogTrack.Year > 0 ? " (" + m_ogTrack.Year.ToString() + ")" : string.Empty)
					+ (m_ogTrack.shared && m_ogTrack.SharedLibraryName.Length > 0 ? " - From " + m_ogTrack.SharedLibraryName : string.Empty);
				// Allows up to two lines in the 242-by-28 box and reports how many lines it used,
				// which sets linediff below.
				string trackname = ControlHelper.TruncateText(lblText, tmp, 2, out numlines, false);

				e.Graphics.DrawString(trackname, new Font("Arial", 9.0F / m_widthRatio), new SolidBrush(Color.FromArgb(117, 30, 30)), new Rectangle(140, 13, 242, 28), stringFormat);
				int linediff;
				if (numlines > 1)
				{
					linediff = 14;
				}
				else
				{
					linediff = 0;
				}

				lblText.Height = 12;
				lblText.Width = 225;
				lblText.Font = new Font("Arial", 7.5F / m_widthRatio);
				// The album is cut to one 225-pixel line. "From" is drawn at x=140 and the album
				// in italic at x=168 on the same row.
				string album = ControlHelper.TruncateText(lblText, this.m_ogTrack.Album, 1, false);
				e.Graphics.DrawString("From", new Font("Arial", 7.5F / m_widthRatio), new SolidBrush(Color.FromArgb(117, 30, 30)), new Rectangle(140, 29+linediff, 255, 12), stringFormat);
				e.Graphics.DrawString(album, new Font("Arial", 7.5F / m_widthRatio, System.Drawing.FontStyle.Italic), new SolidBrush(Color.FromArgb(117, 30, 30)), new Rectangle(168, 29+linediff, 225, 12), stringFormat);

				lblText.Height = 12;
				lblText.Width = 255;
                string artist;
                // Video artists are drawn as one plain line. For other tracks, the regex looks for
                // a pair of HTML &quot; entities and draws the text between them in italic, right
                // after the measured width of the plain "By ..." part.
                if (m_oTrack.TrackType == TrackCollection.TrackType.Video)
                {
                    artist = ControlHelper.TruncateText(lblText, "By " + m_ogTrack.Artist, 1, false);
                }
                else
                {
                    Regex quotesMatch = new Regex(@"(?<firsthalf>.*?)&quot;(?<quotes>.*?)&quot;(?<secondhalf>.*?)");
                    Match match = quotesMatch.Match(m_ogTrack.Artist);
                    // No quoted pair was found, and an empty pair counts the same, so the whole
                    // artist string is truncated to one line and drawn plainly.
                    if (match.Groups["quotes"].Value == "")
                    {
                        artist = ControlHelper.TruncateText(lblText, "By " + m_ogTrack.Artist, 1, false);
                    }
                    else
                    {
                        artist = "By " + match.Groups["firsthalf"].Value;
                        Font font = new Font(lblText.Font, FontStyle.Regular);
                        Size size = TextRenderer.MeasureText(artist, font);
                        e.Graphics.DrawString(artist, new Font("Arial", 7.5f / m_widthRatio), new SolidBrush(Color.FromArgb(117, 30, 30)), new Rectangle(140, 41 + linediff, 255, 12), stringFormat);
                        e.Graphics.DrawString(match.Groups["quotes"].Value, new Font(lblText.Font, FontStyle.Italic), new SolidBrush(Color.FromArgb(117, 30, 30)), new Rectangle(140 + size.Width, 41 + linediff, 255, 12), stringFormat);

                        font = new Font(lblText.Font, FontStyle.Italic);
                        size = TextRenderer.MeasureText(match.Groups["quotes"].Value, font);
                        e.Graphics.DrawString(match.Groups["secondhalf"].Value, new Font("Arial", 7.5f / m_widthRatio), new SolidBrush(Color.FromArgb(117, 30, 30)), new Rectangle(140 + size.Width + size.Width / 2, 41 + linediff, 225, 12), stringFormat);
                        // Emptied so the shared DrawString below adds nothing on top of the pieces
                        // already drawn.
                        artist = "";
                    }
                }

                e.Graphics.DrawString(artist, new Font("Arial", 7.5f / m_widthRatio), new SolidBrush(Color.FromArgb(117, 30, 30)), new Rectangle(140, 41 + linediff, 255, 12), stringFormat);

				lblText.Height = 12;
				lblText.Width = 242;

				// The heading from ReviewMessage sits at y=71, above the review area.
				e.Graphics.DrawString(ReviewMessage(), new Font("Arial", 7.0F / m_widthRatio), new SolidBrush(Color.FromArgb(50, 50, 50)), new Rectangle(142, 71, 382, 12), stringFormat);

				// Draws the converted review text into the 242-by-46 area. When txtReview is
				// visible it lies over this same spot.
				if (rtbCDInfo.Text.Length > 0)
				{
					e.Graphics.DrawString(rtbCDInfo.Text, rtbCDInfo.Font, new SolidBrush(rtbCDInfo.ForeColor), new Rectangle(141, 91, 242, 46), stringFormat);
				}
			}
		}

		/// <summary>
		/// AmazonPageNoReview returns an empty heading because in that state rtbCDInfo itself
		/// carries the message and the "here" link.
		/// </summary>
		private string ReviewMessage()
		{
			switch (m_ReviewType)
			{
				case ReviewType.None:
					return "No details available";
				case ReviewType.Initializing:
					return "Looking for review..";
				case ReviewType.AmazonEditorial:
					return "Editorial review from Amazon.com:";
				case ReviewType.AmazonUserReview:
					return "Customer review from Amazon.com";
				case ReviewType.AmazonPageNoReview:
					return "";
				case ReviewType.GetFoundArtistBio:
					return "Get Found! Artist Bio:";
				default:
					return "No details available";
			}
		}
        
        /// <summary>
        /// Only this constructor sets playerControl, which LoadTrackRecommendations and SetRating
        /// call into.
        /// </summary>
        public frmTrackDetails(NorvoRa.SerenadeControl.SerenadeControl playerControl, frmSerenade serenadeDlg) : this(serenadeDlg)
        {
            this.playerControl = playerControl;
        }

		/// <summary>
		/// The cover rectangle is in screen pixels. An albumRectWidth of 0 leaves the position
		/// unchanged, which is how recommendation clicks reuse the form. The order matters: stop
		/// this form's clip, reset the buttons, abort the old loaders, show the form, then start
		/// new loaders, so late results never land on a newer track.
		/// </summary>
		public void InitMainForm(TrackEntry oTrack, int albumRectPosX, int albumRectPosY, int albumRectWidth, frmSerenade.DisplayWing displayType, int index, int appTopScreen, int appBottomScreen)
		{
			// Opening the same track again while the form is visible does nothing. This applies
			// only to tracks with a positive SirenID; any other track is always reloaded.
			if (oTrack != null && oTrack.SirenID > 0 && m_oTrack != null && oTrack.SirenID == m_oTrack.SirenID && Visible)
			{
				return;
			}

			m_serenadeDlg.m_mainForm.appStats.SongDetailsClicks++;

			// Recommendations are requested only for tracks with a non-negative SirenID of the
			// Standard ID type.
			m_doingRecs = oTrack.SirenID >= 0 && oTrack.IDType == TrackCollection.TrackIDType.Standard;

			int newHeight;
			if (m_doingRecs)
			{
				newHeight = 291;	// 283 is what the calculated height should be based on all the controls, but the rtf control makes an annoying noise when it goes above 4 lines.
			}
			else
			{
				newHeight = 172;
			}
			Height = newHeight;

			int newX = 0;
			int newY = 0;

			if (albumRectWidth > 0)
			{
				// Example: albumRectPosY 400 with height 291 gives 379 >= 291, so newY = 400 - 22
				// - 291 = 87. With albumRectPosY 200, 179 < 291, so the form drops below the cover
				// to 200 + 132 = 332.
				bool hasRoomAbove = (albumRectPosY - 21) >= newHeight;

				switch (displayType)
				{
					case frmSerenade.DisplayWing.Left:
						if (hasRoomAbove)
						{
							newY = albumRectPosY - 22 - newHeight;
						}
						else
						{
							newY = albumRectPosY + 132;
						}
						// For the left wing, the form's right edge is put at the cover X plus 109
						// (index 0) or plus 229 (index 1). For example, X 500 and Width 409 give
						// 500 + 109 - 409 = 200. Any other index centres the form on X + 60.
						switch (index)
						{
							case 0:
								newX = albumRectPosX + 109 - Width;
								break;
							case 1:
								newX = albumRectPosX + 229 - Width;
								break;
							default:
								newX = albumRectPosX + RECOMMENDED_ALBUM_COVER_SIZE - Width / 2;
								break;
						}
						break;
					case frmSerenade.DisplayWing.Center:
						// Centred over the cover using integer division. For example, X 300, cover
						// width 120 and Width 409 give 300 - 289 / 2 = 300 - 144 = 156. The
						// vertical gap here is 44 pixels instead of 22.
						newX = albumRectPosX - (Width - albumRectWidth) / 2;
						if (albumRectPosY - 44 >= newHeight)
						{
							newY = albumRectPosY - newHeight - 44;
						}
						else
						{
							newY = albumRectPosY + albumRectWidth + 94;
						}
						break;
					case frmSerenade.DisplayWing.Right:
						if (hasRoomAbove)
                        {
							newY = albumRectPosY - 22 - newHeight;
						}
						else
						{
							newY = albumRectPosY + 132;
						}
						switch (index)
						{
							case 0:
								newX = albumRectPosX + 13;
								break;
							case 1:
								newX = albumRectPosX - 107;
								break;
							default:
								newX = albumRectPosX + RECOMMENDED_ALBUM_COVER_SIZE - Width / 2;
								break;
						}
						break;
				}

				Point p;
                // Only X is clamped to the combined working area. Example: an area from 0 to 1920
                // with newX 1700 and Width 409 would end at 2109, so newX becomes 1920 - 409 =
                // 1511.
                Rectangle rkWorkingRect = frmSerenade.getTotalWorkingArea(out p);

				if (newX < rkWorkingRect.X)
				{
					newX = rkWorkingRect.X;
				}
				else if (newX + Width > rkWorkingRect.X + rkWorkingRect.Width)
				{
					newX = rkWorkingRect.X + rkWorkingRect.Width - Width;
				}
				Location = new Point(newX, newY);

				// Strip visibility is only updated when the form is repositioned, so
				// recommendation clicks keep the strip as it was.
				alsoRecs.Visible = m_doingRecs;
			}
			pbAlbumCover.Image = null;
			pbAlbumCover.Refresh();

			m_recommendedTracks = null;

			// The copy takes later edits such as the rating, while the original is kept for
			// painting.
			m_oTrack = (TrackEntry)oTrack.Copy();
			m_ogTrack = oTrack;

			browseTracks.Add(m_oTrack);
			m_currCollectionID++;

			if (m_serenadeDlg.m_mainForm.PlayingClipOwner == frmMain.ClipOwner.TrackDetails)
			{
				m_serenadeDlg.m_mainForm.StopClipPlaying();
			}

			// Vendor 7 never gets the "<more>" link, and for that vendor "Loading..." is not shown
			// either.
			picMore.Visible = m_oTrack.VendorID == 7 ? false : true;
			picMore.Text = "<more>";
			picMore.Location = new Point(354, 140);
			picMore.Size = new Size(40, 14);

			m_ReviewType = ReviewType.Initializing;

			// These label strings double as state: picPlayClip_Click, the Pause/Resume check below
			// and clipStoppedPlaying all compare against them.
			picPlayClip.Text = m_oTrack.IsPlayable ? "Play song" : "Play clip";
			picPlayClip.BitmapIdle = bmPlayIdle;
			picPlayClip.BitmapActive = bmPlayActive;

			// Enable Serenade DJ to play clip from Amazon for not playable (comies)
			bool showPlayClip = m_oTrack.IsPlayable || (
				(m_serenadeDlg.m_mainForm.flashPlayer != null) && m_oTrack.ClipURL != null && m_oTrack.ClipURL.Length > 0);
			// A shared track always shows Buy song. Any other track needs a vendor track URL plus
			// one of: TrackID -1, a free song, or vendor 20. Buy CD needs either a fully
			// downloaded free song from a vendor other than 21, or a vendor album URL.
			bool showBuySong = (!m_oTrack.shared && (m_oTrack.TrackID == -1 || m_oTrack.IsFreeSong || m_oTrack.VendorID == 20) && m_oTrack.VendorTrackURL != null && m_oTrack.VendorTrackURL.Length > 0) || m_oTrack.shared;
			bool showBuyCD = (m_oTrack.VendorID != 21 && (m_oTrack.IsFreeSong && m_oTrack.DownloadPercent == 100)) || (m_oTrack.VendorAlbumURL != null && m_oTrack.VendorAlbumURL.Length > 0);

			picPlayClip.Visible = showPlayClip;
			picBuySong.Visible = showBuySong;
			picBuyCD.Visible = showBuyCD;

			// Visible buttons pack left in steps of 73 pixels from x=143. For example, with no
			// play button but a Buy song button, Buy song sits at 143 and Buy CD at 216.
			picBuySong.Left = showPlayClip ? 216 : 143;
			picBuyCD.Left = showPlayClip ? (showBuySong ? 289 : 216) : (showBuySong ? 216 : 143);
			picBuyCD.Text = "Buy CD";
			picBuySong.Text = "Buy song";

			// Free songs relabel the buttons. A completed download, or a bonus or sub-licensed
			// type, reads "Buy album" ("Buy song" for vendor 21). At 0% the first button offers
			// the free song and the second is forced visible to sell it. Anything in between shows
			// "downloading...".
			if (showBuySong && m_oTrack.IsFreeSong)
			{
				if (m_oTrack.DownloadPercent == 100 || m_oTrack.TrackType == TrackCollection.TrackType.BonusCD || m_oTrack.TrackType == TrackCollection.TrackType.BonusBlended || m_oTrack.TrackType == TrackCollection.TrackType.SubLicensedCD)
				{
					picBuySong.Text = (m_oTrack.VendorID == 21) ? "Buy song" : "Buy album";
				}
				else if (m_oTrack.DownloadPercent == 0)
				{
					picBuySong.Text = "Get free song";
					picBuyCD.Visible = true;
					picBuyCD.Text = (m_oTrack.VendorID == 21) ? "Buy song" : "Buy album";
				}
				else
				{
					picBuySong.Text = "downloading...";
					picBuyCD.Visible = true;
					picBuyCD.Text = (m_oTrack.VendorID == 21) ? "Buy song" : "Buy album";
				}
			}
			else if (showBuySong && m_oTrack.VendorID == 20)
			{
				picBuySong.Text = "Buy album";
			}

			// Only a button still labelled "Buy CD" depends on the album URL; relabelled buttons
			// stay visible.
			if (picBuyCD.Text == "Buy CD")
			{
				if (m_oTrack.VendorAlbumURL == null || (m_oTrack.VendorAlbumURL != null && m_oTrack.VendorAlbumURL.Length == 0))
				{
					picBuyCD.Visible = false;
				}
			}

    		m_url = string.Empty;

			rtbCDInfo.Clear();
			if (m_oTrack.VendorID != 7)
			{
				rtbCDInfo.Text = "Loading...";
			}

			// Aborting keeps a slow loader from the previous track from overwriting this track's
			// review or recommendations.
			if (tdLoadCDInfo != null && tdLoadCDInfo.IsAlive)
			{
				tdLoadCDInfo.Abort();
			}

			if (tdLoadTrackRecommendations != null && tdLoadTrackRecommendations.IsAlive)
			{
				tdLoadTrackRecommendations.Abort();
			}
			
			if (m_oTrack.IDType == TrackCollection.TrackIDType.Standard)
			{
				TrackCollection tmpcol = new TrackCollection();
				// Four empty Default entries make alsoRecs show blank slots while the real list
				// loads.
				for (int i=0; i<4; i++)
				{
					TrackEntry tmpentry = new TrackEntry();
					tmpentry.TrackType = TrackCollection.TrackType.Default;
					tmpcol.Add(tmpentry);
				}
				alsoRecs.RecTracks = tmpcol;				

				ThreadStart thStart = new ThreadStart(LoadTrackRecommendations);
				tdLoadTrackRecommendations = new Thread(thStart);
				tdLoadTrackRecommendations.Start();
			}
			else
			{
				alsoRecs.RecTracks = new TrackCollection();
			}

			txtReview.Visible = false;
			try
			{
				// The scroll is reset only when the box holds text, and any failure of the native
				// call is ignored.
				if (txtReview.Text.Length > 0)
					SendMessage(txtReview.Handle, EM_SETSCROLLPOS, 0, new POINT(0, 0));
			}
			catch {}

			txtReview.ReadOnly = true;

			pbAlbumCover.Image = m_oTrack.LoadImage(new Size(MAIN_ALBUM_COVER_SIZE, MAIN_ALBUM_COVER_SIZE), true);

			DisplayRating();

			if (m_serenadeDlg.m_mainForm.PlayingClipOwner == frmMain.ClipOwner.TrackDetails)
			{
				m_serenadeDlg.m_mainForm.StopClipPlaying();
			}

			// If this track's clip URL is the one loaded in the main player, the button shows
			// Pause while it plays or Resume while it is paused, rather than Play clip.
			if (picPlayClip.Text == "Play clip")
			{
				if (m_serenadeDlg.m_mainForm.flashPlayerURL == m_oTrack.ClipURL && m_serenadeDlg.m_mainForm.IsClipPlaying())
				{
					picPlayClip.BitmapIdle = bmPauseIdle;
					picPlayClip.BitmapActive = bmPauseActive;
					picPlayClip.Text = "Pause";
					picPlayClip.Refresh();
				}
				else if (m_serenadeDlg.m_mainForm.flashPlayerURL == m_oTrack.ClipURL && m_serenadeDlg.m_mainForm.IsClipPaused())
				{
					picPlayClip.BitmapIdle = bmPlayIdle;
					picPlayClip.BitmapActive = bmPlayActive;
					picPlayClip.Text = "Resume";
					picPlayClip.Refresh();
				}
			}

			this.Refresh();

			if (!Visible)
			{
				Show();
				BringToFront();
				// Showing the form and pumping messages lets it paint before the loaders start.
				Application.DoEvents();
			}

			// The ASIN test runs first, so any vendor other than 21 with an ASIN goes to the
			// review loader. Vendor 7 gets an empty result with no review, vendor 21 gets the
			// artist bio, and everything else clears "Loading..." at once.
			if (m_oTrack.ASIN != null && m_oTrack.ASIN.Length > 0 && m_oTrack.VendorID != 21)
			{
				ThreadStart amazonTheadStart = new ThreadStart(LoadAmazonCDInfo);
				tdLoadCDInfo = new Thread(amazonTheadStart);
				tdLoadCDInfo.Start();
			}
			else if (m_oTrack.VendorID == 7)
			{
				m_ReviewType = ReviewType.None;
				ThreadStart cdBabyThreadStart = new ThreadStart(LoadCDBabyCDInfo);
				tdLoadCDInfo = new Thread(cdBabyThreadStart);
				tdLoadCDInfo.Start();
			}
			else if (m_oTrack.VendorID == 21)
			{
				m_ReviewType = ReviewType.GetFoundArtistBio;
				ThreadStart promoArtistThreadStart = new ThreadStart(LoadPromoArtistInfo);
				tdLoadCDInfo = new Thread(promoArtistThreadStart);
				tdLoadCDInfo.Start();
			}
			else
			{
				SetrtbCDInfo("", null);	// This call get rid of the "Loading" text.
				picMore.Visible = false;
			}
		}

		/// <summary>
		/// Refreshes the labels and buttons after the same track's data changes, for example its
		/// download progress. It does not move the form, count a click or restart the loaders, and
		/// when the label is not "Play clip" it resets the play images.
		/// </summary>
		public void TrackChanged(TrackEntry changedTrack)
		{
			m_oTrack = (TrackEntry)changedTrack.Copy();
			m_ogTrack = changedTrack;

			picPlayClip.Text = m_oTrack.IsPlayable ? "Play song" : "Play clip";

			bool showPlayClip = m_oTrack.IsPlayable || (
				(m_serenadeDlg.m_mainForm.flashPlayer != null) && m_oTrack.ClipURL != null && m_oTrack.ClipURL.Length > 0);
			bool showBuySong = (!m_oTrack.shared && (m_oTrack.TrackID == -1 || m_oTrack.IsFreeSong || m_oTrack.VendorID == 20) && m_oTrack.VendorTrackURL != null && m_oTrack.VendorTrackURL.Length > 0) || m_oTrack.shared;
			bool showBuyCD = (m_oTrack.VendorID != 21 && (m_oTrack.IsFreeSong && m_oTrack.DownloadPercent == 100)) || (m_oTrack.VendorAlbumURL != null && m_oTrack.VendorAlbumURL.Length > 0);

			picPlayClip.Visible = showPlayClip;
			picBuySong.Visible = showBuySong;
			picBuyCD.Visible = showBuyCD;

			picBuySong.Left = showPlayClip ? 216 : 143;
			picBuyCD.Left = showPlayClip ? (showBuySong ? 289 : 216) : (showBuySong ? 216 : 143);
			picBuyCD.Text = "Buy CD";
			picBuySong.Text = "Buy song";

			if (showBuySong && m_oTrack.IsFreeSong)
			{
				if (m_oTrack.DownloadPercent == 100 || m_oTrack.TrackType == TrackCollection.TrackType.BonusCD || m_oTrack.TrackType == TrackCollection.TrackType.BonusBlended || m_oTrack.TrackType == TrackCollection.TrackType.SubLicensedCD)
				{
					picBuySong.Text = (m_oTrack.VendorID == 21) ? "Buy song" : "Buy album";
				}
				else if (m_oTrack.DownloadPercent == 0)
				{
					picBuySong.Text = "Get free song";
					picBuyCD.Visible = true;
					picBuyCD.Text = (m_oTrack.VendorID == 21) ? "Buy song" : "Buy album";
				}
				else
				{
					picBuySong.Text = "downloading...";
					picBuyCD.Visible = true;
					picBuyCD.Text = (m_oTrack.VendorID == 21) ? "Buy song" : "Buy album";
				}
			}
			else if (showBuySong && m_oTrack.VendorID == 20)
			{
				picBuySong.Text = "Buy album";
			}

			if (picBuyCD.Text == "Buy CD")
			{
				if (m_oTrack.VendorAlbumURL == null || (m_oTrack.VendorAlbumURL != null && m_oTrack.VendorAlbumURL.Length == 0))
				{
					picBuyCD.Visible = false;
				}
			}

			if (picPlayClip.Text == "Play clip")
			{
				if (m_serenadeDlg.m_mainForm.flashPlayerURL == m_oTrack.ClipURL && m_serenadeDlg.m_mainForm.IsClipPlaying())
				{
					picPlayClip.BitmapIdle = bmPauseIdle;
					picPlayClip.BitmapActive = bmPauseActive;
					picPlayClip.Text = "Pause";
					picPlayClip.Refresh();
				}
				else if (m_serenadeDlg.m_mainForm.flashPlayerURL == m_oTrack.ClipURL && m_serenadeDlg.m_mainForm.IsClipPaused())
				{
					picPlayClip.BitmapIdle = bmPlayIdle;
					picPlayClip.BitmapActive = bmPlayActive;
					picPlayClip.Text = "Resume";
					picPlayClip.Refresh();
				}
			}
			else
			{
				picPlayClip.BitmapIdle = bmPlayIdle;
				picPlayClip.BitmapActive = bmPlayActive;
			}

			this.Refresh();
		}

		/// <summary>
		/// Turns a small HTML subset into RTF. A one-letter tag with a matching closing tag becomes
		/// an RTF group, &amp;quot; becomes a quote, and &lt;br&gt; becomes a space. For example,
		/// "a &lt;i&gt;b&lt;/i&gt;" ends up as "{\rtf a {\i b}}". A non-null URL keeps the review
		/// and shows it in txtReview; otherwise the vendor 13 page link or the no-details state is
		/// chosen.
		/// </summary>
		private void SetrtbCDInfo(string htmlInfo, string url)
		{
			// With a review type of None the text is always empty, whatever is passed in.
			string RTFText = htmlInfo == null || m_ReviewType == ReviewType.None ? "" : htmlInfo;

			// Backslashes are doubled before braces are escaped, so every brace ends up behind one
			// backslash and RTF reads it as a literal brace, not as a group delimiter.
			RTFText = RTFText.Replace(@"\", @"\\");
			RTFText = RTFText.Replace("{", "\\{").Replace("}", "\\}");
			RTFText = Regex.Replace(RTFText, @"<(\w)>(.*?)</\1>", @"{\$1 $2}", RegexOptions.IgnoreCase);
			RTFText = Regex.Replace(RTFText, "&quot;", @"""", RegexOptions.IgnoreCase);
			RTFText = Regex.Replace(RTFText, @"<br\s*/{0,1}>", " ");
			RTFText = @"{\rtf " + RTFText + "}";

			rtbCDInfo.Clear();
			rtbCDInfo.Rtf = RTFText;
			
			txtReview.Visible = false;
			txtReview.BringToFront();

			if (url != null && m_ReviewType != ReviewType.AmazonPageNoReview && m_ReviewType != ReviewType.None)
			{
				m_url = url;

				txtReview.Text = rtbCDInfo.Text;
				txtReview.Visible = true;
				txtReview.BringToFront();
			}
			else 
			{
				// An existing "here" page link is left as it is rather than being replaced by the
				// no-details state.
				if (m_ReviewType != ReviewType.AmazonPageNoReview)
				{
					// This branch reads VendorAlbumURL without a null check, so for vendor 13 with
					// an ASIN it must be set.
					if (m_oTrack.VendorID == 13 && m_oTrack.ASIN != null && m_oTrack.ASIN.Length > 0 && m_oTrack.VendorAlbumURL.Length > 0)
					{
						m_ReviewType = ReviewType.AmazonPageNoReview;
						rtbCDInfo.Text = "No album details are available.\r\nClick here to visit the page for this CD on Amazon.com";
						picMore.Text = "here";
						picMore.Location = new Point(165, 101);
						picMore.Size = new Size(23, 14);
						picMore.Visible = true;
						picMore.BringToFront();
						this.Refresh();
					}
					else
					{
						m_ReviewType = ReviewType.None;
						picMore.Visible = false;
					}
					// With no review URL, the "<more>" link has nothing to open.
					m_url = null;
				}
			}
			this.Refresh();
		}

		/// <summary>
		/// Invoke runs the method synchronously on the UI thread, so the calling worker waits until
		/// it has finished.
		/// </summary>
		private void InvokeOnUI(MethodInvoker method)
		{
			if (InvokeRequired)
			{
				this.Invoke(method);
			}
			else
			{
				method();
			}
		}

		/// <summary>
		/// This runs on a worker thread; alsoRecs is updated through Invoke, while other shared
		/// state is set directly.
		/// </summary>
		private void LoadTrackRecommendations()
		{
			try
			{
				TrackCollection tracks = new TrackCollection();
				tracks.Add(m_oTrack);
				InvokeOnUI(new MethodInvoker(alsoRecs.Refresh));
				m_recommendedTracks = this.playerControl.GetRecommendations(tracks);
				InvokeOnUI(delegate { alsoRecs.RecTracks = m_recommendedTracks; });
				m_serenadeDlg.m_allowTrackDetails = false; // false means don't allow to show

				// When the lookup reports no existing collection, the returned one is stamped with
				// the current ID before the recommendations are added to it.
				TrackCollection recCollection = recTrackCollections.FindByID(m_currCollectionID);
				if (!recCollection.Existing)
				{
					recCollection.CollectionID = m_currCollectionID;
				}

				foreach (TrackEntry entry in m_recommendedTracks)
				{
					recCollection.Add(entry);
				}
            }
			catch (Exception )
			{
				// Sometimes caused by the timing of the session expiration.  Ignore.
			}
		}

		/// <summary>
		/// The worker only schedules the work: the whole body, including the getPromoArtist fetch,
		/// runs on the UI thread through Invoke.
		/// </summary>
		public void LoadPromoArtistInfo()
		{
			MethodInvoker method = new MethodInvoker(uiLoadPromoArtistInfo);
			this.Invoke(method);
		}

		/// <summary>
		/// Converts the bio to RTF the same way SetrtbCDInfo does and shows it in txtReview. An
		/// empty bio or any exception sets None with a fixed message. The second block places an
		/// "Artist Webpage" link beside the heading when a URL exists, leaving its visibility as
		/// InitMainForm set it, and hides the link when there is no URL or the artist is missing.
		/// </summary>
		private void uiLoadPromoArtistInfo()
		{
			try
			{
				m_promoArtist = m_serenadeDlg.m_mainForm.playerControl.getPromoArtist(m_oTrack.ArtistID);
				if (m_promoArtist.Bio.Length > 0)
				{
					string RTFText = m_promoArtist.Bio;

					RTFText = RTFText.Replace(@"\", @"\\");
					RTFText = RTFText.Replace("{", "\\{").Replace("}", "\\}");
					RTFText = Regex.Replace(RTFText, @"<(\w)>(.*?)</\1>", @"{\$1 $2}", RegexOptions.IgnoreCase);
					RTFText = Regex.Replace(RTFText, "&quot;", @"""", RegexOptions.IgnoreCase);
					RTFText = Regex.Replace(RTFText, @"<br\s*/{0,1}>", " ");
					RTFText = @"{\rtf " + RTFText + "}";

					rtbCDInfo.Clear();
					rtbCDInfo.Rtf = RTFText;

					m_ReviewType = ReviewType.GetFoundArtistBio;
					txtReview.Visible = false;
					txtReview.Text = rtbCDInfo.Text;
					txtReview.BringToFront();
					txtReview.Visible = true;

					this.Refresh();
				}
				else
				{
					m_ReviewType = ReviewType.None;
					rtbCDInfo.Text = "No artist details are available.";
				}
			}
			catch
			{
				m_ReviewType = ReviewType.None;
				rtbCDInfo.Text = "No artist details are available.";
			}

			try
			{
				if (m_promoArtist.URL.Length > 0)
				{
					picMore.Text = "Artist Webpage";
					picMore.Location = new Point(320, 71);
					picMore.Size = new Size(80, 14);
				}
				else
				{
					picMore.Text = "Artist Webpage";
					picMore.Visible = false;
				}
			}
			catch
			{
				picMore.Text = "Artist Webpage";
				picMore.Visible = false;
			}
			this.Refresh();
		}

		/// <summary>
		/// Runs on a worker. rankPair 1 means an editorial review and 2 a customer review, and
		/// either one is passed to SetrtbCDInfo with the product URL. Any other value takes the
		/// no-review path. The client is disposed on every path. On a failure, "Amazon error." goes
		/// through SetrtbCDInfo with a null URL, which ends in the vendor 13 link or the no-details
		/// state.
		/// </summary>
		private void LoadAmazonCDInfo()
		{
			AmazonECS ECS = null;
			try
			{
				ECS = new AmazonECS(StringClass.UndoSomething(AK));

				string asin = m_oTrack.ASIN;
			
				// Reports "No ASIN!" through the review control, but only once its window handle
				// exists.
				if (asin == null || asin.Length == 0)
				{
					if (rtbCDInfo.IsHandleCreated)
					{
						SetrtbCDInfoDelegate ultSetrtbCDInfoDelegate = new SetrtbCDInfoDelegate(SetrtbCDInfo);
						rtbCDInfo.Invoke(ultSetrtbCDInfoDelegate, new object[]{"No ASIN!", null});
					}
					return;
				}
			
				try
				{
					int rankPair;

					string info = ECS.GetBestReview(asin, out rankPair);
					if (rankPair == 1 || rankPair == 2)
					{
						if (rankPair == 1)
						{
							m_ReviewType = ReviewType.AmazonEditorial;
						}
						else if (rankPair == 2)
						{
							m_ReviewType = ReviewType.AmazonUserReview;
						}

						// A "here" label means the page-link fallback is already on screen, and
						// the review does not replace it.
						if (picMore.Text != "here")
						{
							if (InvokeRequired)
							{
								SetrtbCDInfoDelegate ultSetrtbCDInfoDelegate = new SetrtbCDInfoDelegate(SetrtbCDInfo);
								this.Invoke(ultSetrtbCDInfoDelegate, new object[]{info, @"http://www.amazon.com/gp/product/" + asin});
							}
							else
							{
								SetrtbCDInfo(info, @"http://www.amazon.com/gp/product/" + asin);
							}
						}
					}
					else
					{
						// This branch runs on the worker thread and changes controls through
						// Invoke.
						if (m_oTrack.VendorID == 13 && m_oTrack.VendorAlbumURL.Length > 0)
						{
							InvokeOnUI(delegate
							{
								m_ReviewType = ReviewType.AmazonPageNoReview;
								rtbCDInfo.Text = "No album details are available.\r\nClick here to visit the page for this CD on Amazon.com";
								picMore.Text = "here";
								picMore.Location = new Point(165, 101);
								picMore.Size = new Size(23, 14);
								this.Refresh();
							});
						}
						else
						{
							m_ReviewType = ReviewType.None;
							picMore.Visible = false;

							// Clear out the label saying "Loading..." since there were zero reviews.
							if (InvokeRequired)
							{
								SetrtbCDInfoDelegate ultSetrtbCDInfoDelegate = new SetrtbCDInfoDelegate(SetrtbCDInfo);
								this.Invoke(ultSetrtbCDInfoDelegate, new object[]{string.Empty, string.Empty});
							}
							else
							{
								SetrtbCDInfo(string.Empty, string.Empty);
							}
						}

					}
					ECS.Dispose();
				}
				catch (ThreadAbortException)
				{
					ECS.Dispose();
				}
				catch (System.Exception)
				{
					ECS.Dispose();
					if (IsHandleCreated)
					{
						SetrtbCDInfoDelegate ultSetrtbCDInfoDelegate = new SetrtbCDInfoDelegate(SetrtbCDInfo);
						this.Invoke(ultSetrtbCDInfoDelegate, new object[]{"Amazon error.", null});
					}
				}
			} 
			catch (System.Exception)
			{
				if (ECS != null)
				{
					ECS.Dispose();
				}
				if (IsHandleCreated)
				{
					SetrtbCDInfoDelegate ultSetrtbCDInfoDelegate = new SetrtbCDInfoDelegate(SetrtbCDInfo);
					this.Invoke(ultSetrtbCDInfoDelegate, new object[]{"Amazon error.", null});
				}
			}
		}

		/// <summary>
		/// Passes empty text to SetrtbCDInfo. Because InitMainForm has already set the review type
		/// to None, this clears "Loading..." and hides picMore.
		/// </summary>
		private void LoadCDBabyCDInfo()
		{
			SetrtbCDInfoDelegate thisSetrtbCDInfoDelegate = new SetrtbCDInfoDelegate(SetrtbCDInfo);
			this.Invoke(thisSetrtbCDInfoDelegate, new object[]{string.Empty, string.Empty});
		}

		/// <summary>
		/// The stored float rating is truncated for the stars, so 3.7 shows as 3. The int rating
		/// type is cast straight to the StarRating enum.
		/// </summary>
		private void DisplayRating()
		{
			this.starRating.RatingType = (StarRating.RatingTypes)m_oTrack.RatingType;
			this.starRating.Rating = (int)m_oTrack.Rating;
		}

		/// <summary>
		/// Marks the rating as user-set on the copy, informs the dialog and the player, then copies
		/// it onto the original track so painting and the caller agree. The track's rating is read
		/// back from the star control, while the dialog also gets the event's value.
		/// </summary>
		private void SetRating(int rating)
		{
			m_oTrack.RatingType = (int)StarRating.RatingTypes.User;
			m_oTrack.Rating = starRating.Rating;

			m_serenadeDlg.SetRating(m_oTrack, rating);

			playerControl.SetRating(m_oTrack);
			if (m_ogTrack != null)
			{
				m_ogTrack.RatingType = (int)StarRating.RatingTypes.User;
				m_ogTrack.Rating = starRating.Rating;
			}
		}

		/// <summary>
		/// Clean up any resources being used.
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

			if (tdLoadTrackRecommendations != null && tdLoadTrackRecommendations.IsAlive)
			{
				tdLoadTrackRecommendations.Abort();
			}

			if (tdLoadCDInfo != null && tdLoadCDInfo.IsAlive)
			{
				tdLoadCDInfo.Abort();
			}
			
			alsoRecs.Dispose();

			base.Dispose( disposing );
		}
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.pbAlbumCover = new System.Windows.Forms.PictureBox();
			this.txtReview = new System.Windows.Forms.RichTextBox();
			this.SuspendLayout();
			// 
			// pbAlbumCover
			// 
			this.pbAlbumCover.BackColor = System.Drawing.Color.FromArgb(196, 196, 196);
			this.pbAlbumCover.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pbAlbumCover.Location = new System.Drawing.Point(15, 16);
			this.pbAlbumCover.Name = "pbAlbumCover";
			this.pbAlbumCover.Size = new System.Drawing.Size(MAIN_ALBUM_COVER_SIZE, MAIN_ALBUM_COVER_SIZE);
			this.pbAlbumCover.TabIndex = 46;
			this.pbAlbumCover.TabStop = false;
			// 
			// txtReview
			// 
			this.txtReview.BackColor = System.Drawing.Color.FromArgb(185, 185, 185);
			this.txtReview.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.txtReview.Font = new System.Drawing.Font("Arial", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((System.Byte)(0)));
			this.txtReview.Location = new System.Drawing.Point(142, 87);
			this.txtReview.Name = "txtReview";
			this.txtReview.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.Vertical;
			this.txtReview.Size = new System.Drawing.Size(250, 50);
			this.txtReview.TabIndex = 47;
			this.txtReview.Text = "";
			// 
			// frmTrackDetails
			// 
			this.AutoScale = false;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.Lime;
			this.ClientSize = new System.Drawing.Size(409, 290);
			this.ControlBox = false;
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.txtReview,
																		  this.pbAlbumCover});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmTrackDetails";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.TransparencyKey = System.Drawing.Color.Lime;
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Control_MouseDown);
			this.ResumeLayout(false);

		}

		/// <summary>
		/// In "Play song" mode, looks for the track in the play stream: forward from the centre,
		/// then backward. A match is a TrackID match or a positive Standard SirenID match. Found at
		/// the centre itself, a paused centre track resumes, with any clip stopped and the position
		/// timer restarted at 1 second. Found 3 places ahead, length 3 becomes 2 for
		/// CallThread_NextTrackPlaying. Found just behind the centre, length is 0. If the track is
		/// in neither direction, nothing happens.
		/// </summary>
		public void picPlayClip_Click()
		{
			bool foundInPlayStreamCollection = false;
			if (picPlayClip.Text.Equals("Play song"))
			{
				int length = 0; // length of songs until the selected song
				for (int i = m_serenadeDlg.PlaystreamCollection.CenterIndex; i < m_serenadeDlg.PlaystreamCollection.Count; i++)
				{
					if (m_serenadeDlg.PlaystreamCollection[i].TrackID == m_oTrack.TrackID || (m_serenadeDlg.PlaystreamCollection[i].SirenID > 0 && m_serenadeDlg.PlaystreamCollection[i].IDType == TrackCollection.TrackIDType.Standard && m_serenadeDlg.PlaystreamCollection[i].SirenID == m_oTrack.SirenID))
					{
						foundInPlayStreamCollection = true;
						break;
					}
					length++;
				}
				if (foundInPlayStreamCollection)
				{
					if (length == 0)
					{
						if (m_serenadeDlg.centerBall.PlayImageOnPlayButton)
						{
							m_serenadeDlg.m_mainForm.StopClipPlaying();

							m_serenadeDlg.m_mainForm.playerControl.UnPauseTrack((TrackEntry)m_serenadeDlg.PlaystreamCollection[m_serenadeDlg.PlaystreamCollection.CenterIndex], m_serenadeDlg.centerBall.PlayerPosition);
							m_serenadeDlg.tmrTrackPosition.Change(1000, 1000);
						} 
					} 
					else
					{
						length -= 1;
						m_serenadeDlg.CallThread_NextTrackPlaying(length, true, false, false);
					}
				} 
				else
				{
					// can't find in m_serenadeDlg.PlaystreamCollection!
					length = 0; // length of songs until the selected song
					for (int i = m_serenadeDlg.PlaystreamCollection.CenterIndex - 1; i >= 0; i--)
					{
						if (m_serenadeDlg.PlaystreamCollection[i].TrackID == m_oTrack.TrackID || (m_serenadeDlg.PlaystreamCollection[i].SirenID > 0 && m_serenadeDlg.PlaystreamCollection[i].IDType == TrackCollection.TrackIDType.Standard && m_serenadeDlg.PlaystreamCollection[i].SirenID == m_oTrack.SirenID))
						{
							foundInPlayStreamCollection = true;
							break;
						}
						length++;
					}
					if (foundInPlayStreamCollection)
					{
						m_serenadeDlg.CallThread_PreviousTrackPlaying(length, false, false);
					}
				}
			}
			else
			{
				// Clip mode is a small state machine on the label: "Play clip" starts the clip and
				// shows Pause, "Pause" pauses and shows Resume, and "Resume" resumes and shows
				// Pause. A clip is also started when another owner is playing a different URL.
				m_serenadeDlg.m_mainForm.appStats.PlayClipClicks++;

				// Clicked on play clip, not proceed play song yet. 
				if ((m_serenadeDlg.m_mainForm.PlayingClipOwner != frmMain.ClipOwner.TrackDetails 
					&& m_serenadeDlg.m_mainForm.flashPlayerURL != m_oTrack.ClipURL) 
					|| picPlayClip.Text.Equals("Play clip"))
				{
					// A clip owned by another window is stopped first; a clip owned here is
					// replaced by playClip.
					if (m_serenadeDlg.m_mainForm.PlayingClipOwner != frmMain.ClipOwner.TrackDetails)
					{
						m_serenadeDlg.m_mainForm.StopClipPlaying();
					}
					picPlayClip.BitmapIdle = bmPauseIdle;
					picPlayClip.BitmapActive = bmPauseActive;
					picPlayClip.Text = "Pause";
					picPlayClip.Refresh();
					m_serenadeDlg.m_mainForm.playClip(m_oTrack.ClipURL, frmMain.ClipOwner.TrackDetails, m_oTrack.SirenID, m_oTrack);
				}
				else
				{
					if (picPlayClip.Text.Equals("Pause"))
					{
						picPlayClip.BitmapIdle = bmPlayIdle;
						picPlayClip.BitmapActive = bmPlayActive;
						picPlayClip.Text = "Resume";
						picPlayClip.Refresh();
						m_serenadeDlg.m_mainForm.PauseClip();
					}
					else if (picPlayClip.Text.Equals("Resume"))
					{
						picPlayClip.BitmapIdle = bmPauseIdle;
						picPlayClip.BitmapActive = bmPauseActive;
						picPlayClip.Text = "Pause";
						picPlayClip.Refresh();
						m_serenadeDlg.m_mainForm.ResumeClip(frmMain.ClipOwner.TrackDetails);
					}
				}
			}
		}

		/// <summary>
		/// Resets the play button label (chosen from IsClip) and its play images once playback
		/// ends.
		/// </summary>
		public void clipStoppedPlaying()
		{
			if (m_oTrack.IsClip)
			{
				picPlayClip.Text = "Play clip";
			}
			else
			{
				picPlayClip.Text = "Play song";
			}

			picPlayClip.BitmapIdle = bmPlayIdle;
			picPlayClip.BitmapActive = bmPlayActive;

			picPlayClip.Refresh();
		}

		public void clipBuffering()
		{
		}

		/// <summary>
		/// Puts the button into its Pause state with the pause images.
		/// </summary>
		public void clipPlaying()
		{
			picPlayClip.BitmapIdle = bmPauseIdle;
			picPlayClip.BitmapActive = bmPauseActive;
			picPlayClip.Text = "Pause";
			picPlayClip.Refresh();
		}		
		

		/// <summary>
		/// A free song's "Buy album" is counted as a CD click and every other label as a song
		/// click. Both buy labels open the vendor track URL. "Get free song" starts a download only
		/// when no other free-song download thread exists, and "downloading..." does nothing.
		/// </summary>
		private void picBuySong_Click()
		{
			if (m_oTrack.IsFreeSong && picBuySong.Text == "Buy album")
			{
				m_serenadeDlg.m_mainForm.appStats.BuyCDClicks++;
			}
			else
			{
				m_serenadeDlg.m_mainForm.appStats.BuySongClicks++;
			}

			if (picBuySong.Text == "Buy album" || picBuySong.Text == "Buy song")
			{
				m_serenadeDlg.m_mainForm.openURLResource(m_oTrack.VendorTrackURL, false);
			}
			else if (picBuySong.Text == "Get free song")
			{
				if (m_serenadeDlg.m_mainForm.m_freeSongDLThread == null)
				{
					m_serenadeDlg.m_mainForm.startFreeSongDownload(m_oTrack, true);
				}
				else
				{
					m_serenadeDlg.m_mainForm.ApplicationMessageBoxOK("There is another free song currently downloading.\r\n\r\nPlease wait for it to finish.", MessageBoxButtons.OK, MessageBoxIcon.Information, true, false);
				}
			}
		}
		
		/// <summary>
		/// "Buy album" is only set for free songs and opens the track URL. "Buy CD", and the vendor
		/// 21 "Buy song" label on this button, open the album URL.
		/// </summary>
		private void picBuyCD_Click()
		{	
			if (picBuyCD.Text == "Buy album")
			{
				m_serenadeDlg.m_mainForm.appStats.BuyCDClicks++;
				m_serenadeDlg.m_mainForm.openURLResource(m_oTrack.VendorTrackURL, false);
			}
			else 
			{
				m_serenadeDlg.m_mainForm.appStats.BuyCDClicks++;
				m_serenadeDlg.m_mainForm.openURLResource(m_oTrack.VendorAlbumURL, false);
			}
		}

		/// <summary>
		/// The label decides the target: "here" opens the album page, "Artist Webpage" opens the
		/// artist URL when the link is visible, and anything else opens the review URL stored by
		/// SetrtbCDInfo.
		/// </summary>
		private void picMore_Click()
		{	
			if (picMore.Text == "here")
			{
				m_serenadeDlg.m_mainForm.openURLResource(m_oTrack.VendorAlbumURL, false);
			}
			else if (picMore.Text == "Artist Webpage")
			{
				if (picMore.Visible && m_promoArtist.URL.Length > 0)
				{
					m_serenadeDlg.m_mainForm.openURLResource(m_promoArtist.URL, false);
				}
			}
			else
			{
				m_serenadeDlg.m_mainForm.openURLResource(m_url, false);
			}
		}

		/// <summary>
		/// The form is hidden rather than closed, so the same instance is reused for the next
		/// track, and a clip it started is stopped.
		/// </summary>
		public void picClose_Click()
		{
			Hide();
			if (m_serenadeDlg.m_mainForm.PlayingClipOwner == frmMain.ClipOwner.TrackDetails)
			{
				m_serenadeDlg.m_mainForm.StopClipPlaying();
			}
		}
		
		/// <summary>
		/// Reopens the form for the clicked recommendation with a zero cover width, so it stays in
		/// place. Out-of-range indexes, a list that has not loaded yet and any exception are all
		/// ignored.
		/// </summary>
		private void alsoRecs_OnMouseClick(int index)
		{
			try
			{
				if (m_recommendedTracks != null && index >= 0 && index < m_recommendedTracks.Count)
				{
					InitMainForm(m_recommendedTracks[index], 0, 0, 0, frmSerenade.DisplayWing.Left, index, 0, 0);
				}
			}
			catch (System.Exception)
			{
			}
		}
		
		private void starRating_OnRatingChanged(int rating)
		{
			SetRating(rating);
		}
		
		protected override CreateParams CreateParams
		{
			get
			{
				CreateParams cp = base.CreateParams;
				if (!this.DesignMode)
				{
					// WS_EX_TOOLWINDOW
					cp.ExStyle |= 0x80;
				}
				return cp;
			}
		}

		#region Handle dragging win

        [DllImport("user32.dll")]
        public static extern bool ReleaseCapture();

        [DllImport("user32.dll")]
        public static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);

		private const int WM_NCLBUTTONDOWN = 0xA1;
		private const int HTCAPTION = 0x2;

		/// <summary>
		/// Releasing the capture and sending a left-button-down on the caption makes Windows drag
		/// the borderless form as if it had a title bar. It is hooked only to the form's own
		/// MouseDown, so pressing on a child control does not start a drag.
		/// </summary>
		private void Control_MouseDown(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				ReleaseCapture();
				SendMessage(Handle, WM_NCLBUTTONDOWN, HTCAPTION, 0);
			}
		}
		#endregion

		/// <summary>
		/// Hiding repaints at once so the painted background shows where the button was;
		/// ShowPlayButton does not repaint.
		/// </summary>
		public void HidePlayButton()
		{
			picPlayClip.Visible = false;
			Refresh();
		}		

		public void ShowPlayButton()
		{
			picPlayClip.Visible = true;
		}
	}
}
