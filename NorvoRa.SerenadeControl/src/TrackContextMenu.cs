/*
 * Builds the right-click menu for a track and turns each item selection into a call on one of its
 * public delegate fields, which the owner assigns. Before showing the menu, the owner calls
 * SetMenuItemsVisible to hide items and relabel Play for the current clip state. It also calls
 * LoadPlaylists to rebuild the Add to playlist submenu from a tree of DocPlaylist objects. Each
 * playlist item carries its DocPlaylist, which the click handler passes to OnAddPlaylistActivated.
 * The four Make playlist items share one handler that maps the clicked item to a
 * MakePlaylistCategories value.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using NorvoRa.SerenadeLibrary;

namespace NorvoRa.SerenadeControl
{
	/// <summary>
	/// Summary description for TrackContextMenu.
	/// </summary>
	public class TrackContextMenu : System.Windows.Forms.ContextMenu
	{
		#region Member Variables
		private System.Windows.Forms.MenuItem miMakePlaylist;
		private System.Windows.Forms.MenuItem miPlay;
		private System.Windows.Forms.MenuItem miDownload;
		private CustomMenuItem miAddToPlaylist;		
		private System.Windows.Forms.MenuItem miBuy; 
		private System.Windows.Forms.MenuItem miBuyCD; 
		private System.Windows.Forms.MenuItem miBuyAlbum; 
		private System.Windows.Forms.MenuItem miGetInfo; 
		private System.Windows.Forms.MenuItem miSep;		
		private System.Windows.Forms.MenuItem miDelete;
		private System.Windows.Forms.MenuItem miHistory;
		private System.Windows.Forms.MenuItem miSoundsLike;
		private System.Windows.Forms.MenuItem miGenre;
		private System.Windows.Forms.MenuItem miEra;
		/// <summary>
		/// Holds the last collection passed to LoadPlaylists; null until then.
		/// </summary>
		private DocPlaylistCollection playlists;
		#endregion Member Variables

		public TrackContextMenu()
		{
			InitializeComponent();		
		}

		#region Delegates

		// For triggering an event from the track context menu back 
		// to its parent to add the current track to a playlist.
		public delegate void AddPlaylistActivatedEventHandler(DocPlaylist playlist);
		/// <summary>
		/// These are public delegate fields rather than events, so owners assign or combine
		/// handlers directly. Every click handler checks its delegate for null and does nothing
		/// when it is unset.
		/// </summary>
		public AddPlaylistActivatedEventHandler OnAddPlaylistActivated;

		// For triggering an event from the track context menu back 
		// to its parent to create a playlist based on the current track.
		public delegate void MakePlaylistActivatedEventHandler(MakePlaylistCategories makePlaylistCategory);
		public MakePlaylistActivatedEventHandler OnMakePlaylistActivated;

		public delegate void TrackMenuEventHandler();
		public TrackMenuEventHandler OnPlayMenu;
		public TrackMenuEventHandler OnDownloadMenu;
		public TrackMenuEventHandler OnRemoveMenu;
		public TrackMenuEventHandler OnBuySongMenu;
		public TrackMenuEventHandler OnBuyCDMenu;
		public TrackMenuEventHandler OnBuyAlbumMenu;
		public TrackMenuEventHandler OnGetInfoMenu;
		#endregion Delegates


		#region Windows Form Designer generated code
		/// <summary>
		/// Adds the ten top-level items in display order, with miSep's "-" text drawn as a
		/// separator, and nests the four Make playlist items. The sub-items' Index values, not
		/// their AddRange order, set their final positions. Add to playlist gets no Click handler,
		/// since its children come from LoadPlaylists.
		/// </summary>
		private void InitializeComponent()
		{
			this.miMakePlaylist = new System.Windows.Forms.MenuItem();
			this.miPlay = new System.Windows.Forms.MenuItem();
			this.miDownload = new System.Windows.Forms.MenuItem();
			this.miAddToPlaylist = new CustomMenuItem();		
			this.miBuy = new System.Windows.Forms.MenuItem();
			this.miBuyCD = new System.Windows.Forms.MenuItem();
			this.miBuyAlbum = new System.Windows.Forms.MenuItem();
			this.miGetInfo = new System.Windows.Forms.MenuItem();
			this.miSep = new System.Windows.Forms.MenuItem();
			this.miDelete = new System.Windows.Forms.MenuItem();
			this.miHistory = new System.Windows.Forms.MenuItem();
			this.miSoundsLike = new System.Windows.Forms.MenuItem();
			this.miGenre = new System.Windows.Forms.MenuItem();
			this.miEra = new System.Windows.Forms.MenuItem();
			// 
			// TrackContextMenu
			// 
			this.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {this.miPlay, this.miDownload, this.miMakePlaylist, this.miAddToPlaylist, this.miBuy, this.miBuyAlbum, this.miBuyCD, this.miGetInfo, this.miSep, this.miDelete});
			// 
			// miPlay
			// 
			this.miPlay.Index = 0;
			this.miPlay.Text = "&Play song";
			this.miPlay.Click += new System.EventHandler(this.PlayMenuItem_Click);
			// 
			// miDownload
			// 
			this.miDownload.Index = 1;
			this.miDownload.Text = "&Download free song";
			this.miDownload.Click += new System.EventHandler(this.DownloadMenuItem_Click);
			// 
			// miMakePlaylist
			// 
			this.miMakePlaylist.Index = 2;
			this.miMakePlaylist.Text = "&Make playlist";
			this.miMakePlaylist.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {this.miHistory, this.miSoundsLike, this.miGenre, this.miEra });
			// 
			// miAddToPlaylist
			// 
			this.miAddToPlaylist.Index = 3;
			this.miAddToPlaylist.Text = "&Add to playlist";
			// 
			// miBuy
			// 
			this.miBuy.Index = 4;
			this.miBuy.Text = "&Buy song...";
			this.miBuy.Click += new System.EventHandler(this.BuySongMenuItem_Click);
			//
			// miBuyAlbum
			//
			this.miBuyAlbum.Index = 5;
			this.miBuyAlbum.Text = "Buy a&lbum...";
			this.miBuyAlbum.Click += new System.EventHandler(this.BuyAlbumMenuItem_Click);
			// 
			// miBuyCD
			// 
			this.miBuyCD.Index = 6;
			this.miBuyCD.Text = "Buy &CD...";
			this.miBuyCD.Click += new System.EventHandler(this.BuyCDMenuItem_Click);
			// 
			// miGetInfo
			//
			this.miGetInfo.Index = 7;
			this.miGetInfo.Text = "&Get Info...";
			this.miGetInfo.Click += new System.EventHandler(this.GetInfoMenuItem_Click);
			//
			// miSep
			//
			this.miSep.Index = 8;
			this.miSep.Text = "-";
			// 
			// miDelete
			// 
			this.miDelete.Index = 9;
			this.miDelete.Text = "&Remove from PlayStream";
			this.miDelete.Click += new System.EventHandler(this.RemoveMenuItem_Click);
			//
			// miSoundsLike
			//
			this.miSoundsLike.Index = 0;
			this.miSoundsLike.Text = "Songs that sound like this song";
			this.miSoundsLike.Click += new System.EventHandler(MakePlaylistMenuItem_Click);
			//
			// miGenre
			//
			this.miGenre.Index = 1;
			this.miGenre.Text = "Songs of this general style";
			this.miGenre.Click += new System.EventHandler(MakePlaylistMenuItem_Click);
			//
			// miEra
			//
			this.miEra.Index = 2;
			this.miEra.Text = "Songs from this era";
			this.miEra.Click += new System.EventHandler(MakePlaylistMenuItem_Click);
			//
			// miHistory
			//
			this.miHistory.Index = 3;
			this.miHistory.Text = "Songs I've listened to";
			this.miHistory.Click += new System.EventHandler(MakePlaylistMenuItem_Click);
		}
		#endregion

		#region Methods
		#region SetMenuItemsVisible
		/// <summary>
		/// Applies one flag per item in a single call; shown items are re-enabled, but hidden ones
		/// keep their last Enabled value. miBuyAlbum follows isFreeSong, and the separator always
		/// shows and hides together with Remove.
		/// </summary>
		public void SetMenuItemsVisible(	bool playVisible, 
											bool clipPlaying, 
											bool clipPaused, 
											bool clipLoading, 
											bool playSong,
											bool makePlaylistVisible,
											bool addToListVisible, 
											bool addToPlaylist, 
											bool buySongVisible,
											bool buyCDVisible,
											bool getInfoVisible,
											bool removeVisible, 
											bool freeDownloadVisible, 
											bool isFreeSong
										)
		{

			// Set the play menu item's visible property
			if (playVisible == true)
			{
				this.miPlay.Visible = true;
				this.miPlay.Enabled = true;

				// Now make sure the text is correct
				if (clipPaused == true)
				{
					this.miPlay.Text = "&Resume clip";
				}
				else if (clipPlaying == true)
				{
					this.miPlay.Text = "&Pause clip";
				}
				else if (clipLoading == true)
				{
					// Stays visible but disabled while the clip loads, until a later call with
					// playVisible true re-enables it.
					this.miPlay.Text = "Loading clip";
					this.miPlay.Enabled = false;
				}
				else
				{
					this.miPlay.Text = (playSong == true) ? "&Play song" : "&Play clip";
				}
			}
			else
			{
				this.miPlay.Visible = false;
			}

			// Set the Download menu item's visible property
			if (freeDownloadVisible == true)
			{
				this.miDownload.Visible = true;
				this.miDownload.Enabled = true;
			}
			else
			{
				this.miDownload.Visible = false;
			}

			this.miMakePlaylist.Visible = makePlaylistVisible;

			if (addToListVisible == true)
			{
				miAddToPlaylist.Visible = true;
				// Only the label changes; the listed entries still come from the last
				// LoadPlaylists call.
				this.miAddToPlaylist.Text = (addToPlaylist) ? "&Add to playlist" : "&Add to wishlist";
			}
			else
			{
				miAddToPlaylist.Visible = false;
			}

			this.miBuy.Visible = buySongVisible;
			this.miBuyCD.Visible = buyCDVisible;
			this.miGetInfo.Visible = getInfoVisible;
			this.miBuyAlbum.Visible = isFreeSong;

			if (removeVisible == true)
			{
				this.miSep.Visible = true;
				this.miDelete.Visible = true;
			}
			else
			{
				this.miSep.Visible = false;
				this.miDelete.Visible = false;
			}
		}
		#endregion SetMenuItemsVisible

		#region LoadPlaylists
		/// <summary>
		/// Replaces the submenu contents rather than appending, so a second call with a new
		/// collection leaves no stale entries. The submenu is disabled when the collection is
		/// empty.
		/// </summary>
		public void LoadPlaylists(DocPlaylistCollection playlists)
		{
			this.playlists = playlists;

			// Remove the old playlist menu items
			this.miAddToPlaylist.MenuItems.Clear();
			
			// Add the playlist menu items
			foreach (DocPlaylist aPlaylist in playlists)
			{
				// Ampersands are doubled so a name such as "Rock & Roll" shows the character
				// instead of marking a mnemonic.
				CustomMenuItem aMenuItem = new CustomMenuItem(aPlaylist.Name.Replace("&", "&&"), new System.EventHandler(this.AddPlaylistMenuItem_Click));
				aMenuItem.ItemDocPlaylist = aPlaylist;
				if (aPlaylist.Playlists != null && aPlaylist.Playlists.Count > 0)
				{
					addPlaylists(aPlaylist.Playlists, aMenuItem);
				}
				this.miAddToPlaylist.MenuItems.Add(aMenuItem);
			}
			this.miAddToPlaylist.Enabled = this.miAddToPlaylist.MenuItems.Count > 0;

			// To fix visual fm draw problems
			this.miAddToPlaylist.Visible = false; this.miAddToPlaylist.Visible = true; 
		}
		#endregion LoadPlaylists

		/// <summary>
		/// Adds one menu level per nested collection, recursing into each child's Playlists; an
		/// empty or null child collection ends that branch. Each item at any depth raises
		/// AddPlaylistMenuItem_Click with its own DocPlaylist. The tree must not contain cycles,
		/// since nothing limits the depth.
		/// </summary>
		public void addPlaylists(DocPlaylistCollection playlists, CustomMenuItem mnuItem)
		{
			foreach (DocPlaylist aPlaylist in playlists)
			{
				CustomMenuItem aMenuItem = new CustomMenuItem(aPlaylist.Name.Replace("&", "&&"), new System.EventHandler(this.AddPlaylistMenuItem_Click));
				aMenuItem.ItemDocPlaylist = aPlaylist;
				if (aPlaylist.Playlists != null)
				{
					addPlaylists(aPlaylist.Playlists, aMenuItem);
				}
				mnuItem.MenuItems.Add(aMenuItem);
			}
		}

		#region SetMakePlaylistItemEnabled
		/// <summary>
		/// Enables or disables one Make playlist sub-item; a category other than the four listed
		/// changes nothing.
		/// </summary>
		public void SetMakePlaylistItemEnabled(MakePlaylistCategories makePlaylistCategory, bool enabled)
		{
			switch (makePlaylistCategory)
			{
				case MakePlaylistCategories.FromHistory:
					this.miHistory.Enabled = enabled;
					break;
				case MakePlaylistCategories.FromSoundsLike:
					this.miSoundsLike.Enabled = enabled;
					break;
				case MakePlaylistCategories.FromGenre:
					this.miGenre.Enabled = enabled;
					break;
				case MakePlaylistCategories.FromEra:
					this.miEra.Enabled = enabled;
					break;
				default:
					break;
			}
		}
		#endregion SetMakePlaylistItemEnabled
		#endregion Methods

		#region MenuItem Event Handlers
		#region Play menu item was clicked
		protected void PlayMenuItem_Click(object sender, System.EventArgs e)
		{
			if (OnPlayMenu != null)
			{
				OnPlayMenu();
			}
		}
		#endregion Play menu item was clicked

		#region Download menu item was clicked
		protected void DownloadMenuItem_Click(object sender, System.EventArgs e)
		{
			if (OnDownloadMenu != null)
				OnDownloadMenu();
		}
		#endregion Download menu item was clicked

		#region Buy Song menu item was clicked
		protected void BuySongMenuItem_Click(object sender, System.EventArgs e)
		{
			if (OnBuySongMenu != null)
				OnBuySongMenu();
		}
		#endregion Buy Song menu item was clicked

		#region Buy CD menu item was clicked
		protected void BuyCDMenuItem_Click(object sender, System.EventArgs e)
		{
			if (OnBuyCDMenu != null)
				OnBuyCDMenu();
		}
		#endregion Buy CD menu item was clicked

		#region Buy Album menu item was clicked
		protected void BuyAlbumMenuItem_Click(object sender, System.EventArgs e)
		{
			if (OnBuyAlbumMenu != null)
				OnBuyAlbumMenu();
		}
		#endregion Buy Album menu item was clicked

		#region Get Info menu item was clicked
		protected void GetInfoMenuItem_Click(object sender, System.EventArgs e)
		{
			if (OnGetInfoMenu != null)
				OnGetInfoMenu();
		}
		#endregion Get Info menu item was clicked

		#region Remove menu item was clicked
		protected void RemoveMenuItem_Click(object sender, System.EventArgs e)
		{
			if (OnRemoveMenu != null)
				OnRemoveMenu();
		}
		#endregion Remove menu item was clicked
 
		#region Add Playlist menu item was clicked
		protected void AddPlaylistMenuItem_Click(object sender, System.EventArgs e)
		{
			// The cast holds because only items built by LoadPlaylists and addPlaylists are wired
			// to this handler.
			CustomMenuItem mnuItem = (CustomMenuItem)sender;

			DocPlaylist docPlaylist = mnuItem.ItemDocPlaylist;

			if (this.OnAddPlaylistActivated != null)
			{
				this.OnAddPlaylistActivated(docPlaylist);
			}
		}
		#endregion Add Playlist menu item was clicked

		#region Make Playlist menu item was clicked
		protected void MakePlaylistMenuItem_Click(object sender, System.EventArgs e)
		{

			// Returns before checking the sender when no handler is assigned; a sender that is
			// none of the four items raises nothing.
			if (this.OnMakePlaylistActivated == null)
				return;

			if (sender == this.miHistory)
				this.OnMakePlaylistActivated(MakePlaylistCategories.FromHistory);
			else if (sender == this.miSoundsLike)
				this.OnMakePlaylistActivated(MakePlaylistCategories.FromSoundsLike);
			else if (sender == this.miGenre)
				this.OnMakePlaylistActivated(MakePlaylistCategories.FromGenre);
			else if (sender == this.miEra)
				this.OnMakePlaylistActivated(MakePlaylistCategories.FromEra);

		}
		#endregion Make Playlist menu item was clicked
		#endregion MenuItem Event Handlers
	}
}
