/*
 * A PictureBox that also works as a button: it paints optional text over its image, reports drags
 * as movement deltas, and holds back single clicks so that a double click can cancel them. It also
 * animates a card flip from one image to another. To start a flip, the owner sets the image
 * fields, the track type and DoFlip, then arms tmrFlip. The timer callback interrupts a background
 * thread that otherwise sleeps forever. That thread sends each animation frame to the UI thread
 * with Invoke, and uiFlipImage chooses the image and the transform that imageFlipperLoop draws
 * onto a cached bitmap.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using NorvoRa.SerenadeLibrary;
using System.Threading;

namespace NorvoRa.SerenadeControl
{
   public class TransparentPictureBox : PictureBox, IButtonControl
   {
      /// <summary>
      /// Sequential layout makes the two ints match the Win32 POINT structure that GetCursorPos
      /// fills in.
      /// </summary>
      [StructLayout(LayoutKind.Sequential)]
      internal struct POINT
      {
         internal int x;
         internal int y;
      }

      #region Interop Functions
      /// <summary>
      /// GetWindowDC is called with a zero handle in getPixelColor, which gives a device context
      /// for the whole screen, so pixels are read in screen coordinates.
      /// </summary>
      [DllImport("user32.dll", EntryPoint = "GetWindowDC")]
      static extern IntPtr GetWindowDC(IntPtr hwnd);

      [DllImport("user32.dll", EntryPoint = "ReleaseDC")]
      static extern int ReleaseDC(IntPtr hwnd, IntPtr hdc);

      [DllImport("user32.dll", EntryPoint = "GetCursorPos")]
      static extern bool GetCursorPos(out POINT pt);

      [DllImport("gdi32.dll")]
      static extern uint GetPixel(IntPtr hdc, int nXPos, int nYPos);
      #endregion

      public enum WindowsMessages
      {
         WM_LBUTTONDOWN = 0x201,
         WM_RBUTTONDOWN = 0x204,
         WM_LBUTTONUP = 0x202,
         WM_MOUSEMOVE = 0x200,
         WM_NCLBUTTONDBLCLK = 0x00A3
      }

      #region Member Variables

      /// <summary>
      /// bmpIdle is shown while no button is held and bmpActive while one is pressed; OnMouseDown
      /// and OnMouseUp swap between them.
      /// </summary>
      Bitmap bmpIdle;
      Bitmap bmpActive;
      
      /// <summary>
      /// These five images are the choices uiFlipImage picks from for each flip frame.
      /// </summary>
      Bitmap bmpPlaceHolder;
      Bitmap bmpEndOfPlaylist;
      Bitmap bmpNewAC;
      Bitmap bmpPreviousImage;
      Bitmap bmpEmpty;
      StringFormat drawFormat = new StringFormat();

      /// <summary>
      /// mouseDown is set only when the press lands on a pixel whose color differs from BackColor.
      /// mouseDownPoint is moved on every reported move, so each delta is measured from the
      /// previous move and not from the first press.
      /// </summary>
      bool mouseDown = false;
      private bool moving = false;
      private Point mouseDownPoint;

      #region AlbumCover Row info

      private Size iAlbumCoverSize;
      private Point iAlbumCoverLocation;
      private Point iAlbumCoverPadding;
      private bool iForwardsOffset;

      private int iNumberOfAlbumCovers;

      #endregion AlbumCover Row info

      /// <summary>
      /// fBack clears the flip surface before each frame. It is not the same field as _fBack, which
      /// colors the text.
      /// </summary>
      private Color fBack;
      /// <summary>
      /// iCurrTrackType decides which image grows back in during the second half of a flip.
      /// </summary>
      private TrackCollection.TrackType iCurrTrackType;
      private TrackCollection.TrackType iPrevTrackType;
      public transPicBoxMouseHandler OnMouseEvent;
      public transPicBoxEventHandler OnMouseClick;
      public transPicBoxEventHandler OnMouseDblClick;
      public transPicBoxEventHandler OnMouseDoneMoving;


      public transAlbumCoverEventHandler OnAlbumCoverClick;

      public transAlbumCoverEventHandler OnAlbumCoverRightClick;

      public transAlbumCoverEventHandler OnAlbumCoverHover;
      public transAlbumCoverEventHandler OnAlbumCoverDblClick;
      public transPicBoxArrayEventHandler OnArrayClick;

      public transAlbumCoverEventHandler OnTransPicMouseEnter;
      public transAlbumCoverEventHandler OnTransPicMouseHover;
      public transAlbumCoverEventHandler OnTransPicMouseLeave;

      private System.Windows.Forms.Timer _tmrClick;
      /// <summary>
      /// -1 means no single click is waiting on _tmrClick.
      /// </summary>
      private int clickedIndex = -1;

      private String _sText = String.Empty;
      /// <summary>
      /// These fields back the Font and ForeColor overrides. OnPaint reads them directly, so _fBack
      /// is the text brush color.
      /// </summary>
      private Font _myFont;
      private Color _fBack;

      /// <summary>
      /// Left inset, in pixels, of the rectangle the text is drawn in.
      /// </summary>
      int _nTextOffset;

      private bool _centerText;

      private bool _doFlip;
      private int _iTrackID;

      private bool _mouseOverExpandImage;
      /// <summary>
      /// Holds the original image while the enlarged copy is shown, so that OnMouseLeave can put it
      /// back.
      /// </summary>
      private Image bmpUnchanged;

      private bool _textChangeRefreshForm;

      /// <summary>
      /// Created with Timeout.Infinite for both times, so it never fires until the owner calls
      /// Change. wakeFlipImage then turns it off again, which makes every arming fire once.
      /// </summary>
      public System.Threading.Timer tmrFlip;
      private bool _justReplaced;
      private bool _restartFlip;

      /// <summary>
      /// When true, each change of Enabled also shows or hides the control.
      /// </summary>
      private bool _enableAffectsVisible;
      /// <summary>
      /// Background thread that sleeps until tmrFlip interrupts it and then runs one flip.
      /// </summary>
      private Thread jumberTimer;
      /// <summary>
      /// Static and read only in initialize, so it must be set before any instance is constructed
      /// for the paint style to take effect.
      /// </summary>
      public static bool IsVista = false;

      #endregion

      #region Public Event Handlers & Properties

      public TrackCollection.TrackType CurrTrackType
      {
         get { return iCurrTrackType; }
         set { iCurrTrackType = value; }
      }

      public TrackCollection.TrackType PrevTrackType
      {
         get { return iPrevTrackType; }
         set { iPrevTrackType = value; }
      }

      /// <summary>
      /// Aborts the flip thread before the base control is disposed; any exception from Abort is
      /// ignored.
      /// </summary>
      protected override void Dispose(bool disposing)
      {
         if (this.jumberTimer != null)
         {
            try
            {
               this.jumberTimer.Abort();
            }
            catch { }
         }
         base.Dispose(disposing);
      }

      public System.Drawing.Bitmap BitmapActive
      {
         get { return this.bmpActive; }
         set { this.bmpActive = value; }
      }


      public System.Drawing.Bitmap BitmapIdle
      {
         get { return this.bmpIdle; }
         // Unlike BitmapActive, setting the idle image also shows it at once.
         set
         {
            this.bmpIdle = value;
            base.Image = value;
         }
      }

      public System.Drawing.Bitmap PlaylistImage
      {
         get { return (Bitmap)base.Image; }
         // A null image hides the control and any other image shows it.
         set 
         { 
            base.Image = value;
            if (value == null)
            {
               base.Visible = false;
            }
            else
            {
               base.Visible = true;
            }
         }
      }
     
      public System.Drawing.Bitmap BitmapPlaceHolder
      {
         get { return this.bmpPlaceHolder; }
         set { this.bmpPlaceHolder = value; }
      }


      public System.Drawing.Bitmap BitmapEndOfPlaylist
      {
         get { return this.bmpEndOfPlaylist; }
         set { this.bmpEndOfPlaylist = value; }
      }


      public System.Drawing.Bitmap BitmapEmpty
      {
         get { return this.bmpEmpty; }
         set { this.bmpEmpty = value; }
      }

      public System.Drawing.Color FlipBackColor
      {
         get { return this.fBack; }
         set { this.fBack = value; }
      }


      public System.Drawing.Bitmap NewAlbumCover
      {
         get { return this.bmpNewAC; }
         set { this.bmpNewAC = value; }
      }


      public System.Drawing.Bitmap PreviousImage
      {
         get { return this.bmpPreviousImage; }
         set { this.bmpPreviousImage = value; }
      }

      public bool CenterText
      {
         get { return this._centerText; }
         // The alignment is written into drawFormat, which OnPaint passes to DrawString, so the
         // change appears at the next repaint.
         set 
         {
            _centerText = value;
            if (_centerText)
            {
               drawFormat.Alignment = StringAlignment.Center;
            }
            else
            {
               drawFormat.Alignment = StringAlignment.Near;
            }
         }
      }

      public override string Text
      {
         get { return this._sText; }
         // The text is kept in a private field and not in the base Text. It repaints at once only
         // when TextChangeRefresh is true; otherwise the new text appears at the next repaint.
         set
         {
            this._sText = value;
            if (_textChangeRefreshForm)
            {
               this.Refresh();
            }
         }
      }

      public bool JustReplaced
      {
         get { return this._justReplaced; }
         set { _justReplaced = value; }
      }

      public bool RestartFlip
      {
         get { return this._restartFlip; }
         set { _restartFlip = value; }
      }

      /// <summary>
      /// Stored without raising change events or invalidating. If no font is set, OnPaint throws on
      /// _myFont, its catch swallows the exception, and only the image is drawn.
      /// </summary>
      public override System.Drawing.Font Font
      {
         get { return _myFont; }
         set { _myFont = value; }
      }

      public override Color ForeColor
      {
         get { return _fBack; }
         set { _fBack = value; }
      }

      public int TextOffset
      {
         get { return _nTextOffset; }
         set { _nTextOffset = value; }
      }

      public Size AlbumCoverSize
      {
         get { return iAlbumCoverSize; }
         set { iAlbumCoverSize = value; }
      }

      public Point AlbumCoverBlockLocation
      {
         get { return iAlbumCoverLocation; }
         set { iAlbumCoverLocation = value; }
      }

      public Point AlbumCoverPadding
      {
         get { return iAlbumCoverPadding; }
         set { iAlbumCoverPadding = value; }
      }

      public bool ForwardsOffset
      {
         get { return iForwardsOffset; }
         set { iForwardsOffset = value; }
      }

      public int NumberOfAlbumCovers
      {
         get { return iNumberOfAlbumCovers; }
         set { iNumberOfAlbumCovers = value; }
      }

      public bool DoFlip
      {
         get { return _doFlip; }
         set { _doFlip = value; }
      }

      public int TrackID
      {
         get { return this._iTrackID; }
         set { this._iTrackID = value; }
      }

      public bool MouseOverExpandImage
      {
         get { return this._mouseOverExpandImage; }
         set { this._mouseOverExpandImage = value; }
      }


      public bool TextChangeRefresh
      {
         get { return this._textChangeRefreshForm; }
         set { this._textChangeRefreshForm = value; }
      }

      public bool EnableAffectsVisible
      {
         get { return this._enableAffectsVisible; }
         set { this._enableAffectsVisible = value; }
      }



      #endregion Public Event Handlers & Properties

      #region Constructors

      public TransparentPictureBox() : this(false)
      {
      }

      /// <summary>
      /// mouseOverExpandImage: the image grows a little while the pointer is over it.
      /// </summary>
      public TransparentPictureBox(bool mouseOverExpandImage)
      {
         // initialize must run first, because setting a Transparent BackColor in setupComponent
         // throws unless SupportsTransparentBackColor is already turned on.
         initialize();
         setupComponent();
         _mouseOverExpandImage = mouseOverExpandImage;
         // A single click waits out the double-click time, so a double click can cancel it.
         _tmrClick = new System.Windows.Forms.Timer();
         // Waiting for the system double-click time lets OnDoubleClick stop the timer before a
         // deferred single click fires.
         _tmrClick.Interval = SystemInformation.DoubleClickTime;
         _tmrClick.Tick += new EventHandler(_tmrClick_Tick);
         tmrFlip = new System.Threading.Timer(new TimerCallback(wakeFlipImage), null, Timeout.Infinite, Timeout.Infinite);
         // A background thread does not keep the process alive after the forms close.
         jumberTimer = new Thread(new ThreadStart(flipWhenWoken));
         jumberTimer.IsBackground = true;
         jumberTimer.Name = "TransparentPictureBox flip";
         jumberTimer.Start();
      }

      /// <summary>
      /// The flip thread sleeps until tmrFlip wakes it, then turns a pending flip (DoFlip) from the
      /// previous image to the new cover.
      /// </summary>
      private void flipWhenWoken()
      {
         while (true)
         {
            try
            {
               // Sleeping forever means only Interrupt, sent by wakeFlipImage, can move the thread
               // on. If DoFlip is false when it wakes, it goes straight back to sleep.
               Thread.Sleep(Timeout.Infinite);
            }
            catch (ThreadInterruptedException)
            {
               if (_doFlip)
               {
                  _doFlip = false;
                  // The first loop shrinks the previous image from full width (10) down to nothing
                  // (0) with moveInc -1. The second loop grows the next image from 0 back to 10
                  // with moveInc 1. That makes 22 frames, and each one blocks in Invoke until the
                  // UI thread has drawn it.
                  for (int i = 10; i >= 0; i--)
                     flipImage(true, false, false, i, -1);
                  for (int i = 0; i <= 10; i++)
                     flipImage(true, false, false, i, 1);
               }
            }
         }
      }

      #endregion Constructors
     
      #region private functions
      private void initialize()
      {
         // AllPaintingInWmPaint is turned on only when IsVista was set; the other styles are the
         // same on every system.
         this.SetStyle(ControlStyles.DoubleBuffer, true);
         if (TransparentPictureBox.IsVista == true)
         {
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
         }
         else
         {
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, false);
         }
         this.SetStyle(ControlStyles.ResizeRedraw, true);
         this.SetStyle(ControlStyles.UserPaint, true);
         this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);
         
      }

      private void setupComponent()
      {
         SuspendLayout();
         this.BackColor = Color.Transparent;
         ResumeLayout(false);
      }

      #endregion private functions

      #region event overrides
      protected override void OnPaint(PaintEventArgs e)
      {
         try
         {
            // The base paints the image first, then the text is drawn over it. The text is
            // centered vertically: for a height of 30 and a font height of 14, the top is
            // (30-14)/2 = 8. The rectangle starts at TextOffset and takes up the rest of the
            // width.
            base.OnPaint(e);
            if (this.Text != null)
            {
               //paint our new stuff here
               e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
               e.Graphics.DrawString(this.Text, this._myFont, new SolidBrush(this._fBack), new Rectangle(_nTextOffset, (this.Height - _myFont.Height) / 2, this.Width - _nTextOffset, this.Height), drawFormat);
            }
         }
         catch
         {
         }
      }

      protected override void OnEnabledChanged(EventArgs e)
      {
         base.OnEnabledChanged(e);
         // Only acts when EnableAffectsVisible is set; the visibility change goes through
         // changeVisible, which uses Invoke.
         if (this._enableAffectsVisible == true)
         {
            if (base.Enabled == true && this.Handle != IntPtr.Zero)
            {
               this.changeVisible(true);
            }
            else if (base.Enabled == false && this.Handle != IntPtr.Zero)
            {
               this.changeVisible(false);
            }
         }
      }

      public delegate void UIThread_changeVisible(bool newValue);
      /// <summary>
      /// Invoke runs uiChangeVisible on the control's UI thread and waits for it, so any thread may
      /// call this once the handle exists.
      /// </summary>
      public void changeVisible(bool newValue)
      {
         UIThread_changeVisible ut = new UIThread_changeVisible(uiChangeVisible);
         this.Invoke(ut, new object[] { newValue });
      }

      public void uiChangeVisible(bool newValue)
      {
         this.Visible = newValue;
         this.Refresh();
      }

      protected override void OnMouseEnter(EventArgs e)
      {
         base.OnMouseEnter(e);
         if (this.OnTransPicMouseEnter != null)
         {
            // Tag must hold an int when any of the enter, hover or leave handlers is attached,
            // because it is unboxed to pass as the index.
            this.OnTransPicMouseEnter((int)this.Tag);
         }
         if (_mouseOverExpandImage == true && this.Image != null && this.Visible == true)
         {
            // The enlarged image is a clone of the current one, with the source cut in by one
            // pixel on each side and stretched to full size. For a 100x100 image, the 98x98 area
            // from (1,1) fills the full 100x100, so the picture looks slightly larger.
            this.bmpUnchanged = this.Image;
            //make expanded image
            Image tmpBmp = (Image)Image.Clone();
            base.Image = (Image)Image.Clone();
            Graphics gfx = Graphics.FromImage(base.Image);
            gfx.DrawImage(tmpBmp, new Rectangle(0, 0, base.Image.Width, base.Image.Height), 1, 1, tmpBmp.Width - 2, tmpBmp.Height - 2, GraphicsUnit.Pixel);
            gfx.Dispose();
            this.Refresh();
         }
      }

      protected override void OnMouseHover(EventArgs e)
      {
         base.OnMouseHover(e);
         if (this.OnTransPicMouseHover != null)
         {
            this.OnTransPicMouseHover((int)this.Tag);
         }
      }

      protected override void OnMouseLeave(EventArgs e)
      {
         base.OnMouseLeave(e);
         if (this.OnTransPicMouseLeave != null)
         {
            this.OnTransPicMouseLeave((int)this.Tag);
         }
         // Restores the saved image only if OnMouseEnter stored one; bmpUnchanged is cleared so
         // the next enter saves afresh.
         if (_mouseOverExpandImage == true && this.bmpUnchanged != null && this.Visible == true)
         {
            base.Image = this.bmpUnchanged;
            this.bmpUnchanged = null;
            this.Refresh();
         }
      }
      #endregion private functions
      #region Overrides

      private bool m_isDefault;

      public bool IsDefault
      {
         get
         {
            return m_isDefault;
         }
         set
         {
            m_isDefault = value;
         }
      }
      private DialogResult m_dlgRes = DialogResult.None;
      public DialogResult DialogResult
      {
         get
         {
            return m_dlgRes;
         }
         set
         {
            // Values that are not defined members of DialogResult are ignored, and the previous
            // value is kept.
            if (Enum.IsDefined(typeof(DialogResult), value))
               m_dlgRes = value;
         }
      }
      public void NotifyDefault(bool value)
      {
         if (this.IsDefault != value)
         {
            this.IsDefault = value;
         }
      }
      /// <summary>
      /// Follows the same path as OnClick but never calls base.OnClick, so the Click event is not
      /// raised.
      /// </summary>
      public void PerformClick()
      {
         if (this.OnAlbumCoverClick != null)
         {
            clickedIndex = (int)this.Tag;
            if (clickedIndex >= 0)
            {
               _tmrClick.Enabled = true;
            }
         }
         if (this.OnMouseClick != null)
         {
            this.OnMouseClick();
         }
      }
      protected override void OnClick(EventArgs e)
      {
         // The album cover click is not raised here. It starts _tmrClick and fires from
         // _tmrClick_Tick unless a double click stops it first. A negative Tag starts no timer,
         // while OnMouseClick fires at once either way.
         if (this.OnAlbumCoverClick != null)
         {
            clickedIndex = (int)this.Tag;
            if (clickedIndex >= 0)
            {
               _tmrClick.Enabled = true;
            }
         }
         if (this.OnMouseClick != null)
         {
            this.OnMouseClick();
         }

         base.OnClick(e);
      }


      protected override void OnDoubleClick(EventArgs e)
      {
         // Stopping the timer drops the single click that the first click of the pair scheduled.
         _tmrClick.Enabled = false;
         if (this.OnAlbumCoverDblClick != null)
         {
            clickedIndex = (int)this.Tag;
            if (clickedIndex >= 0)
            {
               this.OnAlbumCoverDblClick(clickedIndex);
            }
         }
         if (this.OnMouseDblClick != null)
         {
            this.OnMouseDblClick();
         }
         else if (this.OnMouseClick != null)
         {
            this.OnMouseClick();
         }
         clickedIndex = -1;
         base.OnDoubleClick(e);
      }

      protected override void OnMouseDown(MouseEventArgs e)
      {
         base.OnMouseDown(e);
         // A press on a pixel with the same color as BackColor does not start a drag, so presses
         // on the see-through background are not treated as grabbing the control.
         if (this.getPixelColor() != this.BackColor)
         {
            this.mouseDown = true;
            this.mouseDownPoint = Cursor.Position;

         }
         if (bmpActive != null)
            base.Image = bmpActive;
         if (e.Button == MouseButtons.Right)
         {
            if (this.OnAlbumCoverRightClick != null)
            {
               // Right clicks are reported at once, with no double-click wait; a negative Tag
               // suppresses them.
               clickedIndex = (int)this.Tag;
               if (clickedIndex >= 0)
               {
                  this.OnAlbumCoverRightClick(clickedIndex);
               }
            }
         }
      }

      /// <summary>
      /// While the button is held, each move reports how far the pointer went since the last one,
      /// so the owner can follow it (drag the window, resize a wing).
      /// </summary>
      protected override void OnMouseMove(MouseEventArgs e)
      {
         base.OnMouseMove(e);
         if (this.mouseDown)
         {
            // Screen coordinates are used, so moving the window during the drag does not change
            // the delta. For example, a previous point of (100,100) and a new one of (105,98) give
            // a delta of (5,-2), and (105,98) becomes the next reference point.
            Point position = Cursor.Position;
            Point delta = new Point(position.X - mouseDownPoint.X, position.Y - mouseDownPoint.Y);
            if (delta.X != 0 || delta.Y != 0)
            {
               this.moving = true;
               this.mouseDownPoint = position;
               if (this.OnMouseEvent != null)
                  this.OnMouseEvent(delta);
            }
         }
      }

      protected override void OnMouseUp(MouseEventArgs e)
      {
         base.OnMouseUp(e);

         // OnMouseDoneMoving fires only if at least one nonzero delta was reported since the
         // press; a plain click does not raise it.
         this.mouseDown = false;
         if (bmpIdle != null)
         {
            base.Image = bmpIdle;
         }
         if (this.moving)
         {
            if (this.OnMouseDoneMoving != null)
               this.OnMouseDoneMoving();
            this.moving = false;
         }
      }
      #endregion Overrides

      #region Callback Functions

      protected override void OnGotFocus(EventArgs e)
      {
         base.OnGotFocus(e);
      }



      private void _tmrClick_Tick(object sender, EventArgs e)
      {
         // Turning the timer off first makes each deferred click fire once; clearing clickedIndex
         // afterwards ends the wait.
         _tmrClick.Enabled = false;
         if (this.OnAlbumCoverClick != null && clickedIndex >= 0)
         {
            this.OnAlbumCoverClick(clickedIndex);
         }
         clickedIndex = -1;
      }

      #endregion Callback Functions

      #region Win32 Stuffs

      private Color getPixelColor()
      {
         // Reads the color of the screen pixel under the cursor through a screen device context,
         // which it releases before building the Color.
         IntPtr dc = GetWindowDC(IntPtr.Zero);
         POINT p;
         GetCursorPos(out p);
         uint pixel = GetPixel(dc, p.x, p.y);
         ReleaseDC(IntPtr.Zero, dc);
         Color color = Color.FromArgb((int)pixel);
         return color;

      }

      #endregion Win32 Stuffs

      #region Win32 helpers

      private bool insideControl()
      {
         Point cursorLoc = Cursor.Position;
         // Converts the cursor to client coordinates. The ranges are half-open, so for a width of
         // 50, X from 0 to 49 counts as inside.
         cursorLoc = base.PointToClient(cursorLoc);
         if (cursorLoc.X >= 0 && cursorLoc.X < this.Width && cursorLoc.Y >= 0 && cursorLoc.Y < this.Height)
            return true;
         return false;
      }

      #endregion Win32 helpers

      #region public functions

      public delegate void UIFormThread_flipImage(
         bool newCover,
         bool doReverse,
         bool goSlow,
         int moveValue,
         int moveInc);
      public delegate void UIThread_flipImage(Image currImage, PointF[] pts);
      public void wakeFlipImage(object state)
      {
         // This runs on a thread-pool thread. It turns off tmrFlip and interrupts the sleeping
         // flip thread, which then checks DoFlip.
         tmrFlip.Change(Timeout.Infinite, Timeout.Infinite);
         this.jumberTimer.Interrupt();

      }

      public Thread FlipThread
      {
         get { return this.jumberTimer; }
      }
      public void flipImage(
         bool newCover,
         bool doReverse,
         bool goSlow,
         int moveValue,
         int moveInc)
      {
         // Without a window handle the frame is skipped silently. Otherwise Invoke blocks the flip
         // thread until the UI thread has drawn the frame, and that sets the pace of the
         // animation.
         if (base.IsHandleCreated)
         {
            UIFormThread_flipImage uf = new UIFormThread_flipImage(this.uiFlipImage);
            this.Invoke(uf, new object[] { newCover, doReverse, goSlow, moveValue, moveInc });
         }
      }

      bool _blnFlipNewCover;
      bool _blnFlipReverse;
      bool _blnFlipGoSlow;
      float _nMoveValue;
      int _nMoveInc;
      private Graphics imgGraphics;
      private Image imgSurface;

      public void uiFlipImage(
         bool newCover,
         bool doReverse,
         bool goSlow,
         int moveValue,
         int moveInc)
      {
         base.Visible = true;
         _blnFlipNewCover = newCover;
         _blnFlipReverse = doReverse;
         _blnFlipGoSlow = goSlow;
         _nMoveValue = (float)moveValue;
         _nMoveInc = moveInc;
         Image currImage;
         // A negative step means the shrinking half, which shows the previous image or the empty
         // image. Otherwise the track type picks the empty or end-of-playlist image, then the new
         // cover, then the placeholder.
         if (_nMoveInc < 0)
         {
            if (this.bmpPreviousImage == null)
            {
               currImage = this.bmpEmpty;
            }
            else
            {
               currImage = this.bmpPreviousImage;
            }
         }
         else
         {
            if (iCurrTrackType == TrackCollection.TrackType.EMPTY)
            {
               currImage = this.bmpEmpty;
            }
            else if (iCurrTrackType == TrackCollection.TrackType.PLAYLIST_END)
            {
               currImage = this.bmpEndOfPlaylist;
            }
            else if (this.bmpNewAC != null)
            {
               currImage = this.bmpNewAC;
            }
            else
            {
               currImage = this.bmpPlaceHolder;
            }
         }
         //determine filp amount
         Matrix m = new Matrix();
         // The image is squeezed horizontally by |moveValue|/10 and shifted toward the center. For
         // a width of 200, pbCenter is 100 and scalePlus10th is 10. At moveValue 5 the scale is
         // 0.5 and the shift is 100 - 50 = 50, so a 200-wide image covers 50 to 150.
         float pbCenter = this.Size.Width / 2.0f;
         float scalePlus10th = pbCenter / 10.0f;
         if (_blnFlipReverse)
         {
            // In reverse mode the signed value is used, so a negative moveValue gives a negative
            // scale and draws the image mirrored.
            m.Scale((float)_nMoveValue / 10.0f, 1);
            m.Translate(pbCenter - ((float)_nMoveValue * scalePlus10th), 0.0f, MatrixOrder.Append);

         }
         else
         {
            m.Scale((float)Math.Abs(_nMoveValue) / 10.0f, 1);
            if (_nMoveValue > 0)
            {

               m.Translate(pbCenter - ((float)_nMoveValue * scalePlus10th), 0.0f, MatrixOrder.Append);
            }
            else
            {
               // For a negative moveValue this adds a negative amount, which gives the same shift
               // as the positive branch: -5 gives 100 - 50 = 50.
               m.Translate(pbCenter + ((float)_nMoveValue * scalePlus10th), 0.0f,
                MatrixOrder.Append);
            }

         }

         GraphicsPath pth = new GraphicsPath();
         PointF[] pts;
         if (currImage != null)
         {
            // Three corners (top-left, top-right, bottom-left) are what DrawImage with a point
            // array expects; after the transform they describe the squeezed parallelogram.
            pth.AddPolygon(new Point[] { new Point(0, 0),
            new Point(currImage.Width, 0), new Point(0, currImage.Height) });
            pth.Transform(m);
            pts = pth.PathPoints;
            pth.Dispose();
            try
            {
               // uiFlipImage already runs on the UI thread, so this Invoke runs the drawing
               // directly. Any exception is swallowed, and the frame is lost.
               base.Invoke(new UIThread_flipImage(this.imageFlipperLoop), new object[] { currImage, pts });
            }
            catch { }
         }
      }

      /// <summary>
      /// The drawing surface is created whenever base.Image is not the flip surface, and imgGraphics
      /// is kept for every later frame. Any exception, including a thread interrupt or abort, is swallowed, and
      /// that frame is skipped.
      /// </summary>
      private void imageFlipperLoop(Image currImage, PointF[] pts)
      {
         try
         {
            // The surface is rebuilt at the current Width and Height the first time, and again
            // whenever something else has replaced base.Image, for example the BitmapIdle or
            // PlaylistImage setters.
            if (base.Image == null || base.Image != this.imgSurface || this.imgGraphics == null)
            {
               if (this.imgGraphics != null)
                  this.imgGraphics.Dispose();
               this.imgSurface = new Bitmap(Width, Height);
               base.Image = this.imgSurface;
               this.imgGraphics = Graphics.FromImage(this.imgSurface);
            }
            // Clearing with FlipBackColor fills the strips at the sides that the narrowed image
            // leaves uncovered.
            imgGraphics.Clear(fBack);
            imgGraphics.DrawImage(currImage, pts);
            Refresh();
         }
         catch (ThreadInterruptedException)
         {

         }
         catch (ThreadAbortException)
         {

         }
         catch
         {

         }
      }



      #endregion public functions
   }
}
