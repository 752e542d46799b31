/*
 * Tests the SerenadeControl controller against a sandboxed iTunes library and a local web service.
 * SaveSettings writes the account options the way the account dialog does, and Start brings a
 * controller up in the program's startup order, waiting until the library has tracks. The tests
 * then check text search, identification of songs after SirenLogin, playlist making,
 * recommendations and a round trip of saved settings. The fingerprint test runs the controller
 * inside the AppDomain built by TrackIDTests.WithLookup, reaching it through Library.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Threading;
using NorvoRa.SerenadeControl;
using NorvoRa.SerenadeLibrary;
using Xunit;

namespace Serenade.Tests
{
    public class ControllerTests
    {
        /// <summary>
        /// SavedSettingsLoadBack expects LoadOptions to return this value as the previous version
        /// once SaveSettings has saved with it.
        /// </summary>
        internal const string Version = "1.30.0.0";

        // Settings as the account dialog saves them
        internal static void SaveSettings(string host, string user, string password, string tempDir = "")
        {
            // Options are loaded first, and only these four fields are changed before the save.
            var settings = new SerenadeControl();
            string previous = null;
            settings.LoadOptions(Version, ref previous);
            settings.UserOptions.HostName = host;
            settings.UserOptions.Username = user;
            settings.UserOptions.PasswordDeCode = password;
            settings.UserOptions.TempDir = tempDir;
            settings.SaveOptions(new Point(10, 10), -1, -1, -1);
        }

        // In the order the program starts it
        internal static SerenadeControl Start()
        {
            var control = new SerenadeControl();
            string previous = null;
            control.LoadOptions(Version, ref previous);
            control.OnLibraryFastScanStarting += total => { };
            control.OnLibrarySlowScanStarting += (matched, total) => { };
            control.StartThreads();
            Assert.True(control.StartUpPlayer(null));
            control.Initialize(true);
            // Waits up to 30000 ms for initialization to finish with at least one track loaded,
            // and fails the test otherwise.
            Assert.True(Win32Tests.Until(() => !control.IsInitializing && control.TrackLibrary != null && control.TrackLibrary.Tracks.Count > 0, 30000));
            return control;
        }

        internal static TrackEntry Song(SerenadeControl control, string name)
        {
            // Single throws unless exactly one track has the name, so each test's library needs
            // unique song names.
            return control.TrackLibrary.Tracks.Cast<TrackEntry>().Single(t => t.Name == name);
        }

        [Fact]
        public void LoadsTheLibraryIdentifiesItsSongsAndRecommends()
        {
            var box = new Sandbox();
            Sandbox.InstallITunes();
            box.WriteLibrary(new[] { "The Signals|Night Lines", "The Signals|Paper Radio", "Iron Lantern|Overdrive", "Iron Lantern|Redline", "Blue Quarter|Minor Steps", "Nobody|Unknown Song" });
            using (var web = new WebService())
            {
                var siren = new NorvoRa.RenlaVo.RenlaVo("Cynolor DJ", web.Host, null, null);
                // The user exists on the service before the settings are saved, so the SirenLogin
                // below can return 0.
                siren.CreateUser("cat@example.com", "pw", "US", "10001", new DateTime(1980, 5, 1), 'F');
                SaveSettings(web.Host, "cat@example.com", "pw");

                SerenadeControl control = Start();
                Assert.Equal(6, control.TrackLibrary.Tracks.Count);

                TrackCollection byArtist = null, bySongName = null;
                var searched = new ManualResetEvent(false);
                control.OnTextSearchFinished += (artists, songs) => { byArtist = artists; bySongName = songs; searched.Set(); };
                // "Iron" matches the artist Iron Lantern and none of the song names. Two songs are
                // expected by artist and none by song name.
                control.textSearch("Iron");
                Assert.True(searched.WaitOne(10000));
                Assert.Equal(new[] { "Overdrive", "Redline" }, byArtist.Cast<TrackEntry>().Select(t => t.Name).OrderBy(n => n));
                Assert.Empty(bySongName);
                Assert.Equal(0, control.SirenLogin(Version));
                // Polls for up to 60 s until the service's IDs reach the songs. "Unknown Song" is
                // expected to stay at 0 or below.
                Assert.True(Win32Tests.Until(() => Song(control, "Night Lines").SirenID == 1001 && Song(control, "Redline").SirenID == 1005, 60000));
                Assert.True(Song(control, "Unknown Song").SirenID <= 0);

                var center = new PlaystreamObjects();
                center.Add(Song(control, "Night Lines"));
                // Each category, centred on Night Lines, must give more than one track. All of
                // them must be among the five catalog songs, never "Unknown Song".
                foreach (MakePlaylistCategories category in new[] { MakePlaylistCategories.FromEra, MakePlaylistCategories.FromSoundsLike, MakePlaylistCategories.FromGenre })
                {
                    TrackCollection made = control.MakePlaylist(category, center, new PlaystreamObjects());
                    Assert.True(made.Count > 1, category.ToString());
                    Assert.All(made.Cast<TrackEntry>(), t => Assert.Contains(t.Name, new[] { "Night Lines", "Paper Radio", "Overdrive", "Redline", "Minor Steps" }));
                }

                var seed = new TrackCollection();
                seed.Add(Song(control, "Night Lines"), false);
                TrackCollection recs = control.GetRecommendations(seed);
                // catalog songs of other artists than the seed's
                Assert.NotEmpty(recs);
                Assert.All(recs.Cast<TrackEntry>(), t => Assert.True(t.SirenID > 1000 && t.Artist != "The Signals"));
                control.StopThreads();
            }
        }

        [Fact]
        public void TheFingerprintCheckIdentifiesASongTheServiceKnowsOnlyByItsPrint()
        {
            var box = new Sandbox();
            Sandbox.InstallITunes();
            ITunesLibraryXml.Song[] songs = box.WriteLibrary(new[] { "Nobody|Track 01" });
            // The file gets TrackIDTests.KnownSong as its content, so only its fingerprint can
            // identify it; its tags name no catalog song.
            System.IO.File.WriteAllBytes(songs[0].Location, TrackIDTests.KnownSong);
            using (var web = new WebService())
            {
                new NorvoRa.RenlaVo.RenlaVo("Cynolor DJ", web.Host, null, null).CreateUser("fay@example.com", "pw", "US", "10001", new DateTime(1980, 5, 1), 'F');
                SaveSettings(web.Host, "fay@example.com", "pw");
                AppDomain domain = TrackIDTests.WithLookup(web);
                // Library is a MarshalByRefObject, so this call returns a proxy. SirenID runs
                // inside the other domain, and only the int comes back.
                var library = (Library)domain.CreateInstanceAndUnwrap(typeof(Library).Assembly.FullName, typeof(Library).FullName);
                Assert.Equal(1014, library.SirenID("Track 01"));
                AppDomain.Unload(domain);
            }
        }

        // The controller in a domain of TrackIDTests.WithLookup: the Siren ID its song gets
        public class Library : MarshalByRefObject
        {
            public int SirenID(string song)
            {
                SerenadeControl control = Start();
                control.SirenLogin(Version);
                // The result of Until is ignored here; the caller checks the returned ID against
                // 1014.
                Win32Tests.Until(() => Song(control, song).SirenID > 0, 60000);
                control.StopThreads();
                // iTunes quits while its domain lives: the window of a domain unloaded would stay
                Win32Tests.QuitITunes();
                // Read after StopThreads, once the polling above has ended or timed out.
                return Song(control, song).SirenID;
            }
        }

        [Fact]
        public void SavedSettingsLoadBack()
        {
            var box = new Sandbox();
            Sandbox.InstallITunes();
            SaveSettings("web.example:8080", "dan@example.com", "secret", box.Root);

            // A fresh controller reads back what SaveSettings wrote, including the version passed
            // as previous.
            var control = new SerenadeControl();
            string previous = null;
            control.LoadOptions(Version, ref previous);
            Assert.Equal("web.example:8080", control.UserOptions.HostName);
            Assert.Equal("dan@example.com", control.UserOptions.Username);
            Assert.Equal("secret", control.UserOptions.PasswordDeCode);
            Assert.Equal(box.Root, control.UserOptions.TempDir);
            Assert.Equal(Version, previous);
        }
    }
}
