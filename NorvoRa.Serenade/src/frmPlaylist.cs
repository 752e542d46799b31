/*
 * Shows a made playlist for editing and saving: each song becomes a PlaylistRow kept in m_rows,
 * and the owner-drawn list box holds one item per row at the same index. A selected item stands
 * for a checked song and is drawn with a tick in its box, and all items start selected. Save
 * collects the selected rows' tracks and, with a non-empty name, hands them to the player control;
 * FormClosed lets the caller know the window has gone.
 */
namespace NorvoRa.Serenade
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;

	using NorvoRa.SerenadeLibrary;

	/// <summary>
	/// The playlist window: a made playlist's songs in rows (checked rows stay in it), its name,
	/// and Save, which makes it a playlist of the player.
	/// </summary>
	public class frmPlaylist : System.Windows.Forms.Form
	{
		/// <summary>
		/// Set once the window is closed.
		/// </summary>
		public bool FormClosed = false;

		private frmMain m_mainForm;
		/// <summary>
		/// Parallel to lbTracks.Items: the row at index i supplies everything drawn for item i, so
		/// the two lists must grow together.
		/// </summary>
		private PlaylistRows m_rows = new PlaylistRows();
		private PlaylistListBox lbTracks;
		private TextBox txtName;
		private Button btnSave;
		private Button btnClose;

		public frmPlaylist(frmMain mainForm, string playlistName, TrackCollection tracks)
		{
			m_mainForm = mainForm;
			this.Text = "SelteZo Playlist";
			this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
			this.ClientSize = new Size(400, 420);
			this.StartPosition = FormStartPosition.Manual;

			txtName = new TextBox();
			txtName.Location = new Point(10, 10);
			txtName.Size = new Size(380, 20);
			txtName.Text = playlistName;

			lbTracks = new PlaylistListBox();
			lbTracks.Location = new Point(10, 40);
			lbTracks.Size = new Size(380, 330);
			lbTracks.DrawItem += new DrawItemEventHandler(lbTracks_DrawItem);
			lbTracks.SelectedIndexChanged += new EventHandler(lbTracks_SelectedIndexChanged);

			foreach (TrackEntry track in tracks)
			{
				PlaylistRow row = new PlaylistRow();
				// The track rides in Tag, so Save can get it back from the row without a second
				// list.
				row.Tag = track;
				row.lblSong.Text = track.Name;
				row.lblArtist.Text = track.Artist;
				row.lblDuration.Text = track.strTotalTime;
				row.picAlbum.Image = track.LoadImage(row.picAlbum.Size, false);
				m_rows.Add(row);
				// Only the count and the selection of these items matter, since drawing takes its
				// text from the row at the same index.
				lbTracks.Items.Add(track.ToString());
			}
			// every song starts in the playlist
			for (int i = 0; i < lbTracks.Items.Count; i++)
				lbTracks.SetSelected(i, true);
			// Called once all selections are set.
			lbTracks.UpdateSelectionsList();

			btnSave = new Button();
			btnSave.Location = new Point(234, 382);
			btnSave.Size = new Size(75, 26);
			btnSave.Text = "Save";
			btnSave.Click += new EventHandler(btnSave_Click);

			btnClose = new Button();
			btnClose.Location = new Point(315, 382);
			btnClose.Size = new Size(75, 26);
			btnClose.Text = "Close";
			// Close raises FormClosing, which sets FormClosed.
			btnClose.Click += new EventHandler(delegate { this.Close(); });

			this.Controls.Add(txtName);
			this.Controls.Add(lbTracks);
			this.Controls.Add(btnSave);
			this.Controls.Add(btnClose);
			// Set while closing, so a caller holding this window can tell it is gone before it is
			// disposed.
			this.FormClosing += new FormClosingEventHandler(delegate { FormClosed = true; });
		}

		public void DisableControls()
		{
			btnSave.Enabled = false;
		}

		public void EnableControls()
		{
			btnSave.Enabled = true;
		}

		// A row: its check box (in the playlist or not), the cover, the song, artist and length
		private void lbTracks_DrawItem(object sender, DrawItemEventArgs e)
		{
			// Indices beyond the rows, such as the -1 a list box may pass, draw nothing.
			if (e.Index < 0 || e.Index >= m_rows.Count)
				return;
			PlaylistRow row = m_rows[e.Index];
			Rectangle r = e.Bounds;
			e.Graphics.DrawImage(row.BackgroundImage, r);
			// The row's controls are a layout only: their offsets, added to the item's bounds,
			// place each part drawn here.
			Rectangle box = new Rectangle(r.X + row.picCheckBox.Left, r.Y + row.picCheckBox.Top, row.picCheckBox.Width, row.picCheckBox.Height);
			e.Graphics.FillRectangle(Brushes.White, box);
			e.Graphics.DrawRectangle(Pens.Gray, box);
			// The tick is two lines: from 3 px in and 8 px down, to 7 px in near the bottom, then
			// up to 3 px from the right and top.
			if ((e.State & DrawItemState.Selected) != 0)
			{
				e.Graphics.DrawLine(Pens.Black, box.Left + 3, box.Top + 8, box.Left + 7, box.Bottom - 3);
				e.Graphics.DrawLine(Pens.Black, box.Left + 7, box.Bottom - 3, box.Right - 3, box.Top + 3);
			}
			if (row.picAlbum.Image != null)
				e.Graphics.DrawImage(row.picAlbum.Image, r.X + row.picAlbum.Left, r.Y + row.picAlbum.Top, row.picAlbum.Width, row.picAlbum.Height);
			foreach (NorvoRa.SerenadeControl.TransparentPictureBox label in new NorvoRa.SerenadeControl.TransparentPictureBox[] { row.lblSong, row.lblArtist, row.lblDuration })
			{
				e.Graphics.DrawString(label.Text, label.Font, new SolidBrush(label.ForeColor), new Rectangle(r.X + label.Left, r.Y + label.Top, label.Width, label.Height));
			}
		}

		private void lbTracks_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Only the row whose selection flipped is redrawn, so its tick appears or clears
			// without repainting the whole list.
			int changed = lbTracks.ChangedIndex();
			if (changed >= 0)
				lbTracks.Invalidate(lbTracks.GetItemRectangle(changed));
		}

		/// <summary>
		/// The checked songs become a playlist of the player, under the name given.
		/// </summary>
		private void btnSave_Click(object sender, EventArgs e)
		{
			TrackCollection tracks = new TrackCollection();
			// Selected indices come in list order, so the saved playlist keeps the window's order.
			foreach (int index in lbTracks.SelectedIndices)
				tracks.Add((TrackEntry)m_rows[index].Tag, false);
			// A blank name or no checked song stops the save with a message and leaves the window
			// open.
			if (txtName.Text.Trim().Length == 0 || tracks.Count == 0)
			{
				m_mainForm.ApplicationMessageBoxOK("A playlist needs a name and at least one song.");
				return;
			}
			// A null result means the player control could not make the playlist; the window stays
			// open to try again.
			if (m_mainForm.playerControl.SavePlaylist(txtName.Text.Trim(), tracks, false, false) == null)
			{
				m_mainForm.ApplicationMessageBoxOK("SelteZo could not save the playlist to iTunes.");
				return;
			}
			// Counts only saves that succeeded.
			m_mainForm.appStats.PlaylistsSaved++;
			this.Close();
		}
	}
}
