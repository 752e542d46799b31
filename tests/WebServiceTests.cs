using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using NorvoRa.RenlaVo;
using SerenadeWebServiceStandIn;
using Xunit;

namespace Serenade.Tests
{
    // The web service stand-in on a free port of this machine, with a data folder of its own
    internal class WebService : IDisposable
    {
        public readonly Program Server;
        public readonly string Host, Data;

        public WebService()
        {
            // The port is known only after probing, so Host, the catalog copy and the server URL
            // are all built from it afterwards.
            int port = FreePort();
            Host = "localhost:" + port;
            // A new GUID for each instance keeps tests from sharing account or playlist files.
            Data = Path.Combine(Path.GetTempPath(), "webservice-" + Guid.NewGuid().ToString("N"));
            // its catalog's addresses (free songs) on this host
            string catalog = Data + "-catalog.txt";
            // Replacing "services.example" with this Host keeps catalog addresses on the local
            // server. The copy sits beside the data folder, not inside it.
            File.WriteAllText(catalog, File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "catalog.txt")).Replace("services.example", Host));
            Server = new Program("http://localhost:" + port + "/", Data, catalog);
        }

        static int FreePort()
        {
            // Binding port 0 lets the OS pick an unused port, and stopping the listener frees it
            // for the server.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Dispose()
        {
            Server.Stop();
        }
    }

    public class WebServiceTests
    {
        const string Version = "1.30.0.0";

        [Fact]
        public void AccountsLogOnAndChangeTheirPassword()
        {
            using (var web = new WebService())
            {
                string message = null;
                var siren = new RenlaVo("Cynolor DJ", web.Host, null, null);
                siren.OnMessageBoxOK = (m, icon) => message = m;
                // CreateUser, Login and ChangePassword return 0 on success. The callback captures
                // the text that a failure shows the user.
                Assert.Equal(0, siren.CreateUser("ann@example.com", "first", "US", "10001", new DateTime(1980, 5, 1), 'F'));
                Assert.Equal(0, siren.Login("ann@example.com", "first", Version));
                Assert.True(siren.GetUserDetails().IsUserSFDJ);

                // -3 is the failed-login code, and the captured message covers both an unknown
                // account and a wrong password.
                Assert.Equal(-3, siren.Login("ann@example.com", "wrong", Version));
                Assert.Equal("Account doesn't exist or incorrect password.", message);

                Assert.Equal(0, siren.ChangePassword("ann@example.com", "first", "second"));
                Assert.Equal(-3, siren.Login("ann@example.com", "first", Version));
                Assert.Equal(0, siren.Login("ann@example.com", "second", Version));
            }
        }

        [Fact]
        public void IdentifiesRecommendsAndPublishes()
        {
            using (var web = new WebService())
            {
                var siren = new RenlaVo("Cynolor DJ", web.Host, null, null);
                siren.CreateUser("bob@example.com", "pw", "US", "10001", new DateTime(1980, 5, 1), 'M');
                Assert.Equal(0, siren.Login("bob@example.com", "pw", Version));

                ClientIdentifiedTrack[] ids = siren.GetSirenIDs(new[]
                {
                    new ClientTrack { ClientID = 7, ArtistName = "The Signals", TrackName = "Night Lines" },
                    new ClientTrack { ClientID = 8, ArtistName = "Nobody", TrackName = "Unknown Song" },
                });
                // Results are matched by ClientID rather than by position.
                Assert.Equal(1001, ids.Single(t => t.ClientID == 7).Track.ID);
                Assert.Equal(TrackIDType.Unidentified, ids.Single(t => t.ClientID == 8).Track.IDType);

                Recommendation[] recs = siren.GetRecommendations(new[] { 1001 });
                Assert.Equal("The Signals", recs[0].Track.ArtistName);
                // The seed track 1001 is left out, and results run from highest to lowest
                // relevancy.
                Assert.DoesNotContain(recs, r => r.Track.ID == 1001);
                Assert.True(recs.First().Relevancy >= recs.Last().Relevancy);

                Playlist[] uploaded = siren.UploadPlaylists(new[] { new Playlist { Name = "Drive", Tracks = new Track[] { new Track { ID = 1004 }, new Track { ID = 1005 } } } });
                // The ID assigned on upload retrieves the playlist. Tracks sent as bare IDs 1004
                // and 1005 come back as identified tracks with their names.
                Playlist published = siren.GetPublishedPlaylist(uploaded[0].ID);
                Assert.Equal("Drive", published.Name);
                Assert.Equal(new[] { "Overdrive", "Redline" }, published.Tracks.Cast<IdentifiedTrack>().Select(t => t.TrackName));
            }
        }
    }
}
