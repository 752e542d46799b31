/*
 * Shows the playlist as an owner-drawn, multi-select list box and tells the caller which single
 * index a selection change affected. PlaylistListBox keeps a snapshot of the selected indices in a
 * 500-slot array, with -1 marking unused slots. ChangedIndex compares the live selection against
 * that snapshot, then takes a new snapshot, so each call reports the change since the previous
 * call or since UpdateSelectionsList. PlaylistRow is a fixed 370x53 control with a check-box
 * picture, an album picture and three text labels. All rows and labels share one static background
 * bitmap. PlaylistRows is a typed list of these rows.
 */
using System;
using System.IO;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Reflection;
using System.Drawing.Imaging;
using System.Resources;
using System.Web;

using AxShockwaveFlashObjects;
using NorvoRa.SerenadeControl;
using UtilityLibrary;
using UtilityLibrary.TrackDataSource;
using UtilityLibrary.WinControls;
using UtilityLibrary.WinControls.KeyMouseHooking;

using System.Collections.Generic;

namespace NorvoRa.Serenade
{
    //================================================================================
    //
    // PlaylistListBox
    // - used to ID changes
    //
    //================================================================================
    /// <summary>
    /// Custom ListBox object for the Playlist ListBox. Set to Owner Drawn at constructor.
    /// </summary>
    public class PlaylistListBox : ListBox
    {
        /// <summary>
        /// Selected indices from the last snapshot, packed from slot 0, with -1 filling the rest;
        /// -1 works as a sentinel because list box indices are never negative, and the snapshot
        /// holds at most 500 indices.
        /// </summary>
        int[] prevSelections = new int[500];
        
        /// <summary>
        /// ItemHeight 53 matches the height PlaylistRow gives itself, so one row fills one
        /// owner-drawn item; MultiSimple lets each click toggle an item on its own.
        /// </summary>
        public PlaylistListBox()
        {
            this.DrawMode = DrawMode.OwnerDrawFixed;
            this.ItemHeight = 53;
            this.MultiColumn = false;
            this.ScrollAlwaysVisible = true;
            this.SelectionMode = SelectionMode.MultiSimple;

            for (int i = 0; i < 500; ++i)
            {
                prevSelections[i] = -1;
            }
        }

        /// <summary>
        /// Re-baselines the snapshot without reporting anything, so the next ChangedIndex call
        /// compares against the current selection; the array is recreated so entries from a larger
        /// earlier selection cannot survive.
        /// </summary>
        public void UpdateSelectionsList()
        {
            prevSelections = new int[500];
            for (int i = 0; i < 500; ++i)
            {
                prevSelections[i] = -1;
            }
            this.SelectedIndices.CopyTo(prevSelections, 0);
        }

        /// <summary>
        /// Returns the first index that was deselected, or if none, the first newly selected one,
        /// or -1 if nothing changed. Example: snapshot {2,5}, now {2} gives 5; snapshot {2}, now
        /// {2,7} gives 7. If an index was removed and another added, the removal wins.
        /// </summary>
        public int ChangedIndex()
        {
            int index = -1;

            bool found = false;
            // check for deselections (ctrl) deletions of tracks (shift, click, shift-delete)
            for (int i = 0; i < prevSelections.Length; ++i)
            {
                found = false;
                // CopyTo fills the snapshot from slot 0 without gaps, so the first -1 ends the
                // stored list.
                if (prevSelections[i] == -1)
                {
                    break;
                }

                for (int j = 0; j < this.SelectedIndices.Count; ++j)
                {
                    if (this.SelectedIndices[j] == prevSelections[i])
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    index = prevSelections[i];
                    break;
                }
            }

            // check for selctions (ctrl)
            if (index == -1)
            {
                // Runs only when no deselection was found: looks for a current index that the
                // snapshot lacks.
                for (int i = 0; i < this.SelectedIndices.Count; ++i)
                {
                    found = false;
                    for (int j = 0; j < prevSelections.Length; ++j)
                    {
                        if (prevSelections[j] == -1)
                        {
                            break;
                        }
                        if (this.SelectedIndices[i] == prevSelections[j])
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        index = this.SelectedIndices[i];
                        break;
                    }
                }
            }

            // Snapshots the current state so the next call reports only changes made after this
            // one.
            prevSelections = new int[500];
            for (int i = 0; i < 500; ++i)
            {
                prevSelections[i] = -1;
            }
            this.SelectedIndices.CopyTo(prevSelections, 0);

            return index;
        }
    }


    //================================================================================
    //
    // PlaylistRow
    //
    //================================================================================
    /// <summary>
    /// Represents a playlist row.
    /// </summary>
    public class PlaylistRow : Control
    {
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// The bitmap is loaded once per type from the embedded resource and shared by every row;
        /// the resource name must match the embedded name exactly.
        /// </summary>
        private static string imageName = "NorvoRa.Serenade.Resources.graylabel_background.png";
        private static Stream strm = typeof(PlaylistRow).Assembly.GetManifestResourceStream(imageName);
        private static Bitmap bmp = new Bitmap(strm);
        private static Image bgImage = (Image)(new ResourceManager(typeof(PlaylistRow))).GetObject("$this.BackgroundImage");
        public System.Windows.Forms.PictureBox picCheckBox;
        public System.Windows.Forms.PictureBox picAlbum;
        public TransparentPictureBox lblSong;
        public TransparentPictureBox lblArtist;
        public TransparentPictureBox lblDuration;

        /// <summary>
        /// Returns the shared static bitmap, not a per-control image, so anything drawn on it shows
        /// in every row.
        /// </summary>
        public Bitmap BackgroundImage
        {
            get
            {
                return bmp;
            }
        }


        /// <summary>
		/// public Constructor.
		/// </summary>
		public PlaylistRow()
		{
			// Must run first, because it creates picCheckBox and picAlbum, which Copy reads and
			// writes.
			InitializeComponent();

            // label

            lblSong = new TransparentPictureBox(true);
            lblArtist = new TransparentPictureBox(true);
            lblDuration = new TransparentPictureBox(true);

            // The label background grey is set here and not in Copy, so copies get it only through
            // this constructor.
            lblSong.BackColor = Color.FromArgb(196, 196, 196);
            lblArtist.BackColor = Color.FromArgb(196, 196, 196);
            lblDuration.BackColor = Color.FromArgb(196, 196, 196);

            lblSong.Font = new System.Drawing.Font("Arial", 8, FontStyle.Bold);
            lblArtist.Font = new System.Drawing.Font("Arial", 7, FontStyle.Regular);
            lblDuration.Font = new System.Drawing.Font("Arial", 7, FontStyle.Regular);

            lblSong.TextOffset = 0;
            lblArtist.TextOffset = 0;
            lblDuration.TextOffset = 0;

            lblSong.CenterText = false;
            lblArtist.CenterText = false;
            lblDuration.CenterText = false;

            lblSong.ForeColor = Color.FromArgb(50, 50, 50);
            lblArtist.ForeColor = Color.FromArgb(50, 50, 50);
            lblDuration.ForeColor = Color.FromArgb(50, 50, 50);

            // The labels start at x=80, just right of the album picture, which spans x 34 to 74.
            // They are stacked at y 6, 21 and 34 to fit the 53-pixel row height.
            lblSong.Location = new Point(80, 6);
            lblArtist.Location = new Point(80, 21);
            lblDuration.Location = new Point(80, 34);

            lblSong.Size = new Size(250, 14);
            lblArtist.Size = new Size(250, 12);
            lblDuration.Size = new Size(250, 12);

            // All three labels draw over the same bitmap as the row, so their text appears on the
            // row's own background.
            this.lblSong.Image = bmp;
            this.lblArtist.Image = bmp;
            this.lblDuration.Image = bmp;

            this.Controls.Add(this.lblSong);
            this.Controls.Add(this.lblArtist);
            this.Controls.Add(this.lblDuration);
		}

        /// <summary>
        /// public Copy method to copy this PlaylistRow.
        /// </summary>
        public PlaylistRow Copy()
        {
            // The copy is built through the constructor, so it gets its own label and picture
            // controls. Images, fonts and tags are assigned by reference, so source and copy share
            // those objects. The static background needs no copying.
            PlaylistRow tmpPlaylistRow = new PlaylistRow();

            tmpPlaylistRow.Tag = this.Tag;
            tmpPlaylistRow.picAlbum.Image = this.picAlbum.Image;

            tmpPlaylistRow.lblSong.Text = this.lblSong.Text;
            tmpPlaylistRow.lblSong.Font = this.lblSong.Font;
            tmpPlaylistRow.lblSong.Size = this.lblSong.Size;
            tmpPlaylistRow.lblSong.Location = this.lblSong.Location;
            tmpPlaylistRow.lblArtist.Text = this.lblArtist.Text;
            tmpPlaylistRow.lblArtist.Font = this.lblArtist.Font;
            tmpPlaylistRow.lblArtist.Size = this.lblArtist.Size;
            tmpPlaylistRow.lblArtist.Location = this.lblArtist.Location;
            tmpPlaylistRow.lblDuration.Text = this.lblDuration.Text;
            tmpPlaylistRow.lblDuration.Font = this.lblDuration.Font;
            tmpPlaylistRow.lblDuration.Size = this.lblDuration.Size;
            tmpPlaylistRow.lblDuration.Location = this.lblDuration.Location;

            tmpPlaylistRow.picCheckBox.Image = this.picCheckBox.Image;
            tmpPlaylistRow.picCheckBox.Tag = this.picCheckBox.Tag;

            return tmpPlaylistRow;
        }

        #region Component Designer generated code

		/// <summary>
		/// Places the 16x16 check box at (11,18) and the 40x40 album picture at (34,6) inside a
		/// 370x53 row.
		/// </summary>
		private void InitializeComponent()
		{
            this.picCheckBox = new System.Windows.Forms.PictureBox();
            this.picAlbum = new System.Windows.Forms.PictureBox();
            this.SuspendLayout();
            // 
            // picCheckBox
            // 
            this.picCheckBox.BackColor = System.Drawing.Color.White;
            this.picCheckBox.ForeColor = System.Drawing.SystemColors.ControlText;
            this.picCheckBox.Location = new System.Drawing.Point(11, 18);
            this.picCheckBox.Name = "picCheckBox";
            this.picCheckBox.Size = new System.Drawing.Size(16, 16);
            this.picCheckBox.TabIndex = 0;
            this.picCheckBox.TabStop = false;
            // 
            // picAlbum
            // 
            this.picAlbum.BackColor = System.Drawing.Color.White;
            this.picAlbum.ForeColor = System.Drawing.SystemColors.ControlText;
            this.picAlbum.Location = new System.Drawing.Point(34, 6);
            this.picAlbum.Name = "picAlbum";
            this.picAlbum.Size = new System.Drawing.Size(40, 40);
            this.picAlbum.TabIndex = 1;
            this.picAlbum.TabStop = false;
            // 
            // PlaylistRow
            // 
            this.Controls.Add(this.picAlbum);
            this.Controls.Add(this.picCheckBox);
            this.Name = "PlaylistRow";
            this.Size = new System.Drawing.Size(370, 53);
            this.ResumeLayout(false);
        }

        #endregion
    }


    //================================================================================
    //
    // PlaylistRows
    //
    //================================================================================
    /// <summary>
    /// Strongly typed collection of PlaylistRow.
    /// </summary>
    public class PlaylistRows : System.Collections.CollectionBase
    {
	    public PlaylistRows()
	    {
	    }
        /// <summary>
        /// Rows are kept in insertion order; InsertAt shifts later rows up by one.
        /// </summary>
        public void Add( PlaylistRow row ) 
        {
		    List.Add( row );
	    }

        public PlaylistRow this[int index]  
        {
            get 
            {
                // The cast assumes only PlaylistRow objects were added, which Add and InsertAt
                // ensure.
                return( (PlaylistRow)List[index] );
            }
        }

        public void InsertAt(PlaylistRow row, int insertIndex)
        {
            List.Insert(insertIndex, row);
        }
    }

    /// <summary>
    /// A parameterless notification with no return value.
    /// </summary>
    public delegate void OnFirstTimeInvokingAppHandler();
}
