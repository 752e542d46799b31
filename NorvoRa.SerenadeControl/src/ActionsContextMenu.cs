/*
 * Builds the application's main actions context menu and turns its clicks into calls on public
 * delegate fields that the host assigns. The fixed items are created once in InitializeComponent.
 * LoadPlaylists rebuilds the Pick Playlist and Post Playlist submenus from a playlist collection
 * and a collection of downloaded playlists, and addPlaylists recurses into nested playlists. Each
 * playlist item is a CustomMenuItem holding its DocPlaylist, so the shared click handlers read the
 * playlist back from the sender. A handler whose delegate is unassigned does nothing.
 */
using NorvoRa.SerenadeLibrary;
using System;
using System.Windows.Forms;

namespace NorvoRa.SerenadeControl
{
	/// <summary>
	/// Context menu whose items raise the delegate fields below; the host assigns those fields
	/// after construction and calls LoadPlaylists to fill the playlist submenus.
	/// </summary>
	public class ActionsContextMenu : System.Windows.Forms.ContextMenu
	{
        private MenuItem miShuffledPlaylists;
        /// <summary>
        /// Parent of the Pick Playlist submenu; LoadPlaylists replaces its children on every call,
        /// and its Enabled state follows whether any children remain.
        /// </summary>
        private CustomMenuItem ctxPickPlaylist;
        /// <summary>
        /// Parent of the Post Playlist submenu, rebuilt alongside ctxPickPlaylist but with items
        /// wired to the Publish handler.
        /// </summary>
        private CustomMenuItem ctxPostPlaylist;
        private CustomMenuItem mnuLocalPlaylists;
        private CustomMenuItem ctxKeepPlaylist;
        private MenuItem ctxFindMusic;
        private MenuItem ctxMakePlaylist;
        private MenuItem miSettings;
        private MenuItem ctxMakePlaylistFromHistory;
        private MenuItem ctxHelp;
        private MenuItem miAbout;
        private MenuItem miSeparator1;
        private MenuItem miLatestNews;
        private MenuItem ctxMakePlaylistFromSoundsLike;
        private MenuItem miSeparator4;
        private MenuItem ctxMakePlaylistFromGenre;
        private MenuItem miExit;
        private MenuItem ctxMakePlaylistFromEra;
        /// <summary>
        /// Collection passed to the most recent LoadPlaylists call.
        /// </summary>
        private DocPlaylistCollection playlists;
		
        /// <summary>
        /// Parameterless callback for the fixed menu commands; each field of this type stays null
        /// until the host assigns it, and every click handler checks for that before calling.
        /// </summary>
        public delegate void ActionsMenuEventHandler();
        public ActionsMenuEventHandler OnExitMenu;
        public ActionsMenuEventHandler OnAboutMenu;
        public ActionsMenuEventHandler OnOptionsMenu;
        public ActionsMenuEventHandler OnHelpMenu;
        public ActionsMenuEventHandler OnSearchMenu;
        public ActionsMenuEventHandler OnLatestNewsMenu;
        /// <summary>
        /// Receives which of the four Make Playlist submenu entries was clicked.
        /// </summary>
        public delegate void MakePlaylistActivatedEventHandler(MakePlaylistCategories makePlaylistCategory);
        public ActionsMenuEventHandler OnManagePlaylistMenu;
        public MakePlaylistActivatedEventHandler OnMakePlaylistActivated;
        /// <summary>
        /// Called with the DocPlaylist stored on the clicked Pick item; for a downloaded playlist
        /// this is a fresh object carrying only its name, the Shared flag and SirenPlaylistID.
        /// </summary>
        public PickPlaylistActivatedEventHandler OnPickPlaylistActivated;
        /// <summary>
        /// Called the same way for items under Post Playlist.
        /// </summary>
        public PickPlaylistActivatedEventHandler OnPublishPlaylistActivated;

        public ActionsContextMenu()
		{
            InitializeComponent();
		}

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.ctxPickPlaylist = new CustomMenuItem();
            this.ctxPostPlaylist = new CustomMenuItem();
            this.mnuLocalPlaylists = new CustomMenuItem();
            this.ctxKeepPlaylist = new CustomMenuItem();
            this.ctxMakePlaylist = new MenuItem();
            this.ctxFindMusic = new MenuItem();
            this.miSettings = new MenuItem();
            this.miSeparator1 = new MenuItem();
            this.miLatestNews = new MenuItem();
            this.ctxMakePlaylistFromSoundsLike = new MenuItem();
            this.ctxMakePlaylistFromGenre = new MenuItem();
            this.ctxMakePlaylistFromEra = new MenuItem();
            this.miAbout = new MenuItem();
            this.miSeparator4 = new MenuItem();
            this.ctxHelp = new MenuItem();
            this.miShuffledPlaylists = new MenuItem();
            this.ctxMakePlaylistFromHistory = new MenuItem();
            this.miExit = new MenuItem();
            // 
            // ctxPickPlaylist
            // 
            this.ctxPickPlaylist.Index = 1;
            this.ctxPickPlaylist.Text = "&Pick Playlist";
            // 
            // ctxPostPlaylist
            // 
            this.ctxPostPlaylist.Index = 4;
            this.ctxPostPlaylist.Text = "Pos&t Playlist";
            // 
            // mnuLocalPlaylists
            // 
            this.mnuLocalPlaylists.Index = 5;
            this.mnuLocalPlaylists.Text = "&Manage Downloaded Playlists...";
            this.mnuLocalPlaylists.Click += new System.EventHandler(ManagePlaylistMenuItem_Click);
            // 
            // ctxMakePlaylist
            // 
            this.ctxMakePlaylist.Index = 3;
            this.ctxMakePlaylist.Text = "&Make Playlist";
            this.ctxMakePlaylist.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.ctxMakePlaylistFromHistory,
            this.ctxMakePlaylistFromSoundsLike,
            this.ctxMakePlaylistFromGenre,
            this.ctxMakePlaylistFromEra});
            // 
            // ctxFindMusic
            // 
            this.ctxFindMusic.Index = 0;
            this.ctxFindMusic.Text = "Search &Library...";
            this.ctxFindMusic.Click += new System.EventHandler(SearchMenuItem_Click);
            // 
            // miSettings
            // 
            this.miSettings.Index = 7;
            this.miSettings.Text = "&Settings...";
            this.miSettings.Click += new System.EventHandler(OptionsMenuItem_Click);
            // 
            // miSeparator1
            // 
            this.miSeparator1.Index = 11;
            this.miSeparator1.Text = "-";
            // 
            // miLatestNews
            // 
            this.miLatestNews.Index = 8;
            this.miLatestNews.Text = "Latest &News...";
            this.miLatestNews.Click += new System.EventHandler(LatestNewsMenuItem_Click);
            // 
            // ctxMakePlaylistFromSoundsLike
            // 
            this.ctxMakePlaylistFromSoundsLike.Index = 0;
            this.ctxMakePlaylistFromSoundsLike.Text = "Songs that sound like this song";
            this.ctxMakePlaylistFromSoundsLike.Click += new System.EventHandler(MakePlaylistMenuItem_Click);
            // 
            // ctxMakePlaylistFromGenre
            // 
            this.ctxMakePlaylistFromGenre.Index = 1;
            this.ctxMakePlaylistFromGenre.Text = "Songs of this general style";
            this.ctxMakePlaylistFromGenre.Click += new System.EventHandler(MakePlaylistMenuItem_Click);
            // 
            // ctxMakePlaylistFromEra
            // 
            this.ctxMakePlaylistFromEra.Index = 2;
            this.ctxMakePlaylistFromEra.Text = "Songs from this era";
            this.ctxMakePlaylistFromEra.Click += new System.EventHandler(MakePlaylistMenuItem_Click);
            // 
            // miAbout
            // 
            this.miAbout.Index = 9;
            this.miAbout.Text = "&About Cynolor DJ...";
            this.miAbout.Click += new System.EventHandler(AboutMenuItem_Click);
            // 
            // miSeparator4
            // 
            this.miSeparator4.Index = 2;
            this.miSeparator4.Text = "-";
            // 
            // ctxHelp
            // 
            this.ctxHelp.Index = 10;
            this.ctxHelp.Text = "&Help...";
            this.ctxHelp.Click += new System.EventHandler(HelpMenuItem_Click);
            // 
            // miShuffledPlaylists
            // 
            this.miShuffledPlaylists.Index = 6;
            this.miShuffledPlaylists.Text = ("-");
            // 
            // ctxMakePlaylistFromHistory
            // 
            this.ctxMakePlaylistFromHistory.Index = 3;
            this.ctxMakePlaylistFromHistory.Text = "Songs I've listened to";
            this.ctxMakePlaylistFromHistory.Click += new System.EventHandler(MakePlaylistMenuItem_Click);
            // 
            // miExit
            // 
            this.miExit.Index = 12;
            this.miExit.Text = "E&xit";
            this.miExit.Click += new System.EventHandler(ExitMenuItem_Click);

            this.MenuItems.AddRange(new MenuItem[] {
            this.ctxFindMusic,
            this.ctxPickPlaylist,
            this.miSeparator4,
            this.ctxMakePlaylist,
            this.ctxPostPlaylist,
            this.mnuLocalPlaylists,
            this.miShuffledPlaylists,
            this.miSettings,
            this.miLatestNews,
            this.miAbout,
            this.ctxHelp,
            this.miSeparator1,
            this.miExit
            });
		}

        /// <summary>
        /// Post Playlist is enabled only when it already has child items, so an empty submenu is
        /// disabled.
        /// </summary>
        public void EnablePostPlaylist()
        {
            this.ctxPostPlaylist.Enabled = ctxPostPlaylist.MenuItems.Count > 0;
        }

        /// <summary>
        /// Rebuilds both submenus from scratch. Pick order is the "Cynolor DJ" playlist when it has
        /// children, then downloaded playlists, a separator, then the rest. Post follows the same
        /// order but leaves out smart playlists.
        /// </summary>
        public void LoadPlaylists(DocPlaylistCollection playlists, DocPublishedPlaylistCollection publishedPlaylists) 
        {
            this.playlists = playlists;
            // Both submenus are cleared first, so calling LoadPlaylists again replaces the old
            // entries rather than appending to them.
            ctxPickPlaylist.MenuItems.Clear();
            this.ctxPostPlaylist.MenuItems.Clear();

            // Build the Pick Playlist Menu
            CustomMenuItem pickPlaylistMenuItem;
                foreach (DocPlaylist pl in playlists)
                {
                    // Only the "Cynolor DJ" playlist with at least one child goes here. The second
                    // loop skips exactly this case so it is not listed twice.
                    if (pl.Name == "Cynolor DJ" && pl.Playlists.Count > 0)
                    {
                        // Menu text treats a single ampersand as a mnemonic marker, so each one is
                        // doubled; a playlist named "Rock & Roll" becomes "Rock && Roll" and still
                        // displays its ampersand.
                        pickPlaylistMenuItem = new CustomMenuItem(pl.Name.Replace("&", "&&"),
                            new System.EventHandler(this.PickPlaylistMenuItem_Click));
                        pickPlaylistMenuItem.ItemDocPlaylist = pl;
                        if (pl.Playlists != null && pl.Playlists.Count > 0)
                        {
                            // Nested playlists become nested submenus under this item, wired to
                            // the Pick handler.
                            addPlaylists(pl.Playlists, pickPlaylistMenuItem, true);
                        }
                        ctxPickPlaylist.MenuItems.Add(pickPlaylistMenuItem);
                        // Build the publish playlist menu
                        if (!pl.IsMaster && !pl.IsMusic && !pl.IsSmart)
                        {
                            // The same playlist appears under Post only when it is not a master,
                            // music or smart playlist; its children are then added with Publish
                            // handlers.
                            pickPlaylistMenuItem = new CustomMenuItem(pl.Name.Replace("&", "&&"),
                                new System.EventHandler(this.PublishPlaylistMenuItem_Click));
                            pickPlaylistMenuItem.ItemDocPlaylist = pl;
                            if (pl.Playlists != null && pl.Playlists.Count > 0)
                            {
                                addPlaylists(pl.Playlists, pickPlaylistMenuItem, false);
                            }
                            ctxPostPlaylist.MenuItems.Add(pickPlaylistMenuItem);
                        }
                    }
            }
            // Downloaded playlists are grouped under one "Downloaded Playlists" parent in each
            // submenu; when there are none, neither parent is added.
            if (publishedPlaylists.Count > 0) 
            {
                // Each submenu gets its own parent item, because one MenuItem instance can have
                // only one parent menu.
                CustomMenuItem pmiParent = new CustomMenuItem();
                pmiParent.Text = "Downloaded Playlists";

                CustomMenuItem ppmParent = new CustomMenuItem();
                ppmParent.Text = "Downloaded Playlists";
                foreach (DocPublishedPlaylist pl in publishedPlaylists) 
                {
                    pickPlaylistMenuItem = new CustomMenuItem (pl.Name.Replace("&", "&&"), new EventHandler (PickPlaylistMenuItem_Click));
                    // A new DocPlaylist is built from the published entry's name and
                    // SirenPlaylistID and marked Shared, so the click handler can pass it on like
                    // any other playlist.
                    DocPlaylist p = new DocPlaylist ();
                    p.Name = pl.Name;
                    p.Shared = true;
                    p.SirenPlaylistID = pl.SirenPlaylistID;
                    pickPlaylistMenuItem.ItemDocPlaylist = p;
                    pmiParent.MenuItems.Add (pickPlaylistMenuItem);

                    pickPlaylistMenuItem = new CustomMenuItem (pl.Name.Replace("&", "&&"), new EventHandler (PublishPlaylistMenuItem_Click));
                    // The Post copy gets its own DocPlaylist rather than sharing the one made for
                    // Pick.
                    p = new DocPlaylist ();
                    p.Name = pl.Name;
                    p.Shared = true;
                    p.SirenPlaylistID = pl.SirenPlaylistID;
                    pickPlaylistMenuItem.ItemDocPlaylist = p;
                    ppmParent.MenuItems.Add (pickPlaylistMenuItem);
                }
                this.ctxPickPlaylist.MenuItems.Add (pmiParent);
                this.ctxPostPlaylist.MenuItems.Add (ppmParent);
            }
            // Only one submenu receives a separator. Pick gets it when it already holds items;
            // otherwise Post gets it when it does. An empty Pick menu therefore gets none and
            // stays disabled at the end.
            if (ctxPickPlaylist.MenuItems.Count > 0)
            {
                MenuItem mnuItem = new MenuItem();
                mnuItem.Text = "-";
                this.ctxPickPlaylist.MenuItems.Add (mnuItem);
            }
            else if (ctxPostPlaylist.MenuItems.Count > 0)
            {
                MenuItem mnuItem = new MenuItem();
                mnuItem.Text = "-";
                this.ctxPostPlaylist.MenuItems.Add(mnuItem);
            }
            foreach (DocPlaylist pl in playlists)
            {
                // Skips the "Cynolor DJ" entry already placed first, using the same test as the
                // first loop; a "Cynolor DJ" with no children falls through and is listed among
                // the rest.
                if (pl.Name == "Cynolor DJ" && pl.Playlists.Count > 0)
                {
                    continue;
                }
                // Playlists named "Movies" or "Music", and master or music playlists, are never
                // listed in either submenu.
                if (pl.Name != "Movies" && pl.Name != "Music" &&
                    !pl.IsMaster && !pl.IsMusic)
                {
                    pickPlaylistMenuItem = new CustomMenuItem(pl.Name.Replace("&", "&&"),
                        new System.EventHandler(this.PickPlaylistMenuItem_Click));
                    pickPlaylistMenuItem.ItemDocPlaylist = pl;
                    if (pl.Playlists != null && pl.Playlists.Count > 0)
                    {
                        addPlaylists (pl.Playlists, pickPlaylistMenuItem, true);
                    }
                    ctxPickPlaylist.MenuItems.Add(pickPlaylistMenuItem);
                    // Build the publish playlist menu
                    if (!pl.IsMaster && !pl.IsMusic && !pl.IsSmart)
                    {
                        // Post again leaves out smart playlists; the master and music checks only
                        // repeat the outer filter.
                        pickPlaylistMenuItem = new CustomMenuItem(pl.Name.Replace("&", "&&"),
                            new System.EventHandler(this.PublishPlaylistMenuItem_Click));
                        pickPlaylistMenuItem.ItemDocPlaylist = pl;
                        if (pl.Playlists != null && pl.Playlists.Count > 0)
                        {
                            addPlaylists(pl.Playlists, pickPlaylistMenuItem, false);
                        }
                        ctxPostPlaylist.MenuItems.Add(pickPlaylistMenuItem);
                    }
                }
            }
            // Each submenu is enabled only if it ended up with at least one child, with a
            // separator counting as a child.
            this.ctxPickPlaylist.Enabled = ctxPickPlaylist.MenuItems.Count > 0;
            ctxPickPlaylist.Visible = false;
            ctxPickPlaylist.Visible = true;
            this.ctxPostPlaylist.Enabled = ctxPostPlaylist.MenuItems.Count > 0;
            ctxPostPlaylist.Visible = false;
            ctxPostPlaylist.Visible = true;
        }

        /// <summary>
        /// Adds one item per playlist under mnuItem and descends depth-first through each
        /// playlist's own Playlists. When pickPlaylist is true the items get the Pick handler, and
        /// when false they get the Publish handler; the same flag is passed down. For example, A
        /// containing B containing C yields the cascade A &gt; B &gt; C.
        /// </summary>
        public void addPlaylists(DocPlaylistCollection playlists, CustomMenuItem mnuItem, bool pickPlaylist)
        {
            CustomMenuItem pickPlaylistMenuItem = null;
            foreach (DocPlaylist pl in playlists)
            {
                if (pickPlaylist)
                {
                    pickPlaylistMenuItem = new CustomMenuItem(pl.Name.Replace("&", "&&"),
                        new System.EventHandler(this.PickPlaylistMenuItem_Click));
                }
                else
                {
                    pickPlaylistMenuItem = new CustomMenuItem(pl.Name.Replace("&", "&&"),
                        new System.EventHandler(this.PublishPlaylistMenuItem_Click));
                }
                pickPlaylistMenuItem.ItemDocPlaylist = pl;
                if (pl.Playlists != null && pl.Playlists.Count > 0)
                {
                    addPlaylists (pl.Playlists, pickPlaylistMenuItem, pickPlaylist);
                }
                mnuItem.MenuItems.Add(pickPlaylistMenuItem);
            }
        }

        /// <summary>
        /// Enables or disables one Make Playlist entry; a category outside the four handled cases
        /// changes nothing.
        /// </summary>
        public void SetMakePlaylistItemEnabled (MakePlaylistCategories makePlaylistCategory, bool enabled)
        {
            switch (makePlaylistCategory)
            {
                case MakePlaylistCategories.FromHistory:
                    ctxMakePlaylistFromHistory.Enabled = enabled;
                    break;
                case MakePlaylistCategories.FromSoundsLike:
                    ctxMakePlaylistFromSoundsLike.Enabled = enabled;
                    break;
                case MakePlaylistCategories.FromGenre:
                    ctxMakePlaylistFromGenre.Enabled = enabled;
                    break;
                case MakePlaylistCategories.FromEra:
                    ctxMakePlaylistFromEra.Enabled = enabled;
                    break;
            }
        }

        /// <summary>
        /// Each fixed-item handler forwards the click to its delegate and ignores sender and
        /// arguments.
        /// </summary>
        protected void LatestNewsMenuItem_Click(object sender, System.EventArgs e)
        {
            if (OnLatestNewsMenu != null)
                OnLatestNewsMenu();
        }

        protected void ExitMenuItem_Click(object sender, System.EventArgs e)
        {
            if (OnExitMenu != null)
                OnExitMenu();
        }

        protected void SearchMenuItem_Click(object sender, System.EventArgs e)
        {
            if (OnSearchMenu != null)
                OnSearchMenu();
        }

        protected void ManagePlaylistMenuItem_Click(object sender, System.EventArgs e)
        {
            if (OnManagePlaylistMenu != null)
                OnManagePlaylistMenu();
        }

        protected void OptionsMenuItem_Click(object sender, System.EventArgs e)
        {
            if (OnOptionsMenu != null)
                OnOptionsMenu();
        }

        protected void AboutMenuItem_Click(object sender, System.EventArgs e)
        {
            if (OnAboutMenu != null)
                OnAboutMenu();
        }

        protected void HelpMenuItem_Click(object sender, System.EventArgs e)
        {
            if (OnHelpMenu != null)
                OnHelpMenu();
        }

        /// <summary>
        /// The cast holds because every item wired to this handler is created as a CustomMenuItem.
        /// </summary>
        protected void PickPlaylistMenuItem_Click(object sender, System.EventArgs e)
        {
            CustomMenuItem mnu = (CustomMenuItem)sender;
            DocPlaylist pl = mnu.ItemDocPlaylist;

            if (OnPickPlaylistActivated != null)
                OnPickPlaylistActivated(pl);
        }

        protected void PublishPlaylistMenuItem_Click(object sender, System.EventArgs e)
        {
            CustomMenuItem mnu = (CustomMenuItem) sender;
            DocPlaylist pl = mnu.ItemDocPlaylist;

            if (OnPublishPlaylistActivated != null)
                OnPublishPlaylistActivated(pl);
        }

        /// <summary>
        /// Maps the clicked item back to its category by comparing sender with the four submenu
        /// fields; a sender matching none of them raises nothing.
        /// </summary>
        protected void MakePlaylistMenuItem_Click(object sender, System.EventArgs e)
        {
            if (OnMakePlaylistActivated == null)
                return;

            if (sender == this.ctxMakePlaylistFromHistory) {
                OnMakePlaylistActivated (MakePlaylistCategories.FromHistory);
            } else if (sender == this.ctxMakePlaylistFromSoundsLike) {
                OnMakePlaylistActivated (MakePlaylistCategories.FromSoundsLike);
            } else if (sender == this.ctxMakePlaylistFromGenre) {
                OnMakePlaylistActivated (MakePlaylistCategories.FromGenre);
            } else if (sender == this.ctxMakePlaylistFromEra) {
                OnMakePlaylistActivated (MakePlaylistCategories.FromEra);
            }
        }
    }

    /// <summary>
    /// MenuItem that carries the DocPlaylist it represents, so the shared Pick and Publish handlers
    /// can recover it from sender.
    /// </summary>
    public class CustomMenuItem : System.Windows.Forms.MenuItem
    {
        private NorvoRa.SerenadeLibrary.DocPlaylist itemDocPlaylist;

        /// <summary>
        /// Used for the "Downloaded Playlists" parents, whose text is set afterward and whose
        /// ItemDocPlaylist stays null.
        /// </summary>
        public CustomMenuItem() : base() { }

        public CustomMenuItem(string name, System.EventHandler eventMethod)
            : base(name, eventMethod) { }

        public NorvoRa.SerenadeLibrary.DocPlaylist ItemDocPlaylist
        {
            get { return itemDocPlaylist; }
            set { itemDocPlaylist = value; }
        }
    }
}
