/*
 * Shows a small borderless, shaped settings menu with two image buttons that open the main form's
 * shared account dialog or options dialog. The constructor builds the buttons and runs the resize
 * handler once to lay them out and build the background that OnPaint draws under the title. Each
 * button hides this form, positions and shows the shared dialog modally, then sets FormClosed and
 * closes; the close button sets FormClosed too.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using NorvoRa.SerenadeControl;
using UtilityLibrary.WinControls;

namespace NorvoRa.Serenade
{
	/// <summary>
	/// Summary description for frmFirstSettings.
	/// </summary>
	public class frmFirstSettings : System.Windows.Forms.Form
	{
		/// <summary>
		/// Used together by Control_MouseDown to let the borderless window be dragged from its
		/// body.
		/// </summary>
		[DllImport("user32.dll")]
		public static extern bool ReleaseCapture();
		[DllImport("user32.dll")]    
		public static extern int SendMessage(IntPtr hWnd,int Msg, int wParam, int lParam);
		private const int WM_NCLBUTTONDOWN = 0xA1;
		private const int HTCAPTION = 0x2;

		/// <summary>
		/// Created by the resize handler and drawn first by OnPaint.
		/// </summary>
		private Bitmap											bmBackground;
		private TransparentPictureBox picClose;
		private TransparentPictureBox picAccountSettings;
		private TransparentPictureBox picOptions;

		private frmMain m_mainForm;
		/// <summary>
		/// Filled by mainForm.getDPI; only m_widthRatio drives the layout.
		/// </summary>
		public float m_widthRatio;
		public float m_heightRatio;
		/// <summary>
		/// Form width minus each control's Left when it is computed, for example 230 - 213 = 17 for
		/// picClose.
		/// </summary>
		public int m_picCloseLeft;
		public int m_picAccountSettingsLeft;
		public int m_picOptionsLeft;

		#region declarations

		private System.ComponentModel.Container components = null;
		private GraphicsPath graphicsPath;
		public bool doRegister = false;
		public bool doGuestAccount = false;
		public bool doLogon = false;
		/// <summary>
		/// Set on each path that closes the form from this code: the close button and both menu
		/// buttons.
		/// </summary>
		public bool FormClosed = false;

		#endregion

		public frmFirstSettings(frmMain mainForm)
		{
			// Ratios are read before anything else so the layout call at the end of the
			// constructor can use them.
			mainForm.getDPI(ref m_widthRatio, ref m_heightRatio);

			InitializeComponent();

			m_mainForm = mainForm;

			// PicClose

			picClose = new TransparentPictureBox();
			picClose.Name = "picClose";
			picClose.Cursor = Cursors.Hand;
			picClose.Size = new Size(12, 12);	
			picClose.Location = new Point(213, 4);
			picClose.OnMouseClick +=new transPicBoxEventHandler(picClose_Click);
            
			this.Controls.Add(picClose);
			picClose.BringToFront();

			m_picCloseLeft = this.Width - picClose.Left;
			
			// picAccountSettings

			picAccountSettings = new TransparentPictureBox();
			picAccountSettings.Name = "picAccountSettings";
			// Centres the button horizontally using the form width and the button's current width.
			picAccountSettings.Location = new Point(this.Width / 2 - ((int)picAccountSettings.Width) / 2, 50);
			picAccountSettings.Cursor = Cursors.Hand;
			picAccountSettings.Size = new Size(160, 25);
			picAccountSettings.Font = new Font("Arial", 8);
			picAccountSettings.Text = "Account Settings";	
			picAccountSettings.OnMouseClick +=new transPicBoxEventHandler(picAccountSettings_Click);
            
			this.Controls.Add(picAccountSettings);
			picAccountSettings.BringToFront();

			m_picAccountSettingsLeft = this.Width - picAccountSettings.Left;
			
			// picOptions

			picOptions = new TransparentPictureBox();
			picOptions.Name = "picOptions";
			picOptions.Location = new Point(this.Width / 2 - ((int)picOptions.Width) / 2, 95);
			picOptions.Cursor = Cursors.Hand;
			picOptions.Size = new Size(160, 25);
			picOptions.Font = new Font("Arial", 8);
            picOptions.Text = "SelteZo Options";	
			picOptions.OnMouseClick +=new transPicBoxEventHandler(picOptions_Click);
            
			this.Controls.Add(picOptions);
			picOptions.BringToFront();

			m_picOptionsLeft = this.Width - picOptions.Left;

			// other stuff
			
			string nsLocation = "NorvoRa.Serenade.Resources.about_close.png";
			Stream umbrellaStream = GetType().Assembly.GetManifestResourceStream(nsLocation);
			picClose.Image = new Bitmap(umbrellaStream);
			
			nsLocation = "NorvoRa.Serenade.Resources.register_btn_idle.png";
			umbrellaStream = GetType().Assembly.GetManifestResourceStream(nsLocation);
			picOptions.BitmapIdle = new Bitmap(umbrellaStream);
			// Each button gets a separate Bitmap from its own resource stream.
			picAccountSettings.BitmapIdle = new Bitmap(GetType().Assembly.GetManifestResourceStream(nsLocation));

			nsLocation = "NorvoRa.Serenade.Resources.register_btn_active.png";
			umbrellaStream = GetType().Assembly.GetManifestResourceStream(nsLocation);
			picOptions.BitmapActive = new Bitmap(umbrellaStream);
			picAccountSettings.BitmapActive = new Bitmap(GetType().Assembly.GetManifestResourceStream(nsLocation));

			// the background, before the first paint
			frmFirstSettings_Resize(this, EventArgs.Empty);

		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		protected override void OnPaint( PaintEventArgs e )
		{
			base.OnPaint (e);
			
			// draw the background

			e.Graphics.DrawImage(bmBackground, 0, 0, bmBackground.Width, bmBackground.Height);

			// Typographic format avoids GDI+ padding so the title starts at the rectangle's edge.
			StringFormat format = new StringFormat(StringFormat.GenericTypographic);
			format.Alignment = StringAlignment.Near;
			e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

			// draw title

			e.Graphics.DrawString("SelteZo Settings",
				new Font("Arial", 9, FontStyle.Bold),
				new SolidBrush(Color.FromArgb(50, 50, 50)),
				new Rectangle(20, 14, this.Width - 25, 30),
				format);

		}

		private void picClose_Click()
		{
			FormClosed = true;
			this.Close();
		}

		#region form stuff

		/// <summary>
		/// Adds the tool-window extended style to the created window outside the designer.
		/// </summary>
		protected override CreateParams CreateParams
		{
		get
		{
			CreateParams cp = base.CreateParams;
			
		    if (!DesignMode)
			{
				cp.ExStyle |= 0x80;			// turn on WS_EX_TOOLWINDOW style bit
			}
		    return cp;
		}
		}
		/// <summary>
		/// The icon is loaded from frmFirstTime's resource set; lime areas become transparent
		/// through TransparencyKey.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmFirstTime));
			this.SuspendLayout();
			// 
			// frmFirstSettings
			// 
			this.AutoScale = false;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.Lime;
			this.ClientSize = new System.Drawing.Size(230, 150);
			this.ControlBox = false;
			this.Font = new System.Drawing.Font("Arial", 8.25F, (System.Drawing.FontStyle)(System.Drawing.FontStyle.Regular), System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "frmFirstSettings";
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "SelteZo";
			this.TransparencyKey = System.Drawing.Color.Lime;
			this.Resize += new System.EventHandler(this.frmFirstSettings_Resize);
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Control_MouseDown);
			this.ResumeLayout(false);

		}
		#endregion

		private void Control_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if(e.Button == System.Windows.Forms.MouseButtons.Left)
			{
				ReleaseCapture();
				// A caption hit sent after releasing capture makes Windows drag the window.
				SendMessage(this.Handle,WM_NCLBUTTONDOWN, HTCAPTION, 0); 
			}	
		}

		private void frmFirstSettings_Resize(object sender, System.EventArgs e)
		{
			// With a ratio such as 1.25 the buttons become 128 x 20 and are centred at x = 115 -
			// 64 = 51, the font drops to 6, and picClose moves to x = 218.
			if (m_widthRatio != 1)
			{
				picClose.Size = new Size(12, 12);	
				picAccountSettings.Size = new Size((int)(160 / m_widthRatio), (int)(25 / m_widthRatio));
				picOptions.Size = new Size((int)(160 / m_widthRatio), (int)(25 / m_widthRatio));
				picClose.Location = new Point((int)213 + (int)((4 * m_widthRatio)), 4);
				picAccountSettings.Location = new Point(this.Width / 2 - ((int)picAccountSettings.Width) / 2, 50);
				picOptions.Location = new Point(this.Width / 2 - ((int)picOptions.Width) / 2, 95);
				picAccountSettings.Font = new Font("Arial", (int)(8 / m_widthRatio));
				picOptions.Font = new Font("Arial", (int)(8 / m_widthRatio));
			}
			else
			{
				// At ratio 1 the design size is restored and 160-wide buttons are centred at x =
				// 115 - 80 = 35.
				this.Size = new Size(230, 150);
				picAccountSettings.Location = new Point(this.Width / 2 - ((int)picAccountSettings.Width) / 2, 50);
				picOptions.Location = new Point(this.Width / 2 - ((int)picOptions.Width) / 2, 95);
			}

			// The returned path is kept in graphicsPath; OnPaint here only draws the bitmap.
			bmBackground = FormBackground.CreateBackground(this.Size, false, false, false, false, false, (VSkinnedSlider) null, true, false, out graphicsPath);
		}

		/// <summary>
		/// The menu hides first so only the modal account dialog is on screen.
		/// </summary>
		private void picAccountSettings_Click()
		{
			this.Hide();

			Point frmSettingsP;
            frmSerenade.getTotalWorkingArea(out frmSettingsP);

			// Created once and stored on the main form for reuse.
			if (m_mainForm.settingsDlg == null)
			{
				m_mainForm.settingsDlg = new frmAccount(m_mainForm, m_mainForm.playerControl.UserOptions);
			}

			m_mainForm.settingsDlg.SetProperties(true, false, false, false, false);
			m_mainForm.settingsDlg.ShowInTaskbar = true;

			// Placed beside the Serenade dialog when there is one, otherwise centred on the
			// working-area point.
			if (m_mainForm.serenadeDlg != null)
				m_mainForm.settingsDlg.Location = m_mainForm.serenadeDlg.LocationForNewChildForm(m_mainForm.settingsDlg.Size);
			else
				m_mainForm.settingsDlg.Location = new Point(frmSettingsP.X - (int)m_mainForm.settingsDlg.Width / 2, frmSettingsP.Y - (int)m_mainForm.settingsDlg.Height / 2);

			// Modal call; this form closes only after the account dialog returns, whatever its
			// result.
			m_mainForm.settingsDlg.ShowDialog();

			FormClosed = true;
			this.Close();
		}

		/// <summary>
		/// Same flow as the account button, using the main form's shared options dialog.
		/// </summary>
		private void picOptions_Click()
		{
			this.Hide();

			Point frmOptionsP;
			frmSerenade.getTotalWorkingArea(out frmOptionsP);

			if (m_mainForm.optionsDlg == null)
			{
				// Created once on first use and reused afterwards.
				m_mainForm.optionsDlg = new frmOptions(m_mainForm);
			}

			m_mainForm.optionsDlg.SetProperties();
			m_mainForm.optionsDlg.ShowInTaskbar = true;

			if (m_mainForm.serenadeDlg != null)
				m_mainForm.optionsDlg.Location = m_mainForm.serenadeDlg.LocationForNewChildForm(m_mainForm.optionsDlg.Size);
			else
				m_mainForm.optionsDlg.Location = new Point(frmOptionsP.X - (int)m_mainForm.optionsDlg.Width / 2, frmOptionsP.Y - (int)m_mainForm.optionsDlg.Height / 2);

			// Blocks until the options dialog is closed.
			m_mainForm.optionsDlg.ShowDialog();

			FormClosed = true;
			this.Close();
		}

	}
}
