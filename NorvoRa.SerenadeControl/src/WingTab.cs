/*
 * Draws a drag handle image along one side of a transparent user control and relays the handle's
 * mouse events to subscribers. The constructor builds the designer controls and records which side
 * the handle sits on. It then calls initGraphics, which loads the left or right handle image from
 * the assembly's embedded resources, sizes the control, and composes a background bitmap with the
 * handle painted at that same side. Private handlers pass the handle picture box's click,
 * double-click, drag-delta and drag-finished notifications on to the public delegate fields, and
 * OnPaintBackground stretches the composed bitmap over the whole control.
 */
using System.IO;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.ComponentModel;


namespace NorvoRa.SerenadeControl

{
	/// <summary>
	/// Summary description for WingTab.
	/// </summary>
	public class WingTab : UserControl
	{
		/// <summary>
		/// The handle picture box gets this width, so mouse hits and the SizeWE cursor cover only a
		/// 9-pixel strip at the chosen edge.
		/// </summary>
		public const int APPARENT_WIDTH = 9;  //how much the tab _appears_ to take up

		private TransparentPictureBox picWingTab;

		private TransparentPictureBox backgroundPictureBox;

		/// <summary>
		/// When true, the handle_left image is used and placed against the control's right edge;
		/// otherwise handle_right sits at x = 0.
		/// </summary>
		private bool m_left;
		private Bitmap tabBitmap = null;
		public transPicBoxMouseHandler OnMouseEvent;
		public transPicBoxEventHandler OnMouseClick;
		public transPicBoxEventHandler OnMouseDblClick;
		public transPicBoxEventHandler OnMouseDoneMoving;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public WingTab(bool left, int newWidth)
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.DoubleBuffer, true);
			SetStyle(ControlStyles.UserPaint, true);
			SetStyle(ControlStyles.SupportsTransparentBackColor, true);

			// Must run before initGraphics, which sizes and positions the picWingTab created here.
			InitializeComponent();

			m_left = left;
			initGraphics( newWidth );

			picWingTab.Cursor = Cursors.SizeWE;
			picWingTab.OnMouseClick += new transPicBoxEventHandler(picWingTab_OnMouseClick);
			picWingTab.OnMouseDblClick += new transPicBoxEventHandler(picWingTab_OnMouseDblClick);
			picWingTab.OnMouseEvent += new transPicBoxMouseHandler(picWingTab_OnMouseEvent);
			picWingTab.OnMouseDoneMoving += new transPicBoxEventHandler(picWingTab_OnMouseDoneMoving);
		}

		public void initGraphics( int newWidth )
		{
			string imageName;

			if (m_left) {
				imageName = "SerenadeControl.Resources.handle_left.png";
			} else {
				imageName = "SerenadeControl.Resources.handle_right.png";
			}

			System.IO.Stream imageStream = this.GetType().Assembly.GetManifestResourceStream( imageName );
			tabBitmap = new Bitmap( imageStream );

			// For example, newWidth 2 gives 18 + 240 = 258 pixels, while the height stays the 146
			// set by the designer code, matching the handle box height.
			this.Width = 18 + newWidth * 120;
			picWingTab.Size = new Size( APPARENT_WIDTH, 146 );
			picWingTab.Image = tabBitmap;

			if (m_left) {
				// With a width of 258, the handle lands at x = 249, flush with the right edge.
				picWingTab.Location = new Point(this.Width - picWingTab.Width, 0);
			} else {
				picWingTab.Location = new Point(0, 0);
			}

			backgroundPictureBox = new TransparentPictureBox();
			backgroundPictureBox.Size = new Size( this.Width, this.Height) ;
			backgroundPictureBox.Location = new Point(0, 0);
			Bitmap backgroundBitmap = new Bitmap( this.Width, this.Height);
			Graphics graph = Graphics.FromImage( backgroundBitmap );
			SolidBrush backgroundBrush = new SolidBrush(Color.Transparent);

			graph.FillRectangle( backgroundBrush, 0, 0, this.Width, this.Height);
			if (m_left) {
				graph.DrawImage( tabBitmap, this.Width - tabBitmap.Width, 0, tabBitmap.Width, tabBitmap.Height );
			} else {
				graph.DrawImage( tabBitmap, 0, 0, tabBitmap.Width, tabBitmap.Height );
			}
			backgroundPictureBox.Image = backgroundBitmap;

			this.Controls.Add( backgroundPictureBox );
			this.Controls.Add( picWingTab );
			backgroundPictureBox.BringToFront();
			// Brought forward last so the handle sits topmost, above the background box.
			picWingTab.BringToFront();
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
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.picWingTab = new NorvoRa.SerenadeControl.TransparentPictureBox();
			this.SuspendLayout();
			// 
			// picWingTab
			// 
			this.picWingTab.BackColor = System.Drawing.Color.Transparent;
			this.picWingTab.Location = new System.Drawing.Point(0, 0);
			this.picWingTab.Name = "picWingTab";
			this.picWingTab.Size = new System.Drawing.Size(480, 146);
			this.picWingTab.TabIndex = 0;
			this.picWingTab.TabStop = false;
			// 
			// WingTab
			// 
			this.BackColor = System.Drawing.Color.Transparent;
			this.Name = "WingTab";
			this.Size = new System.Drawing.Size(480, 146);
			this.ResumeLayout(false);

		}
		#endregion
		private void picWingTab_OnMouseClick()
		{
			// Each forwarder checks for null because invoking a delegate field with no subscribers
			// would throw.
			if (OnMouseClick != null) {
				OnMouseClick();
			}
		}

		private void picWingTab_OnMouseDblClick()
		{
			if (OnMouseDblClick != null) {
				OnMouseDblClick();
			}
		}

		private void picWingTab_OnMouseEvent(Point deltaMove)
		{
			if (OnMouseEvent != null) {
				OnMouseEvent(deltaMove);
			}
		}
		private void picWingTab_OnMouseDoneMoving()
		{
			if (OnMouseDoneMoving != null) {
				OnMouseDoneMoving();
			}
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
			base.OnPaintBackground( e );

			// draws the background image, stretched to fit the whole box
			e.Graphics.SmoothingMode = SmoothingMode.None;
			if (backgroundPictureBox.Image != null) {
				e.Graphics.DrawImage( backgroundPictureBox.Image, 0, 0, this.Width, this.Height );
			}
		}
	}
}
