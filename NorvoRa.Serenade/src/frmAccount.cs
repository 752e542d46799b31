using System;
using System.Drawing;
using System.Windows.Forms;
using System.Text.RegularExpressions;

using NorvoRa.SerenadeControl;
using UtilityLibrary.WinControls;

namespace NorvoRa.Serenade
{
	/// <summary>
	/// This borderless dialog serves three modes: registering an account, changing the password,
	/// and e-mailing a forgotten password. SetProperties picks the mode and OnPaint draws the
	/// matching labels. Lime parts of the background become see-through through TransparencyKey.
	/// </summary>
	public class frmAccount : System.Windows.Forms.Form
	{
        #region P/Invoke

        private const int WM_NCLBUTTONDOWN = 0xA1;
        private const int HTCAPTION = 0x2;

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern bool ReleaseCapture();

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);

        #endregion

		/// <summary>
		/// The background is drawn under everything in OnPaint and rebuilt on every resize.
		/// </summary>
		private System.Drawing.Bitmap bmBackground;

        private NorvoRa.SerenadeControl.TransparentPictureBox picClose;
        private NorvoRa.SerenadeControl.TransparentPictureBox picCreate;

        private frmMain m_mainForm;

        private Options m_options;

        public System.Windows.Forms.TextBox txtEmail;

        private System.Windows.Forms.TextBox txtPassword1;

        private System.Windows.Forms.TextBox txtPassword2;

		private System.Windows.Forms.TextBox txtPassword3;

        private System.Windows.Forms.TextBox txtZipcode;

        private System.Windows.Forms.ComboBox cboGender;
        
        private System.Windows.Forms.ComboBox cboCountry;

        private System.Windows.Forms.ComboBox cboYear;

        /// <summary>
        /// These are the display scaling ratios reported by the main form. A value of 1 means no
        /// scaling.
        /// </summary>
        public float m_widthRatio;

        public float m_heightRatio;

        public int m_picCloseLeft;

        private System.Windows.Forms.LinkLabel lnkWhyCountry;

        private System.Windows.Forms.LinkLabel lnkWhyBirthDate;

        private System.Windows.Forms.CheckBox chkAgree;

        private System.Windows.Forms.LinkLabel lnkPolicy;

        private System.Windows.Forms.LinkLabel linkLabel1;

        private System.Windows.Forms.LinkLabel lnkWhyRegister;

        private System.Windows.Forms.LinkLabel lnkWhyZip;

        private System.Windows.Forms.ComboBox cboMonth;

        private System.Windows.Forms.ComboBox cboDay;

        public int m_picCreateLeft;

		#region Window Constructors
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		private bool m_logonOnly = false;

        private bool m_changePW = false;

        private bool m_forgotPW = false;

        private bool m_forceRegister = false;

        private bool m_askedToRegister = false;

        public bool doNotShowError = false;

        public bool doLogon = false;

        public bool doAgain = false;

        /// <summary>
        /// Set by the caller: whether this logon is for a guest account.
        /// </summary>
        public bool m_guestAccount = false;

        /// <summary>
        /// In logon mode, switches the dialog to e-mailing a forgotten password.
        /// </summary>
        public System.Windows.Forms.LinkLabel lnkForgotPW;

        /// <summary>
        /// The size of the mode that SetProperties chose: it holds the fields that mode shows.
        /// </summary>
        private System.Drawing.Size m_modeSize = new System.Drawing.Size(316, 150);

		public frmAccount(frmMain mainForm, Options options)
		{
            // Scale the child components
            mainForm.getDPI(ref m_widthRatio, ref m_heightRatio);

			// Required for Windows Form Designer support
			InitializeComponent();

            // Save the reference to the main form
            m_mainForm = mainForm;

            // Save the reference to the options
            m_options = options;
            
            // Initialize the close button image
            this.picClose = new NorvoRa.SerenadeControl.TransparentPictureBox();
            this.picClose.Name = "picClose";
            this.picClose.Location = new System.Drawing.Point(294, 8);
            this.picClose.Cursor = System.Windows.Forms.Cursors.Hand;
            this.picClose.Size = new System.Drawing.Size(12, 12);
            this.picClose.OnMouseClick += new transPicBoxEventHandler(this.picClose_Click);
            this.Controls.Add(this.picClose);
            this.picClose.BringToFront();
            // This stores the close button's distance from the form's right edge rather than its
            // left position.
            this.m_picCloseLeft = this.Width - this.picClose.Left;
            string imagePath = "NorvoRa.Serenade.Resources.about_close.png";
            System.IO.Stream stream = this.GetType().Assembly.GetManifestResourceStream(imagePath);
            System.Drawing.Bitmap bmClose = new Bitmap(stream);
            this.picClose.Image = bmClose;
            
            this.picCreate = new NorvoRa.SerenadeControl.TransparentPictureBox();
            this.picCreate.Name = "picCreate";
            this.picCreate.Location = new System.Drawing.Point(239, 116);
            this.picCreate.Cursor = System.Windows.Forms.Cursors.Hand;
            this.picCreate.Size = new System.Drawing.Size(65, 20);
            this.picCreate.Font = new System.Drawing.Font("Arial", 9);
            this.picCreate.Text = "Create";
            this.picCreate.CenterText = true;
            this.picCreate.OnMouseClick += new transPicBoxEventHandler(this.picCreate_Click);
            this.Controls.Add(this.picCreate);
            this.picCreate.BringToFront();
            // As with the close button, this is the Create button's distance from the right edge.
            this.m_picCreateLeft = this.Width - this.picCreate.Left;
            // Show the 'idle' image as a default control state
            imagePath = "NorvoRa.Serenade.Resources.info_btn_idle.png";
            stream = this.GetType().Assembly.GetManifestResourceStream(imagePath);
            this.picCreate.BitmapIdle = new Bitmap(stream);
            // Load the 'active' bitmap too
            imagePath = "NorvoRa.Serenade.Resources.info_btn_active.png";
            stream = this.GetType().Assembly.GetManifestResourceStream(imagePath);
            this.picCreate.BitmapActive = new Bitmap(stream);
            
            this.Text = "SelteZo";

            initializeCountries();

            initializeYears();

            // The third password box is used only to confirm the new password when changing it.
            this.txtPassword3.Visible = false;
            this.cboGender.SelectedIndex = 0;

            // The agreement line sits level with the Create button. The policy link is one pixel
            // lower, so it lines up with the checkbox text.
            this.chkAgree.Top = this.picCreate.Top;
            this.lnkPolicy.Top = this.chkAgree.Top + 1;

            // the background, before the first paint
            frmAccount_Resize(this, EventArgs.Empty);
        }

        /// <summary>
        /// The modes are checked in the order forgot password, change password, then registration,
        /// so the first true flag wins. logonOnly is only stored. When none of the flags apply,
        /// controls keep whatever visibility the previous call left them with.
        /// </summary>
        public void SetProperties(bool logonOnly, bool forgotPassword, bool changePassword, bool forceRegister, bool askedToRegister)
        {
            this.m_logonOnly = logonOnly;
            this.m_forgotPW = forgotPassword;
            this.m_changePW = changePassword;
            this.m_forceRegister = forceRegister;
            this.m_askedToRegister = askedToRegister;
            this.linkLabel1.Visible = false;
            this.lnkWhyRegister.Visible = false;

            // Clear all text boxes
            txtPassword1.Text = String.Empty;
            txtPassword2.Text = String.Empty;
            txtPassword3.Text = String.Empty;

            if (m_options.Username.Length > 0 &&
                m_options.Username.IndexOf("@") > 0)
                txtEmail.Text = m_options.Username;

            // Forgot-password mode needs only the address. Every other input and explanation link
            // is hidden, and the button is enabled straight away.
            if (m_forgotPW)
            {
                picCreate.Text = "Email me";
                this.Text = "SelteZo Email me my Password";
                this.txtPassword1.Visible = false;
                this.txtPassword3.Visible = false;
                this.txtPassword2.Visible = false;
                this.cboCountry.Visible = false;
                this.txtZipcode.Visible = false;
                this.cboYear.Visible = false;
                this.cboMonth.Visible = false;
                this.cboDay.Visible = false;
                this.cboGender.Visible = false;
                this.lnkWhyBirthDate.Visible = false;
                this.lnkWhyCountry.Visible = false;
                this.lnkWhyZip.Visible = false;
                this.chkAgree.Visible = false;
                this.lnkPolicy.Visible = false;
                this.picCreate.Enabled = true;
                m_modeSize = new System.Drawing.Size(316, 150);
            }
            // Change-password mode and logon need the address and the passwords only.
            else if (m_changePW || (m_logonOnly && !m_forceRegister && !m_askedToRegister))
            {
                picCreate.Text = m_changePW ? "Change" : "Logon";
                this.Text = m_changePW ? "Change your SelteZo password" : "SelteZo Logon";
                this.txtPassword1.Visible = true;
                this.txtPassword3.Visible = m_changePW;
                this.txtPassword2.Visible = m_changePW;
                this.cboCountry.Visible = false;
                this.txtZipcode.Visible = false;
                this.cboYear.Visible = false;
                this.cboMonth.Visible = false;
                this.cboDay.Visible = false;
                this.cboGender.Visible = false;
                this.lnkWhyBirthDate.Visible = false;
                this.lnkWhyCountry.Visible = false;
                this.lnkWhyZip.Visible = false;
                this.chkAgree.Visible = false;
                this.lnkPolicy.Visible = false;
                this.picCreate.Enabled = true;
                m_modeSize = new System.Drawing.Size(316, 196);
            }
            else if (this.m_forceRegister || this.m_askedToRegister)
            {
                this.picCreate.ForeColor = Color.FromArgb(150, 150, 150);
                picCreate.Text = "Continue";
                // The button stays disabled until setLogonButton finds every required field
                // filled. Only the registration modes call setLogonButton, through the change
                // handlers below.
                this.picCreate.Enabled = false;
                // This clears the address prefilled just above, so the registration modes always
                // start with an empty username.
                this.txtEmail.Text = String.Empty;
                this.linkLabel1.Visible = true;
                this.lnkWhyRegister.Visible = true;
                this.lnkWhyBirthDate.Visible = true;
                this.lnkWhyCountry.Visible = true;
                this.lnkWhyZip.Visible = true;

                // Show all registration fields
                this.txtEmail.Visible = true;
                this.txtPassword1.Visible = true;
                this.txtPassword2.Visible = true;
                this.cboCountry.Visible = true;
                this.txtZipcode.Visible = true;
                this.cboYear.Visible = true;
                this.cboMonth.Visible = true;
                this.cboDay.Visible = true;
                this.cboGender.Visible = true;
                this.txtPassword3.Visible = false;
                this.chkAgree.Visible = true;
                this.lnkPolicy.Visible = true;
                m_modeSize = new System.Drawing.Size(410, 276);
            }
            this.lnkForgotPW.Visible = this.m_logonOnly && !m_forgotPW && !m_changePW;
            this.Size = m_modeSize;

            this.txtEmail.Focus();
		}

        private void initializeCountries()
        {
            this.cboCountry.Items.AddRange(
                new object[] {
                            "United States of America",
                            "Afghanistan",
                            "Albania",
                            "Algeria",
                            "Angola",
                            "Argentina",
                            "Armenia",
                            "Aruba",
                            "Australia",
                            "Austria",
                            "Azerbaijan",
                            "Bahrain",
                            "Bangladesh",
                            "Belarus",
                            "Belgium",
                            "Belize",
                            "Benin",
                            "Bermuda",
                            "Bhutan",
                            "Bolivia",
                            "Bosnia Herzegovina",
                            "Botswana",
                            "Brazil",
                            "Brunei",
                            "Bulgaria",
                            "Burkina Faso",
                            "Burundi",
                            "Cambodia",
                            "Cameroon",
                            "Canada",
                            "Cayman Islands",
                            "Central African Republic",
                            "Chad",
                            "Chile",
                            "China",
                            "Colombia",
                            "Congo",
                            "Costa Rica",
                            "Cote d'Ivoire",
                            "Croatia",
                            "Cuba",
                            "Cyprus",
                            "Czech Republic",
                            "Denmark",
                            "Dominica",
                            "Dominican Republic",
                            "East Timor",
                            "Ecuador",
                            "Egypt",
                            "El Salvador",
                            "Equatorial Guinea",
                            "Estonia",
                            "Ethiopia",
                            "Falkland Islands",
                            "Fiji",
                            "Finland",
                            "France",
                            "French Polynesia",
                            "Gabon",
                            "Gambia",
                            "Georgia",
                            "Germany",
                            "Ghana",
                            "Greece",
                            "Greenland",
                            "Grenada",
                            "Guam",
                            "Guatemala",
                            "Guernsey",
                            "Guinea",
                            "Guyana",
                            "Haiti",
                            "Honduras",
                            "Hungary",
                            "Iceland",
                            "India",
                            "Indonesia",
                            "Iran",
                            "Iraq",
                            "Ireland",
                            "Israel",
                            "Italy",
                            "Jamaica",
                            "Japan",
                            "Jordan",
                            "Kazakhstan",
                            "Kenya",
                            "Kosovo",
                            "Kuwait",
                            "Kyrgyzstan",
                            "Laos",
                            "Latvia",
                            "Lebanon",
                            "Lesotho",
                            "Liberia",
                            "Libya",
                            "Liechtenstein",
                            "Lithuania",
                            "Luxembourg",
                            "Macau",
                            "Macedonia",
                            "Madagascar",
                            "Malawi",
                            "Malaysia",
                            "Maldives",
                            "Mali",
                            "Malta",
                            "Mexico",
                            "Micronesia",
                            "Moldova",
                            "Monaco",
                            "Mongolia",
                            "Montenegro",
                            "Morocco",
                            "Mozambique",
                            "Namibia",
                            "Nauru",
                            "Nepal",
                            "Netherlands",
                            "New Zealand",
                            "Nicaragua",
                            "Niger",
                            "Nigeria",
                            "North Korea",
                            "Norway",
                            "Oman",
                            "Pakistan",
                            "Palau",
                            "Panama",
                            "Papua New Guinea",
                            "Paraguay",
                            "Peru",
                            "Philippines",
                            "Poland",
                            "Portugal",
                            "Puerto Rico",
                            "Qatar",
                            "Romania",
                            "Russia",
                            "Rwanda",
                            "Samoa",
                            "Saudi Arabia",
                            "Senegal",
                            "Serbia",
                            "Sierra Leone",
                            "Singapore",
                            "Slovakia",
                            "Slovenia",
                            "Somalia",
                            "Somaliland",
                            "South Africa",
                            "South Korea",
                            "Spain",
                            "Sri Lanka",
                            "Sudan",
                            "Suriname",
                            "Swaziland",
                            "Sweden",
                            "Switzerland",
                            "Syria",
                            "Tajikistan",
                            "Tanzania",
                            "Thailand",
                            "Togo",
                            "Tonga",
                            "Trinidad Tobago",
                            "Tunisia",
                            "Turkey",
                            "Turkmenistan",
                            "Uganda",
                            "Ukraine",
                            "United Arab Emirates",
                            "United Kingdom",
                            "United States of America",
                            "Uruguay",
                            "Uzbekistan",
                            "Vanuatu",
                            "Venezuela",
                            "Vietnam",
                            "Virgin Islands",
                            "Yemen",
                            "Zambia",
                            "Zimbabwe"});

            // "United States of America" is both the first entry and part of the alphabetical
            // list. Every check compares the selected text, so both entries behave the same and
            // index 0 makes the US the default.
            this.cboCountry.SelectedIndex = 0;
        }

        private void initializeYears()
        {
            // Years run from last year back to 100 years before the current one. In 2024, for
            // example, that is 2023 down to 1924, or 100 entries. Index 0 is the most recent year,
            // so US users fail the age check until they choose an earlier year.
            int maxYear = DateTime.Now.Year - 1;

            for (int year = maxYear; year >= DateTime.Now.Year - 100; year--)
            {
                this.cboYear.Items.Add( year.ToString() );
            }

            this.cboYear.SelectedIndex = 0;
        }

		/// <summary>
		/// Overridden to clean up any resources being used
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
            {
                components.Dispose();
            }

			base.Dispose(disposing);
		}
		#endregion

		#region Window Control Stuff

		protected override void OnPaint( System.Windows.Forms.PaintEventArgs e )
		{
			// The child controls are separate windows, so painting the background and labels here
			// does not cover them.
			base.OnPaint( e );

            // bmBackground is assigned only in the Resize handler, so it must have run by now.
            e.Graphics.DrawImage(this.bmBackground, 0, 0, this.bmBackground.Width,
                this.bmBackground.Height);

            // Setup the StringFormat used to render text
            StringFormat strFormat = new StringFormat(StringFormat.GenericTypographic);
            strFormat.Alignment = StringAlignment.Near;
            e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

            // One line of 8-point Arial sets the spacing. Each label is drawn one line height
            // above its box, and the intro text gets two or three lines of room.
            SizeF strSize = e.Graphics.MeasureString("Test String", new Font("Arial", 8));

            if (this.m_changePW)
            {
                // Draw the title
                e.Graphics.DrawString("Change your SelteZo Password",
                    new Font("Arial", 9, FontStyle.Bold),
                    new SolidBrush(Color.FromArgb(50, 50, 50)),
                    new Rectangle(15, 7, this.Width - 15, 30), strFormat);

                e.Graphics.DrawString("To change your SelteZo password, please enter the old and new passwords for your account.",
                    new Font("Arial", 8), new SolidBrush(Color.FromArgb(30, 30, 30)),
                    new Rectangle(15, 30, this.Width - 25, (int)strSize.Height * 2), strFormat);

                // Draw the email label
                e.Graphics.DrawString("Username (your email)", new Font("Arial", 8), new SolidBrush(Color.FromArgb(30, 30, 30)),
                    new Rectangle(this.txtEmail.Left, this.txtEmail.Top - (int)strSize.Height, 225, 30), strFormat);

                // password label
                e.Graphics.DrawString("Old Password", new Font("Arial", 8), new SolidBrush(Color.FromArgb(30, 30, 30)),
                    new Rectangle(this.txtEmail.Left, this.txtPassword1.Top - (int)strSize.Height, 225, 30), strFormat);

                // new password label
                e.Graphics.DrawString("New Password", new Font("Arial", 8), new SolidBrush(Color.FromArgb(30, 30, 30)),
                    new Rectangle(this.txtEmail.Left, this.txtPassword2.Top - (int)strSize.Height, 225, 30), strFormat);

                // confirm password label
                e.Graphics.DrawString("Confirm Password", new Font("Arial", 8), new SolidBrush(Color.FromArgb(30, 30, 30)),
                    new Rectangle(this.txtEmail.Left, this.txtPassword3.Top - (int)strSize.Height, 225, 30), strFormat);
            }
            else if (m_logonOnly && !m_forceRegister && !m_askedToRegister && !m_forgotPW)
            {
                e.Graphics.DrawString("Logon to your SelteZo account",
                    new Font("Arial", 9, FontStyle.Bold),
                    new SolidBrush(Color.FromArgb(50, 50, 50)),
                    new Rectangle(15, 7, this.Width - 15, 30), strFormat);

                e.Graphics.DrawString("Username (your email)", new Font("Arial", 8), new SolidBrush(Color.FromArgb(30, 30, 30)),
                    new Rectangle(this.txtEmail.Left, this.txtEmail.Top - (int)strSize.Height, 225, 30), strFormat);

                e.Graphics.DrawString("Password", new Font("Arial", 8), new SolidBrush(Color.FromArgb(30, 30, 30)),
                    new Rectangle(this.txtEmail.Left, this.txtPassword1.Top - (int)strSize.Height, 225, 30), strFormat);
            }
            else if (m_forgotPW)
            {
                // Draw the title
                e.Graphics.DrawString("Email Me My SelteZo Password",
                    new Font("Arial", 9, FontStyle.Bold),
                    new SolidBrush(Color.FromArgb(50, 50, 50)),
                    new Rectangle(15, 7, this.Width - 15, 30), strFormat);

                e.Graphics.DrawString("Enter the email address of your account.",
                    new Font("Arial", 8), new SolidBrush(Color.FromArgb(30, 30, 30)),
                    new Rectangle(15, 30, this.Width - 25, 30), strFormat);

                e.Graphics.DrawString("An email will be sent to you with your password.",
                    new Font("Arial", 8), new SolidBrush(Color.FromArgb(30, 30, 30)),
                    new Rectangle(15, 45, this.Width - 25, 30), strFormat);

                // Draw the email label
                e.Graphics.DrawString("Email Address", new Font("Arial", 8), new SolidBrush(Color.FromArgb(30, 30, 30)),
                    new Rectangle(this.txtEmail.Left, this.txtEmail.Top - (int)strSize.Height, 225, 30), strFormat);
            }
            else
            {
                // Draw the title
                e.Graphics.DrawString("Register for your FREE SelteZo account",
                    new Font("Arial", 9, FontStyle.Bold),
                    new SolidBrush(Color.FromArgb(50, 50, 50)),
                    new Rectangle(15, 7, this.Width - 15, 30), strFormat);

                if (this.m_forceRegister)
                {
                    e.Graphics.DrawString("We hope you are enjoying SelteZo. To continue using it, please register with us. Registration is free, and the information you provide will be kept secure and private, and will never be shared with third parties.",
                        new Font("Arial", 8), new SolidBrush(Color.FromArgb(30, 30, 30)),
                        new Rectangle(15, 28, this.Width - 25, (int)strSize.Height * 3), strFormat);

                }
                else
                {
                    e.Graphics.DrawString("Please fill out the information below to register for a SelteZo account. Registration is completely free, and the information you provide will be kept secure and private, and will never be shared with third parties.",
                        new Font("Arial", 8), new SolidBrush(Color.FromArgb(30, 30, 30)),
                        new Rectangle(15, 31, this.Width - 25, (int)strSize.Height * 3), strFormat);
                }

                // Draw the email label
                e.Graphics.DrawString("Username (your email)", new Font("Arial", 8), new SolidBrush(Color.FromArgb(30, 30, 30)),
                    new Rectangle(this.txtEmail.Left, this.txtEmail.Top - (int)strSize.Height, 225, 30), strFormat);

                // password label
                e.Graphics.DrawString("Password", new Font("Arial", 8), new SolidBrush(Color.FromArgb(30, 30, 30)),
                    new Rectangle(this.txtEmail.Left, this.txtPassword1.Top - (int)strSize.Height, 225, 30), strFormat);

                // confirm password label
                e.Graphics.DrawString("Confirm Password", new Font("Arial", 8), new SolidBrush(Color.FromArgb(30, 30, 30)),
                    new Rectangle(this.txtEmail.Left, this.txtPassword2.Top - (int)strSize.Height, 225, 30), strFormat);

                // country label
                e.Graphics.DrawString("Country", new Font("Arial", 8), new SolidBrush(Color.FromArgb(30, 30, 30)),
                    new Rectangle(this.txtZipcode.Left, this.txtEmail.Top - (int)strSize.Height, 225, 30), strFormat);

                // Fade the zip code label if it's not enabled
                if (!this.txtZipcode.Enabled)
                {
                    // The zip label is greyed when the box is disabled, which happens for any
                    // country other than the US.
                    e.Graphics.DrawString("US Zip Code", new Font("Arial", 8), new SolidBrush(Color.FromArgb(190, 190, 190)),
                        new Rectangle(this.txtZipcode.Left, this.txtPassword1.Top - (int)strSize.Height, 225, 30), strFormat);
                }
                else
                {
                    e.Graphics.DrawString("US Zip Code", new Font("Arial", 8), new SolidBrush(Color.FromArgb(30, 30, 30)),
                    new Rectangle(this.txtZipcode.Left, this.txtPassword1.Top - (int)strSize.Height, 225, 30), strFormat);
                }

                e.Graphics.DrawString("Birth Date", new Font("Arial", 8), new SolidBrush(Color.FromArgb(30, 30, 30)),
                    new Rectangle(this.txtZipcode.Left, this.txtPassword2.Top - (int)strSize.Height, 225, 30), strFormat);

                e.Graphics.DrawString("Gender (Optional)", new Font("Arial", 8), new SolidBrush(Color.FromArgb(30, 30, 30)),
                    new Rectangle(this.txtZipcode.Left, this.txtPassword3.Top - (int)strSize.Height, 225, 30), strFormat);
            }
        }
		#endregion

		#region Utility Functions
		private void picClose_Click()
		{
            // These flags are public so the code that opened the dialog can read how it was
            // dismissed.
            this.doNotShowError = true;

            this.doAgain = true;

            // Closing a modal dialog ends ShowDialog. A modeless instance is only hidden, so
            // SetProperties can reuse it.
            if (this.Modal)
            {
                this.Close();
            }
            else
            {
                this.Hide();
            }
		}

		/// <summary>
		/// This handles the main button for whichever mode is active. Each check shows its own
		/// message and moves focus, and any failure returns with the dialog still open.
		/// </summary>
		private void picCreate_Click()
		{
            if (m_logonOnly && !m_forgotPW && !m_changePW && !m_forceRegister && !m_askedToRegister)
            {
                // A failed logon leaves the dialog open; the client has shown why.
                if (!this.handleAccount())
                {
                    return;
                }
                this.doAgain = false;
                this.m_mainForm.playerControl.SaveOptions(new System.Drawing.Point(-1, -1), -1, -1, -1);
            }
            else if (m_forgotPW)
            {
                // Validate the email
                if (this.validEmail())
                {
                    // A non-zero result leaves the dialog open so the address can be corrected.
                    // The message shown on failure is left to the remote call.
                    if (this.m_mainForm.playerControl.SirenEmailPassword(this.txtEmail.Text) == 0)
                    {
                        this.m_mainForm.ApplicationMessageBoxOK("Your password has been emailed to you.");
                        // back to the logon, where the mailed password is typed
                        this.SetProperties(true, false, false, false, false);
                        this.Invalidate();
                        return;
                    }
                    else
                    {
                        // Do nothing since remote function cleaned up
                        return;
                    }
                }
                else
                {
                    // Do nothing
                    return;
                }
            }
            else if (this.m_changePW)
            {
                // Validate the email
                if (this.validEmail())
                {
                    // Validate the old password
                    if (this.txtPassword1.Text.Length < 4)
                    {
                        this.m_mainForm.ApplicationMessageBoxOK("Your old password must contain at least 4 characters.");
                        this.txtPassword1.Focus();
                    }
                    else if (this.txtPassword1.Text != this.m_mainForm.playerControl.UserOptions.PasswordDeCode)
                    {
                        this.m_mainForm.ApplicationMessageBoxOK("Your old password is incorrect.");
                        this.txtPassword1.Focus();
                    }
                    else if (this.validPassword(2, 3))
                    {
                        // Only a zero result counts as success. On success the stored username and
                        // password move to the new values and are saved at once.
                        if (this.m_mainForm.playerControl.SirenChangePassword(this.txtEmail.Text,
                            this.txtPassword1.Text, this.txtPassword2.Text) == 0)
                        {
                            this.m_mainForm.playerControl.UserOptions.Username = this.txtEmail.Text;
                            this.m_mainForm.playerControl.UserOptions.PasswordDeCode =
                                this.txtPassword2.Text;

                            // Save the options
                            this.m_mainForm.playerControl.SaveOptions(new System.Drawing.Point(-1, -1), -1, -1, -1);

                            this.m_mainForm.ApplicationMessageBoxOK("Your password has been successfully changed.");
                        }
                        else
                        {
                            this.m_mainForm.ApplicationMessageBoxOK("Your password was not successfully changed.");
                            return;
                        }
                    }
                    else
                    {
                        return;
                    }
                }
                else
                {
                    return;
                }
            }
            else
            {
                // Make sure all fields are populated and correct before continuing
                // Validate the email address
                if (this.validEmail())
                {
                    if (this.validPassword(1, 2))
                    {
                        if (this.validZipcode())
                        {
                            if (this.validBirthdate())
                            {
                                // A new account is created only when the user was asked to
                                // register and no username is stored yet. Every other registration
                                // case, including a forced registration with an existing username,
                                // updates the account through changeAccount instead.
                                if (this.m_askedToRegister &&
                                    this.m_options.Username.Length == 0)
                                {
                                    if (!this.createAccount())
                                    {
                                        return;
                                    }
                                }
                                else if (!this.changeAccount())
                                {
                                    return;
                                }

                                // The local settings are written only after the server call has
                                // succeeded. A failed create or change returns above and leaves
                                // the stored username, password and details untouched.
                                this.m_mainForm.playerControl.UserOptions.Username = this.txtEmail.Text;
                                this.m_mainForm.playerControl.UserOptions.PasswordDeCode =
                                    this.txtPassword1.Text;
                                this.m_mainForm.playerControl.UserOptions.ZipCode =
                                    this.txtZipcode.Text;
                                this.m_mainForm.playerControl.UserOptions.Country =
                                    this.cboCountry.SelectedItem.ToString();
                                // This Parse has no try block. It relies on validBirthdate having
                                // already parsed the same three selections, so it must stay after
                                // that check.
                                this.m_mainForm.playerControl.UserOptions.BirthDate =
                                    System.DateTime.Parse(this.cboMonth.SelectedItem.ToString() + " " +
                                    this.cboDay.SelectedItem.ToString() + " " +
                                    this.cboYear.SelectedItem.ToString(), System.Globalization.CultureInfo.InvariantCulture);
                                // Index 0 is "Not specified". Choosing it leaves the stored Gender
                                // as it was instead of clearing it.
                                if (this.cboGender.SelectedItem != null &&
                                    this.cboGender.SelectedIndex > 0)
                                {
                                    this.m_mainForm.playerControl.UserOptions.Gender =
                                        this.cboGender.SelectedItem.ToString();
                                }

                                // Save the options
                                this.m_mainForm.playerControl.SaveOptions(new System.Drawing.Point(-1, -1), -1, -1, -1);
                            }
                            else
                            {
                                return;
                            }
                        }
                        else
                        {
                            return;
                        }
                    }
                    else
                    {
                        return;
                    }
                }
                else
                {
                    return;
                }
            }

            // This is reached only after the selected mode's action has succeeded. Every failure
            // returns earlier and leaves the dialog open with the input intact.
            if (this.Modal)
            {
                this.Close();
            }
            else
            {
                this.Hide();
            }
		}

        private bool handleAccount()
        {
            bool returnValue = false;

            // Validate the email
            if (this.validEmail())
            {
                // Validate the password
                if (this.validPassword(1, 0))
                {
                    // If we're currently logged in, log off
                    if (this.m_mainForm.playerControl.UserOptions.Username.Length > 0)
                    {
                        // Log off of the current account
                        if (this.m_mainForm.playerControl.UserOptions.Username != this.txtEmail.Text ||
                            this.m_mainForm.playerControl.UserOptions.PasswordDeCode != this.txtPassword1.Text)
                        {
                            if (this.m_mainForm.playerControl.IsLoggedIn)
                            {
                                this.m_mainForm.playerControl.SirenLogout();
                            }
                        }
                        // If we're logging back in with the same credentials - there's no
                        // need to continue further
                        else if (this.m_mainForm.playerControl.UserOptions.Username.Length > 0)
                        {
                            return true;
                        }
                    }

                    // Set the options so that the next login will
                    // log us in with the correct credentials
                    this.m_mainForm.playerControl.UserOptions.Username = this.txtEmail.Text;
                    this.m_mainForm.playerControl.UserOptions.PasswordDeCode = this.txtPassword1.Text;

                    // Login with the new credentials
                    int LoginResult = this.m_mainForm.playerControl.SirenLogin(m_mainForm.m_version.ToString());
                    
                    if (LoginResult == 0)
                        returnValue = true;
                    else
                        this.m_mainForm.playerControl.SirenLogout();
                }
            }

            return returnValue;
        }

        /// <summary>
        /// This creates the account, then logs in with it. It returns true only when both steps
        /// succeed.
        /// </summary>
        private bool createAccount()
        {
            bool returnValue = false;

            // Create the user account, then log in with it
            char[] genderFlag;
            // The server receives only the first letter of the selection, 'M' or 'F'. It receives
            // a single space when "Not specified" or nothing is selected.
            if (this.cboGender.SelectedItem != null && this.cboGender.SelectedIndex > 0)
                genderFlag = this.cboGender.SelectedItem.ToString().ToCharArray(0, 1);
            else
                genderFlag = " ".ToCharArray(0, 1);
            if (this.m_mainForm.playerControl.SirenCreateUser(this.txtEmail.Text,
                this.txtPassword1.Text, this.cboCountry.SelectedItem.ToString(),
                this.txtZipcode.Text,
                System.DateTime.Parse(this.cboMonth.SelectedItem.ToString() + " " +
                this.cboDay.SelectedItem.ToString() + " " + 
                this.cboYear.SelectedItem.ToString(), System.Globalization.CultureInfo.InvariantCulture),
                genderFlag[0]) == 0)
            {
                this.m_mainForm.playerControl.UserOptions.Username = this.txtEmail.Text;
                this.m_mainForm.playerControl.UserOptions.PasswordDeCode = this.txtPassword1.Text;
                // The new credentials must be stored before SirenLogin runs, because the login
                // takes no credentials of its own. If the login fails, the session is closed, but
                // the stored credentials keep the new values.
                int LoginResult = this.m_mainForm.playerControl.SirenLogin(m_mainForm.m_version.ToString());

                if (LoginResult == 0)
                    returnValue = true;
                else
                    this.m_mainForm.playerControl.SirenLogout();
            }

            return returnValue;
        }

        /// <summary>
        /// This logs in if necessary, then sends the entered details as the account's new data. It
        /// returns true only when the update succeeds.
        /// </summary>
        private bool changeAccount()
        {
            bool returnValue = false;

            char[] genderFlag;
            if (this.cboGender.SelectedItem != null && this.cboGender.SelectedIndex > 0)
                genderFlag = this.cboGender.SelectedItem.ToString().ToCharArray(0, 1);
            else
                genderFlag = " ".ToCharArray(0, 1);

            // The details can only be updated from a logged-in session, so log in first if needed.
            // A failed login returns false without a message, and the dialog stays open.
            if (!this.m_mainForm.playerControl.IsLoggedIn)
            {
                // Login to the account
                if (this.m_mainForm.playerControl.SirenLogin(m_mainForm.m_version.ToString()) != 0)
                {
                    // Do nothing since remote function cleaned up
                    return false;
                }
            }

            // Update the users details
            if (this.m_mainForm.playerControl.SirenChangeUserDetails(this.txtEmail.Text,
                this.txtPassword1.Text, this.cboCountry.SelectedItem.ToString(),
                this.txtZipcode.Text,
                System.DateTime.Parse(this.cboMonth.SelectedItem.ToString() + " " +
                this.cboDay.SelectedItem.ToString() + " " +
                this.cboYear.SelectedItem.ToString(), System.Globalization.CultureInfo.InvariantCulture),
                genderFlag[0]) == 0)
            {
                this.m_mainForm.playerControl.UserOptions.Username = this.txtEmail.Text;
                this.m_mainForm.playerControl.UserOptions.PasswordDeCode = this.txtPassword1.Text;
                returnValue = true;
            }
            else
                this.m_mainForm.playerControl.SirenLogout();

            return returnValue;
        }

        /// <summary>
        /// This enables the button only when every required registration field holds a value.
        /// </summary>
        private void setLogonButton()
        {
            // If any of the text boxes are empty, then disable the enter
            // button, otherwise enable the enter button
            if (this.txtEmail.Text.Length == 0 ||
                this.txtPassword1.Text.Length == 0 ||
                this.txtPassword2.Text.Length == 0 ||
                this.chkAgree.Checked == false ||
                (this.cboCountry.SelectedItem.ToString().Equals("United States of America") &&
                this.txtZipcode.Text.Length < 5))
            {
                this.picCreate.ForeColor = Color.FromArgb(150, 150, 150);
                this.picCreate.Enabled = false;
            }
            else
            {
                this.picCreate.ForeColor = Color.FromArgb(50, 50, 50);
                this.picCreate.Enabled = true;
            }
        }

        /// <summary>
        /// A failed check shows a message and moves focus back to the address box.
        /// </summary>
        private bool validEmail()
        {
            if (!this.isEmail(this.txtEmail.Text))
            {
                this.m_mainForm.ApplicationMessageBoxOK("The entered email address is not valid.");
                this.txtEmail.Focus();
                return false;
            }

            return true;
        }

        public bool isEmail(string inputEmail)
        {
            string strRegex = @"^([a-zA-Z0-9_\-\.]+)@((\[[0-9]{1,3}" +
                  @"\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([a-zA-Z0-9\-]+\." +
                  @")+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$";
            Regex re = new Regex(strRegex);

            if (re.IsMatch(inputEmail))
                return (true);
            else
                return (false);
        }

        //Find any control chars in the XML string on the grounds
        //that an XMLDoc won't parse with them present.
        protected bool IsValidXML(string strXml)
        {
            //Define the regex pattern to be used to match control chars
            string pattern = "[\x00-\x1F]";

            //Construct a new instance of the Regular Expression Parser.
            Regex re = new Regex(pattern);

            //See if any of the control chars are in the current data stream.
            if (re.IsMatch(strXml))
                return (false);

            return (true);
        }

        /// <summary>
        /// firstPassword picks the box to check: 1 means txtPassword1, 2 means txtPassword2. Any
        /// value above zero in secondPassword also requires that box to match the next one (1 with
        /// 2, 2 with 3); its exact value is never used. Passwords need at least 4 characters. The
        /// designer caps them at 20.
        /// </summary>
        private bool validPassword(int firstPassword, int secondPassword)
        {
            if (firstPassword == 1 &&
                this.txtPassword1.Text.Length < 4)
            {
                this.m_mainForm.ApplicationMessageBoxOK("Your password must contain at least 4 characters.");
                this.txtPassword1.Focus();
                return false;
            }
            else if (firstPassword == 2 &&
                this.txtPassword2.Text.Length < 4)
            {
                this.m_mainForm.ApplicationMessageBoxOK("Your password must contain at least 4 characters.");
                this.txtPassword2.Focus();
                return false;
            }

            if (firstPassword == 1 &&
                !this.IsValidXML(this.txtPassword1.Text))
            {
                this.m_mainForm.ApplicationMessageBoxOK("Your password contains an invalid " +
                    "control character.");
                this.txtPassword1.Focus();
                return false;
            }
            else if (firstPassword == 2 &&
                !this.IsValidXML(this.txtPassword2.Text))
            {
                this.m_mainForm.ApplicationMessageBoxOK("Your password contains an invalid " +
                    "control character.");
                this.txtPassword2.Focus();
                return false;
            }

            // The match check runs last. A short password, or one with control characters, is
            // therefore reported before a mismatch is.
            if (secondPassword > 0)
            {
                if (firstPassword == 1 &&
                    !this.txtPassword1.Text.Equals(this.txtPassword2.Text))
                {
                    this.m_mainForm.ApplicationMessageBoxOK("Both passwords do not match.");
                    this.txtPassword1.Focus();
                    return false;
                }
                else if (firstPassword == 2 &&
                    !this.txtPassword2.Text.Equals(this.txtPassword3.Text))
                {
                    this.m_mainForm.ApplicationMessageBoxOK("Both passwords do not match.");
                    this.txtPassword2.Focus();
                    return false;
                }

            }

            return true;
        }

        private bool validZipcode()
        {
            // Only the length is checked, and only for the US. For example, "12345" and
            // "12345-6789" both pass, while "1234" fails. Other countries skip the check, and
            // whatever text the zip box holds is still sent with the account.
            if (this.cboCountry.SelectedItem.ToString().Equals("United States of America") &&
                this.txtZipcode.Text.Length < 5)
            {
                this.m_mainForm.ApplicationMessageBoxOK("Zipcode must be 5 numbers.");
                this.txtZipcode.Focus();
                return false;
            }

            return true;
        }

        /// <summary>
        /// The birth date is valid only if it parses and, for the US, the user is at least 13.
        /// </summary>
        private bool validBirthdate()
        {
            DateTime birthday = DateTime.MinValue;

            try
            {
                // Parse reads the month name, day and year against the invariant culture. A
                // combination that is not a real date, such as "February 30 2001", throws and is
                // reported below rather than reaching the account calls.
                birthday = DateTime.Parse(this.cboMonth.SelectedItem.ToString() + " " +
                    this.cboDay.SelectedItem.ToString() + " " + 
                    this.cboYear.SelectedItem.ToString(), System.Globalization.CultureInfo.InvariantCulture);
            }
            catch
            {
                this.m_mainForm.ApplicationMessageBoxOK("Not a valid birthdate");
                this.cboDay.Focus();
                return false;
            }

            // Check if this user is under age 13
            if (this.cboCountry.SelectedItem.ToString().Equals("United States of America") &&
                birthday.AddYears(13) > System.DateTime.Now)
            {
                this.m_mainForm.ApplicationMessageBoxOK("Under the terms of the Children's Online Privacy Act, " +
                        "SelteZo users must be at least 13 years of age.\r\n\r\n" +
                        "Please visit www.coppa.org for more information.\r\n\r\n" +
                        "Your birth year will not be shared with any third parties.");
                this.cboYear.Focus();
                return false;
            }

            return true;
        }
		#endregion

		#region Component Functions

		/// <summary>
		/// This adjusts the window style when the handle is created.
		/// </summary>
		protected override System.Windows.Forms.CreateParams CreateParams
		{
			get
			{
				// Outside design mode the style adds the tool-window flag.
				CreateParams createParams = base.CreateParams;

                if (!DesignMode)
                {
                    // Set the WS_EX_TOOLWINDOW style to hide from the AltTab menu
                    createParams.ExStyle |= 0x80;
                }

				return createParams;
			}
		}
		#endregion

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
        private void InitializeComponent()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmAccount));
            this.txtEmail = new System.Windows.Forms.TextBox();
            this.txtPassword1 = new System.Windows.Forms.TextBox();
            this.txtPassword2 = new System.Windows.Forms.TextBox();
            this.txtPassword3 = new System.Windows.Forms.TextBox();
            this.txtZipcode = new System.Windows.Forms.TextBox();
            this.cboGender = new System.Windows.Forms.ComboBox();
            this.cboCountry = new System.Windows.Forms.ComboBox();
            this.cboYear = new System.Windows.Forms.ComboBox();
            this.lnkWhyCountry = new System.Windows.Forms.LinkLabel();
            this.lnkWhyBirthDate = new System.Windows.Forms.LinkLabel();
            this.chkAgree = new System.Windows.Forms.CheckBox();
            this.lnkPolicy = new System.Windows.Forms.LinkLabel();
            this.linkLabel1 = new System.Windows.Forms.LinkLabel();
            this.lnkWhyRegister = new System.Windows.Forms.LinkLabel();
            this.lnkWhyZip = new System.Windows.Forms.LinkLabel();
            this.cboMonth = new System.Windows.Forms.ComboBox();
            this.cboDay = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // txtEmail
            // 
            this.txtEmail.AutoSize = false;
            this.txtEmail.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtEmail.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtEmail.Location = new System.Drawing.Point(28, 80);
            this.txtEmail.MaxLength = 100;
            this.txtEmail.Name = "txtEmail";
            this.txtEmail.Size = new System.Drawing.Size(192, 18);
            this.txtEmail.TabIndex = 0;
            this.txtEmail.Text = "";
            this.txtEmail.TextChanged += new System.EventHandler(this.txtEmail_TextChanged);
            // 
            // txtPassword1
            // 
            this.txtPassword1.AutoSize = false;
            this.txtPassword1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtPassword1.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtPassword1.Location = new System.Drawing.Point(28, 148);
            this.txtPassword1.MaxLength = 20;
            this.txtPassword1.Name = "txtPassword1";
            this.txtPassword1.PasswordChar = '*';
            this.txtPassword1.Size = new System.Drawing.Size(192, 18);
            this.txtPassword1.TabIndex = 1;
            this.txtPassword1.Text = "";
            this.txtPassword1.TextChanged += new System.EventHandler(this.txtPassword1_TextChanged);
            // 
            // txtPassword2
            // 
            this.txtPassword2.AutoSize = false;
            this.txtPassword2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtPassword2.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtPassword2.Location = new System.Drawing.Point(28, 192);
            this.txtPassword2.MaxLength = 20;
            this.txtPassword2.Name = "txtPassword2";
            this.txtPassword2.PasswordChar = '*';
            this.txtPassword2.Size = new System.Drawing.Size(192, 18);
            this.txtPassword2.TabIndex = 2;
            this.txtPassword2.Text = "";
            this.txtPassword2.TextChanged += new System.EventHandler(this.txtPassword2_TextChanged);
            // 
            // txtPassword3
            // 
            this.txtPassword3.AutoSize = false;
            this.txtPassword3.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtPassword3.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtPassword3.Location = new System.Drawing.Point(28, 240);
            this.txtPassword3.MaxLength = 20;
            this.txtPassword3.Name = "txtPassword3";
            this.txtPassword3.PasswordChar = '*';
            this.txtPassword3.Size = new System.Drawing.Size(192, 18);
            this.txtPassword3.TabIndex = 3;
            this.txtPassword3.Text = "";
            // 
            // txtZipcode
            // 
            this.txtZipcode.AutoSize = false;
            this.txtZipcode.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtZipcode.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtZipcode.Location = new System.Drawing.Point(232, 148);
            this.txtZipcode.MaxLength = 10;
            this.txtZipcode.Name = "txtZipcode";
            this.txtZipcode.Size = new System.Drawing.Size(92, 18);
            this.txtZipcode.TabIndex = 5;
            this.txtZipcode.Text = "";
            this.txtZipcode.TextChanged += new System.EventHandler(this.txtZipcode_TextChanged);
            // 
            // cboGender
            // 
            this.cboGender.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboGender.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cboGender.Items.AddRange(new object[] {
                                                           "Not specified",
                                                           "Male",
                                                           "Female"});
            this.cboGender.Location = new System.Drawing.Point(232, 240);
            this.cboGender.Name = "cboGender";
            this.cboGender.Size = new System.Drawing.Size(92, 22);
            this.cboGender.TabIndex = 7;
            // 
            // cboCountry
            // 
            this.cboCountry.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboCountry.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cboCountry.Location = new System.Drawing.Point(232, 104);
            this.cboCountry.Name = "cboCountry";
            this.cboCountry.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.cboCountry.Size = new System.Drawing.Size(152, 22);
            this.cboCountry.TabIndex = 4;
            this.cboCountry.SelectedIndexChanged += new System.EventHandler(this.cboCountry_SelectedIndexChanged);
            // 
            // cboYear
            // 
            this.cboYear.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboYear.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cboYear.Location = new System.Drawing.Point(232, 192);
            this.cboYear.Name = "cboYear";
            this.cboYear.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.cboYear.Size = new System.Drawing.Size(48, 22);
            this.cboYear.TabIndex = 10;
            // 
            // lnkWhyCountry
            // 
            this.lnkWhyCountry.AutoSize = true;
            this.lnkWhyCountry.BackColor = System.Drawing.Color.Transparent;
            this.lnkWhyCountry.Font = new System.Drawing.Font("Arial", 7.5F);
            this.lnkWhyCountry.Location = new System.Drawing.Point(352, 88);
            this.lnkWhyCountry.Name = "lnkWhyCountry";
            this.lnkWhyCountry.Size = new System.Drawing.Size(30, 15);
            this.lnkWhyCountry.TabIndex = 11;
            this.lnkWhyCountry.TabStop = true;
            this.lnkWhyCountry.Text = "Why?";
            this.lnkWhyCountry.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkWhyCountry_LinkClicked);
            // 
            // lnkWhyBirthDate
            // 
            this.lnkWhyBirthDate.AutoSize = true;
            this.lnkWhyBirthDate.BackColor = System.Drawing.Color.Transparent;
            this.lnkWhyBirthDate.Font = new System.Drawing.Font("Arial", 7.5F);
            this.lnkWhyBirthDate.Location = new System.Drawing.Point(294, 177);
            this.lnkWhyBirthDate.Name = "lnkWhyBirthDate";
            this.lnkWhyBirthDate.Size = new System.Drawing.Size(30, 15);
            this.lnkWhyBirthDate.TabIndex = 12;
            this.lnkWhyBirthDate.TabStop = true;
            this.lnkWhyBirthDate.Text = "Why?";
            this.lnkWhyBirthDate.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkWhyBirthDate_LinkClicked);
            // 
            // chkAgree
            // 
            this.chkAgree.BackColor = System.Drawing.Color.Transparent;
            this.chkAgree.Checked = true;
            this.chkAgree.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkAgree.Font = new System.Drawing.Font("Arial", 7.5F);
            this.chkAgree.Location = new System.Drawing.Point(8, 268);
            this.chkAgree.Name = "chkAgree";
            this.chkAgree.Size = new System.Drawing.Size(328, 16);
            this.chkAgree.TabIndex = 13;
            this.chkAgree.Text = "I have read, understood and agree to the";
            this.chkAgree.CheckedChanged += new System.EventHandler(this.chkAgree_CheckedChanged);
            // 
            // lnkPolicy
            // 
            this.lnkPolicy.AutoSize = true;
            this.lnkPolicy.BackColor = System.Drawing.Color.Transparent;
            this.lnkPolicy.Font = new System.Drawing.Font("Arial", 7.5F);
            this.lnkPolicy.Location = new System.Drawing.Point(216, 269);
            this.lnkPolicy.Name = "lnkPolicy";
            this.lnkPolicy.Size = new System.Drawing.Size(68, 15);
            this.lnkPolicy.TabIndex = 14;
            this.lnkPolicy.TabStop = true;
            this.lnkPolicy.Text = "Privacy Policy";
            this.lnkPolicy.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lnkPolicy.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkPolicy_LinkClicked);
            // 
            // linkLabel1
            // 
            this.linkLabel1.AutoSize = true;
            this.linkLabel1.BackColor = System.Drawing.Color.Transparent;
            this.linkLabel1.Font = new System.Drawing.Font("Arial", 7.5F);
            this.linkLabel1.Location = new System.Drawing.Point(292, 64);
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.Size = new System.Drawing.Size(97, 15);
            this.linkLabel1.TabIndex = 15;
            this.linkLabel1.TabStop = true;
            this.linkLabel1.Text = "Already Registered?";
            this.linkLabel1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
            //
            // lnkForgotPW
            //
            this.lnkForgotPW = new System.Windows.Forms.LinkLabel();
            this.lnkForgotPW.AutoSize = true;
            this.lnkForgotPW.BackColor = System.Drawing.Color.Transparent;
            this.lnkForgotPW.Font = new System.Drawing.Font("Arial", 7.5F);
            this.lnkForgotPW.Location = new System.Drawing.Point(28, 172);
            this.lnkForgotPW.Name = "lnkForgotPW";
            this.lnkForgotPW.Text = "Forgot your password?";
            this.lnkForgotPW.Visible = false;
            this.lnkForgotPW.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkForgotPW_LinkClicked);
            this.Controls.Add(this.lnkForgotPW);
            // 
            // lnkWhyRegister
            // 
            this.lnkWhyRegister.AutoSize = true;
            this.lnkWhyRegister.BackColor = System.Drawing.Color.Transparent;
            this.lnkWhyRegister.Font = new System.Drawing.Font("Arial", 7.5F);
            this.lnkWhyRegister.Location = new System.Drawing.Point(294, 8);
            this.lnkWhyRegister.Name = "lnkWhyRegister";
            this.lnkWhyRegister.Size = new System.Drawing.Size(30, 15);
            this.lnkWhyRegister.TabIndex = 16;
            this.lnkWhyRegister.TabStop = true;
            this.lnkWhyRegister.Text = "Why?";
            this.lnkWhyRegister.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkWhyRegister_LinkClicked);
            // 
            // lnkWhyZip
            // 
            this.lnkWhyZip.AutoSize = true;
            this.lnkWhyZip.BackColor = System.Drawing.Color.Transparent;
            this.lnkWhyZip.Font = new System.Drawing.Font("Arial", 7.5F);
            this.lnkWhyZip.Location = new System.Drawing.Point(294, 132);
            this.lnkWhyZip.Name = "lnkWhyZip";
            this.lnkWhyZip.Size = new System.Drawing.Size(30, 15);
            this.lnkWhyZip.TabIndex = 17;
            this.lnkWhyZip.TabStop = true;
            this.lnkWhyZip.Text = "Why?";
            this.lnkWhyZip.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkWhyCountry_LinkClicked);
            // 
            // cboMonth
            // 
            this.cboMonth.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboMonth.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cboMonth.Items.AddRange(new object[] {
                                                          "January",
                                                          "February",
                                                          "March",
                                                          "April",
                                                          "May",
                                                          "June",
                                                          "July",
                                                          "August",
                                                          "September",
                                                          "October",
                                                          "November",
                                                          "December"});
            this.cboMonth.Location = new System.Drawing.Point(282, 192);
            this.cboMonth.Name = "cboMonth";
            this.cboMonth.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.cboMonth.Size = new System.Drawing.Size(76, 22);
            this.cboMonth.TabIndex = 18;
            // 
            // cboDay
            // 
            this.cboDay.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboDay.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cboDay.Items.AddRange(new object[] {
                                                        "1",
                                                        "2",
                                                        "3",
                                                        "4",
                                                        "5",
                                                        "6",
                                                        "7",
                                                        "8",
                                                        "9",
                                                        "10",
                                                        "11",
                                                        "12",
                                                        "13",
                                                        "14",
                                                        "15",
                                                        "16",
                                                        "17",
                                                        "18",
                                                        "19",
                                                        "20",
                                                        "21",
                                                        "22",
                                                        "23",
                                                        "24",
                                                        "25",
                                                        "26",
                                                        "27",
                                                        "28",
                                                        "29",
                                                        "30",
                                                        "31"});
            this.cboDay.Location = new System.Drawing.Point(360, 192);
            this.cboDay.Name = "cboDay";
            this.cboDay.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.cboDay.Size = new System.Drawing.Size(38, 22);
            this.cboDay.TabIndex = 19;
            // 
            // frmAccount
            // 
            this.AutoScale = false;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.BackColor = System.Drawing.Color.Lime;
            this.ClientSize = new System.Drawing.Size(316, 150);
            this.ControlBox = false;
            this.Controls.Add(this.cboDay);
            this.Controls.Add(this.cboMonth);
            this.Controls.Add(this.lnkWhyZip);
            this.Controls.Add(this.lnkWhyRegister);
            this.Controls.Add(this.linkLabel1);
            this.Controls.Add(this.lnkPolicy);
            this.Controls.Add(this.lnkWhyBirthDate);
            this.Controls.Add(this.lnkWhyCountry);
            this.Controls.Add(this.txtZipcode);
            this.Controls.Add(this.txtPassword3);
            this.Controls.Add(this.txtPassword2);
            this.Controls.Add(this.txtPassword1);
            this.Controls.Add(this.txtEmail);
            this.Controls.Add(this.chkAgree);
            this.Controls.Add(this.cboYear);
            this.Controls.Add(this.cboCountry);
            this.Controls.Add(this.cboGender);
            this.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "frmAccount";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.TransparencyKey = System.Drawing.Color.Lime;
            this.Resize += new System.EventHandler(this.frmAccount_Resize);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(Control_MouseDown);
            this.ResumeLayout(false);

        }

        private void Control_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                ReleaseCapture();
                // Releasing the mouse capture and then posting a left-button-down on the caption
                // makes Windows start a normal window drag. This is how the borderless form can be
                // moved by pressing anywhere on its background. Without ReleaseCapture the form
                // keeps the capture taken on mouse down, and the drag does not start.
                SendMessage(this.Handle, WM_NCLBUTTONDOWN, HTCAPTION, 0);
            }
        }

        private void frmAccount_Resize(object sender, EventArgs e)
        {
            // Scale the components if needed
            if (m_widthRatio != 1)
            {
                this.picClose.Size = new System.Drawing.Size(12, 12);
                this.picCreate.Size = new System.Drawing.Size((int)(65 / m_widthRatio), 
                    (int)(20 / m_widthRatio));
                this.picClose.Location = new System.Drawing.Point(279, 8);
                this.picCreate.Location = new System.Drawing.Point(224, 116);
                // The "Email me" text uses a smaller font than the other labels. This test relies
                // on SetProperties having set the text before the resize.
                if (picCreate.Text == "Email me")
                {
                    this.picCreate.Font = new System.Drawing.Font("Arial", 8.0F / m_widthRatio);
                }
                else
                {
                    this.picCreate.Font = new System.Drawing.Font("Arial", 9.0F / m_widthRatio);
                }
            }
            else
                this.Size = m_modeSize;

            System.Drawing.Drawing2D.GraphicsPath rgn;
            // The background bitmap is rebuilt for every new size. OnPaint draws it unchecked, so
            // a resize has to happen before the first paint.
            this.bmBackground = NorvoRa.SerenadeControl.FormBackground.CreateBackground(this.Size,
                false, false, false, false, true, null, false,false, out rgn);
        }

        private void lnkWhyCountry_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            this.m_mainForm.ApplicationMessageBoxOK("SelteZo needs to know your country and zip code " +
                "(if applicable) to deliver to you recommendations for local events, such as upcoming concerts." +
                "\r\n\r\nThis information will not be shared with third parties for any reason.");
        }

        private void lnkWhyBirthDate_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            this.m_mainForm.ApplicationMessageBoxOK("Under the terms of the Children's Online Privacy Act, " +
                "SelteZo users must be at least 13 years of age.\r\n\r\n" +
                "Please visit www.coppa.org for more information.\r\n\r\n" +
                "Your birth year will not be shared with any third parties.");
        }

        private void txtEmail_TextChanged(object sender, EventArgs e)
        {
            // The button state is only managed in the registration modes. In the other modes
            // SetProperties enables the button once, and the agreement and zip fields are hidden.
            if (!this.m_forceRegister && !this.m_askedToRegister) return;

            this.setLogonButton();
        }

        private void txtPassword1_TextChanged(object sender, EventArgs e)
        {
            if (!this.m_forceRegister && !this.m_askedToRegister) return;

            this.setLogonButton();
        }

        private void txtPassword2_TextChanged(object sender, EventArgs e)
        {
            if (!this.m_forceRegister && !this.m_askedToRegister) return;

            this.setLogonButton();
        }

        private void cboCountry_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The zip box is enabled only for the US. Its text is kept when it is disabled.
            // OnPaint greys the label to match.
            if (this.cboCountry.SelectedItem.ToString().Equals("United States of America"))
            {
                this.txtZipcode.Enabled = true;
            }
            else
            {
                this.txtZipcode.Enabled = false;
            }

            if (!this.m_forceRegister && !this.m_askedToRegister) return;

            this.setLogonButton();
        }

        private void txtZipcode_TextChanged(object sender, EventArgs e)
        {
            if (!this.m_forceRegister && !this.m_askedToRegister) return;

            this.setLogonButton();
        }

        private void chkAgree_CheckedChanged(object sender, EventArgs e)
        {
            if (!this.m_forceRegister && !this.m_askedToRegister) return;

            this.setLogonButton();
        }

        private void lnkPolicy_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            this.m_mainForm.openURLResource("http://" + m_mainForm.playerControl.UserOptions.Website + 
                "/about/privacypolicy.htm", false);
        }

        private void linkLabel1_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            // Choosing "Already Registered?" sets doLogon and clears doAgain. Dismissing with the
            // close button sets doAgain instead.
            this.doNotShowError = true;
            doLogon = true;
            this.doAgain = false;

            if (this.Modal)
            {
                this.Close();
            }
            else
            {
                this.Hide();
            }
        }

        private void lnkForgotPW_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            this.SetProperties(false, true, false, false, false);
            this.Invalidate();
        }

        private void lnkWhyRegister_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            MessageBox.Show(this, "To continue using SelteZo, you must register for a free " +
                "account.  There are three great reasons for doing this:" +
                "\r\n\r\n1) SelteZo will be able to recommend local area concerts and events " +
                "that you might enjoy, based on the music you listen to.\r\n2) SelteZo will be " +
                "able to learn from you, resulting in better recommendations over time.\r\n" +
                "3) You will have access to a number of new features that are currently in " +
                "development, as soon as they become available.\r\n\r\nRegistration is completely free, " +
                "and you can rest assured that any information you provide will be kept secure and " +
                "private.", "SelteZo", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
	}
}
