/*
 * Runs the whole program against a WebService and a Sandbox and works its dialogs as a user would:
 * registering, logging on, posting, options, search, song details, downloaded playlists and crash
 * reports. Each test starts frmMain, finds each dialog as it opens with Gui.Open, fills its
 * private controls by name through Gui.Field and presses its picture buttons. It then waits with
 * Win32Tests.Until for the effect on the controller, iTunes, the opened pages or the files the
 * service writes under web.Data. Every test closes the program with ProgramTests.Exit.
 */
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
    public class DialogTests
    {
        /// <summary>
        /// BeginInvoke returns without waiting for the click, so a modal dialog that the button
        /// opens does not hold up the test thread; callers find that dialog afterwards with
        /// Gui.Open.
        /// </summary>
        static void Click(Form form, string button)
        {
            TransparentPictureBox picture = Gui.Field<TransparentPictureBox>(form, button);
            form.BeginInvoke((Action)(() => picture.PerformClick()));
        }

        /// <summary>
        /// Invoke, unlike Click, waits until the setter has run on the form's thread, so the next
        /// step sees the new value.
        /// </summary>
        static void Set<T>(Form form, string control, Action<T> set) where T : Control
        {
            T c = Gui.Field<T>(form, control);
            form.Invoke((Action)(() => set(c)));
        }

        // Actions menu, Settings..., then one of the chooser's two buttons
        static void Settings(Gui gui, frmMain main, string button)
        {
            gui.ChooseFromMenu(() => MainWindowTests.Press(main, "picPlayPlaylistButton"), () => MainWindowTests.Item(main.serenadeDlg.cmuActions, "Settings..."));
            // The chooser is frmFirstSettings; the tests here press picAccountSettings or
            // picOptions on it.
            Click(Gui.Open<frmFirstSettings>(), button);
        }

        // The program's own message box: its text, then closed with OK
        static string Message()
        {
            frmMessage box = Gui.Open<frmMessage>();
            // The label is read with Invoke on the box's own thread before the box is closed.
            string text = (string)box.Invoke((Func<string>)(() => box.lblMessage.Text));
            box.BeginInvoke((Action)(() => box.button1.PerformClick()));
            // The wait ends only once the box is hidden, so callers go on after it has closed.
            Assert.True(Win32Tests.Until(() => !box.Visible));
            return text;
        }

        // The program as Main starts it, on saved settings of this account ("" for none: the first run)
        static frmMain Launch(Sandbox box, WebService web, out Gui gui, string user, string password, params object[] playlists)
        {
            Sandbox.InstallITunes();
            // The library holds two songs given as artist|name; playlists come in name and
            // track-id array pairs, such as "Road Trip" with 101 and 102.
            box.WriteLibrary(new[] { "The Signals|Night Lines", "Iron Lantern|Overdrive" }, playlists);
            // The saved settings carry the service's host along with the account.
            ControllerTests.SaveSettings(web.Host, user, password);
            gui = new Gui(() => new frmMain(null), false);
            return (frmMain)gui.Form;
        }

        // The registration dialog filled in and sent
        static void Register(frmAccount account, string email)
        {
            Set<TextBox>(account, "txtEmail", t => t.Text = email);
            Set<TextBox>(account, "txtPassword1", t => t.Text = "secret");
            Set<TextBox>(account, "txtPassword2", t => t.Text = "secret");
            Set<ComboBox>(account, "cboCountry", c => c.SelectedItem = "United States of America");
            Set<TextBox>(account, "txtZipcode", t => t.Text = "10001");
            Set<ComboBox>(account, "cboYear", c => c.SelectedItem = "1980");
            // Month and day are chosen by index, not text; the password "secret" is the one that
            // later steps log on with and check.
            Set<ComboBox>(account, "cboMonth", c => c.SelectedIndex = 4);
            Set<ComboBox>(account, "cboDay", c => c.SelectedIndex = 0);
            Set<CheckBox>(account, "chkAgree", c => c.Checked = true);
            Click(account, "picCreate");
        }

        [Fact]
        public void OnTheFirstRunANewAccountIsRegisteredThenLogsOnAndAWrongPasswordIsRefused()
        {
            var box = new Sandbox();
            using (var web = new WebService())
            {
                Gui gui;
                // With no saved account the program opens frmFirstTime; picRegister is expected to
                // open the site's register page, which the test then finds recorded in the
                // sandbox's OpenedPages.
                frmMain main = Launch(box, web, out gui, "", "");

                Click(Gui.Open<frmFirstTime>(), "picRegister");
                Assert.True(Win32Tests.Until(() => File.Exists(box.OpenedPages) && File.ReadAllText(box.OpenedPages).Contains("/register.php?sfdj=yes")));
                Register(Gui.Open<frmAccount>(), "new@example.com");
                // Registration must end logged on with the main dialog shown; this wait is given
                // 30000, where most calls use the default.
                Assert.True(Win32Tests.Until(() => main.playerControl.IsLoggedIn && main.serenadeDlg.Visible, 30000));
                Assert.Equal("new@example.com", main.playerControl.UserOptions.Username);

                Settings(gui, main, "picAccountSettings");
                frmAccount logon = Gui.Open<frmAccount>();
                // Only the password is typed, so this logon uses whatever email the dialog already
                // shows.
                Set<TextBox>(logon, "txtPassword1", t => t.Text = "wrong");
                Click(logon, "picCreate");
                Assert.Equal("Account doesn't exist or incorrect password.", Message());
                // A refused logon leaves the dialog open and the program logged off, so the same
                // dialog is retried below.
                Assert.True(Win32Tests.Until(() => logon.Visible && !main.playerControl.IsLoggedIn));

                Set<TextBox>(logon, "txtPassword1", t => t.Text = "secret");
                Click(logon, "picCreate");
                Assert.True(Win32Tests.Until(() => !logon.Visible && main.playerControl.IsLoggedIn));
                ProgramTests.Exit(gui, main);
            }
        }

        [Fact]
        public void OnTheFirstRunTheWelcomesLogonLinkLogsOnAndTheProgramGoesOn()
        {
            var box = new Sandbox();
            using (var web = new WebService())
            {
                // The account exists on the service before the program starts, so the logon link
                // has an account to log on to.
                new NorvoRa.RenlaVo.RenlaVo("Cynolor DJ", web.Host, null, null).CreateUser("amy@example.com", "pw12", "US", "10001", new DateTime(1980, 5, 1), 'F');
                Gui gui;
                frmMain main = Launch(box, web, out gui, "", "");

                frmFirstTime welcome = Gui.Open<frmFirstTime>();
                // The link is clicked with real mouse input at 10,6 within the LinkLabel.
                gui.Click(Gui.Field<LinkLabel>(welcome, "lnkLogon"), new System.Drawing.Point(10, 6));
                frmAccount logon = Gui.Open<frmAccount>();
                Set<TextBox>(logon, "txtEmail", t => t.Text = "amy@example.com");
                Set<TextBox>(logon, "txtPassword1", t => t.Text = "pw12");
                Click(logon, "picCreate");
                // past the first run, logged on
                Assert.True(Win32Tests.Until(() => !main.playerControl.UserOptions.FirstTimeInvoked && main.playerControl.IsLoggedIn && main.serenadeDlg.Visible, 30000));
                ProgramTests.Exit(gui, main);
            }
        }

        [Fact]
        public void ASavedAccountThatTheServiceRefusesAsksForTheLogon()
        {
            var box = new Sandbox();
            using (var web = new WebService())
            {
                new NorvoRa.RenlaVo.RenlaVo("Cynolor DJ", web.Host, null, null).CreateUser("bob@example.com", "right", "US", "10001", new DateTime(1980, 5, 1), 'M');
                Gui gui;
                // The saved password "changed" differs from the service's "right", so startup
                // shows frmAccount with no menu step.
                frmMain main = Launch(box, web, out gui, "bob@example.com", "changed");

                frmAccount logon = Gui.Open<frmAccount>();
                Set<TextBox>(logon, "txtPassword1", t => t.Text = "right");
                Click(logon, "picCreate");
                Assert.True(Win32Tests.Until(() => !logon.Visible && main.playerControl.IsLoggedIn));
                ProgramTests.Exit(gui, main);
            }
        }

        [Fact]
        public void AGuestWhoPostsAPlaylistIsAskedToRegisterAndOnceRegisteredItIsPosted()
        {
            var box = new Sandbox();
            using (var web = new WebService())
            {
                Gui gui;
                // The library gets the playlist "Road Trip" with track ids 101 and 102 for
                // posting.
                frmMain main = Launch(box, web, out gui, "", "", "Road Trip", new[] { 101, 102 });
                // Choosing the guest account logs on without registering; the wait also covers the
                // library load.
                Click(Gui.Open<frmFirstTime>(), "picGuestAccount");
                Assert.True(Win32Tests.Until(() => main.playerControl.IsLoggedIn && !main.playerControl.IsInitializing && main.playerControl.TrackLibrary != null, 30000));
                string posted = Path.Combine(web.Data, "playlists");
                // post picks Road Trip under Post Playlist in the actions menu; it is reused for
                // all three attempts.
                Action post = () => gui.ChooseFromMenu(() => MainWindowTests.Press(main, "picPlayPlaylistButton"), () => MainWindowTests.Item(main.serenadeDlg.cmuActions, "Post Playlist", "Road Trip"));
                // Only a frmFirstTime whose private m_playlistRegister is true matches, the prompt
                // that a guest's post opens.
                Func<frmFirstTime> registration = () => Gui.Open<frmFirstTime>(f => Gui.Field<bool>(f, "m_playlistRegister"));

                post();
                frmFirstTime closed = registration();
                Click(closed, "picClose");
                Assert.True(Win32Tests.Until(() => !closed.Visible));
                // Closing the prompt posts nothing: the service's playlists folder is never
                // created.
                Assert.False(Directory.Exists(posted));

                post();
                Click(registration(), "picRegister");
                Register(Gui.Open<frmAccount>(), "guest@example.com");
                // The saved password becoming "secret" marks that the guest's options now hold the
                // registered account.
                Assert.True(Win32Tests.Until(() => main.playerControl.UserOptions.PasswordDeCode == "secret"));
                post();
                // The third post goes through as a registered user and leaves exactly one file on
                // the service.
                Assert.Equal("The playlist \"Road Trip\" is posted on the SelteZo web site.", Message());
                Assert.Single(Directory.GetFiles(posted));
                ProgramTests.Exit(gui, main);
            }
        }

        [Fact]
        public void OptionsSavedAreReadBackByTheNextStart()
        {
            var box = new Sandbox();
            using (var web = new WebService())
            {
                Gui gui;
                frmMain main = ProgramTests.Start(box, web, out gui);
                // The checkbox is set to the opposite of the loaded value, so the test sees a
                // change whatever the default is.
                bool clips = main.playerControl.UserOptions.PlayClipsInPlaystream;
                string folder = Path.Combine(box.Root, "Free Songs");

                Settings(gui, main, "picOptions");
                frmOptions options = Gui.Open<frmOptions>();
                Set<CheckBox>(options, "chkPlayClips", c => c.Checked = !clips);
                Set<TextBox>(options, "txtDownloadFolder", t => t.Text = folder);
                Click(options, "picSave");
                Assert.True(Win32Tests.Until(() => !options.Visible));
                ProgramTests.Exit(gui, main);

                // The second Start uses the same sandbox, so it reads the settings that the first
                // run saved.
                main = ProgramTests.Start(box, web, out gui);
                Assert.Equal(!clips, main.playerControl.UserOptions.PlayClipsInPlaystream);
                Assert.Equal(folder, main.playerControl.UserOptions.DownloadFolder);
                ProgramTests.Exit(gui, main);
            }
        }

        [Fact]
        public void SearchListsTheArtistsSongsAndPlaysTheChosenOne()
        {
            using (var web = new WebService())
            {
                Gui gui;
                frmMain main = ProgramTests.Start(new Sandbox(), web, out gui);
                gui.ChooseFromMenu(() => MainWindowTests.Press(main, "picPlayPlaylistButton"), () => MainWindowTests.Item(main.serenadeDlg.cmuActions, "Search Library..."));
                frmSearch search = Gui.Open<frmSearch>();
                Set<TextBox>(search, "txtSearchText", t => t.Text = "Iron Lantern");
                Click(search, "picSearch");
                TrackCollection found = null;
                // The wait polls the private m_resultTracks until it is no longer null.
                Assert.True(Win32Tests.Until(() => (found = Gui.Field<TrackCollection>(search, "m_resultTracks")) != null));
                // The names are sorted before comparing, so the order in which the search returns
                // them does not matter.
                Assert.Equal(new[] { "Overdrive", "Redline" }, found.Cast<TrackEntry>().Select(t => t.Name).OrderBy(n => n));

                // the chosen row: the first, where the list starts
                string chosen = found[0].Name;
                Click(search, "picPlay");
                // Playing is checked on iTunes' current track, matched by name.
                Assert.True(Win32Tests.Until(() => ProgramTests.ITunes(main).CurrentTrack != null && ProgramTests.ITunes(main).CurrentTrack.Name == chosen));
                ProgramTests.Exit(gui, main);
            }
        }

        [Fact]
        public void FourStarsInASongsDetailsReachTheLibraryAndITunesItsAlsoRecommendedComeFromTheWebAndTheExitSendsTheRatingAndThePlaylists()
        {
            using (var web = new WebService())
            {
                Gui gui;
                frmMain main = ProgramTests.Start(new Sandbox(), web, out gui, null, "Road Trip", new[] { 101, 102 });
                MainWindowTests.Play(gui, main, "Night Lines");
                // the centre's cover
                gui.Invoke(() => main.serenadeDlg.centerBall.OnAlbumCoverClick(0));
                frmTrackDetails details = Gui.Open<frmTrackDetails>();
                StarRating stars = Gui.Field<StarRating>(details, "starRating");
                // starPictureBoxes is zero-based, so index 3 is the fourth star and should give
                // the rating 4.
                gui.Click(Gui.Field<TransparentPictureBox[]>(stars, "starPictureBoxes")[3], new System.Drawing.Point(7, 7));

                TrackEntry song = ControllerTests.Song(main.playerControl, "Night Lines");
                Assert.True(Win32Tests.Until(() => song.Rating == 4));
                iTunesLib.IITTrack inITunes = ProgramTests.ITunes(main).LibraryPlaylist.Tracks.Cast<iTunesLib.IITTrack>().Single(t => t.Name == "Night Lines");
                // iTunes keeps ratings from 0 to 100, 20 per star, so four stars read as 80 there.
                Assert.True(Win32Tests.Until(() => inITunes.Rating == 80));

                AlsoRecs also = Gui.Field<AlsoRecs>(details, "alsoRecs");
                // the details clear the main window's flag once their recommendations replace the empty places
                Assert.True(Win32Tests.Until(() => !main.serenadeDlg.m_allowTrackDetails && also.RecTracks != null && also.RecTracks.Count > 0, 30000));
                // catalog songs, none of them the user's
                Assert.All(also.RecTracks.Cast<TrackEntry>(), t => Assert.True(t.SirenID > 1000 && t.Location.Length == 0));
                ProgramTests.Exit(gui, main);
                // The playlist and rating files are checked only after Exit, one file in each
                // folder.
                Assert.Contains("Road Trip", File.ReadAllText(Directory.GetFiles(Path.Combine(web.Data, "playlists")).Single()));
                Assert.Single(Directory.GetFiles(Path.Combine(web.Data, "ratings")));
            }
        }

        [Fact]
        public void ADownloadedPlaylistIsRenamedCopiedToITunesAndDeleted()
        {
            using (var web = new WebService())
            {
                // Publish returns the id of a playlist put on the service; passing it to Start has
                // the program download it.
                int id = MainWindowTests.Publish(web);
                Gui gui;
                frmMain main = ProgramTests.Start(new Sandbox(), web, out gui, id.ToString());
                Assert.True(Win32Tests.Until(() => main.playerControl.TrackLibrary.PublishedPlaylists.FindByID(id) != null));
                // The centre's text is read on the GUI thread; it names artist and song as "Iron
                // Lantern - Overdrive".
                Assert.True(Win32Tests.Until(() => gui.Invoke(() => ProgramTests.CentreText(main)) == "Iron Lantern - Overdrive"));

                gui.ChooseFromMenu(() => MainWindowTests.Press(main, "picActions"), () => MainWindowTests.Item(main.serenadeDlg.cmuActions, "Manage Downloaded Playlists..."));
                frmManagePubPlaylists manage = Gui.Open<frmManagePubPlaylists>();
                ListBox list = Gui.Field<ListBox>(manage, "lbPlaylists");
                manage.Invoke((Action)(() => list.SelectedIndex = 0));
                Click(manage, "picRename");
                TextBox rename = Gui.Field<TextBox>(manage, "txtRename");
                Assert.True(Win32Tests.Until(() => rename.Visible));
                // the new name is kept when the box is left
                manage.Invoke((Action)(() => { rename.Text = "Heavy Days"; list.Focus(); }));
                // The rename reaches the library's published playlist, found again by its
                // unchanged id.
                Assert.True(Win32Tests.Until(() => main.playerControl.TrackLibrary.PublishedPlaylists.FindByID(id).Name == "Heavy Days"));

                Click(manage, "picCreateInPlayer");
                // Gui.Answer("Yes") replies to the confirmation that the button raises.
                Gui.Answer("Yes");
                // The copy appears among the player's playlists under the new name.
                Assert.True(Win32Tests.Until(() => MainWindowTests.Find(main.playerControl.GetPlaylists(), "Heavy Days") != null));

                Click(manage, "picDelete");
                Gui.Answer("Yes");
                // Deleting removes the playlist from the published list; the copy in iTunes is not
                // checked.
                Assert.True(Win32Tests.Until(() => main.playerControl.TrackLibrary.PublishedPlaylists.FindByID(id) == null));
                ProgramTests.Exit(gui, main);
            }
        }

        [Fact]
        public void TheCrashReportIsSentToTheWebService()
        {
            using (var web = new WebService())
            {
                Gui gui;
                frmMain main = ProgramTests.Start(new Sandbox(), web, out gui);
                // an error that the controller reports from its workers
                new System.Threading.Thread(() => main.playerControl.OnSendError(new InvalidOperationException("the playstream broke"))).Start();
                Click(Gui.Open<frmSendException>(), "picSend");
                string reports = Path.Combine(web.Data, "exceptions");
                // The report reaches the service as a file in the exceptions folder under web.Data
                // that contains the exception's message.
                Assert.True(Win32Tests.Until(() => Directory.Exists(reports) && Directory.GetFiles(reports).Any(f => File.ReadAllText(f).Contains("the playstream broke"))));
                ProgramTests.Exit(gui, main);
            }
        }
    }
}
