/*
 * Shows a borderless, shaped first-run dialog that offers to register, try the program as a guest,
 * or log on to an existing account, with wording and buttons chosen by the reminder and
 * playlist-register flags. The constructor builds the image buttons and calls the resize handler
 * once, which lays out the buttons and creates the background bitmap and clip path that OnPaint
 * draws. Each choice sets one public flag and closes the form, so the caller can read which action
 * was taken. Register and logon hand off to the main form's URL opener and its shared account
 * dialog.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;

using NorvoRa.SerenadeControl;
using UtilityLibrary.WinControls;

namespace NorvoRa.Serenade
{
	/// <summary>
	/// Summary description for frmFirstTime.
	/// </summary>
	public class frmFirstTime : System.Windows.Forms.Form
	{
		/// <summary>
		/// Used together by Control_MouseDown so the user can drag the borderless window from
		/// anywhere on it.
		/// </summary>
		[DllImport("user32.dll")]
		public static extern bool ReleaseCapture();
		[DllImport("user32.dll")]    
		public static extern int SendMessage(IntPtr hWnd,int Msg, int wParam, int lParam);
		private const int WM_NCLBUTTONDOWN = 0xA1;
		private const int HTCAPTION = 0x2;

		/// <summary>
		/// Rebuilt by the resize handler and painted first in OnPaint, so it must exist before the
		/// first paint.
		/// </summary>
		private Bitmap bmBackground;
		private TransparentPictureBox picClose;
		private TransparentPictureBox picGuestAccount;
		private TransparentPictureBox picRegister;
		private System.Windows.Forms.LinkLabel lnkLogon;

		/// <summary>
		/// Supplies the scale ratios, the user options and the shared account and Serenade dialogs.
		/// </summary>
		private frmMain m_mainForm;
		/// <summary>
		/// Filled by mainForm.getDPI; only m_widthRatio is read in this form.
		/// </summary>
		public float m_widthRatio;
		public float m_heightRatio;
		/// <summary>
		/// Each holds the form width minus the control's Left at the time it is computed, for
		/// example 320 - 300 = 20 for picClose.
		/// </summary>
		public int m_picCloseLeft;
		public int m_picGuestAccountLeft;
		public int m_picRegisterLeft;
		public int m_picLogonLeft;
		/// <summary>
		/// With m_playlistRegister, picks one of three modes that control the texts and whether the
		/// guest button is shown.
		/// </summary>
		private bool m_reminder = false;
		private bool m_playlistRegister = false;

		#region declarations

		private System.ComponentModel.Container components = null;
		private GraphicsPath graphicsPath;
		/// <summary>
		/// Read by the caller after the form closes; closing through picClose leaves all three
		/// false.
		/// </summary>
		public bool doRegister = false;
		public bool doGuestAccount = false;
		public bool doLogon = false;
		private Bitmap bmSFDJLogo;

		#endregion

		public frmFirstTime(frmMain mainForm, bool reminder, bool playlistRegister)
		{
			// Ratios are fetched first so that the layout done later in the constructor can use
			// them.
			mainForm.getDPI(ref m_widthRatio, ref m_heightRatio);

			InitializeComponent();

			m_mainForm = mainForm;
			m_reminder = reminder;
			m_playlistRegister = playlistRegister;

			// PicClose

			picClose = new TransparentPictureBox();
			picClose.Name = "picClose";
			picClose.Cursor = Cursors.Hand;
			picClose.Size = new Size(12, 12);	
			picClose.Location = new Point(300, 8);
			picClose.OnMouseClick +=new transPicBoxEventHandler(picClose_Click);
            
			this.Controls.Add(picClose);
			picClose.BringToFront();

			m_picCloseLeft = this.Width - picClose.Left;
			
			// picGuestAccount

			picGuestAccount = new TransparentPictureBox();
			picGuestAccount.Name = "picGuestAccount";
			picGuestAccount.Cursor = Cursors.Hand;
			picGuestAccount.Size = new Size(160, 25);
			picGuestAccount.Font = new Font("Arial", 8);
			picGuestAccount.Text = "I'll try before registering";	
			picGuestAccount.OnMouseClick +=new transPicBoxEventHandler(picGuestAccount_Click);
            
			this.Controls.Add(picGuestAccount);
			picGuestAccount.BringToFront();

			m_picGuestAccountLeft = this.Width - picGuestAccount.Left;
			
			// picRegister

			picRegister = new TransparentPictureBox();
			picRegister.Name = "picRegister";
			picRegister.Cursor = Cursors.Hand;
			picRegister.Size = new Size(160, 25);
			picRegister.Font = new Font("Arial", 8);
			picRegister.Text = "I'll register now (it's free)";	
			picRegister.OnMouseClick +=new transPicBoxEventHandler(picRegister_Click);
            
			this.Controls.Add(picRegister);
			picRegister.BringToFront();

			m_picRegisterLeft = this.Width - picRegister.Left;

			// The guest button is hidden in reminder and playlist-register modes; only the plain
			// first-run mode shows both buttons stacked.
			if (m_reminder)				// move remainig boxes to locations when guest account box is hidden
			{
				picRegister.Location = new Point(30, 175);
				picGuestAccount.Visible = false;
			}
			else if (!m_playlistRegister)
			{
				picRegister.Location = new Point(30, 175);
				picGuestAccount.Location = new Point(30, 210);
			}
			else if (m_playlistRegister)
			{
				picRegister.Location = new Point(30, 175);
				picGuestAccount.Visible = false;
			}

			// other stuff
			
			string nsLocation = "NorvoRa.Serenade.Resources.about_close.png";
			Stream umbrellaStream = GetType().Assembly.GetManifestResourceStream(nsLocation);
			picClose.Image = new Bitmap(umbrellaStream);
			
			nsLocation = "NorvoRa.Serenade.Resources.register_btn_idle.png";
			umbrellaStream = GetType().Assembly.GetManifestResourceStream(nsLocation);
			picGuestAccount.BitmapIdle = new Bitmap(umbrellaStream);
			// Each button gets its own Bitmap from a fresh resource stream instead of sharing one
			// instance.
			picRegister.BitmapIdle = new Bitmap(GetType().Assembly.GetManifestResourceStream(nsLocation));

			nsLocation = "NorvoRa.Serenade.Resources.register_btn_active.png";
			umbrellaStream = GetType().Assembly.GetManifestResourceStream(nsLocation);
			picGuestAccount.BitmapActive = new Bitmap(umbrellaStream);
			picRegister.BitmapActive = new Bitmap(GetType().Assembly.GetManifestResourceStream(nsLocation));

			nsLocation = "NorvoRa.Serenade.Resources.FirstFormSplash.png";
			umbrellaStream = GetType().Assembly.GetManifestResourceStream(nsLocation);
			bmSFDJLogo = new Bitmap(umbrellaStream);

			// the background, before the first paint
			frmFirstTime_Resize(this, EventArgs.Empty);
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

		/// <summary>
		/// The title checks m_playlistRegister before m_reminder, while the main text checks
		/// m_reminder first, so if both are set the title and body come from different modes.
		/// </summary>
		protected override void OnPaint( PaintEventArgs e )
		{
			base.OnPaint (e);

			// draw the background

			e.Graphics.DrawImage(bmBackground, 0, 0, bmBackground.Width, bmBackground.Height);

			// Typographic format drops GDI+'s extra padding so the text starts exactly at the
			// rectangle's left edge.
			StringFormat format = new StringFormat(StringFormat.GenericTypographic);
			format.Alignment = StringAlignment.Near;
			e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

			// draw title

			if (m_playlistRegister)
			{
				e.Graphics.DrawString("This Feature Requires Registration",
					new Font("Arial", 9, FontStyle.Bold),
					new SolidBrush(Color.FromArgb(50, 50, 50)),
					new Rectangle(20, 14, this.Width - 25, 30),
					format);
			}
			else if (m_reminder)
			{
				e.Graphics.DrawString("Register for a FREE Cynolor account",
					new Font("Arial", 9, FontStyle.Bold),
					new SolidBrush(Color.FromArgb(50, 50, 50)),
					new Rectangle(20, 14, this.Width - 25, 30),
					format);
			}
			else
			{
				e.Graphics.DrawString("Welcome to SelteZo!",
					new Font("Arial", 9, FontStyle.Bold),
					new SolidBrush(Color.FromArgb(50, 50, 50)),
					new Rectangle(20, 14, this.Width - 25, 30),
					format);
			}

			// draw main text
			if (m_reminder)
			{
				// The text top scales with the ratio, for example (int)(40 * 1.25) = 50.
				e.Graphics.DrawString("We hope you are enjoying SelteZo. To continue using SelteZo, you must register for a FREE account with Cynolor. Your account will work with SelteZo and the Cynolor website, where you can:\r\n\r\n o  Share your best playlists with other people\r\n o  Find and download playlists that are similar to yours\r\n o  Meet new people with musical tastes like yours",
					new Font("Arial", 8),
					new SolidBrush(Color.FromArgb(30, 30, 30)),
					new Rectangle(20, (int)(40 * m_widthRatio), this.Width - 40, 150),
					format);
			}
			else if (!m_playlistRegister)
			{
				e.Graphics.DrawString("To get started, please register for a FREE account with Cynolor. Your account will work with SelteZo and the Cynolor website, where you can:\r\n\r\n o  Share your best playlists with other people\r\n o  Find and download playlists that are similar to yours\r\n o  Meet new people with musical tastes like yours\r\n\r\nIf you like, you can try SelteZo for 7 days before registering.",
					new Font("Arial", 8),
					new SolidBrush(Color.FromArgb(30, 30, 30)),
					new Rectangle(20, (int)(40 * m_widthRatio), this.Width - 40, 150),
					format);
			}	
			else if (m_playlistRegister)
			{
				e.Graphics.DrawString("To use this feature, you must be a registered user of Cynolor. Please register for a FREE account.\r\n\r\nYour account will work with SelteZo and the Cynolor website, where you can:\r\n\r\n o  Share your best playlists with other people\r\n o  Find and download playlists that are similar to yours\r\n o  Meet new people with musical tastes like yours",
					new Font("Arial", 8),
					new SolidBrush(Color.FromArgb(30, 30, 30)),
					new Rectangle(20, (int)(40 * m_widthRatio), this.Width - 40, 150),
					format);
			}

			// The logo is clipped to the background's shape path, so anything outside it stays
			// unpainted and lime.
			e.Graphics.SetClip(graphicsPath);
			// On a 320 x 276 form the 198 x 298 logo starts at (195, 26) and would run past the
			// right and bottom edges without the clip.
			e.Graphics.DrawImage(bmSFDJLogo, this.Width - 125, this.Height - 250, 198, 298);
			
		}

		private void picClose_Click()
		{
			this.Close();
		}

		#region form stuff

		/// <summary>
		/// Every window created for this form gets the tool-window extended style, except in the
		/// designer.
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
		/// Pixels left in the lime back color are made transparent by TransparencyKey, which
		/// together with the painted background gives the form its shape.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmFirstTime));
			this.lnkLogon = new System.Windows.Forms.LinkLabel();
			this.SuspendLayout();
			// 
			// lnkLogon
			// 
			this.lnkLogon.AutoSize = true;
			this.lnkLogon.BackColor = System.Drawing.Color.Transparent;
			this.lnkLogon.Font = new System.Drawing.Font("Arial", 7F);
			this.lnkLogon.LinkVisited = true;
			this.lnkLogon.Location = new System.Drawing.Point(20, 250);
			this.lnkLogon.Name = "lnkLogon";
			this.lnkLogon.Size = new System.Drawing.Size(191, 14);
			this.lnkLogon.TabIndex = 7;
			this.lnkLogon.TabStop = true;
			this.lnkLogon.Text = "Already have a Cynolor account?";
			this.lnkLogon.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkLogon_LinkClicked);
			// 
			// frmFirstTime
			// 
			this.AutoScale = false;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.Lime;
			this.ClientSize = new System.Drawing.Size(320, 276);
			this.ControlBox = false;
			this.Controls.Add(this.lnkLogon);
			this.Font = new System.Drawing.Font("Arial", 8.25F, (System.Drawing.FontStyle)(System.Drawing.FontStyle.Regular), System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "frmFirstTime";
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "SelteZo";
			this.TransparencyKey = System.Drawing.Color.Lime;
			this.Resize += new System.EventHandler(this.frmFirstTime_Resize);
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Control_MouseDown);
			this.ResumeLayout(false);

		}
		#endregion

		private void Control_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if(e.Button == System.Windows.Forms.MouseButtons.Left)
			{
				ReleaseCapture();
				// Releasing capture and posting a caption hit makes Windows start a normal window
				// move, as if the title bar had been grabbed.
				SendMessage(this.Handle,WM_NCLBUTTONDOWN, HTCAPTION, 0); 
			}
		}

		/// <summary>
		/// Also called directly by the constructor to build the background before any real resize
		/// occurs.
		/// </summary>
		private void frmFirstTime_Resize(object sender, System.EventArgs e)
		{
			// Any ratio other than 1 shrinks the buttons and their fonts, for example 1.25 gives
			// 128 x 20 buttons, an 8 / 1.25 = 6.4 font truncated to 6, and picClose at x = 300 + 5
			// = 305.
			if (m_widthRatio != 1)
			{
				picClose.Size = new Size(12, 12);	
				picGuestAccount.Size = new Size((int)(160 / m_widthRatio), (int)(25 / m_widthRatio));
				picRegister.Size = new Size((int)(160 / m_widthRatio), (int)(25 / m_widthRatio));
				picClose.Location = new Point((int)300 + (int)((4 * m_widthRatio)), 8);

				// Only reminder mode is told apart here; in other modes the guest button's
				// visibility stays as the constructor set it.
				if (m_reminder)				// place register box at moved location instead of where it is supposed to go
				{
					picRegister.Location = new Point(30, 175);
					picGuestAccount.Visible = false;
				}
				else
				{
					picRegister.Location = new Point(30, 175);
					picGuestAccount.Location = new Point(30, 210);
				}

				picGuestAccount.Font = new Font("Arial", (int)(8 / m_widthRatio));
				picRegister.Font = new Font("Arial", (int)(8 / m_widthRatio));
			}
			else
			{
				// At ratio 1 the form is forced back to its design size instead of keeping the new
				// size.
				this.Size = new Size(320, 276);
			}

			// The out graphicsPath is reused by OnPaint as the clip region for the logo.
			bmBackground = FormBackground.CreateBackground(this.Size, false, false, false, false, false, (VSkinnedSlider) null, true, false, out graphicsPath);
		}

		/// <summary>
		/// The caller sees doGuestAccount and continues without an account.
		/// </summary>
		private void picGuestAccount_Click()
		{
			doGuestAccount = true;
			this.Close();
		}

		private void picRegister_Click()
		{
			this.Hide();

			// if they had a cynolor guid on this computer, then register with that guid; otherwise register just normally

			if (m_mainForm.playerControl.UserOptions.Username.Length > 0 && m_mainForm.playerControl.UserOptions.PasswordDeCode.Length == 0)
			{
				// If a username is stored without a password, it is URL-encoded into a GUID query
				// parameter so it survives in the link.
				m_mainForm.openURLResource("http://" + m_mainForm.playerControl.UserOptions.Website + "/register.php?sfdj=yes&GUID=" + System.Web.HttpUtility.UrlEncode(m_mainForm.playerControl.UserOptions.Username), true);
			}
			else
			{
				m_mainForm.openURLResource("http://" + m_mainForm.playerControl.UserOptions.Website + "/register.php?sfdj=yes", true);
			}

			// The form is hidden before the browser opens and closes only after the URL request
			// has been made.
			this.doRegister = true;
			this.Close();
		}

		/// <summary>
		/// Hides this form while the shared account dialog runs modally, then closes or reappears
		/// depending on that dialog's result.
		/// </summary>
		private void lnkLogon_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			this.Hide();

			Point frmSettingsP;
			// The point is only used when there is no Serenade dialog to place the account dialog
			// beside.
			frmSerenade.getTotalWorkingArea(out frmSettingsP);

			// The account dialog is created once and kept on the main form, so the fields reset
			// below must be cleared on every use.
			if (m_mainForm.settingsDlg == null)
			{
				m_mainForm.settingsDlg = new frmAccount(m_mainForm, m_mainForm.playerControl.UserOptions);
			}

			m_mainForm.settingsDlg.m_guestAccount = false;
			m_mainForm.settingsDlg.txtEmail.Text = "";
			m_mainForm.settingsDlg.SetProperties(true, false, false, false, false);
			m_mainForm.settingsDlg.lnkForgotPW.Visible = true;
			m_mainForm.settingsDlg.ShowInTaskbar = true;

			// Without a Serenade dialog the account dialog is centred on the returned point, for
			// example (800, 600) with a 300 x 200 dialog gives (650, 500).
			if (m_mainForm.serenadeDlg != null)
				m_mainForm.settingsDlg.Location = m_mainForm.serenadeDlg.LocationForNewChildForm(m_mainForm.settingsDlg.Size);
			else
				m_mainForm.settingsDlg.Location = new Point(frmSettingsP.X - (int)m_mainForm.settingsDlg.Width / 2, frmSettingsP.Y - (int)m_mainForm.settingsDlg.Height / 2);

			// Blocks until the account dialog closes, so doAgain is read only after the user has
			// finished.
			m_mainForm.settingsDlg.ShowDialog();

			if (m_mainForm.settingsDlg.doAgain == true)
			{
				// Showing again lets the user pick another option after cancelling the logon.
				this.Show();		// show the form again if they cancelled the logon form to try again
			}
			else
			{
				this.doLogon = true;
				this.Close();
			}
		}
	}
}
