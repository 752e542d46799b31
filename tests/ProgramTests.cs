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
    public class ProgramTests
    {
        // The program as Main starts it, for a registered user whose settings are saved
        internal static frmMain Start(Sandbox box, WebService web, out Gui gui, string playlistLink = null, params object[] playlists)
        {
            Sandbox.InstallITunes();
            box.WriteLibrary(new[] { "The Signals|Night Lines", "Iron Lantern|Overdrive", "Blue Quarter|Minor Steps", "The Signals|Paper Radio", "Iron Lantern|Redline" }, playlists);
            new NorvoRa.RenlaVo.RenlaVo("Cynolor DJ", web.Host, null, null).CreateUser("eve@example.com", "pw", "US", "10001", new DateTime(1980, 5, 1), 'F');
            ControllerTests.SaveSettings(web.Host, "eve@example.com", "pw");
            gui = new Gui(() => new frmMain(playlistLink));
            var main = (frmMain)gui.Form;
            Assert.True(Win32Tests.Until(() => main.serenadeDlg != null && main.playerControl.IsLoggedIn && !main.playerControl.IsInitializing
                && main.playerControl.TrackLibrary != null && main.playerControl.TrackLibrary.Tracks.Count == 5, 30000));
            // the songs identified by the web service
            Assert.True(Win32Tests.Until(() => main.playerControl.TrackLibrary.Tracks.Cast<TrackEntry>().All(t => t.SirenID > 0), 60000));
            return main;
        }

        // The running iTunes (its stand-in) that the program drives
        internal static iTunesLib.iTunesAppClass ITunes(frmMain main)
        {
            object player = typeof(SerenadeControl).GetField("m_player", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(main.playerControl);
            return ((NorvoRa.ObvoTix.iTunesInterface)player).m_iTunes;
        }

        // The program exits as its Exit menu exits it, and its loop ends
        internal static void Exit(Gui gui, frmMain main)
        {
            gui.Invoke(() => main.ExitApplication());
            Assert.True(gui.Ended());
        }

        internal static string CentreText(frmMain main)
        {
            return main.serenadeDlg.centerBall.Controls.Find("lblMarquee0", true)[0].Text;
        }

        [Fact]
        public void StartsOnTheLibraryPlaysInTheCentreAndSavesOnExit()
        {
            var box = new Sandbox();
            using (var web = new WebService())
            {
                Gui gui;
                frmMain main = Start(box, web, out gui);
                Assert.True(gui.Invoke(() => main.serenadeDlg.Visible));

                TrackEntry song = ControllerTests.Song(main.playerControl, "Overdrive");
                main.playerControl.playMediaPlayerTrack(song, false, true, false);
                Assert.True(Win32Tests.Until(() => gui.Invoke(() => CentreText(main)) == "Iron Lantern - Overdrive"));

                string library = Path.Combine(Options.noProductVersion(Application.UserAppDataPath), SerenadeControl.LIBRARY_FILENAME);
                File.Delete(library);
                gui.Invoke(() => main.serenadeDlg.Location = new System.Drawing.Point(123, 45));
                gui.Invoke(() => main.serenadeDlg.centerBall.OnCloseClick());

                Assert.True(gui.Ended());
                Assert.True(File.Exists(library));
                var saved = new SerenadeControl();
                string previous = null;
                saved.LoadOptions(ControllerTests.Version, ref previous);
                Assert.Equal(123, saved.UserOptions.X);
            }
        }
    }
}
