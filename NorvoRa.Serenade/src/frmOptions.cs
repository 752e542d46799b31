/*
 * Shows a borderless settings dialog that loads the player control's user options into checkboxes
 * and a folder box, and writes them back when Save is clicked. The constructor adds custom
 * picture-box buttons after InitializeComponent and loads their images from embedded resources.
 * SetProperties must run before the form is shown, because it fills the controls and calls the
 * resize handler, which builds the background bitmap that OnPaint draws. The form is dragged by
 * its background through Win32 messages. Each button handler sets FormClosed before closing, and
 * some also open a browser page or a replacement account dialog.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Web;

using NorvoRa.SerenadeControl;
using System.Drawing.Text;

namespace NorvoRa.Serenade
{
	/// <summary>
	/// Summary description for frmOptions.
	/// </summary>
	public class frmOptions : System.Windows.Forms.Form
	{
        #region Variables
        //Remove title bar
        private const int WM_NCLBUTTONDOWN = 0xA1; 
        /// <summary>
        /// Hit-test code for the caption area; Control_MouseDown sends it with WM_NCLBUTTONDOWN so
        /// that a press anywhere on the background moves the window as a title-bar drag would.
        /// </summary>
        private const int HTCAPTION = 0x2; 
        /// <summary>
        /// Releases the mouse capture that WinForms holds during a button press, so the system can
        /// begin the move loop started by SendMessage.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.DLL")] 
        public static extern bool ReleaseCapture(); 
        [System.Runtime.InteropServices.DllImport("user32.dll")] 
        public static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);

        /// <summary>
        /// Set only in frmOptions_Resize and drawn in full by OnPaint, so it stays null until
        /// SetProperties or a resize has run.
        /// </summary>
        Bitmap bmBackground;
        private TransparentPictureBox picClose;
		private System.Windows.Forms.CheckBox chkShared;
		private NorvoRa.SerenadeControl.TransparentPictureBox picSave;

		private NorvoRa.SerenadeControl.TransparentPictureBox picAccountSettings;
		private NorvoRa.SerenadeControl.TransparentPictureBox picChangeUser;
		private NorvoRa.SerenadeControl.TransparentPictureBox picFolder;
        /// <summary>
        /// Main form that owns the player control, the account dialog slot and the player dialog
        /// this form reports to.
        /// </summary>
        private frmMain m_mainForm = null;
        /// <summary>
        /// Refers to the same object as playerControl.UserOptions, so picSave_Click changes the
        /// live options before SaveOptions stores them.
        /// </summary>
        NorvoRa.SerenadeControl.Options m_options = null;
        /// <summary>
        /// Filled by getDPI in the constructor; a value other than 1.0 makes frmOptions_Resize
        /// divide button sizes and fonts by it.
        /// </summary>
        public float m_widthRatio;
        public float m_heightRatio;

        private System.ComponentModel.Container components = null;

        //Dont show again
        public bool doAgain = false;
        /// <summary>
        /// Set to true by the close, save, account and switch-user handlers just before Close.
        /// </summary>
        public bool FormClosed = false;
        /// <summary>
        /// Set only on the register path of picAccountSettings_Click.
        /// </summary>
        public bool DoRegister = false;
        

        #endregion
        private System.Windows.Forms.CheckBox chkLaunch;
        private System.Windows.Forms.CheckBox chkPlayClips;
        /// <summary>
        /// Distance from the form's right edge to the close button's left edge.
        /// </summary>
        public int m_picCloseLeft = 0;
        private System.Windows.Forms.CheckBox chkPlaylistClips;
        private System.Windows.Forms.CheckBox chkDownloadSongs;
        private TextBox txtDownloadFolder;
        private System.Windows.Forms.FolderBrowserDialog folderDlg;
        /// <summary>
        /// Builds the dialog and its buttons; the values are not filled until SetProperties runs.
        /// </summary>
        public frmOptions(frmMain mainForm)
		{
            // The ratios are read first, so they are already set when later layout code uses them.
            mainForm.getDPI(ref m_widthRatio, ref m_heightRatio);
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
            
            //
            // Store reference to main form
            //
            m_mainForm = mainForm;

            //
            // Options
            //
            m_options = m_mainForm.playerControl.UserOptions;

            //
            //close button
            //
            this.picClose = new TransparentPictureBox();
            this.picClose.Name = "picClose";
            this.picClose.Location = new System.Drawing.Point(296, 8);
            this.picClose.Cursor = Cursors.Hand;
            this.picClose.Size = new System.Drawing.Size(12, 12);
            this.picClose.OnMouseClick += new transPicBoxEventHandler(picClose_Click); ;

            this.Controls.Add(this.picClose);           // Add to form... AFTER "white rectangle" background!
            picClose.BringToFront();
            // With the borderless 318-pixel width and the close button at x 296, this gives 318 -
            // 296 = 22.
            m_picCloseLeft = this.Width - picClose.Left;

            //
			// Big close button
			//
            string imageName = "NorvoRa.Serenade.Resources.about_close.png";
            // The name must match the embedded resource exactly, namespace prefix included, or no
            // stream is returned and the Bitmap cannot be built.
            System.IO.Stream rm = this.GetType().Assembly.GetManifestResourceStream(imageName);
            picClose.Image = new Bitmap(rm);

            //
            // Save button
            //
            this.picSave = new NorvoRa.SerenadeControl.TransparentPictureBox();
            this.picSave.Name = "picSave";
            this.picSave.Cursor = System.Windows.Forms.Cursors.Hand;
            this.picSave.Size = new System.Drawing.Size(75, 20);
            this.picSave.Font = new System.Drawing.Font("Arial", 7F);
            this.picSave.OnMouseClick += new NorvoRa.SerenadeControl.transPicBoxEventHandler(this.picSave_Click);
            this.Controls.Add(this.picSave);
            this.picSave.BringToFront();


            //
            // Account Settings button
            //
            this.picAccountSettings = new NorvoRa.SerenadeControl.TransparentPictureBox();
            this.picAccountSettings.Name = "picAccountSettings";
            this.picAccountSettings.Location = new System.Drawing.Point(15, 237);
            this.picAccountSettings.Cursor = System.Windows.Forms.Cursors.Hand;
            this.picAccountSettings.Size = new System.Drawing.Size(84, 25);
            this.picAccountSettings.Font = new System.Drawing.Font("Arial", 7F);
            this.picAccountSettings.OnMouseClick += new NorvoRa.SerenadeControl.transPicBoxEventHandler(this.picAccountSettings_Click);
            this.Controls.Add(this.picAccountSettings);
            this.picAccountSettings.BringToFront();

            //
            // Switch User button
            //
            this.picChangeUser = new NorvoRa.SerenadeControl.TransparentPictureBox();
            this.picChangeUser.Name = "picChangeUser";
            this.picChangeUser.Location = new System.Drawing.Point(111, 237);
            this.picChangeUser.Cursor = System.Windows.Forms.Cursors.Hand;
            this.picChangeUser.Size = new System.Drawing.Size(84, 25);
            this.picChangeUser.Font = new System.Drawing.Font("Arial", 7F);
            this.picChangeUser.OnMouseClick += new NorvoRa.SerenadeControl.transPicBoxEventHandler(this.picChangeUser_Click);
            this.Controls.Add(this.picChangeUser);
            this.picChangeUser.BringToFront();

            //
            // Browse button
            //
            this.picFolder = new NorvoRa.SerenadeControl.TransparentPictureBox();
            this.picFolder.Name = "picSave";
            // Relies on txtDownloadFolder, which exists only after InitializeComponent: the box at
            // (36,174) with width 237 ends at 273, so the browse button goes to (277,172).
            this.picFolder.Location = new System.Drawing.Point(txtDownloadFolder.Right + 4, txtDownloadFolder.Top-2);
            this.picFolder.Cursor = System.Windows.Forms.Cursors.Hand;
            // Width 24 puts picFolder.Right at 301, and the Save button's right edge is lined up
            // to it: 301 - 75 = 226.
            this.picFolder.Size = new System.Drawing.Size(24, 25);
            this.picFolder.Font = new System.Drawing.Font("Arial", 7F);
            this.picFolder.Text = "...";
            this.picFolder.OnMouseClick += new NorvoRa.SerenadeControl.transPicBoxEventHandler(this.picFolder_Click);
            this.Controls.Add(this.picFolder);
            this.picFolder.BringToFront();

            // Save button lines up with the browse button
            this.picSave.Location = new System.Drawing.Point(picFolder.Right - this.picSave.Width, 204);

			//
			//Images for active and inactive buttons
			//
            imageName = "NorvoRa.Serenade.Resources.options_btn_idle.png";
            rm = this.GetType().Assembly.GetManifestResourceStream(imageName);
            picSave.BitmapIdle = new Bitmap(rm);
            // The Account Settings and Switch User buttons share this image, but the stream is
            // reopened so that each Bitmap gets its own stream.
            imageName = "NorvoRa.Serenade.Resources.playlist_btn_idle.png";
            rm = this.GetType().Assembly.GetManifestResourceStream(imageName);
            picAccountSettings.BitmapIdle = new Bitmap(rm);
            rm = this.GetType().Assembly.GetManifestResourceStream(imageName);
            picChangeUser.BitmapIdle = new Bitmap(rm);

            // Images for the pressed or hovered state, paired with the idle images above in the
            // same button order.
            imageName = "NorvoRa.Serenade.Resources.options_btn_active.png";
            rm = this.GetType().Assembly.GetManifestResourceStream(imageName);
            picSave.BitmapActive = new Bitmap(rm);
            imageName = "NorvoRa.Serenade.Resources.playlist_btn_active.png";
            rm = this.GetType().Assembly.GetManifestResourceStream(imageName);
            picAccountSettings.BitmapActive = new Bitmap(rm);
            rm = this.GetType().Assembly.GetManifestResourceStream(imageName);
            picChangeUser.BitmapActive = new Bitmap(rm);

            // The browse button uses a single image for both its idle and its active state.
            imageName = "NorvoRa.Serenade.Resources.FolderBrowser.png";
            rm = this.GetType().Assembly.GetManifestResourceStream(imageName);
            picFolder.BitmapIdle = new Bitmap(rm);
            rm = this.GetType().Assembly.GetManifestResourceStream(imageName);
            picFolder.BitmapActive = new Bitmap(rm);

         }
        /// <summary>
        /// Fills the button captions and checkboxes from the options and builds the background;
        /// call it after the constructor and before showing the form.
        /// </summary>
        public void SetProperties()
        {
            this.picSave.Text = "Save";

            // A user name with no decoded password counts as unregistered;
            // picAccountSettings_Click tests the same condition, so the caption matches what the
            // click does.
            if (m_mainForm.playerControl.UserOptions.Username.Length > 0 && m_mainForm.playerControl.UserOptions.PasswordDeCode.Length == 0)
            {//hit register button if available
                picAccountSettings.Text = "Register Now";
            }
            else
            {
                picAccountSettings.Text = "Account Settings";
            }
            picChangeUser.Text = "Switch User";

            // Only StartUpWithPlayer.yes checks the box; any other value leaves it cleared.
            this.chkLaunch.Checked = m_options.StartWhenPlayerStarts == Options.StartUpWithPlayer.yes;
            chkLaunch.Visible = true;

            this.chkPlayClips.Checked = m_options.PlayClipsInPlaystream;
            chkPlayClips.Visible = true;

            this.chkPlaylistClips.Checked = m_options.PlayClipsInPlaylist;
            chkPlaylistClips.Visible = true;

            chkShared.Checked = m_options.RecSharedLibraries;
            this.chkShared.Visible = true;

            chkDownloadSongs.Checked = m_options.DownloadSongs;
            // The folder is shown even when downloading is off, because Save requires it in either
            // case.
            txtDownloadFolder.Text = m_options.DownloadFolder;

            this.Text = "SelteZo Options";

            // the background, before the first paint
            frmOptions_Resize(this, EventArgs.Empty);


        }

        /// <summary>
        /// Disposes the designer components container and then lets the base form release its own
        /// resources.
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


		/// <summary>
		/// Draws the background bitmap, then the title and the label text for each 11x11 checkbox,
		/// which carry no text of their own.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
            // redraw custom background with rounded corners
            e.Graphics.DrawImage(bmBackground, 0, 0, bmBackground.Width, bmBackground.Height);

            StringFormat strFmt;
            // GenericTypographic drops the default padding, so each label starts exactly at the x
            // given in its rectangle.
            strFmt = new StringFormat(StringFormat.GenericTypographic);
            strFmt.Alignment = StringAlignment.Near;

            // Anti-aliasing smooths the labels against the custom background.
            e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

            //Title
            e.Graphics.DrawString("SelteZo Settings",
                new Font("Arial", 9, FontStyle.Bold),
                new SolidBrush(Color.FromArgb(50, 50, 50)),
                new Rectangle(15, 10, 225, 30),
                strFmt);

            //Launch when the music player starts
            e.Graphics.DrawString("Launch SelteZo when I start my music player",
                new Font("Arial", 8, FontStyle.Regular),
                new SolidBrush(Color.FromArgb(30, 30, 30)),
                new Rectangle(chkLaunch.Right + 5, chkLaunch.Top-1, Width, 30),
                strFmt);
            
            //
            //Show Clips
            //
            e.Graphics.DrawString("Play clips for Cherry Picks I don\'t own",
                new Font("Arial", 8, FontStyle.Regular),
                new SolidBrush(Color.FromArgb(30, 30, 30)),
                new Rectangle(chkPlayClips.Right + 5, chkPlayClips.Top-1, Width, 30),
                strFmt);

            //
            //Show Clips for playlist
            //
            e.Graphics.DrawString("Play clips for downloaded playlist songs I don\'t own",
                new Font("Arial", 8, FontStyle.Regular),
                new SolidBrush(Color.FromArgb(30, 30, 30)),
                new Rectangle(chkPlaylistClips.Right + 5, chkPlaylistClips.Top - 1, Width, 30),
                strFmt);

            //
            // Shared libraries
            //
            e.Graphics.DrawString("Recommend songs from shared libraries",
                new Font("Arial", 8, FontStyle.Regular),
                new SolidBrush(Color.FromArgb(30, 30, 30)),
                new Rectangle(chkShared.Right + 5, chkShared.Top - 1, Width, 30),
                strFmt);

            //
            // Download free songs
            //
            e.Graphics.DrawString("Download free songs to iTunes (automatically)",
                new Font("Arial", 8, FontStyle.Regular),
                new SolidBrush(Color.FromArgb(30, 30, 30)),
                new Rectangle(chkDownloadSongs.Right + 5, chkDownloadSongs.Top - 1, Width, 30),
                strFmt);

            //
            //Folder for downloaded
            //
            e.Graphics.DrawString("Folder location for free downloaded songs",
                new Font("Arial", 8, FontStyle.Regular),
                new SolidBrush(Color.FromArgb(30, 30, 30)),
                new Rectangle(txtDownloadFolder.Left, txtDownloadFolder.Top - 15, Width, 30),
                strFmt);
        }

		#region Buttons

        /// <summary>
        /// Closes without saving; edits made in the checkboxes are dropped.
        /// </summary>
        private void picClose_Click()
        {
            //
            // Close the dialog
            //
            FormClosed = true;
            this.Close();
        }

		/// <summary>
		/// Copies the checkboxes and the folder into the options, saves them, may start free song
		/// downloads, and closes.
		/// </summary>
		private void picSave_Click()
		{
            // An empty folder blocks the whole save: nothing is written and the dialog stays open.
            if (txtDownloadFolder.Text.Length == 0)
            {
                m_mainForm.ApplicationMessageBoxOK("You must enter a folder name for downloaded songs even if you don't have the option checked.\r\n\r\nThis is because you can also download the free songs on demand.");
                return;
            }
            
            m_options.RecSharedLibraries = chkShared.Checked;
            m_options.StartWhenPlayerStarts = chkLaunch.Checked == true ? Options.StartUpWithPlayer.yes : Options.StartUpWithPlayer.dont;
            m_options.PlayClipsInPlaystream = chkPlayClips.Checked;
            m_options.PlayClipsInPlaylist = chkPlaylistClips.Checked;
            // Keeps the earlier DownloadSongs value, so the check after saving can tell whether
            // this save turned it on.
            bool t = m_options.DownloadSongs;
            m_options.DownloadSongs = chkDownloadSongs.Checked;
            m_options.DownloadFolder = txtDownloadFolder.Text;
            
            m_mainForm.playerControl.SaveOptions(new Point(-1,-1), -1,-1,-1);  //Save, but dont move

            //see if we should get some downloaded songs
            if (t != m_options.DownloadSongs && m_options.DownloadSongs)
            {//has toggled from off to on...so wants downloads, so get them!
                //first make sure we arent in the middle of an animation
				//
                if (!m_mainForm.serenadeDlg.m_flipping && !m_mainForm.serenadeDlg.m_sliding)
                {
                    m_mainForm.serenadeDlg.handleFreeSongDownload();
                }
            }

            //
            //Close the dialog
            //
            FormClosed = true;
            Close();
        }

        /// <summary>
        /// Opens the folder picker at the current text; a cancelled dialog leaves the text
        /// unchanged.
        /// </summary>
        private void picFolder_Click()
        {
            folderDlg.SelectedPath = txtDownloadFolder.Text;
            folderDlg.Description = "Select a folder for the free downloaded songs from SelteZo.";
            if (folderDlg.ShowDialog(this) == DialogResult.OK)
            {
                txtDownloadFolder.Text = folderDlg.SelectedPath;
            }
        }

		/// <summary>
		/// Hides this form, opens one of three web pages in the browser depending on registration
		/// state, and then closes.
		/// </summary>
		private void picAccountSettings_Click()
		{
            this.Hide();

            //
            //open browser for registration
            //
            if (m_mainForm.playerControl.UserOptions.Username.Length > 0 && m_mainForm.playerControl.UserOptions.PasswordDeCode.Length == 0)
            {//they are a user, but no password....do the register with the email and no password, to get a password. They keep this pathway until they register and get their password
                // The user name goes out URL-encoded as the GUID parameter, and DoRegister records
                // that this path was taken.
                m_mainForm.openURLResource("http://"
                    + m_mainForm.playerControl.UserOptions.Website
                    + "/register.php?sfdj=yes&GUID=" + HttpUtility.UrlEncode(m_mainForm.playerControl.UserOptions.Username), true);
                this.DoRegister = true;
            }
            else
            {
                //
                //they are a user.........account settings
                //
                NorvoRa.RenlaVo.UserDetails userDetails = m_mainForm.playerControl.getUserDetails();
                // Registered web users are sent through sso.php with their email and password,
                // returning to the account settings page.
                if (userDetails.IsUserWeb)
                {//codes we do not have a password....yet its registered.
                    m_mainForm.openURLResource("http://"
                        + m_mainForm.playerControl.UserOptions.Website
                        + "/sso.php?email=" + HttpUtility.UrlEncode(m_mainForm.playerControl.UserOptions.Username)
                        + "&pw=" + HttpUtility.UrlEncode(m_mainForm.playerControl.UserOptions.Password)
                        + "&returnTo=/accountSettings.php", true);			
                }
                else 
                {//This takes them back to the register page, but since they have an email to put in, it will ask for a password and basically turn into a login.
                    // Other users go to the register page with their email and password filled in.
                    m_mainForm.openURLResource("http://"
                        + m_mainForm.playerControl.UserOptions.Website
                        + "/register.php?sfdj=yes&email=" + HttpUtility.UrlEncode(m_mainForm.playerControl.UserOptions.Username)
                        + "&pw=" + HttpUtility.UrlEncode(m_mainForm.playerControl.UserOptions.Password), true);
                }
            }

              
            //
            //Close the dialog
            //
            FormClosed = true;
             Close();
			
					
		}

        /// <summary>
        /// Hides this form, replaces the main form's account dialog with a new one, shows it
        /// modally, and closes this form once it returns.
        /// </summary>
        private void picChangeUser_Click()
        {
           

            //
            // Show logon form again
            //

            // Get center form point
            this.Hide();
            Point pAbout;
            // pAbout is the fallback center point for placing the account dialog.
            frmSerenade.getTotalWorkingArea(out pAbout);

            //Dispose of old one and create a new one
            if (m_mainForm.settingsDlg != null)
            {
                // Any earlier account dialog is closed before the field is given the new one.
                m_mainForm.settingsDlg.Close();
            }
            m_mainForm.settingsDlg = new frmAccount(m_mainForm, m_mainForm.playerControl.UserOptions);
            m_mainForm.settingsDlg.SetProperties(true, false, false, false, false);
            m_mainForm.settingsDlg.ShowInTaskbar = true;

            if (m_mainForm.settingsDlg != null)
            {
                // The player dialog chooses the position from the new dialog's size.
                m_mainForm.settingsDlg.Location = m_mainForm.serenadeDlg.LocationForNewChildForm(m_mainForm.settingsDlg.Size);
            }
            else
            {
                m_mainForm.settingsDlg.Location = new Point(pAbout.X - m_mainForm.settingsDlg.Width / 2, pAbout.Y - m_mainForm.settingsDlg.Height / 2);
            }
            // ShowDialog blocks until the account dialog closes, so this form's Close runs only
            // afterwards.
            m_mainForm.settingsDlg.ShowDialog();
            
            //
            //Close the dialog
            //
            FormClosed = true;
            Close();
        }

        /// <summary>
        /// Adds the tool-window extended style at run time only, so the designer still shows a
        /// normal form.
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                if (!DesignMode)
                {
                    cp.ExStyle = (cp.ExStyle | 0x80); //0x80 = Tool window
                }
                return cp;
            }
        }

        #endregion


        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmOptions));
			this.chkShared = new System.Windows.Forms.CheckBox();
			this.chkLaunch = new System.Windows.Forms.CheckBox();
			this.chkPlayClips = new System.Windows.Forms.CheckBox();
			this.chkPlaylistClips = new System.Windows.Forms.CheckBox();
			this.chkDownloadSongs = new System.Windows.Forms.CheckBox();
			this.txtDownloadFolder = new System.Windows.Forms.TextBox();
			this.folderDlg = new System.Windows.Forms.FolderBrowserDialog();
			this.SuspendLayout();
			// 
			// chkShared
			// 
			this.chkShared.BackColor = System.Drawing.Color.White;
			this.chkShared.CheckAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.chkShared.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.chkShared.Location = new System.Drawing.Point(18, 114);
			this.chkShared.Name = "chkShared";
			this.chkShared.Size = new System.Drawing.Size(11, 11);
			this.chkShared.TabIndex = 0;
			// 
			// chkLaunch
			// 
			this.chkLaunch.BackColor = System.Drawing.Color.White;
			this.chkLaunch.CheckAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.chkLaunch.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.chkLaunch.Location = new System.Drawing.Point(18, 33);
			this.chkLaunch.Name = "chkLaunch";
			this.chkLaunch.Size = new System.Drawing.Size(11, 11);
			this.chkLaunch.TabIndex = 1;
			// 
			// chkPlayClips
			// 
			this.chkPlayClips.BackColor = System.Drawing.Color.White;
			this.chkPlayClips.CheckAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.chkPlayClips.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.chkPlayClips.Location = new System.Drawing.Point(18, 60);
			this.chkPlayClips.Name = "chkPlayClips";
			this.chkPlayClips.Size = new System.Drawing.Size(11, 11);
			this.chkPlayClips.TabIndex = 2;
			// 
			// chkPlaylistClips
			// 
			this.chkPlaylistClips.BackColor = System.Drawing.Color.White;
			this.chkPlaylistClips.CheckAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.chkPlaylistClips.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.chkPlaylistClips.Location = new System.Drawing.Point(18, 87);
			this.chkPlaylistClips.Name = "chkPlaylistClips";
			this.chkPlaylistClips.Size = new System.Drawing.Size(11, 11);
			this.chkPlaylistClips.TabIndex = 3;
			// 
			// chkDownloadSongs
			// 
			this.chkDownloadSongs.BackColor = System.Drawing.Color.White;
			this.chkDownloadSongs.CheckAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.chkDownloadSongs.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.chkDownloadSongs.Location = new System.Drawing.Point(18, 141);
			this.chkDownloadSongs.Name = "chkDownloadSongs";
			this.chkDownloadSongs.Size = new System.Drawing.Size(11, 11);
			this.chkDownloadSongs.TabIndex = 4;
			// 
			// txtDownloadFolder
			// 
			this.txtDownloadFolder.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.txtDownloadFolder.Location = new System.Drawing.Point(36, 174);
			this.txtDownloadFolder.Name = "txtDownloadFolder";
			this.txtDownloadFolder.Size = new System.Drawing.Size(237, 20);
			this.txtDownloadFolder.TabIndex = 5;
			this.txtDownloadFolder.Text = "";
			// 
			// folderDlg
			// 
			this.folderDlg.RootFolder = System.Environment.SpecialFolder.MyComputer;
			// 
			// frmOptions
			// 
			this.AutoScale = false;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.Lime;
			this.ClientSize = new System.Drawing.Size(318, 268);
			this.ControlBox = false;
			this.Controls.Add(this.txtDownloadFolder);
			this.Controls.Add(this.chkDownloadSongs);
			this.Controls.Add(this.chkPlaylistClips);
			this.Controls.Add(this.chkPlayClips);
			this.Controls.Add(this.chkLaunch);
			this.Controls.Add(this.chkShared);
			this.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "frmOptions";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "SelteZo";
			this.TransparencyKey = System.Drawing.Color.Lime;
			this.Resize += new System.EventHandler(this.frmOptions_Resize);
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(Control_MouseDown);
			this.ResumeLayout(false);

		}
        #endregion

        //Remove title bar
        private void Control_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            //moves the window with the title by anywhere on the background
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                // Capture must be released first; the message then makes Windows treat the press
                // as a caption drag and move the form.
                ReleaseCapture(); SendMessage(this.Handle, WM_NCLBUTTONDOWN, HTCAPTION, 0);
            }
        }

        /// <summary>
        /// Scales the buttons and fonts by the DPI ratio, or restores the base size, and then
        /// rebuilds the background bitmap for the current size.
        /// </summary>
        private void frmOptions_Resize(object sender, System.EventArgs e)
        {
            // Sizes are divided by the ratio: at 1.25 the Save button becomes 75/1.25 = 60 by
            // 20/1.25 = 16, and its font 7/1.25 = 5.6 points.
            if (m_widthRatio != 1.0)
            {//if not 96 then
                picClose.Size = new System.Drawing.Size(12, 12);
                picSave.Size = new System.Drawing.Size((int)(75 * 1 / m_widthRatio), (int)(20 * 1 / m_widthRatio));
                picAccountSettings.Size = new System.Drawing.Size((int)(84 * 1 / m_widthRatio), (int)(25 * 1 / m_widthRatio));
                picChangeUser.Size = new System.Drawing.Size((int)(84 * 1 / m_widthRatio), (int)(25 * 1 / m_widthRatio));

                //
                // Close button
                //
                this.picClose.Location = new System.Drawing.Point(296 + (int)(4*m_widthRatio), 8);

               // 
                // Save button
                //
                this.picSave.Location = new System.Drawing.Point(picFolder.Right - this.picSave.Width, 204);
               
                //
                // Account Settings button
                //
                this.picAccountSettings.Location = new System.Drawing.Point(15, 237);
                
                //
                // Switch User button
                //
                this.picChangeUser.Location = new System.Drawing.Point(111, 237);
                
                //
                //Fonts
                //
                this.picSave.Font = new System.Drawing.Font("Arial", 7F / m_widthRatio);
                this.picAccountSettings.Font = new System.Drawing.Font("Arial", 7F / m_widthRatio);
                this.picChangeUser.Font = new System.Drawing.Font("Arial", 7F / m_widthRatio);
            }
            else
            {
                // At ratio 1.0 only the form size is reset to 318 by 268; the buttons keep their
                // constructor layout.
                this.Size = new System.Drawing.Size(318, 268);
            }
            System.Drawing.Drawing2D.GraphicsPath bogus=null;
            // The background is rebuilt from the current size on every resize; the returned path
            // is not used.
            bmBackground = NorvoRa.SerenadeControl.FormBackground.CreateBackground(this.Size, false, true, false, false, false, null, false, false, out bogus);



        }
	}
}
