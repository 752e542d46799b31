/*
 * Shows a borderless crash-report dialog that asks the user whether to send an error report. The
 * constructor reads scaling ratios from the main form, adds three transparent picture-box buttons
 * with embedded images, and then runs the resize handler. That handler lays out the buttons and
 * builds the background bitmap, which OnPaint draws under fixed text. Lime is both the back colour
 * and the transparency key, so lime areas show through. Code outside the form reads the public
 * FormClosed and SendReport flags to learn the choice: Send sets both, while the close and Don't
 * Send buttons set only FormClosed.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.ComponentModel;
using System.Windows.Forms;
using System.Resources;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using NorvoRa.SerenadeControl;
using NorvoRa.Serenade;
using UtilityLibrary;
using UtilityLibrary.WinControls;


namespace NorvoRa.Serenade
{
    public class frmSendException : System.Windows.Forms.Form
    {
        [DllImport("user32.dll")]
        public static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);
        [DllImport("user32.dll")]
        public static extern bool ReleaseCapture();
        /// <summary>
        /// Sending WM_NCLBUTTONDOWN with HTCAPTION after releasing mouse capture makes Windows
        /// treat the press as a click on a title bar, so it drags the borderless window.
        /// </summary>
        private const int WM_NCLBUTTONDOWN = 0xA1;
        private const int HTCAPTION = 0x2;

        private System.ComponentModel.Container components = null;
        /// <summary>
        /// Set by every way of leaving the dialog, so an outside caller can tell the user has
        /// answered.
        /// </summary>
        public bool FormClosed = false;
        public bool SendReport = false;
        /// <summary>
        /// Rebuilt on each resize and drawn by OnPaint, so it must exist before the first paint.
        /// </summary>
        private Bitmap bmBackground;
        private TransparentPictureBox picClose;
        private TransparentPictureBox picDoNotSend;
        private TransparentPictureBox picSend;
        private frmMain m_mainForm;
        /// <summary>
        /// Distance from the form's right edge to each button's left edge, recorded once in the
        /// constructor; with the nominal 352 pixel width and picClose at 328, this is 24.
        /// </summary>
        public int m_picCloseLeft;
        public int m_picDoNotSendLeft;
        public int m_picSendLeft;

        private System.Windows.Forms.LinkLabel lnkClickHere;
        private System.Drawing.Drawing2D.GraphicsPath graphicsPath;
        /// <summary>
        /// Filled by getDPI; 1.0 selects the nominal layout in the resize handler, and any other
        /// value selects the scaled one.
        /// </summary>
        public float m_widthRatio = 1.0f;
        public float m_heightRatio = 1.0f;
        private string m_messageText;

        public frmSendException(frmMain mainForm, string messageText)
        {
            // The ratios must be known before the resize handler runs at the end of the
            // constructor.
            mainForm.getDPI(ref m_widthRatio, ref m_heightRatio);

            // InitializeComponent subscribes to Resize only after setting ClientSize, so the
            // handler cannot run here while the picture boxes are still null.
            InitializeComponent();
            m_mainForm = mainForm;

            m_messageText = messageText;
            this.picClose = new TransparentPictureBox();
            this.picClose.Name = "picClose";
            this.picClose.Cursor = Cursors.Hand;  
            this.picClose.Size = new System.Drawing.Size(12, 12);
            this.picClose.Location = new System.Drawing.Point(328, 12);
            
            this.picClose.OnMouseClick += new transPicBoxEventHandler(this.picClose_Click);
            this.picClose.TabIndex = 3;
            this.Controls.Add(this.picClose);
            this.picClose.BringToFront();
            this.m_picCloseLeft = this.Width - this.picClose.Left;

            this.picDoNotSend = new TransparentPictureBox();
            this.picDoNotSend.Name = "picDoNotSend";
            // The resize call at the end of the constructor sets this position again, after Size
            // is known.
            this.picDoNotSend.Location = new System.Drawing.Point(this.Width - this.picDoNotSend.Width - 10, 196);
            this.picDoNotSend.Cursor = Cursors.Hand;
            this.picDoNotSend.Size = new System.Drawing.Size(84, 25);
            this.picDoNotSend.Font = new System.Drawing.Font("Arial", 8);
            this.picDoNotSend.TabIndex = 2;
            this.picDoNotSend.Text = "Don't Send";            
            // Shares the close handler, so choosing Don't Send leaves SendReport false.
            this.picDoNotSend.OnMouseClick += new transPicBoxEventHandler(this.picClose_Click);
            this.Controls.Add(this.picDoNotSend);
            this.picDoNotSend.BringToFront();
            this.m_picDoNotSendLeft = this.Width - this.picDoNotSend.Left;

            this.picSend = new TransparentPictureBox();
            this.picSend.Name = "picOptions";
            // Placed 10 pixels left of the Don't Send button, on the same row.
            this.picSend.Location = new System.Drawing.Point(this.picDoNotSend.Left - this.picSend.Width - 10, 196);
            this.picSend.Cursor = Cursors.Hand;
            this.picSend.Size = new System.Drawing.Size(84, 25);
            this.picSend.Font = new System.Drawing.Font("Arial", 8);
            this.picSend.TabIndex = 0;
            this.picSend.Text = "Send Report";            
            this.picSend.OnMouseClick += new transPicBoxEventHandler(this.picSend_Click);
            this.Controls.Add(this.picSend);
            this.picSend.BringToFront();
            this.m_picSendLeft = this.Width - this.picSend.Left;

            //
            // set some images
            //
            string filename;
            System.IO.Stream myStream;

            filename = "NorvoRa.Serenade.Resources.about_close.png";
            // The name must match the embedded manifest resource exactly, or no image is loaded.
            myStream = this.GetType().Assembly.GetManifestResourceStream(filename);
            this.picClose.Image = new Bitmap(myStream);

            //
            // create the button images for picDoNotSend and picSend
            //
            filename = "NorvoRa.Serenade.Resources.playlist_btn_active.png";
            // Each button gets its own Bitmap from a fresh stream rather than sharing one image
            // object.
            myStream = this.GetType().Assembly.GetManifestResourceStream(filename);
            this.picDoNotSend.BitmapActive = new Bitmap(myStream);
            myStream = this.GetType().Assembly.GetManifestResourceStream(filename);
            this.picSend.BitmapActive = new Bitmap(myStream);

            filename = "NorvoRa.Serenade.Resources.playlist_btn_idle.png";
            myStream = this.GetType().Assembly.GetManifestResourceStream(filename);
            this.picDoNotSend.BitmapIdle = new Bitmap(myStream);
            myStream = this.GetType().Assembly.GetManifestResourceStream(filename);
            this.picSend.BitmapIdle = new Bitmap(myStream);

            // Puts the default action on Send; Enter also triggers Send through the KeyUp handler.
            picSend.Focus();

            // the background, before the first paint
            frmSendException_Resize(this, EventArgs.Empty);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose( bool disposing )
        {
            if (disposing)
                if( components != null )
                    components.Dispose();
            base.Dispose( disposing );
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // Drawn at the bitmap's own size, which the last resize made equal to the form size.
            e.Graphics.DrawImage(this.bmBackground, 0, 0, this.bmBackground.Width, this.bmBackground.Height);

            // Each paragraph wraps inside a rectangle with a fixed top, and the widths follow the
            // current form width.
            StringFormat sf = new StringFormat(StringFormat.GenericTypographic);
            sf.Alignment = StringAlignment.Near;
            e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
            e.Graphics.DrawString("SelteZo has crashed.", new Font("Arial", 9, FontStyle.Bold), new SolidBrush(Color.FromArgb(50, 50, 50)),
                new Rectangle(20, 14, base.Width - 25, 30), sf);
            e.Graphics.DrawString("The Cynolor team is dedicated to providing a solid, reliable product and we would like to know more about the problem you encountered.", new Font("Arial", 8), new SolidBrush(Color.FromArgb(50, 50, 50)),
                new Rectangle(20, 41, base.Width - 25, 50), sf);
            e.Graphics.DrawString("Kindly send the error report we created to tell us about the problem. This report is confidential. When we resolve the problem, we will notify you (by email) about the fix.", new Font("Arial", 8), new SolidBrush(Color.FromArgb(50, 50, 50)),
                new Rectangle(20, 96, base.Width - 40, 50), sf);
            // This line ends next to lnkClickHere at (177,150), so it reads as one sentence that
            // ends with the link.
            e.Graphics.DrawString("To see what is in the error report,", new Font("Arial", 8), new SolidBrush(Color.FromArgb(50, 50, 50)),
                new Rectangle(20, 154, base.Width - 25, 30), sf);
        }

        /// <summary>
        /// Disposes the form without setting SendReport, so the report counts as declined.
        /// </summary>
        private void picClose_Click()
        {
            FormClosed = true;
            this.Dispose();
        }

        protected override System.Windows.Forms.CreateParams CreateParams
        {
            get
            {
                System.Windows.Forms.CreateParams cp = base.CreateParams;
                // The extra extended style is applied only at run time, never in the designer.
                if (!DesignMode)
                {
                    cp.ExStyle |= 0x00000080;
                }
                return cp;
            }
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmSendException));
            this.lnkClickHere = new System.Windows.Forms.LinkLabel();
            this.SuspendLayout();
            // 
            // lnkClickHere
            // 
            this.lnkClickHere.BackColor = System.Drawing.Color.Transparent;
            this.lnkClickHere.Font = new System.Drawing.Font("Arial", 8F);
            this.lnkClickHere.Location = new System.Drawing.Point(177, 150);
            this.lnkClickHere.Name = "lnkClickHere";
            this.lnkClickHere.Size = new System.Drawing.Size(68, 20);
            this.lnkClickHere.TabIndex = 1;
            this.lnkClickHere.TabStop = true;
            this.lnkClickHere.Text = "click here";
            this.lnkClickHere.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lnkClickHere.Click += new System.EventHandler(this.lnkClickHere_Click);
            // 
            // frmSendException
            // 
            this.AutoScale = false;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.BackColor = System.Drawing.Color.Lime;
            this.ClientSize = new System.Drawing.Size(352, 228);
            this.ControlBox = false;
            this.Controls.Add(this.lnkClickHere);
            this.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.Name = "frmSendException";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "SelteZo";
            this.TransparencyKey = System.Drawing.Color.Lime;
            this.Resize += new System.EventHandler(this.frmSendException_Resize);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Control_MouseDown);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.frmSendException_KeyUp);
            this.ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// A left press anywhere on the form background starts a window move.
        /// </summary>
        private void Control_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                ReleaseCapture();
                SendMessage(this.Handle, WM_NCLBUTTONDOWN, HTCAPTION, 0);
            }
        }

        #region DESKTOP bg handling ...
        /// <summary>
        /// Matches the ClientSize set in InitializeComponent.
        /// </summary>
        const int NOMINAL_DESKTOP_WIDTH = 352;
        const int NOMINAL_DESKTOP_HEIGHT = 228;

        private void frmSendException_Resize(object sender, System.EventArgs e)
        {
            // Scaled layout divides the sizes by the ratio. At 1.25 the buttons become 67x20 and
            // Don't Send goes to (352-67-8, 228-20-8) = (277,200). Send goes to 277-67-10 = 200,
            // the fonts shrink to 6.4, and the link moves to (141,120).
            if (m_widthRatio != 1.0f)
            {
                picClose.Size = new System.Drawing.Size(12, 12);
                picDoNotSend.Size = new System.Drawing.Size((int)(84/m_widthRatio), (int)(25 / m_widthRatio));
                picSend.Size = new System.Drawing.Size((int)(84 / m_widthRatio), (int)(25 / m_widthRatio));

                picClose.Location = new System.Drawing.Point(328 + (int)(4 * m_widthRatio), 12);
                picDoNotSend.Location = new System.Drawing.Point((int)(NOMINAL_DESKTOP_WIDTH - picDoNotSend.Width - 10.0f / m_widthRatio),
                    (int)(NOMINAL_DESKTOP_HEIGHT - picDoNotSend.Height - 10.0f/ m_widthRatio));
                picSend.Location = new System.Drawing.Point(picDoNotSend.Left - picSend.Width - 10, picDoNotSend.Top);

                picDoNotSend.Font = new System.Drawing.Font("Arial", (float) (8.0f / m_widthRatio));
                picSend.Font = new System.Drawing.Font("Arial", (float)(8.0f / m_widthRatio));               
                lnkClickHere.Location = new System.Drawing.Point((int)(177 / m_widthRatio),(int)( 150 / m_widthRatio));
            }
            else
            {
                // Forces the form back to its nominal size and pins both buttons to the y=196 row,
                // 10 pixels apart.
                this.Size = new System.Drawing.Size(NOMINAL_DESKTOP_WIDTH, NOMINAL_DESKTOP_HEIGHT);          
                this.picDoNotSend.Location = new System.Drawing.Point(this.Width - this.picDoNotSend.Width - 10, 196);
                this.picSend.Location = new System.Drawing.Point(this.picDoNotSend.Left - this.picSend.Width - 10, 196);
            }

            // Regenerates the background for the current size; OnPaint draws whatever bitmap was
            // built last.
            bmBackground = FormBackground.CreateBackground(this.Size, false, true, false, false, false, null, false, false, out graphicsPath);  
        }

        #endregion

        /// <summary>
        /// Hides the form first so it vanishes at once, then sets both flags before closing.
        /// </summary>
        private void picSend_Click()
        {
            this.Hide();
            SendReport = true;
            FormClosed = true;
            this.Close();
        }

        /// <summary>
        /// Shows the text passed to the constructor, owned by this dialog.
        /// </summary>
        private void lnkClickHere_Click(object sender, System.EventArgs e)
        {
            System.Windows.Forms.MessageBox.Show(this, m_messageText,"SelteZo", MessageBoxButtons.OK, MessageBoxIcon.None);
        }

        /// <summary>
        /// KeyPreview is on, so the form sees Enter even when a child control has focus.
        /// </summary>
        private void frmSendException_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                picSend_Click();
            }
        }
    }
}
