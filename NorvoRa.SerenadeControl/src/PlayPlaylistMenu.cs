/*
 * Builds a context menu holding only a Pick Playlist submenu and reports the chosen playlist
 * through OnPickPlaylistActivated. LoadPlaylists clears the submenu and refills it from a playlist
 * collection and the downloaded playlists, and addPlaylists recurses into nested playlists. Each
 * item is a CustomMenuItem carrying its DocPlaylist, which the click handler reads back from the
 * sender.
 */
using NorvoRa.SerenadeLibrary;
using System;
using System.Windows.Forms;

namespace NorvoRa.SerenadeControl
{
    /// <summary>
    /// Pick-only counterpart of the Pick Playlist submenu in ActionsContextMenu. It is built in the
    /// same order: "Cynolor DJ" with children, downloaded playlists, separator, then the rest.
    /// </summary>
    public class PlayPlaylistMenu : System.Windows.Forms.ContextMenu
    {
        /// <summary>
        /// The single top-level item; every playlist entry hangs beneath it.
        /// </summary>
        private CustomMenuItem ctxPickPlaylist;
        /// <summary>
        /// Collection passed to the latest LoadPlaylists call.
        /// </summary>
        private DocPlaylistCollection playlists;

        public PlayPlaylistMenu()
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
            this.MenuItems.AddRange(new MenuItem[] {
            this.ctxPickPlaylist});
            // 
            // ctxPickPlaylist
            // 
            this.ctxPickPlaylist.Index = 0;
            this.ctxPickPlaylist.Text = "&Pick Playlist";
        }

        /// <summary>
        /// Stays null until the host assigns it; the click handler checks before calling.
        /// </summary>
        public PickPlaylistActivatedEventHandler OnPickPlaylistActivated;

        public void LoadPlaylists(DocPlaylistCollection playlists, DocPublishedPlaylistCollection publishedPlaylists)
        {
            this.playlists = playlists;
            // Cleared first, so a repeated call replaces the previous entries.
            ctxPickPlaylist.MenuItems.Clear();

            // Build the Pick Playlist Menu
            CustomMenuItem menuItem;
                foreach (DocPlaylist pl in playlists)
                {
                    if (pl.Name == "Cynolor DJ" && pl.Playlists.Count > 0)
                    {
                        // Ampersands are doubled because menu text treats a single one as a
                        // mnemonic marker; "Rock & Roll" becomes "Rock && Roll".
                        menuItem = new CustomMenuItem(pl.Name.Replace("&", "&&"),
                            new System.EventHandler(this.PickPlaylistMenuItem_Click));
                        menuItem.ItemDocPlaylist = pl;
                        if (pl.Playlists != null && pl.Playlists.Count > 0)
                        {
                            addPlaylists(pl.Playlists, menuItem, true);
                        }
                        ctxPickPlaylist.MenuItems.Add(menuItem);
                    }
                }
            // Downloaded playlists go under one "Downloaded Playlists" parent. Each is a fresh
            // DocPlaylist marked Shared, with the published name and SirenPlaylistID.
            if (publishedPlaylists.Count > 0)
            {
                CustomMenuItem pmiParent = new CustomMenuItem();
                pmiParent.Text = "Downloaded Playlists";

                foreach (DocPublishedPlaylist pl in publishedPlaylists)
                {
                    menuItem = new CustomMenuItem(pl.Name.Replace("&", "&&"), new EventHandler(PickPlaylistMenuItem_Click));
                    DocPlaylist p = new DocPlaylist();
                    p.Name = pl.Name;
                    p.Shared = true;
                    p.SirenPlaylistID = pl.SirenPlaylistID;
                    menuItem.ItemDocPlaylist = p;
                    pmiParent.MenuItems.Add(menuItem);
                }
                this.ctxPickPlaylist.MenuItems.Add(pmiParent);
            }
            {
                // The separator is added on every call, even when no entries come before it.
                MenuItem mnuItem = new MenuItem();
                mnuItem.Text = "-";
                this.ctxPickPlaylist.MenuItems.Add(mnuItem);
            }
            foreach (DocPlaylist pl in playlists)
            {
                // Skips the "Cynolor DJ" entry already placed first; one without children falls
                // through to the filter below.
                if (pl.Name == "Cynolor DJ" && pl.Playlists.Count > 0)
                {
                    continue;
                }
                // Playlists named "Movies" or "Music", and master or music playlists, are left
                // out.
                if (pl.Name != "Movies" && pl.Name != "Music" &&
                    !pl.IsMaster && !pl.IsMusic)
                {
                    menuItem = new CustomMenuItem(pl.Name.Replace("&", "&&"),
                        new System.EventHandler(this.PickPlaylistMenuItem_Click));
                    menuItem.ItemDocPlaylist = pl;
                    if (pl.Playlists != null && pl.Playlists.Count > 0)
                    {
                        addPlaylists(pl.Playlists, menuItem, true);
                    }
                    ctxPickPlaylist.MenuItems.Add(menuItem);
                }
            }
            this.ctxPickPlaylist.Enabled = ctxPickPlaylist.MenuItems.Count > 0;
            ctxPickPlaylist.Visible = false;
            ctxPickPlaylist.Visible = true;
        }

        /// <summary>
        /// Adds one item per playlist under mnuItem and recurses depth-first, so nested playlists
        /// become nested submenus. Every call in this class passes true, which selects the Pick
        /// handler, and the recursion passes the same flag down.
        /// </summary>
        public void addPlaylists(DocPlaylistCollection playlists, CustomMenuItem mnuItem, bool pickPlaylist)
        {
            CustomMenuItem menuItem = null;
            foreach (DocPlaylist pl in playlists)
            {
                if (pickPlaylist)
                {
                    menuItem = new CustomMenuItem(pl.Name.Replace("&", "&&"),
                        new System.EventHandler(this.PickPlaylistMenuItem_Click));
                }
                menuItem.ItemDocPlaylist = pl;
                if (pl.Playlists != null && pl.Playlists.Count > 0)
                {
                    addPlaylists(pl.Playlists, menuItem, pickPlaylist);
                }
                mnuItem.MenuItems.Add(menuItem);
            }
        }

        /// <summary>
        /// Passes the DocPlaylist stored on the clicked CustomMenuItem to OnPickPlaylistActivated,
        /// or does nothing when that delegate is unassigned.
        /// </summary>
        protected void PickPlaylistMenuItem_Click(object sender, System.EventArgs e)
        {
            CustomMenuItem mnu = (CustomMenuItem)sender;
            DocPlaylist pl = mnu.ItemDocPlaylist;

            if (OnPickPlaylistActivated != null)
                OnPickPlaylistActivated(pl);
        }
    }
}
