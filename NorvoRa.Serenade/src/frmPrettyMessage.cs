/*
 * Shows a borderless two-button question dialog drawn over a background bitmap, with a lime
 * transparency key so the pixels outside the generated shape show through. The text comes from the
 * public title, message and question fields, and OnPaint draws it over the background that the
 * resize handler regenerates. Pressing the first button, or Enter, sets the player's DownloadSongs
 * option to true and saves it; the second button sets it to false and saves. The close image, the
 * first button and the second button all set FormClosed before closing. A left-button press
 * anywhere on the form drags the window.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.Windows.Forms;
using NorvoRa.SerenadeControl;
using NorvoRa.SerenadeLibrary;

namespace NorvoRa.Serenade
{
    public class frmPrettyMessage : System.Windows.Forms.Form
    {
        // ////////////////////////////////////////////////
        // win32 api declarations to enable dragging
        // ////////////////////////////////////////////////
        [System.Runtime.InteropServices.DllImport("user32.dll", PreserveSig = true)]
        public static extern bool ReleaseCapture();

        /// <summary>
        /// Sending WM_NCLBUTTONDOWN with HTCAPTION makes Windows treat the press as a press on a
        /// title bar, so the borderless window can be moved.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll", PreserveSig = true)]
        public static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);

        private const int WM_NCLBUTTONDOWN = 0xA1;
        private const int HTCAPTION = 0x2;
        // ////////////////////////////////////////////////



        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;
        private System.Drawing.Bitmap bmBackground = null;

        private TransparentPictureBox picClose = null;
        private TransparentPictureBox picYes = null;
        private TransparentPictureBox picNo = null;

        private frmMain m_mainForm = null;
        /// <summary>
        /// Filled by the main form's getDPI before anything else runs; the resize handler divides
        /// button sizes and fonts by the width ratio, and OnPaint scales the question's top edge by
        /// it.
        /// </summary>
        public float m_widthRatio;
        public float m_heightRatio;

        /// <summary>
        /// Each holds the form width minus the control's left edge, measured right after the
        /// control is placed; for example, 300 - 279 gives 21 for the close image.
        /// </summary>
        public int m_picCloseLeft;
        public int m_picYesLeft;
        public int m_picNoLeft;

        /// <summary>
        /// Set by the close image, Yes and No paths, so a caller can tell that one of them ended
        /// the dialog.
        /// </summary>
        public bool FormClosed = false;

        /// <summary>
        /// Drawn only in OnPaint, so they should be set before the form is shown or be followed by
        /// a repaint.
        /// </summary>
        public String formTitle = String.Empty;
        public String formMsg = String.Empty;
        public String formQuestion = String.Empty;

        public frmPrettyMessage(frmMain mainForm, String button1Text, String button2Text)
        {
            // The ratios must be in place before the explicit resize call at the end of the
            // constructor, which scales the buttons.
            mainForm.getDPI(ref m_widthRatio, ref m_heightRatio);

            InitializeComponent();
            m_mainForm = mainForm;

            picClose = new TransparentPictureBox();
            picClose.Name = "picClose";
            picClose.Cursor = Cursors.Hand;
            picClose.Size = new Size(12, 12);
            picClose.Location = new Point(279, 8);
            picClose.OnMouseClick += new transPicBoxEventHandler(picClose_Click);
            this.Controls.Add(picClose);
            picClose.BringToFront();
            m_picCloseLeft = this.Width - picClose.Left;

            picYes = new TransparentPictureBox();
            picYes.Name = "picYes";
            picYes.Location = new Point(27, 195);
            picYes.Cursor = Cursors.Hand;
            picYes.Size = new Size(75, 20);
            picYes.Font = new Font("Arial", 8);
            picYes.Text = button1Text;
            picYes.OnMouseClick += new transPicBoxEventHandler(picYes_Click);
            this.Controls.Add(picYes);
            picYes.BringToFront();
            m_picYesLeft = this.Width - picYes.Left;

            picNo = new TransparentPictureBox();
            picNo.Name = "picNo";
            picNo.Location = new Point(200, 195);
            picNo.Cursor = Cursors.Hand;
            picNo.Size = new Size(75, 20);
            picNo.Font = new Font("Arial", 8);
            picNo.Text = button2Text;
            picNo.OnMouseClick += new transPicBoxEventHandler(picNo_Click);
            this.Controls.Add(picNo);
            picNo.BringToFront();
            m_picNoLeft = this.Width - picNo.Left;

            // Each button gets its own Bitmap from a fresh stream, so the two buttons never share
            // one image object; the streams are left open because a GDI+ Bitmap needs its source
            // stream for as long as it lives.
            String closeImageString = "NorvoRa.Serenade.Resources.about_close.png";
            Stream closeImageStream = this.GetType().Assembly.GetManifestResourceStream(closeImageString);
            picClose.Image = new Bitmap(closeImageStream);

            String btnImageIdleString = "NorvoRa.Serenade.Resources.options_btn_idle.png";
            Stream btnImageIdleStream = this.GetType().Assembly.GetManifestResourceStream(btnImageIdleString);
            picYes.BitmapIdle = new Bitmap(btnImageIdleStream);
            picNo.BitmapIdle = new Bitmap(this.GetType().Assembly.GetManifestResourceStream(btnImageIdleString));

            String btnImageActiveString = "NorvoRa.Serenade.Resources.options_btn_active.png";
            Stream btnImageActiveStream = this.GetType().Assembly.GetManifestResourceStream(btnImageActiveString);
            picYes.BitmapActive = new Bitmap(btnImageActiveStream);
            picNo.BitmapActive = new Bitmap(this.GetType().Assembly.GetManifestResourceStream(btnImageActiveString));

            // the background, before the first paint
            frmPrettyMessage_Resize(this, EventArgs.Empty);
        }
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // bmBackground is created by the constructor's explicit resize call, so it exists
            // before the first paint.
            e.Graphics.DrawImage(bmBackground, 0, 0, bmBackground.Width, bmBackground.Height);

            StringFormat format = new StringFormat(StringFormat.GenericTypographic);
            format.Alignment = StringAlignment.Near;
            e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
            e.Graphics.DrawString(this.formTitle, new Font("Arial", 9, FontStyle.Bold), new SolidBrush(Color.FromArgb(50, 50, 50)), new Rectangle(20, 14, this.Width - 35, 30), format);

            e.Graphics.DrawString(this.formMsg, new Font("Arial", 8, FontStyle.Regular), new SolidBrush(Color.FromArgb(50, 50, 50)), new Rectangle(20, 44, this.Width - 35, 200), format);
            // The question's top edge scales with the DPI ratio; for example, a ratio of 1.25 puts
            // it at 160 * 1.25 = 200 instead of 160.
            e.Graphics.DrawString(this.formQuestion, new Font("Arial", 8, FontStyle.Bold), new SolidBrush(Color.FromArgb(50, 50, 50)), new Rectangle(20, (int)(160 * m_widthRatio), this.Width - 35, 100), format);
        }

        private void picClose_Click()
        {
            FormClosed = true;
            this.Close();
        }
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                if (!base.DesignMode)
                {
                    // 0x80 is WS_EX_TOOLWINDOW, which keeps the dialog off the taskbar and out of
                    // Alt+Tab; it is skipped at design time.
                    cp.ExStyle |= 0x80;
                }
                return cp;
            }
        }
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmPrettyMessage));
            this.AutoScale = false;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.BackColor = System.Drawing.Color.Lime;
            this.ClientSize = new System.Drawing.Size(300, 230);
            this.ControlBox = false;
            this.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((System.Byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.Name = "frmPrettyMessage";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "SelteZo";
            this.TransparencyKey = System.Drawing.Color.Lime;
            this.Resize += new System.EventHandler(this.frmPrettyMessage_Resize);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Control_MouseDown);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.frmPrettyMessage_KeyUp);

        }

        private void Control_MouseDown(System.Object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Capture is released first so the window manager can take over the mouse for the move
            // that the caption message starts.
            if (e.Button == MouseButtons.Left)
            {
                ReleaseCapture();
                SendMessage(this.Handle, WM_NCLBUTTONDOWN, HTCAPTION, 0);
            }		
        }
        private System.Drawing.Drawing2D.GraphicsPath graphicsPath;
        private void frmPrettyMessage_Resize(object sender, System.EventArgs e)
        {
            // With a ratio other than 1, buttons and fonts shrink by the ratio; at 1.25 each
            // button becomes 75/1.25 = 60 by 20/1.25 = 16, the font 8/1.25 = 6.4, and the close
            // image moves to 279 + 5 = 284.
            if (m_widthRatio != 1)
            {
                this.picClose.Size = new Size(12, 12);
                this.picYes.Size = new Size((int)(75 / m_widthRatio), (int)(20 / m_widthRatio));
                this.picNo.Size = new Size((int)(75 / m_widthRatio), (int)(20 / m_widthRatio));

                this.picClose.Location = new Point(279 + (int)(4 * m_widthRatio), 8);
                this.picYes.Location = new Point(27, 195);
                this.picNo.Location = new Point(200, 195);

                this.picYes.Font = new Font("Arial", 8 / m_widthRatio);
                this.picNo.Font = new Font("Arial", 8 / m_widthRatio);
            }
            else
            {
                // At a ratio of 1, the form is held at its designed 300 by 230 and the buttons are
                // placed back at their fixed spots.
                this.Size = new Size(300, 230);
                this.picYes.Location = new Point(27, 195);
                this.picNo.Location = new Point(200, 195);
            }

            // The background and its outline path are rebuilt from the current size on each
            // resize, so the drawn shape always matches the window.
            bmBackground = FormBackground.CreateBackground(this.Size, false, false, false, false, false, null, true, false, out graphicsPath);
        }
        private void picYes_Click()
        {
            // Hiding first takes the dialog off screen before the option is saved; the form is
            // then marked closed and closed.
            this.Hide();
            m_mainForm.playerControl.UserOptions.DownloadSongs = true;
            m_mainForm.playerControl.UserOptions.SaveOptions(new Point(-1, -1), -1, -1, -1);
            FormClosed = true;
            this.Close();
        }

        private void picNo_Click()
        {
            this.Hide();
            // Mirrors the Yes path but stores false for DownloadSongs.
            m_mainForm.playerControl.UserOptions.DownloadSongs = false;
            m_mainForm.playerControl.UserOptions.SaveOptions(new Point(-1, -1), -1, -1, -1);
            FormClosed = true;
            this.Close();
        }
        private void frmPrettyMessage_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
        {
                // KeyPreview is set in InitializeComponent, so the form sees Enter even when a
                // child control has focus, and Enter acts as the first button.
                if(e.KeyCode == Keys.Enter)
                {
                    picYes_Click();
                }
        }
    }
}
