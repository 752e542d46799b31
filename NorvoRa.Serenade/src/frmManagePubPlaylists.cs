/*
 * Shows a borderless, contour-shaped dialog listing the published playlists held in the main
 * form's track library, and lets the user rename, delete or copy them to the player. The
 * constructor reads display ratios from the main form, builds five custom picture-box buttons in
 * code on top of the designer controls, fills the sorted list box and builds the background bitmap
 * that OnPaint draws. Selecting an item fills the details box and enables the three action
 * buttons. Renaming places a text box over the selected row and commits through updatePlaylistName
 * on Return, when the box loses focus or on a click on the form. Deletes and renames mark the
 * library dirty through the main form's player control.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.IO;
using NorvoRa.SerenadeLibrary;

namespace NorvoRa.Serenade
{
	/// <summary>
    /// Summary description for frmManagePubPlaylists.
	/// </summary>
    public class frmManagePubPlaylists : System.Windows.Forms.Form
	{
		/// <summary>
		/// Together with SendMessage, lets a left press anywhere on the borderless form drag the
		/// window, as Control_MouseDown shows.
		/// </summary>
		[DllImport("user32.dll")]
		public static extern bool ReleaseCapture();

		[DllImport("user32.dll")]
		public static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);

		/// <summary>
		/// Windows non-client left-button-down message; sent with HTCAPTION it makes the system
		/// treat the press as one on a title bar.
		/// </summary>
		const int WM_NCLBUTTONDOWN = 0xa1;
		const int HTCAPTION	=	0x2;

        /// <summary>
        /// Contoured background built by frmManagePubPlaylists_Resize and drawn by OnPaint without
        /// a null check, so it must exist before the first paint.
        /// </summary>
        Bitmap bmBackground = null;

        NorvoRa.SerenadeControl.TransparentPictureBox picClose;
        NorvoRa.SerenadeControl.TransparentPictureBox picSave;
        NorvoRa.SerenadeControl.TransparentPictureBox picRename;
        NorvoRa.SerenadeControl.TransparentPictureBox picDelete;
        NorvoRa.SerenadeControl.TransparentPictureBox picCreateInPlayer;
        frmMain m_mainForm = null;

        /// <summary>
        /// Display ratios filled by the main form's getDPI before InitializeComponent; when the
        /// width ratio is not exactly 1, the Resize handler divides button and font sizes by it.
        /// </summary>
        public float m_widthRatio = 0;
        public float m_heightRatio = 0;

        /// <summary>
        /// Distance from the form's right edge to the close button; with the 424-pixel-wide form
        /// and the button at x 400 it is 24.
        /// </summary>
        public int m_picCloseLeft = 0;

        System.Windows.Forms.ListBox lbPlaylists;

        /// <summary>
        /// Set by both close paths just before Close, so a caller can tell the form was closed
        /// through its buttons.
        /// </summary>
        public bool FormClosed = false;

        /// <summary>
        /// Same measure for the save button: 424 minus 340 gives 84.
        /// </summary>
        public int m_picSaveLeft = 0;
        /// <summary>
        /// Playlist being renamed, held from picRename_Click until updatePlaylistName applies or
        /// drops the edit.
        /// </summary>
        DocPublishedPlaylist m_playlist = null;

        /// <summary>
        /// True while a rename edit is open and not yet handled; updatePlaylistName clears it
        /// before doing anything else, so an edit is acted on at most once.
        /// </summary>
        bool m_unhandledNameChange = false;
        private System.Windows.Forms.TextBox txtRename;
        private System.Windows.Forms.TextBox txtDetails;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

        /// <summary>
        /// Needs the main form for its DPI ratios, its player control and its track library. The
        /// button layout below reads txtDetails, which exists only after InitializeComponent, so
        /// that call must come first.
        /// </summary>
        public frmManagePubPlaylists(frmMain mainForm)
		{
			//
			// Required for Windows Form Designer support
			//
            mainForm.getDPI(ref m_widthRatio, ref m_heightRatio);
			InitializeComponent();

            m_mainForm = mainForm;
            picClose = new NorvoRa.SerenadeControl.TransparentPictureBox();
            picClose.Name = "picClose";
            picClose.Location = new System.Drawing.Point(400, 12);
            picClose.Cursor = Cursors.Hand;
            picClose.Size = new Size(12, 12);
            picClose.OnMouseClick += new NorvoRa.SerenadeControl.transPicBoxEventHandler(picClose_Click);
            this.Controls.Add(picClose);
            picClose.BringToFront();
            m_picCloseLeft = this.Width - picClose.Left;

            string resourcename = "NorvoRa.Serenade.Resources.about_close.png";
            Stream imageStream = this.GetType().Assembly.GetManifestResourceStream(resourcename);
            picClose.Image = new Bitmap(imageStream);

            picSave = new NorvoRa.SerenadeControl.TransparentPictureBox();
            picSave.Name = "picSave";
            picSave.Location = new System.Drawing.Point(340, 323);
            picSave.Cursor = Cursors.Hand;
            picSave.Size = new Size(65, 20);
            picSave.Font = new System.Drawing.Font("Arial", (float)(7f));
            picSave.Text = "Close";
            picSave.OnMouseClick += new NorvoRa.SerenadeControl.transPicBoxEventHandler(picSave_Click);
            this.Controls.Add(picSave);
            picSave.BringToFront();
            m_picSaveLeft = this.Width - picSave.Left;

            picDelete = new NorvoRa.SerenadeControl.TransparentPictureBox();
            picDelete.Name = "picDelete";
            picDelete.Cursor = Cursors.Hand;
            picDelete.Size = new Size(160, 25);
            // Buttons stack upward from the details box. Its bottom is 200 + 111 = 311, so
            // Delete's top is 286, Rename's is 256 and the copy button's is 226, each 25 high with
            // 5 pixels between them.
            picDelete.Location = new System.Drawing.Point(32, txtDetails.Bottom - picDelete.Height);
            picDelete.Font = new System.Drawing.Font("Arial", (float)(8f));
            picDelete.Text = "Delete";
            picDelete.OnMouseClick += new NorvoRa.SerenadeControl.transPicBoxEventHandler(picDelete_Click);
            this.Controls.Add(picDelete);
            picDelete.BringToFront();

            picRename = new NorvoRa.SerenadeControl.TransparentPictureBox();
            picRename.Name = "picRename";
            picRename.Cursor = Cursors.Hand;
            picRename.Size = new Size(160, 25);
            picRename.Location = new System.Drawing.Point(32, picDelete.Top - 5 - picRename.Height);
            picRename.Font = new System.Drawing.Font("Arial", (float)(8f));
            picRename.Text = "Rename";
            picRename.OnMouseClick += new NorvoRa.SerenadeControl.transPicBoxEventHandler(picRename_Click);
            this.Controls.Add(picRename);
            picRename.BringToFront();

            picCreateInPlayer = new NorvoRa.SerenadeControl.TransparentPictureBox();
            picCreateInPlayer.Name = "picCreateInPlayer";
            picCreateInPlayer.Cursor = Cursors.Hand;
            picCreateInPlayer.Size = new Size(160, 25);
            picCreateInPlayer.Location = new System.Drawing.Point(32, picRename.Top - 5 - picCreateInPlayer.Height);
            picCreateInPlayer.Font = new System.Drawing.Font("Arial", (float)(8f));
            picCreateInPlayer.Text = "Make copy in iTunes";
            picCreateInPlayer.OnMouseClick += new NorvoRa.SerenadeControl.transPicBoxEventHandler(picCreateInPlayer_Click);
            this.Controls.Add(picCreateInPlayer);
            picCreateInPlayer.BringToFront();

            // A GDI+ Bitmap built from a stream keeps needing that stream, so no stream is shared
            // between two bitmaps.
            resourcename = "NorvoRa.Serenade.Resources.register_btn_idle.png";
            imageStream = this.GetType().Assembly.GetManifestResourceStream(resourcename);
            // Each bitmap reads its own stream; below, the active images are loaded the same way.
            picCreateInPlayer.BitmapIdle = new Bitmap(imageStream);
            imageStream = this.GetType().Assembly.GetManifestResourceStream(resourcename);
            picRename.BitmapIdle = new Bitmap(imageStream);
            imageStream = this.GetType().Assembly.GetManifestResourceStream(resourcename);
            picDelete.BitmapIdle = new Bitmap(imageStream);

            resourcename = "NorvoRa.Serenade.Resources.register_btn_active.png";
            imageStream = this.GetType().Assembly.GetManifestResourceStream(resourcename);
            picCreateInPlayer.BitmapActive = new Bitmap(imageStream);
            imageStream = this.GetType().Assembly.GetManifestResourceStream(resourcename);
            picRename.BitmapActive = new Bitmap(imageStream);
            imageStream = this.GetType().Assembly.GetManifestResourceStream(resourcename);
            picDelete.BitmapActive = new Bitmap(imageStream);

            resourcename = "NorvoRa.Serenade.Resources.info_btn_idle.png";
            imageStream = this.GetType().Assembly.GetManifestResourceStream(resourcename);
            picSave.BitmapIdle = new Bitmap(imageStream);

            resourcename = "NorvoRa.Serenade.Resources.info_btn_active.png";
            imageStream = this.GetType().Assembly.GetManifestResourceStream(resourcename);
            picSave.BitmapActive = new Bitmap(imageStream);

			this.Text = "Manage Downloaded Playlists";

            // The list orders items by their display text, which is also why updatePlaylistName
            // has to look up a renamed item again.
            lbPlaylists.Sorted = true;

            // The items are the playlist objects themselves, which the later casts of SelectedItem
            // and SelectedItems rely on.
            foreach (DocPublishedPlaylist playlist in m_mainForm.playerControl.TrackLibrary.PublishedPlaylists)
            {
                lbPlaylists.Items.Add(playlist);
            }

            // The rename box starts hidden over the list; picRename_Click later moves it onto the
            // selected row and sizes it.
            txtRename.Visible = false;
            txtRename.Left = lbPlaylists.Left + 1;
            txtRename.Width = lbPlaylists.Width - 20;

            // Nothing is selected yet, so the three action buttons start grayed out and inactive.
            disableButtons();

            // the background, before the first paint
            frmManagePubPlaylists_Resize(this, EventArgs.Empty);
        }

        /// <summary>
        /// Disposes the designer container; the base form disposal handles the controls in
        /// Controls, including the custom buttons.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

		/// <summary>
		/// Grays out the three action buttons; Refresh makes the custom controls repaint in the new
		/// color at once.
		/// </summary>
		private void disableButtons()
		{
			picCreateInPlayer.Enabled = false;
			picDelete.Enabled = false;
			picRename.Enabled = false;
			picCreateInPlayer.ForeColor = Color.FromArgb(150, 150, 150);
			picDelete.ForeColor = Color.FromArgb(150, 150, 150);
			picRename.ForeColor = Color.FromArgb(150, 150, 150);
			picCreateInPlayer.Refresh();
			picDelete.Refresh();
			picRename.Refresh();
		}

		/// <summary>
		/// Counterpart of disableButtons, called once a selection exists.
		/// </summary>
		private void enableButtons()
		{
			picCreateInPlayer.Enabled = true;
			picDelete.Enabled = true;
			picRename.Enabled = true;
			picCreateInPlayer.ForeColor = Color.FromArgb(50, 50, 50);
			picDelete.ForeColor = Color.FromArgb(50, 50, 50);
			picRename.ForeColor = Color.FromArgb(50, 50, 50);
			picCreateInPlayer.Refresh();
			picDelete.Refresh();
			picRename.Refresh();
		}

        #region PAINTING
        protected override void OnPaint (PaintEventArgs e)
        {
            base.OnPaint (e);
            // The background is drawn first, then both text blocks on top of it.
            e.Graphics.DrawImage(bmBackground, 0, 0, bmBackground.Width, bmBackground.Height);

            StringFormat strDescriptionFormat = new StringFormat( StringFormat.GenericTypographic );
            strDescriptionFormat.Alignment = StringAlignment.Near;

            e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;

            e.Graphics.DrawString("Manage Downloaded Playlists",
                new Font("Arial", 9, FontStyle.Bold), new SolidBrush(Color.FromArgb(50,50,50)),
                new Rectangle(18, 15, this.Width-30, 30), strDescriptionFormat);

            // The description fills the gap between the button column and the list: left is 32 -
            // 10 = 22 and width is 214 - 5 - 22 = 187, while top and height scale with the display
            // ratios.
            e.Graphics.DrawString("The list to the right shows playlists that you have downloaded from the Cynolor website or from PlayStrips on the web.\r\n\r\nThese playlists may include songs that are not in your iTunes library. iTunes does not support this, so SelteZo manages these playlists separately. \r\n\r\nYou can copy downloaded playlists to iTunes by selecting the playlist and clicking the button below. Any songs that you do not have in your library will not be included in the iTunes playlist.",
                new Font("Arial", 8),
                new SolidBrush(Color.FromArgb(30, 30, 30)),
                new Rectangle(picDelete.Left-10, (int)((float)37 * m_widthRatio), lbPlaylists.Left-5-(picDelete.Left-10), (int)((float)(300) * m_heightRatio)),
                                    strDescriptionFormat);
        }
        #endregion


        private void picClose_Click()
        {
            FormClosed = true;
            this.Close();
        }

        /// <summary>
        /// Same close path as picClose_Click.
        /// </summary>
        private void picSave_Click()
        {
            FormClosed = true;
            this.Close();
        }

        /// <summary>
        /// Opens an in-place editor over the selected row; the new name is only written later by
        /// updatePlaylistName.
        /// </summary>
        private void picRename_Click()
        {
            // The list allows multiple selection, so renaming is refused when more than one row is
            // selected.
            if (lbPlaylists.SelectedItems.Count > 1)
            {
		        MessageBox.Show (this, "Please select just one playlist at a time for renaming.", "SelteZo", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            if (lbPlaylists.SelectedIndex >= 0)
            {
                m_playlist = (DocPublishedPlaylist)lbPlaylists.SelectedItem;
                txtRename.Text = m_playlist.Name;
                Rectangle rect = lbPlaylists.GetItemRectangle(lbPlaylists.SelectedIndex);
                // The item rectangle is in list coordinates, so the list's top is added to place
                // the box on the form.
                txtRename.Top = rect.Top + lbPlaylists.Top;

                int scrollbar = 0;
                // A vertical scrollbar shows once the rows overflow: for example, 12 rows × 14 =
                // 168 > 156 gives a box width of 188 - 2 - 16 = 170, which keeps the box off the
                // bar.
                if (((lbPlaylists.Items.Count) * lbPlaylists.ItemHeight) > lbPlaylists.Height)
                {
                    scrollbar = 16;
                }

                txtRename.Width = lbPlaylists.Width - 2 - scrollbar;
                txtRename.Height = lbPlaylists.ItemHeight;
                txtRename.Visible = true;
                txtRename.Focus();
                txtRename.Select(0, txtRename.Text.Length);
                // Marks the edit as pending; Return, leaving the box or a click on the form will
                // then commit it.
                m_unhandledNameChange = true;
            }
            else
            {
                MessageBox.Show(this, "You must first select a playlist on the right.", "SelteZo", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Deletes every selected playlist after a Yes answer; any open rename edit is hidden and
        /// emptied first.
        /// </summary>
        private void picDelete_Click()
        {
            txtRename.Text = string.Empty;
            txtRename.Visible = false;

            if (lbPlaylists.SelectedIndex >= 0)
            {
                string msg = "";
                if (lbPlaylists.SelectedItems.Count == 1)
                {
                    msg = "Are you sure you want to delete this playlist?";
                }
                else
                {
                    msg = "Are you sure you want to delete these " + lbPlaylists.SelectedItems.Count + " playlists?";
                }

		        DialogResult result = MessageBox.Show (this, msg, "SelteZo", MessageBoxButtons.YesNo, MessageBoxIcon.Question);

                if (result == DialogResult.Yes)
                {
                    // The count is taken once because each removal shrinks SelectedItems; the loop
                    // always takes the last selected item, so its index stays valid as the
                    // collection shrinks.
                    int count = lbPlaylists.SelectedItems.Count;
                    for (int ii=0; ii < count; ii++)
                    {
                        DocPublishedPlaylist playlist = (DocPublishedPlaylist)lbPlaylists.SelectedItems[lbPlaylists.SelectedItems.Count-1];
                        // Removes the playlist from the library's published playlists, passing the
                        // published tracks collection as well, before dropping it from the list.
                        m_mainForm.playerControl.TrackLibrary.PublishedPlaylists.DeletePlaylist(playlist.SirenPlaylistID,
                                                                                        m_mainForm.playerControl.TrackLibrary.PublishedTracks);
                        lbPlaylists.Items.Remove(playlist);
                    }

                    // Flags on the player control that the library has changed.
                    m_mainForm.playerControl.LibraryIsDirty = true;

		            lbPlaylists.Refresh();
                }
            }
            else
            {
                MessageBox.Show(this, "You must first select a playlist on the right.", "SelteZo", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Copies each selected playlist to the player through the main form's player control,
        /// showing a small progress window while it runs.
        /// </summary>
        private void picCreateInPlayer_Click()
        {
            txtRename.Text = string.Empty;
            txtRename.Visible = false;

            if (lbPlaylists.SelectedIndex >= 0)
            {
                string msg = "";
                if (lbPlaylists.SelectedItems.Count == 1)
                {
                    msg = "Are you sure you want to copy this playlist to iTunes?";
                }
                else
                {
                    msg = "Are you sure you want to copy these " + lbPlaylists.SelectedItems.Count + " playlists to iTunes?";
                }

		        DialogResult result = MessageBox.Show (this, msg, "SelteZo", MessageBoxButtons.YesNo, MessageBoxIcon.Question);

                if (result == DialogResult.Yes)
                {
                    // Progress window with its link and button hidden, leaving only the message.
                    frmMessage copyMessage = new frmMessage(m_mainForm);
                    copyMessage.Size = new Size(250, 100);
                    copyMessage.linkLabel1.Visible = false;
                    copyMessage.lblMessage.Size = new Size(250, 60);
                    copyMessage.lblMessage.Text = "Please wait - copying playlist 1 of " + lbPlaylists.SelectedItems.Count;
                    copyMessage.lblMessage.Refresh();
                    copyMessage.button1.Visible = false;

                    copyMessage.Show();
                    copyMessage.BringToFront();
                    copyMessage.Refresh();

                    int count = lbPlaylists.SelectedItems.Count;
                    // The loop runs on the UI thread, so the Refresh calls are what make the
                    // progress text repaint between copies.
                    for (int ii=0; ii < count; ii++)
                    {
                        copyMessage.lblMessage.Text = "Please wait - copying playlist " + (ii+1) + " of " + lbPlaylists.SelectedItems.Count.ToString();
                        copyMessage.Refresh();

                        // Nothing is removed from the list here, so the selected items can be read
                        // by forward index.
                        DocPublishedPlaylist playlist = (DocPublishedPlaylist)lbPlaylists.SelectedItems[ii];
                        m_mainForm.playerControl.SavePlaylist(playlist.SirenPlaylistID);
                    }

                    copyMessage.Close();
                }
            }
            else
            {
                MessageBox.Show(this, "You must first select a playlist on the right.", "SelteZo", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }




		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmManagePubPlaylists));
			this.lbPlaylists = new System.Windows.Forms.ListBox();
			this.txtRename = new System.Windows.Forms.TextBox();
			this.txtDetails = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// lbPlaylists
			// 
			this.lbPlaylists.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.lbPlaylists.HorizontalScrollbar = true;
			this.lbPlaylists.ItemHeight = 14;
			this.lbPlaylists.Location = new System.Drawing.Point(214, 40);
			this.lbPlaylists.Name = "lbPlaylists";
			this.lbPlaylists.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
			this.lbPlaylists.Size = new System.Drawing.Size(188, 156);
			this.lbPlaylists.Sorted = true;
			this.lbPlaylists.TabIndex = 0;
			this.lbPlaylists.SelectedIndexChanged += new System.EventHandler(this.lbPlaylists_SelectedIndexChanged);
			// 
			// txtRename
			// 
			this.txtRename.Font = new System.Drawing.Font("Arial", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.txtRename.Location = new System.Drawing.Point(260, 92);
			this.txtRename.Name = "txtRename";
			this.txtRename.Size = new System.Drawing.Size(40, 20);
			this.txtRename.TabIndex = 2;
			this.txtRename.Text = "";
			this.txtRename.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtRename_KeyDown);
			this.txtRename.Leave += new System.EventHandler(this.txtRename_Leave);
			// 
			// txtDetails
			// 
			this.txtDetails.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.txtDetails.Location = new System.Drawing.Point(214, 200);
			this.txtDetails.Multiline = true;
			this.txtDetails.Name = "txtDetails";
			this.txtDetails.ReadOnly = true;
			this.txtDetails.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.txtDetails.Size = new System.Drawing.Size(188, 111);
			this.txtDetails.TabIndex = 3;
			this.txtDetails.Text = "";
			// 
			// frmManagePubPlaylists
			// 
			this.AutoScale = false;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.Lime;
			this.ClientSize = new System.Drawing.Size(424, 348);
			this.ControlBox = false;
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.txtDetails,
																		  this.txtRename,
																		  this.lbPlaylists});
			this.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "frmManagePubPlaylists";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "frmManagePubPlaylists";
			this.TransparencyKey = System.Drawing.Color.Lime;
			this.Resize += new System.EventHandler(this.frmManagePubPlaylists_Resize);
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Control_MouseDown);
			this.ResumeLayout(false);

		}
		#endregion

        /// <summary>
        /// A left press on the form starts a system drag of the borderless window and also commits
        /// any pending rename, since clicking away from the edit box ends the edit.
        /// </summary>
        private void Control_MouseDown(object sender, MouseEventArgs e)
        {
            if(e.Button.Equals(System.Windows.Forms.MouseButtons.Left))
            {
                ReleaseCapture();
                SendMessage(Handle, WM_NCLBUTTONDOWN, HTCAPTION, 0);

                updatePlaylistName();
            }
        }

        /// <summary>
        /// Lays out the custom buttons for the display ratio and rebuilds the background for the
        /// current size.
        /// </summary>
        private void frmManagePubPlaylists_Resize(object sender, System.EventArgs e)
        {
            if (m_widthRatio != (float)1)
            {
                picClose.Size = new Size(12, 12);
                // Sizes are divided by the width ratio: at 1.25, 65 × 20 becomes 52 × 16, 160 × 25
                // becomes 128 × 20, and fonts of 7 and 8 points become 5.6 and 6.4.
                picSave.Size = new Size((int)((float)65 / m_widthRatio), (int)((float)20 / m_widthRatio));

                // The close button shifts right by 4 × ratio, which is 5 pixels at 1.25.
                picClose.Location = new System.Drawing.Point(400 + (int)((float)4 * m_widthRatio), 12);
                picSave.Location = new System.Drawing.Point(340, 323);
                picSave.Font = new System.Drawing.Font("Arial", (float)(7 / m_widthRatio));

                picDelete.Size = new Size((int)((float)160 / m_widthRatio), (int)((float)25 / m_widthRatio));
                // Same upward stacking as in the constructor, recomputed because the button
                // heights changed.
                picDelete.Location = new System.Drawing.Point(32, txtDetails.Bottom - picDelete.Height);
                picDelete.Font = new System.Drawing.Font("Arial", (float)(8 / m_widthRatio));

                picRename.Size = new Size((int)((float)160 / m_widthRatio), (int)((float)25 / m_widthRatio));
                picRename.Location = new System.Drawing.Point(32, picDelete.Top - 5 - picRename.Height);
                picRename.Font = new System.Drawing.Font("Arial", (float)(8 / m_widthRatio));

                picCreateInPlayer.Size = new Size((int)((float)160 / m_widthRatio), (int)((float)25 / m_widthRatio));
                picCreateInPlayer.Location = new System.Drawing.Point(32, picRename.Top - 5 - picCreateInPlayer.Height);
                picCreateInPlayer.Font = new System.Drawing.Font("Arial", (float)(8 / m_widthRatio));
            }
            else
            {
                // At a ratio of exactly 1, the form is held at its design size instead.
                this.Size = new Size(424, 348);
            }

            // redo the background, because it is a countour shape
            System.Drawing.Drawing2D.GraphicsPath path;
            bmBackground = NorvoRa.SerenadeControl.FormBackground.CreateBackground(this.Size, false, false, false, false, false, null, false, true, out path);
        }


        /// <summary>
        /// Fills the details box from the selected playlist and enables the action buttons; with no
        /// selection it only clears the box.
        /// </summary>
        private void lbPlaylists_SelectedIndexChanged(object sender, EventArgs e)
        {
            DocPublishedPlaylist playlist = (DocPublishedPlaylist)lbPlaylists.SelectedItem;

            if (playlist != null)
            {
                enableButtons();

                txtDetails.Text = string.Empty;

                // Parts are joined with blank lines: an author and a date give "Created by" plus
                // the author, a blank line, then "On" plus the date, while a date alone reads
                // "Created On" plus the date.
                if (playlist.Author.Length > 0)
                {
                    txtDetails.Text += "Created by " + playlist.Author;
                }

                // DateTime.MinValue counts as no date.
                if (playlist.DateCreated > DateTime.MinValue)
                {
                    if (txtDetails.Text.Length == 0)
                    {
                        txtDetails.Text = "Created On " + playlist.DateCreated.ToString("MMM dd, yyyy");
                    }
                    else
                    {
                        txtDetails.Text += "\r\n\r\nOn " + playlist.DateCreated.ToString("MMM dd, yyyy");
                    }
                }

                if (playlist.Dedication.Length > 0)
                {
                    txtDetails.Text += "\r\n\r\nDedicated to:" + "\r\n" + playlist.Dedication;
                }

                if (playlist.Description.Length > 0)
                {
                    // The description is shown inside double quotes.
                    txtDetails.Text += "\r\n\r\n" + "\"" + playlist.Description + "\"";
                }
            }
            else
            {
                txtDetails.Text = string.Empty;
            }
        }

        /// <summary>
        /// Return commits the edit. Escape empties and hides the box, after which
        /// updatePlaylistName finds it hidden and only clears the pending flag.
        /// </summary>
        private void txtRename_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                updatePlaylistName();
            }
            else if (e.KeyCode == Keys.Escape)
            {
                this.txtRename.Text = string.Empty;
                this.txtRename.Visible = false;
            }
        }

        /// <summary>
        /// Leaving the box commits too, so clicking elsewhere keeps the typed name.
        /// </summary>
        private void txtRename_Leave(object sender, System.EventArgs e)
        {
            updatePlaylistName();
        }


        /// <summary>
        /// Applies a pending rename to m_playlist once. With no pending edit, an empty list, a
        /// hidden box or empty text, it only clears the flag and leaves the name unchanged.
        /// </summary>
        private void updatePlaylistName()
        {
            if ((lbPlaylists.Items.Count > 0) && (m_unhandledNameChange))
            {
                // Cleared before the list is touched, so any further call finds nothing pending.
                m_unhandledNameChange = false;

                if ((m_playlist != null) && (this.txtRename.Visible) && (this.txtRename.Text.Length > 0))
                {
                    m_playlist.Name = txtRename.Text;

                    m_mainForm.playerControl.LibraryIsDirty = true;

                    int index = lbPlaylists.SelectedIndex;
                    // remove and reinsert so that the item resorts itself
                    lbPlaylists.Items.RemoveAt(index);
                    lbPlaylists.Items.Insert(index, m_playlist);
                    // The sorted list may have placed the item at a different row, so its index is
                    // looked up again.
                    index = lbPlaylists.Items.IndexOf(m_playlist);
                    // The renamed playlist's row is deselected and selected again, so the list ends
                    // with that playlist selected.
                    lbPlaylists.SetSelected(index, false);
                    lbPlaylists.SetSelected(index, true);

                    this.txtRename.Visible = false;
                    this.txtRename.Text = string.Empty;
                    // The edit is finished: the editor is hidden and the held playlist is
                    // released.
                    m_playlist = null;

                    lbPlaylists.Refresh();
                }
            }
            else
            {
                m_unhandledNameChange = false;
            }
        }

 
	}
}
