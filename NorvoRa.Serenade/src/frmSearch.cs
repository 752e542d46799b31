/*
 * Provides a borderless, lime-keyed tool window that searches the player's library and plays a
 * chosen result. Enter in the text box or the Search button calls the main form's player control
 * TrackSearch, binds the returned TrackCollection to the grid and resets the per-column sort
 * directions. Header clicks sort that same collection and rebind it, while a double-click or the
 * Play button passes the current row's track to playMediaPlayerTrack. DPI ratios read from the
 * main form drive column widths, button placement by right-edge offsets and the background bitmap
 * that OnPaint draws.
 */
namespace NorvoRa.Serenade
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.Drawing.Drawing2D;
	using System.Runtime.InteropServices;
	using Microsoft.Win32;
	using System.IO;
	using System.Reflection;

	using NorvoRa.SerenadeControl;
	using NorvoRa.SerenadeLibrary;

	public class frmSearch : System.Windows.Forms.Form
	{
		#region Vars

		[ DllImport("user32.dll")]
		public static extern bool ReleaseCapture();
		[ DllImport("user32.dll")]
		public static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);

		/// <summary>
		/// Sending WM_NCLBUTTONDOWN with HTCAPTION makes Windows treat a press anywhere on the form
		/// as a press on a caption bar, so the borderless window can be dragged.
		/// </summary>
		private const int WM_NCLBUTTONDOWN = 0x00A1;
		private const int HTCAPTION = 0x0002;
		/// <summary>
		/// Set true only by picClose_Click just before the form closes.
		/// </summary>
		public bool FormClosed = false;
		/// <summary>
		/// Set by dgResults_MouseDown when a press lands on a column divider, so the MouseUp that
		/// ends the resize is not taken as a header click that sorts.
		/// </summary>
		private bool m_isColumnResize = false;
		/// <summary>
		/// Each flag holds the direction for that column's next sort; a header click flips it and
		/// every new search resets all three to ascending.
		/// </summary>
		private bool m_lastArtistSortAsc = true;
		private bool m_lastAlbumSortAsc = true;
		private bool m_lastNameSortAsc = true;
		private bool m_useMainLibrary = false;

		private System.ComponentModel.IContainer components;
		private System.Drawing.Bitmap bmBackground;
		private TransparentPictureBox picClose;
		private TransparentPictureBox picSearch;
		private TransparentPictureBox picPlay;
		private frmMain m_mainForm;
		private System.Windows.Forms.TextBox txtSearchText;
		private System.Windows.Forms.DataGrid dgResults;
		private TrackCollection m_resultTracks;
		/// <summary>
		/// Filled by getDPI in the constructor; 1.0 means no scaling, and InitControls and
		/// frmSearch_Resize branch on that.
		/// </summary>
		public float m_widthRatio;
		public float m_heightRatio;
		public float m_heightLocRatio;
		/// <summary>
		/// Distances from the form's right edge, taken in InitControls after placement so
		/// frmSearch_Resize can keep these controls anchored to the right edge.
		/// </summary>
		public int m_picCloseLeft;
		public int m_picSearchLeft;
		public int m_picPlayLeft;
		public int m_dgResultsRight;

		#endregion

		#region Construction and Init
		public frmSearch(frmMain mainForm)
		{
			// The ratios must be read before InitControls, whose column widths and closing resize
			// call use them.
			mainForm.getDPI(ref m_widthRatio, ref m_heightRatio);
			
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			m_mainForm = mainForm;
			InitControls();
		}

		/// <summary>
		/// Greys out Play and disables it; because picPlay_Click checks Enabled, grid double-clicks
		/// are also ignored while disabled.
		/// </summary>
		public void DisableControls()
		{
			picPlay.ForeColor = Color.FromArgb(150,150,150);
			picPlay.Enabled = false;
		}

		public void EnableControls()
		{
			picPlay.ForeColor = Color.FromArgb(50,50,50);
			picPlay.Enabled = true;
		}

		/// <summary>
		/// Initializes component control locations and setup stuff.
		/// </summary>
		private void InitControls()
		{            
			this.picClose = new TransparentPictureBox();
            this.picClose.Name = "picClose";
            this.picClose.Location = new System.Drawing.Point(370, 8);
            this.picClose.Cursor = System.Windows.Forms.Cursors.Hand;
			this.picClose.Size = new System.Drawing.Size(12, 12);
            this.picClose.OnMouseClick += new transPicBoxEventHandler(picClose_Click);
            this.Controls.Add(this.picClose);
            this.picClose.BringToFront();
			// With the 392-wide form and Left 370 this stores 22.
			m_picCloseLeft = this.Width - this.picClose.Left;

			string bmPath;
			System.IO.Stream bmStream;
            bmPath = "NorvoRa.Serenade.Resources." + "about_close.png";
			bmStream = (System.IO.Stream) this.GetType().Assembly.GetManifestResourceStream(bmPath);
            picClose.Image = new System.Drawing.Bitmap(bmStream);

            bmPath = "NorvoRa.Serenade.Resources." + "info_btn_active.png";
			System.IO.Stream bmStreamActive = (System.IO.Stream) this.GetType().Assembly.GetManifestResourceStream(bmPath);
            bmPath = "NorvoRa.Serenade.Resources." + "info_btn_idle.png";
			System.IO.Stream bmStreamIdle = (System.IO.Stream) this.GetType().Assembly.GetManifestResourceStream(bmPath);
            this.picSearch = new TransparentPictureBox();
            this.picSearch.Name = "picSearch";
            this.picSearch.Location = new System.Drawing.Point(300, 32);
            this.picSearch.Cursor = System.Windows.Forms.Cursors.Hand;
			this.picSearch.Size = new System.Drawing.Size(65, 20);
            this.picSearch.OnMouseClick += new transPicBoxEventHandler(picSearch_Click);
            this.Controls.Add(this.picSearch);
            this.picSearch.BringToFront();
			this.picSearch.BitmapActive = new Bitmap(bmStreamActive);
			this.picSearch.BitmapIdle = new Bitmap(bmStreamIdle);
			this.picSearch.Font = new System.Drawing.Font("Arial", 9);
			this.picSearch.CenterText = true;
			this.picSearch.Text = "Search";
			m_picSearchLeft = this.Width - this.picSearch.Left;

            this.picPlay = new TransparentPictureBox();
            this.picPlay.Name = "picPlay";
            this.picPlay.Location = new System.Drawing.Point(300, 359);
            this.picPlay.Cursor = System.Windows.Forms.Cursors.Hand;
			this.picPlay.Size = new System.Drawing.Size(65, 20);
            this.picPlay.OnMouseClick += new transPicBoxEventHandler(picPlay_Click);
            this.Controls.Add(this.picPlay);
            this.picPlay.BringToFront();
			// Play gets its own copies of the Search bitmaps, so both buttons look alike without
			// sharing Bitmap objects.
			this.picPlay.BitmapActive = new Bitmap(this.picSearch.BitmapActive);
			this.picPlay.BitmapIdle = new Bitmap(this.picSearch.BitmapIdle);
			this.picPlay.Font = new System.Drawing.Font("Arial", 9);
			this.picPlay.CenterText = true;
			this.picPlay.Text = "Play";
			m_picPlayLeft = this.Width - this.picPlay.Left;

			DataGridTableStyle dgTableStyle = new DataGridTableStyle();
			// The style applies when a TrackCollection is bound, which is what picSearch_Click and
			// the sort code bind.
			dgTableStyle.MappingName = "TrackCollection";

			DataGridTextBoxColumn columnStyle = new DataGridTextBoxColumn();
			columnStyle.MappingName = "Name";
			columnStyle.HeaderText = "Name";
			columnStyle.ReadOnly = true;

			// Scales the designed widths, e.g. ratio 1.25 gives Name 175, Artist 137 (137.5
			// truncated) and Album 133.
			if (m_widthRatio != 1.0f)
			{
				columnStyle.Width = (int)(140 * m_widthRatio);
			}
			else
				columnStyle.Width = 140;

			dgTableStyle.GridColumnStyles.Add(columnStyle);
			columnStyle = new DataGridTextBoxColumn();

			columnStyle.MappingName = "Artist";
			columnStyle.HeaderText = "Artist";
			columnStyle.ReadOnly = true;
			if (m_widthRatio != 1.0f)
			{
				columnStyle.Width = (int)(110 * m_widthRatio);
			}
			else
				columnStyle.Width = 110;

			dgTableStyle.GridColumnStyles.Add(columnStyle);
			columnStyle = new DataGridTextBoxColumn();

			columnStyle.MappingName = "Album";
			columnStyle.HeaderText = "Album";
			columnStyle.ReadOnly = true;
			if (m_widthRatio != 1.0f)
			{
				columnStyle.Width = (int)(107 * m_widthRatio);
			}
			else
				columnStyle.Width = 107;

			dgTableStyle.GridColumnStyles.Add(columnStyle);

			dgTableStyle.ColumnHeadersVisible = true;
			dgTableStyle.RowHeadersVisible = false;
			// Built-in grid sorting is off; sorting is done on the collection itself in
			// dgResults_MouseUp so row indexes keep matching m_resultTracks.
			dgTableStyle.AllowSorting = false;
			this.dgResults.TableStyles.Add(dgTableStyle);
			// 392 minus the grid's right edge (8 + 376) gives a right margin of 8.
			m_dgResultsRight = this.Width - this.dgResults.Right;

			// the background, before the first paint
			frmSearch_Resize(this, EventArgs.Empty);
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
		#endregion

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmSearch));
			this.txtSearchText = new System.Windows.Forms.TextBox();
			this.dgResults = new System.Windows.Forms.DataGrid();
			((System.ComponentModel.ISupportInitialize)(this.dgResults)).BeginInit();
			this.SuspendLayout();
			// 
			// txtSearchText
			// 
			this.txtSearchText.AutoSize = false;
			this.txtSearchText.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.txtSearchText.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((System.Byte)(0)));
			this.txtSearchText.Location = new System.Drawing.Point(8, 32);
			this.txtSearchText.MaxLength = 255;
			this.txtSearchText.Name = "txtSearchText";
			this.txtSearchText.Size = new System.Drawing.Size(280, 20);
			this.txtSearchText.TabIndex = 0;
			this.txtSearchText.Text = "enter artist, album or song name";
			this.txtSearchText.WordWrap = false;
			this.txtSearchText.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtSearchText_KeyDown);
			// 
			// dgResults
			// 
			this.dgResults.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.dgResults.CaptionFont = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel, ((System.Byte)(0)));
			this.dgResults.CaptionVisible = false;
			this.dgResults.DataMember = "";
			this.dgResults.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((System.Byte)(0)));
			this.dgResults.HeaderForeColor = System.Drawing.SystemColors.ControlText;
			this.dgResults.Location = new System.Drawing.Point(8, 64);
			this.dgResults.Name = "dgResults";
			this.dgResults.ParentRowsVisible = false;
			this.dgResults.ReadOnly = true;
			this.dgResults.RowHeaderWidth = 10;
			this.dgResults.Size = new System.Drawing.Size(376, 288);
			this.dgResults.TabIndex = 1;
			this.dgResults.MouseDown += new System.Windows.Forms.MouseEventHandler(this.dgResults_MouseDown);
			this.dgResults.Click += new System.EventHandler(this.dgResults_Click);
			this.dgResults.DoubleClick += new System.EventHandler(this.dgResults_DoubleClick);
			this.dgResults.MouseUp += new System.Windows.Forms.MouseEventHandler(this.dgResults_MouseUp);
			// 
			// frmSearch
			// 
			this.AutoScale = false;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.AutoScroll = false;
			this.BackColor = System.Drawing.Color.Lime;
			this.ClientSize = new System.Drawing.Size(392, 386);
			this.Controls.Add(this.dgResults);
			this.Controls.Add(this.txtSearchText);
			this.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((System.Byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "frmSearch";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Search";
			this.TransparencyKey = System.Drawing.Color.Lime;
			this.Resize += new System.EventHandler(this.frmSearch_Resize);
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Control_MouseDown);
			((System.ComponentModel.ISupportInitialize)(this.dgResults)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		#region Event Handlers
		private void Control_MouseDown(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				// Capture must be released first, or the mouse stays captured by the form and the
				// drag message has no effect.
				ReleaseCapture();
				SendMessage(Handle, WM_NCLBUTTONDOWN, HTCAPTION, 0 );
			}
		}

		private void picClose_Click()
		{
			this.FormClosed = true;
			this.Close();
		}

		private void picSearch_Click()
		{
			// Any non-empty text is searched, including the default prompt text still in the box.
			if (this.txtSearchText.Text.Length > 0)
			{
				Cursor.Current = Cursors.WaitCursor;
				m_resultTracks = m_mainForm.playerControl.TrackSearch(this.txtSearchText.Text);
				// a quick getter so that we know that our Library has been set to the main library
				m_mainForm.playerControl.Library.GetMusicPlaylistId();
				m_useMainLibrary = true;
				// Replaces any earlier results; the grid then shows the new collection through the
				// TrackCollection table style.
				this.dgResults.DataSource = m_resultTracks;
				this.dgResults.Refresh();
				Cursor.Current = Cursors.Default;
				// Fresh results start unsorted, so the first click on any header sorts ascending.
				m_lastAlbumSortAsc = true;
				m_lastArtistSortAsc = true;
				m_lastNameSortAsc = true;

			}
			else
			{
				MessageBox.Show("No search text has been entered.", "SelteZo");
				this.txtSearchText.Focus();
			}

		}

		private void picPlay_Click()
		{
			if (this.picPlay.Enabled == true)
			{
				// CurrentRowIndex is -1 when no row is current, so nothing plays.
				if (dgResults.CurrentRowIndex >= 0)
				{
					try
					{
						// The row index is used straight into m_resultTracks, which works because
						// sorting reorders that same collection and rebinds it.
						m_mainForm.playerControl.playMediaPlayerTrack(m_resultTracks[dgResults.CurrentRowIndex], false, m_useMainLibrary, false);

					}
					catch(Exception)
					{
						// Column headers are double-clicked
					}
				}
			}
		}

		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			base.OnPaint (e);
			// Background
			e.Graphics.DrawImage(bmBackground, 0, 0, bmBackground.Width, bmBackground.Height);

			System.Drawing.StringFormat strFormat = new StringFormat(System.Drawing.StringFormat.GenericDefault);
			strFormat.Alignment = StringAlignment.Near;
            e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;


			// The title is drawn over the background at a fixed spot in the top-left corner on
			// every paint.
			e.Graphics.DrawString("Search Library", (new System.Drawing.Font("Arial", 13, System.Drawing.FontStyle.Bold)), new SolidBrush(Color.FromArgb(50, 50, 50)), new Rectangle(5, 4, 250, 30), strFormat);
		}

		private void txtSearchText_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// enter key pressed so process search text
			if (e.KeyCode == System.Windows.Forms.Keys.Enter)
			{
				// Enter goes through the same path as the Search button, including the empty-text
				// message.
				this.picSearch_Click();
			}
		}

		private void dgResults_DoubleClick(object sender, System.EventArgs e)
		{
			// Goes through picPlay_Click, so the Enabled check and the row check apply to
			// double-clicks too.
			picPlay_Click();
		}

		private void dgResults_Click(object sender, System.EventArgs e)
		{
		}

		private void dgResults_MouseUp(object sender, MouseEventArgs e)
		{
			System.Windows.Forms.DataGrid.HitTestInfo hitTest;

			// A null argument makes the hit test use the current cursor position instead of the
			// event coordinates.
			if(e == null)
			{
				int x = dgResults.PointToClient(Cursor.Position).X;
				int y = dgResults.PointToClient(Cursor.Position).Y;
				hitTest = dgResults.HitTest(x, y);				
			}
			else
			{
				hitTest = dgResults.HitTest(e.X, e.Y);
			}
			System.Windows.Forms.DataGrid.HitTestType hType = hitTest.Type;

			if(hType == System.Windows.Forms.DataGrid.HitTestType.ColumnHeader)
			{
				// A header release right after a divider drag only clears the resize flag and does
				// not sort.
				if (m_isColumnResize == false)
				{
					// Column numbers follow the order the styles were added in InitControls: Name,
					// Artist, Album.
					switch (hitTest.Column) {
						case 0:
							// Sorts in the stored direction and then flips it, so repeated clicks
							// on one header alternate ascending and descending.
							m_resultTracks.SortByName(m_lastNameSortAsc);
							m_lastNameSortAsc = !m_lastNameSortAsc;
							break;
						case 1:
							m_resultTracks.SortByArtist(m_lastArtistSortAsc);
							m_lastArtistSortAsc = !m_lastArtistSortAsc;
							break;
						case 2:
							m_resultTracks.SortByAlbum(m_lastAlbumSortAsc);
							m_lastAlbumSortAsc = !m_lastAlbumSortAsc;
							break;
						default :
							break;
					}
					// Rebinding makes the grid show the collection's new order.
					dgResults.SetDataBinding(m_resultTracks, string.Empty);
					dgResults.Refresh();
				}
				else
					m_isColumnResize = false;
			}
			else
				if(hType == System.Windows.Forms.DataGrid.HitTestType.Cell)
			{
				// A click on any cell selects the whole row.
				dgResults.Select(hitTest.Row);
			}
		}

		private void dgResults_MouseDown(object sender, MouseEventArgs e)
		{
			// The hit test uses the cursor position rather than the event coordinates.
			int x = dgResults.PointToClient(Cursor.Position).X;
			int y = dgResults.PointToClient(Cursor.Position).Y;
			if (dgResults.HitTest(x, y).Type == System.Windows.Forms.DataGrid.HitTestType.ColumnResize)
				m_isColumnResize = true;
			else
				m_isColumnResize = false;
		}

		private void frmSearch_Resize(object sender, System.EventArgs e)
		{
			// When scaled, the form width is rebuilt from the grid's right edge plus the stored
			// margin, and the buttons are re-placed by their stored right-edge offsets.
			if (m_widthRatio != 1.0f)
			{
				this.Width = this.dgResults.Width + this.dgResults.Left + m_dgResultsRight;
				picClose.Size = new System.Drawing.Size(12, 12);
				picSearch.Size = new System.Drawing.Size(65, 20);
				picPlay.Size = new System.Drawing.Size(65, 20);
				picClose.Left = this.Width - m_picCloseLeft;
				picSearch.Left = this.Width - m_picSearchLeft;
				picPlay.Left = this.Width - m_picPlayLeft;
				// Divides the designed size by the ratio, e.g. 9 / 1.25 = 7.2 points.
				picSearch.Font = new Font("Arial", 9 / m_widthRatio);
				picPlay.Font = new Font("Arial", 9 / m_widthRatio);

				// Splits the grid width, less a scaled 25-unit allowance, evenly over the three
				// columns, e.g. (376 - 31.25) / 3 truncates to 114.
				int colWidth = (int)((dgResults.Width - (25 * m_widthRatio))/3);

				foreach(DataGridTextBoxColumn col in dgResults.TableStyles[0].GridColumnStyles)
				{
					col.Width = colWidth;
				}
			}
			else
			{
				// Unscaled, the form is forced back to its designed 392 by 386 size.
				this.Size = new Size(392, 386);
			}
			
			GraphicsPath backgroundPath = null;
			// The background is rebuilt at the current size on each resize, and OnPaint draws
			// whatever bitmap was built last.
			bmBackground = FormBackground.CreateBackground(this.Size, false, false, false, false, false, null, false, false, out backgroundPath);
		}
		#endregion

		#region Window Creation For XP
		protected override CreateParams CreateParams
		{
			get
			{
				CreateParams cp = base.CreateParams;
				// The tool-window extended style keeps the window out of the Alt+Tab list; it is
				// not applied in the designer.
				if (!this.DesignMode)
					cp.ExStyle |= 0x00000080; // WS_EX_TOOLWINDOW
				return cp;
			}
		}
		#endregion
	}
}
