using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using NorvoRa.Serenade;
using NorvoRa.SerenadeControl;
using NorvoRa.SerenadeLibrary;
using Xunit;

namespace Serenade.Tests
{
    public class MainWindowTests
    {
        // A menu's item by its path of texts, as the user reads them
        internal static MenuItem Item(Menu menu, params string[] path)
        {
            foreach (string text in path)
                menu = menu.MenuItems.Cast<MenuItem>().First(i => i.Text.Replace("&", "") == text);
            return (MenuItem)menu;
        }

        // A button of the centre ball, pressed: "picActions", "picPlay", "picNext", "picPrevious", or
        // before any song plays the word "playlist" ("picPlayPlaylistButton")
        internal static void Press(frmMain main, string button)
        {
            Gui.Field<TransparentPictureBox>(main.serenadeDlg.centerBall, button).PerformClick();
        }

        // A playlist of the player, in its folders
        internal static DocPlaylist Find(DocPlaylistCollection playlists, string name)
        {
            foreach (DocPlaylist playlist in playlists)
            {
                DocPlaylist found = playlist.Name == name ? playlist : playlist.Playlists == null ? null : Find(playlist.Playlists, name);
                if (found != null)
                    return found;
            }
            return null;
        }

        // A playlist "Heavy" (Overdrive, Redline) that another user published on the web service
        internal static int Publish(WebService web)
        {
            var dj = new NorvoRa.RenlaVo.RenlaVo("Cynolor DJ", web.Host, null, null);
            dj.CreateUser("dj@example.com", "pw", "US", "10001", new DateTime(1970, 1, 1), 'M');
            dj.Login("dj@example.com", "pw", ControllerTests.Version);
            return dj.UploadPlaylists(new[] { new NorvoRa.RenlaVo.Playlist { Name = "Heavy", PublishAction = true, Tracks = new[] { new NorvoRa.RenlaVo.Track { ID = 1004 }, new NorvoRa.RenlaVo.Track { ID = 1005 } } } })[0].ID;
        }

        internal static void Play(Gui gui, frmMain main, string name)
        {
            main.playerControl.playMediaPlayerTrack(ControllerTests.Song(main.playerControl, name), false, true, false);
            Assert.True(Win32Tests.Until(() => gui.Invoke(() => ProgramTests.CentreText(main)).EndsWith(" - " + name)));
        }

        [Fact]
        public void WhenTheSongEndsTheCentreMovesOnAndTheWingsAlong()
        {
            using (var web = new WebService())
            {
                Gui gui;
                frmMain main = ProgramTests.Start(new Sandbox(), web, out gui);
                Play(gui, main, "Night Lines");
                PlaystreamObjects stream = main.serenadeDlg.PlaystreamCollection;
                Assert.True(Win32Tests.Until(() => stream.CenterIndex + 1 < stream.Count && !stream[stream.CenterIndex + 1].IsPlaceHolder));

                // at each song's end, on to the next song it can play (clips of songs not owned play
                // only when the options say so), which the player plays
                for (int ended = 0; ended < 3; ended++)
                {
                    int centre = stream.CenterIndex;
                    // a song lasts longer than the player's wait for the play events of a switch
                    Assert.True(Win32Tests.Until(() => !main.playerControl.IgnorePlay, 20000));
                    main.playerControl.PlayerPosition = 179;
                    Assert.True(Win32Tests.Until(() => stream.CenterIndex > centre && stream[stream.CenterIndex].IsPlayable
                        && main.playerControl.IsPlayerPlaying && ProgramTests.ITunes(main).CurrentTrack.Name == stream[stream.CenterIndex].Name));
                    IPlaystreamObject next = stream[stream.CenterIndex];
                    Assert.True(Win32Tests.Until(() => gui.Invoke(() => ProgramTests.CentreText(main)) == next.Artist + " - " + next.Name));
                }
                // the song that ended first is the first the left wing shows, before the centre
                Assert.Equal("Night Lines", stream[0].Name);
                ProgramTests.Exit(gui, main);
            }
        }
    

        [Fact]
        public void OnceASongPlaysTheCentreBallsButtonsPauseResumeAndMoveTheCentre()
        {
            using (var web = new WebService())
            {
                Gui gui;
                frmMain main = ProgramTests.Start(new Sandbox(), web, out gui);
                Play(gui, main, "Night Lines");
                PlaystreamObjects stream = main.serenadeDlg.PlaystreamCollection;
                Assert.True(Win32Tests.Until(() => stream.CenterIndex + 1 < stream.Count && !stream[stream.CenterIndex + 1].IsPlaceHolder));

                gui.Invoke(() => Press(main, "picPlay"));
                Assert.True(Win32Tests.Until(() => !main.playerControl.IsPlayerPlaying));
                gui.Invoke(() => Press(main, "picPlay"));
                Assert.True(Win32Tests.Until(() => main.playerControl.IsPlayerPlaying));

                // on to the next song the player can play, then back
                gui.Invoke(() => Press(main, "picNext"));
                Assert.True(Win32Tests.Until(() => stream.CenterIndex > 0 && ProgramTests.ITunes(main).CurrentTrack.Name == stream[stream.CenterIndex].Name
                    && gui.Invoke(() => ProgramTests.CentreText(main)) == stream[stream.CenterIndex].Artist + " - " + stream[stream.CenterIndex].Name));
                gui.Invoke(() => Press(main, "picPrevious"));
                Assert.True(Win32Tests.Until(() => ProgramTests.ITunes(main).CurrentTrack.Name == "Night Lines" && gui.Invoke(() => ProgramTests.CentreText(main)).EndsWith(" - Night Lines")));
                ProgramTests.Exit(gui, main);
            }
        }

        [Fact]
        public void AnAdvertPlaceHoldsTheTicketOfTheArtistPlayingAndItsClickOpensTheTicketsPage()
        {
            var box = new Sandbox();
            using (var web = new WebService())
            {
                Gui gui;
                frmMain main = ProgramTests.Start(box, web, out gui);
                Play(gui, main, "Overdrive");
                PlaystreamObjects stream = main.serenadeDlg.PlaystreamCollection;
                Func<int> ticket = () => Enumerable.Range(0, stream.Count).FirstOrDefault(i => stream[i] is TicketEntry && stream[i].Artist == "Iron Lantern");
                Assert.True(Win32Tests.Until(() => ticket() > stream.CenterIndex, 30000));

                // its cover in the right wing
                gui.Click(main.serenadeDlg.rightWing.picAlbums[ticket() - stream.CenterIndex - 1], new System.Drawing.Point(20, 20));
                Assert.True(Win32Tests.Until(() => File.Exists(box.OpenedPages) && File.ReadAllText(box.OpenedPages).Contains("http://tickets.example/iron-lantern")));
                Assert.Equal(1, main.appStats.TicketClicks);
                ProgramTests.Exit(gui, main);
            }
        }

        [Fact]
        public void ACoverClickedAfterTheDetailsHaveLoadedTheirRecommendationsOpensItsDetailsAndAgainWithTheCachedRecommendations()
        {
            using (var web = new WebService())
            {
                Gui gui;
                frmMain main = ProgramTests.Start(new Sandbox(), web, out gui);
                Play(gui, main, "Night Lines");
                PlaystreamObjects stream = main.serenadeDlg.PlaystreamCollection;
                Assert.True(Win32Tests.Until(() => stream.CenterIndex + 2 < stream.Count && !stream[stream.CenterIndex + 2].IsPlaceHolder && !stream[stream.CenterIndex + 1].IsPlaceHolder));

                // the first cover's second time: its recommendations come from the cache at once
                foreach (int cover in new[] { 0, 1, 0 })
                {
                    string name = stream[stream.CenterIndex + 1 + cover].Name;
                    gui.Click(main.serenadeDlg.rightWing.picAlbums[cover], new System.Drawing.Point(20, 20));
                    frmTrackDetails details = Gui.Open<frmTrackDetails>(d => d.CurrentTrack != null && d.CurrentTrack.Name == name);
                    // the details' recommendations loaded, and not replaced by the empty places
                    Assert.True(Win32Tests.Until(() => !main.serenadeDlg.m_allowTrackDetails));
                    TrackCollection shown = (TrackCollection)details.Invoke((Func<TrackCollection>)(() => Gui.Field<AlsoRecs>(details, "alsoRecs").RecTracks));
                    Assert.NotEmpty(shown);
                    Assert.All(shown.Cast<TrackEntry>(), t => Assert.NotEmpty(t.Name));
                }
                ProgramTests.Exit(gui, main);
            }
        }

        [Fact]
        public void TheTrackMenuDownloadsFreeSongsIntoTheDownloadFolderAndITunes()
        {
            using (var web = new WebService())
            {
                Gui gui;
                frmMain main = ProgramTests.Start(new Sandbox(), web, out gui);
                // an artist without a ticket: the advert place takes a free song
                Play(gui, main, "Minor Steps");
                PlaystreamObjects stream = main.serenadeDlg.PlaystreamCollection;
                Func<int> free = () => Enumerable.Range(stream.CenterIndex + 1, 3).FirstOrDefault(i => i < stream.Count && stream[i].IsFreeSong && stream[i].DownloadPercent == 0);
                // the second one comes after iTunes's library has changed once in the session
                for (int download = 0; download < 2; download++)
                {
                    // the stream moves on until a free song is ahead
                    for (int moves = 0; !Win32Tests.Until(() => free() > 0, 5000) && moves < 10; moves++)
                        gui.Invoke(() => Press(main, "picNext"));
                    Assert.True(free() > 0);
                    IPlaystreamObject song = stream[free()];

                    gui.ChooseFromMenu(() => main.serenadeDlg.rightWing.OnAlbumCoverRightClick(free() - stream.CenterIndex - 1), () => Item(main.serenadeDlg.cmuTrack, "Download free song"));
                    if (download == 0)
                    {
                        // the first download asks whether to download free songs on their own
                        frmPrettyMessage ask = Gui.Open<frmPrettyMessage>();
                        ask.BeginInvoke((Action)(() => Gui.Field<TransparentPictureBox>(ask, "picNo").PerformClick()));
                    }

                    string file = Path.Combine(main.playerControl.UserOptions.DownloadFolder, song.Artist + " - " + song.Name + ".mp3");
                    Assert.True(Win32Tests.Until(() => song.DownloadPercent == 100 && File.Exists(file)));
                    Func<bool> inITunes = () => ProgramTests.ITunes(main).LibrarySource.Playlists.Cast<iTunesLib.IITPlaylist>().Any(p => p.Name == frmMain.FREE_SONG_PLAYLIST
                        && p.Tracks.Cast<iTunesLib.IITFileOrCDTrack>().Any(t => t.Location == file.Replace('\\', '/')));
                    Assert.True(Win32Tests.Until(inITunes));
                    // once iTunes's library file has it and the web service knows it, the user's song
                    Assert.True(Win32Tests.Until(() => song.IsPlayable && ((TrackEntry)song).Location == file.Replace('\\', '/'), 60000));
                }
                ProgramTests.Exit(gui, main);
            }
        }

        [Fact]
        public void WithFreeSongsDownloadedOnTheirOwnAFreeSongInTheWingDownloadsWhenTheCentreMovesOn()
        {
            using (var web = new WebService())
            {
                Gui gui;
                frmMain main = ProgramTests.Start(new Sandbox(), web, out gui);
                Play(gui, main, "Minor Steps");
                PlaystreamObjects stream = main.serenadeDlg.PlaystreamCollection;
                Func<IPlaystreamObject> free = () => Enumerable.Range(stream.CenterIndex + 1, main.serenadeDlg.rightWing.WingCount).Where(i => i < stream.Count && stream[i].IsFreeSong).Select(i => stream[i]).FirstOrDefault();
                Assert.True(Win32Tests.Until(() => free() != null));
                // then as after "Yes" to the first download's question, and the centre moves on
                main.playerControl.UserOptions.FirstDownload = false;
                main.playerControl.UserOptions.DownloadSongs = true;
                int centre = stream.CenterIndex;
                gui.Invoke(() => Press(main, "picNext"));
                Assert.True(Win32Tests.Until(() => stream.CenterIndex > centre));
                IPlaystreamObject song = free();

                string file = Path.Combine(main.playerControl.UserOptions.DownloadFolder, song.Artist + " - " + song.Name + ".mp3");
                Assert.True(Win32Tests.Until(() => song.DownloadPercent == 100 && File.Exists(file)));
                // taken up as the user's song, with the library's length
                Assert.True(Win32Tests.Until(() => song.IsPlayable && ((TrackEntry)song).TotalTime > 0, 60000));
                ProgramTests.Exit(gui, main);
            }
        }

        [Fact]
        public void MakePlaylistShowsTheSongsThatSoundLikeTheCentreAndSavesThemToITunes()
        {
            using (var web = new WebService())
            {
                Gui gui;
                frmMain main = ProgramTests.Start(new Sandbox(), web, out gui);
                // with no song in the centre there is nothing to make a playlist around
                gui.ChooseFromMenu(() => Press(main, "picPlayPlaylistButton"), () => Item(main.serenadeDlg.cmuActions, "Make Playlist"));
                Assert.All(Item(main.serenadeDlg.cmuActions, "Make Playlist").MenuItems.Cast<MenuItem>(), i => Assert.False(i.Enabled));
                Play(gui, main, "Night Lines");

                gui.ChooseFromMenu(() => Press(main, "picActions"), () => Item(main.serenadeDlg.cmuActions, "Make Playlist", "Songs that sound like this song"));
                Assert.All(Item(main.serenadeDlg.cmuActions, "Make Playlist").MenuItems.Cast<MenuItem>(), i => Assert.True(i.Enabled));
                frmPlaylist made = null;
                Assert.True(Win32Tests.Until(() => (made = gui.Invoke(() => Application.OpenForms.OfType<frmPlaylist>().FirstOrDefault())) != null));
                gui.Invoke(() => made.Controls.OfType<Button>().Single(b => b.Text == "Save").PerformClick());

                // the player lists only playlists that hold songs
                Assert.NotNull(Find(main.playerControl.GetPlaylists(), "Night Lines (SoundsLike)"));
                ProgramTests.Exit(gui, main);
            }
        }

        [Fact]
        public void PickPlaylistPlaysItsFirstSongAndTheTrackMenuAddsASongToAPlaylist()
        {
            using (var web = new WebService())
            {
                Gui gui;
                frmMain main = ProgramTests.Start(new Sandbox(), web, out gui, null, "Road Trip", new[] { 103, 102 }, "Keepers", new[] { 101 });

                gui.ChooseFromMenu(() => Press(main, "picPlayPlaylistButton"), () => Item(main.serenadeDlg.cmuActions, "Pick Playlist", "Road Trip"));
                Assert.True(Win32Tests.Until(() => gui.Invoke(() => ProgramTests.CentreText(main)) == "Blue Quarter - Minor Steps"));

                gui.ChooseFromMenu(() => main.serenadeDlg.centerBall.OnAlbumCoverRightClick(0), () => Item(main.serenadeDlg.cmuTrack, "Add to playlist", "Keepers"));
                iTunesLib.IITPlaylist keepers = ProgramTests.ITunes(main).LibrarySource.Playlists.Cast<iTunesLib.IITPlaylist>().Single(p => p.Name == "Keepers");
                Assert.True(Win32Tests.Until(() => keepers.Tracks.Cast<iTunesLib.IITTrack>().Select(t => t.Name).SequenceEqual(new[] { "Night Lines", "Minor Steps" })));
                ProgramTests.Exit(gui, main);
            }
        }

        [Fact]
        public void APlaylistPickedASecondTimeMovesOnToItsNextSongAtItsFirstSongsEnd()
        {
            using (var web = new WebService())
            {
                Gui gui;
                frmMain main = ProgramTests.Start(new Sandbox(), web, out gui, null, "Road Trip", new[] { 102, 105, 101 });
                foreach (string button in new[] { "picPlayPlaylistButton", "picActions" })
                {
                    gui.ChooseFromMenu(() => Press(main, button), () => Item(main.serenadeDlg.cmuActions, "Pick Playlist", "Road Trip"));
                    Assert.True(Win32Tests.Until(() => gui.Invoke(() => ProgramTests.CentreText(main)) == "Iron Lantern - Overdrive"));
                    Assert.True(Win32Tests.Until(() => !main.playerControl.IgnorePlay, 20000));
                    main.playerControl.PlayerPosition = 179;
                    Assert.True(Win32Tests.Until(() => main.playerControl.IsPlayerPlaying && ProgramTests.ITunes(main).CurrentTrack.Name == "Redline"
                        && gui.Invoke(() => ProgramTests.CentreText(main)) == "Iron Lantern - Redline"));
                }
                ProgramTests.Exit(gui, main);
            }
        }

        [Fact]
        public void APublishedPlaylistOpenedByItsIdIsDownloadedAndPlays()
        {
            using (var web = new WebService())
            {
                int id = Publish(web);

                Gui gui;
                frmMain main = ProgramTests.Start(new Sandbox(), web, out gui, id.ToString());

                Assert.True(Win32Tests.Until(() => main.playerControl.TrackLibrary.PublishedPlaylists.FindByID(id) != null));
                Assert.True(Win32Tests.Until(() => gui.Invoke(() => ProgramTests.CentreText(main)) == "Iron Lantern - Overdrive"));
                ProgramTests.Exit(gui, main);
            }
        }
    }
}
