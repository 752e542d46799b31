/*
 * Builds a context menu that mirrors a tree of playlists, where every playlist, at any depth,
 * becomes a menu item that carries its playlist. LoadPlaylists fills the top level and hands any
 * child collections to addPlaylists, which recurses through deeper levels. Every item is wired to
 * the same click handler, which reads the playlist back from the clicked item and passes it to
 * OnSelectPlaylistActivated.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using NorvoRa.SerenadeLibrary;
using NorvoRa.SerenadeControl;

namespace NorvoRa.Serenade
{
    public class PlaylistMenu : ContextMenu
    {
        public SelectPlaylistActivatedEventHandler OnSelectPlaylistActivated;

        DocPlaylistCollection playlists = null;

        public PlaylistMenu()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Clearing the existing items first means a second call replaces the menu rather than
        /// appending to it; the collection is also kept in the playlists field.
        /// </summary>
        public void LoadPlaylists(DocPlaylistCollection playlists)
        {
            this.playlists = playlists;
            base.MenuItems.Clear();

            CustomMenuItem item;
            foreach (DocPlaylist playlist in playlists)
            {
                item = new CustomMenuItem(playlist.Name, new EventHandler(SelectPlaylistMenuItem_Click));
                item.ItemDocPlaylist = playlist;

                // Recursion happens only for a non-null, non-empty child collection, so leaf
                // playlists become plain items with no submenu.
                if (playlist.Playlists != null && playlist.Playlists.Count > 0)
                {
                    addPlaylists(playlist.Playlists, item);
                }
                this.MenuItems.Add(item);
            }
        }

        /// <summary>
        /// Does the same work as the loop in LoadPlaylists, but adds items under the given parent
        /// item instead of the menu itself; it calls itself once for each further level of nesting.
        /// </summary>
        public void addPlaylists(DocPlaylistCollection playlists, CustomMenuItem mnuItem)
        {
            CustomMenuItem item;
            foreach (DocPlaylist playlist in playlists)
            {
                item = new CustomMenuItem(playlist.Name, new EventHandler(SelectPlaylistMenuItem_Click));
                item.ItemDocPlaylist = playlist;
                if (playlist.Playlists != null && playlist.Playlists.Count > 0)
                {
                    addPlaylists(playlist.Playlists, item);
                }
                mnuItem.MenuItems.Add(item);
            }
        }

        /// <summary>
        /// Relies on every item being a CustomMenuItem, so the playlist is taken from the sender;
        /// with no subscriber the click does nothing.
        /// </summary>
        protected void SelectPlaylistMenuItem_Click(Object sender, EventArgs e)
        {
            CustomMenuItem item = (CustomMenuItem)sender;
            DocPlaylist playlist = item.ItemDocPlaylist;
            if (OnSelectPlaylistActivated != null)
            {
                OnSelectPlaylistActivated(playlist);
            }
        }
        public delegate void SelectPlaylistActivatedEventHandler(DocPlaylist playlist);

        private void InitializeComponent()
        {

        }
    }
    /// <summary>
    /// Keeps a reference to its playlist so one shared click handler can tell which playlist was
    /// chosen.
    /// </summary>
    public class CustomMenuItem : MenuItem
    {
        private DocPlaylist m_itemDocPlaylist;

        public CustomMenuItem()
        {
            ;
        }
        public CustomMenuItem(string name, EventHandler eventMethod)
            : base(name, eventMethod)
        { 
            ;
        }
        public DocPlaylist ItemDocPlaylist
        {
            get
            {
                return m_itemDocPlaylist;
            }
            set
            {
                m_itemDocPlaylist = value;
            }
        }
    }
}
