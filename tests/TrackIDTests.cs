using System;
using System.IO;
using System.Linq;
using System.Text;
using NorvoRa.TrackID;
using Xunit;

namespace Serenade.Tests
{
    public class TrackIDTests
    {
        // IDEngine in a domain of WithLookup
        public class Lookup : MarshalByRefObject
        {
            readonly IDEngine engine = new IDEngine("YOUR_API_KEY");

            public string[] Identify(string file)
            {
                TrackMeta meta = engine.Identify(file, true);
                engine.CollapseBuffer();
                return meta == null ? null : new[] { meta.ArtistName, meta.TrackName, meta.Fingerprint };
            }
        }

        // A song file whose print catalog.txt holds: song 1014
        internal static readonly byte[] KnownSong = new byte[] { 0xFF, 0xFB, 0x90, 0x64 }.Concat(Enumerable.Repeat(Encoding.ASCII.GetBytes("Cynolor fingerprint test song"), 20).SelectMany(b => b)).ToArray();

        // A domain whose program settings point the fingerprint lookup at the stand-in
        internal static AppDomain WithLookup(WebService web)
        {
            string settings = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".config");
            File.WriteAllText(settings, "<configuration><appSettings><add key=\"FingerprintLookupUrl\" value=\"http://" + web.Host + "/ofa/1/track\"/></appSettings></configuration>");
            return AppDomain.CreateDomain("lookup", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = settings });
        }

        [Fact]
        public void IdentifiesAFileByItsPrint()
        {
            using (var web = new WebService())
            {
                string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(dir);
                File.WriteAllBytes(Path.Combine(dir, "known.mp3"), KnownSong);
                File.WriteAllBytes(Path.Combine(dir, "unknown.mp3"), KnownSong.Take(4).Concat(Encoding.ASCII.GetBytes("some other song")).ToArray());
                File.WriteAllText(Path.Combine(dir, "notes.txt"), "not audio");
                AppDomain domain = WithLookup(web);
                var lookup = (Lookup)domain.CreateInstanceAndUnwrap(typeof(Lookup).Assembly.FullName, typeof(Lookup).FullName);

                Assert.Equal(new[] { "Harbor Strings", "Fingerprinted Song" }, lookup.Identify(Path.Combine(dir, "known.mp3")).Take(2));
                string[] unknown = lookup.Identify(Path.Combine(dir, "unknown.mp3"));
                Assert.True(unknown[2].Length > 0);
                Assert.Equal(new string[] { null, null }, unknown.Take(2));
                Assert.Null(lookup.Identify(Path.Combine(dir, "notes.txt")));
                AppDomain.Unload(domain);
            }
        }
    }
}
