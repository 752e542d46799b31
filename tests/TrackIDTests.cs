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
        // IDEngine in a domain whose settings point the fingerprint lookup at the stand-in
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

        [Fact]
        public void IdentifiesAFileByItsPrint()
        {
            using (var web = new WebService())
            {
                string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(dir);
                byte[] frame = { 0xFF, 0xFB, 0x90, 0x64 };
                // catalog.txt holds the print of this file: song 1014
                File.WriteAllBytes(Path.Combine(dir, "known.mp3"), frame.Concat(Enumerable.Repeat(Encoding.ASCII.GetBytes("Cynolor fingerprint test song"), 20).SelectMany(b => b)).ToArray());
                File.WriteAllBytes(Path.Combine(dir, "unknown.mp3"), frame.Concat(Encoding.ASCII.GetBytes("some other song")).ToArray());
                File.WriteAllText(Path.Combine(dir, "notes.txt"), "not audio");
                string settings = Path.Combine(dir, "program.config");
                File.WriteAllText(settings, "<configuration><appSettings><add key=\"FingerprintLookupUrl\" value=\"http://" + web.Host + "/ofa/1/track\"/></appSettings></configuration>");
                AppDomain domain = AppDomain.CreateDomain("lookup", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = settings });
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
