/*
 * Shows a borderless tutorial window: a tall embedded image scrolls inside a fixed panel, with a
 * skinned background and title painted in OnPaint. The constructor gets the DPI ratios before
 * InitControls runs, because InitControls uses them to widen the layout and scale the link font
 * before building the background for the final size. Lime is both the back colour and the
 * transparency key, so any part the background does not cover is see-through. A left press
 * anywhere on the form's surface drags the window, and the close picture sets FormClosed before
 * closing.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.Resources;

using UtilityLibrary;
using UtilityLibrary.WinControls;
using UtilityLibrary.WinControls.KeyMouseHooking;
using NorvoRa.SerenadeControl;

namespace NorvoRa.Serenade
{
    //================================================================================
    //
    // frmTutorial
    //
    //================================================================================
    /// <summary>
    /// Serenade Tutorial Form.
    /// </summary>
    public class frmTutorial : System.Windows.Forms.Form
	{
        /// <summary>
        /// Win32 message for a left press in a window's non-client area.
        /// </summary>
        const int WM_NCLBUTTONDOWN = 0xA1;

        /// <summary>
        /// Hit-test code for the caption bar; sent with the message above, it makes Windows start a
        /// title-bar drag.
        /// </summary>
        const int HTCAPTION = 0x2;

        [DllImport("user32.dll")]
        public static extern bool ReleaseCapture();

        [DllImport("user32.dll")]
        public static extern int SendMessage
            (
            IntPtr hWnd, // handle to destination window
            int Msg, // message
            int wParam, // first message parameter
            int lParam // second message parameter
            );

		private System.ComponentModel.IContainer components;

        /// <summary>
        /// Set only by the close picture, so callers can tell a close through that button from any
        /// other close.
        /// </summary>
        public bool FormClosed = false;

        private Bitmap bmBackground;
        private TransparentPictureBox picClose;
        private frmMain m_mainForm;
        private System.Windows.Forms.Panel pnlTutorial;
        private System.Windows.Forms.PictureBox picTutorial;
        private System.Windows.Forms.LinkLabel lnkEmail;

        /// <summary>
        /// DPI scale factors filled in by frmMain.getDPI; 1 means no scaling.
        /// </summary>
        public float m_widthRatio;
        public float m_heightRatio;
        private System.Windows.Forms.LinkLabel linkLabel1;

        public frmTutorial(frmMain mainForm, string fileName)
        {
            m_mainForm = mainForm;
            mainForm.getDPI(ref m_widthRatio, ref m_heightRatio);

			InitializeComponent();

            InitControls();
		}

        private void InitControls()
        {
            // picClose
            this.picClose = new TransparentPictureBox();
            this.picClose.Name = "picClose";
            this.picClose.Location = new Point(438, 6);
            this.picClose.Cursor = Cursors.Hand;
            this.picClose.Size = new Size(12, 12);

            this.picClose.OnMouseClick += new transPicBoxEventHandler(this.picClose_Click);
            this.Controls.Add(this.picClose);
            this.picClose.BringToFront();

            // Example: widthRatio 1.25 gives (int)23.75 - 19 = 4, so the panel grows from 442 to
            // 446. The form becomes 446 + 2*9 = 464 wide, and the close button moves 4 pixels
            // right to stay at the edge.
            if (m_widthRatio != 1)
            {
                // Adjust size
                this.pnlTutorial.Width += ((int)(19 * m_widthRatio) - 19);
                this.Width = this.pnlTutorial.Width + this.pnlTutorial.Left * 2;
                this.picClose.Left += ((int)(19 * m_widthRatio) - 19);
                lnkEmail.Font = new Font("Arial", 9 / m_heightRatio, FontStyle.Regular, GraphicsUnit.Pixel, (byte)0);
            }

            GraphicsPath gpPath = null;
            // backgroundimage
            bmBackground = FormBackground.CreateBackground(this.Size, false, false, false, false, false, (VSkinnedSlider)null, false, false, out gpPath);

            string imageName = "NorvoRa.Serenade.Resources.about_close.png";
            System.IO.Stream strm = this.GetType().Assembly.GetManifestResourceStream(imageName);
            this.picClose.Image = new Bitmap(strm);

            imageName = "NorvoRa.Serenade.Resources.SFDJ_Tutorial.png";
            strm = this.GetType().Assembly.GetManifestResourceStream(imageName);
            this.picTutorial.Image = new Bitmap(strm);
        }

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
		/// picTutorial is 5506 pixels tall inside a 355-pixel AutoScroll panel, which gives the
		/// vertical scroll; the email link sits near the bottom of the image at y 5405.
		/// </summary>
		private void InitializeComponent()
		{
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmTutorial));
            this.pnlTutorial = new System.Windows.Forms.Panel();
            this.picTutorial = new System.Windows.Forms.PictureBox();
            this.lnkEmail = new System.Windows.Forms.LinkLabel();
            this.linkLabel1 = new System.Windows.Forms.LinkLabel();
            this.pnlTutorial.SuspendLayout();
            this.picTutorial.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlTutorial
            // 
            this.pnlTutorial.AutoScroll = true;
            this.pnlTutorial.BackColor = System.Drawing.Color.White;
            this.pnlTutorial.Controls.Add(this.picTutorial);
            this.pnlTutorial.Location = new System.Drawing.Point(9, 22);
            this.pnlTutorial.Name = "pnlTutorial";
            this.pnlTutorial.Size = new System.Drawing.Size(442, 355);
            this.pnlTutorial.TabIndex = 0;
            // 
            // picTutorial
            // 
            this.picTutorial.BackColor = System.Drawing.Color.White;
            this.picTutorial.Controls.Add(this.lnkEmail);
            this.picTutorial.Controls.Add(this.linkLabel1);
            this.picTutorial.Location = new System.Drawing.Point(0, 0);
            this.picTutorial.Name = "picTutorial";
            this.picTutorial.Size = new System.Drawing.Size(422, 5506);
            this.picTutorial.TabIndex = 0;
            this.picTutorial.TabStop = false;
            // 
            // lnkEmail
            // 
            this.lnkEmail.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.lnkEmail.Location = new System.Drawing.Point(82, 5405);
            this.lnkEmail.Name = "lnkEmail";
            this.lnkEmail.Size = new System.Drawing.Size(169, 15);
            this.lnkEmail.TabIndex = 2;
            this.lnkEmail.TabStop = true;
            this.lnkEmail.Text = "support@tutorial.example";
            this.lnkEmail.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkEmail_LinkClicked);
            // 
            // linkLabel1
            // 
            this.linkLabel1.ForeColor = System.Drawing.Color.White;
            this.linkLabel1.LinkColor = System.Drawing.Color.White;
            this.linkLabel1.Location = new System.Drawing.Point(5, 5);
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.Size = new System.Drawing.Size(150, 20);
            this.linkLabel1.TabIndex = 1;
            this.linkLabel1.TabStop = true;
            this.linkLabel1.Text = "_";
            this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
            // 
            // frmTutorial
            // 
            this.AutoScale = false;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.BackColor = System.Drawing.Color.Lime;
            this.ClientSize = new System.Drawing.Size(458, 384);
            this.Controls.Add(this.pnlTutorial);
            this.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "frmTutorial";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Tutorial";
            this.TransparencyKey = System.Drawing.Color.Lime;
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Control_MouseDown);
            this.pnlTutorial.ResumeLayout(false);
            this.picTutorial.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Releasing mouse capture and posting a caption-bar press hands the drag to Windows, so
        /// the borderless form moves with the mouse.
        /// </summary>
        private void Control_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                ReleaseCapture();
                SendMessage(Handle, WM_NCLBUTTONDOWN, HTCAPTION, 0);
            }
        }

        private void picClose_Click()
        {
            FormClosed = true;
            this.Close();
        }

        /// <summary>
        /// The background is drawn after base painting so it covers the Lime fill; dividing the
        /// title size by heightRatio keeps its on-screen size steady under scaling.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            e.Graphics.DrawImage(bmBackground, 0, 0, bmBackground.Width, bmBackground.Height);

            StringFormat stringFormat = new StringFormat(StringFormat.GenericDefault);
            stringFormat.Alignment = StringAlignment.Near;

            e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
            e.Graphics.DrawString("SelteZo Tutorial", new Font("Arial", 11 / m_heightRatio, FontStyle.Bold),
                new SolidBrush(Color.FromArgb(50, 50, 50)), new Rectangle(5, 4, 225, 30), stringFormat);
        }

        /// <summary>
        /// Starting a mailto: link opens the system's default mail handler; if that throws for any
        /// reason, a message box asks the user to send the email by hand.
        /// </summary>
        private void lnkEmail_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start("mailto:" + lnkEmail.Text);
            }
            catch
            {
                m_mainForm.ApplicationMessageBoxOK("SelteZo could not locate a default email client on your computers.\r\n\r\n" +
                    "Please send an email to support@tutorial.example using your favorite email package.", true);
            }
        }

        private void linkLabel1_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
        }
	}
}
