using System;
using System.IO;
using NorvoRa.SerenadeLibrary;
using Xunit;

namespace Serenade.Tests
{
    public class LibraryTests
    {
        static bool Initialize(xmlMediaPlayerLibrary lib, string dir)
        {
            DateTime last = DateTime.MinValue;
            bool exit = false;
            string error = null;
            bool rebuilt = lib.Initialize(Path.Combine(dir, "Soundflavor.bin"), Path.Combine(dir, "SFP.bin"),
                Path.Combine(dir, "iTunes Music Library.xml"), ref last, ref exit, "1.30.0.0", false, new TrackCollection(), ref error);
            Assert.False(exit);
            Assert.Null(error);
            return rebuilt;
        }

        [Fact]
        public void ReadsTheITunesLibraryAndKeepsWhatItSaves()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            var songs = ITunesLibraryXml.Songs(dir, "Band|Song One", "Band|Song Two", "Other|Song Three");
            songs[1].Rating = 4;
            // iTunes writes quotes and angle brackets in names as character references
            songs[2].Name = "Don&#39;t Say &#34;Stop&#34; &#60;Live&#62;";
            ITunesLibraryXml.Write(Path.Combine(dir, "iTunes Music Library.xml"), songs, "Road Trip", new[] { 101, 103 },
                "Mix", new[] { 101 }, "Mix", new[] { 102 });

            var lib = new xmlMediaPlayerLibrary();
            Assert.True(Initialize(lib, dir));
            Assert.Equal(3, lib.library.Tracks.Count);
            TrackEntry two = lib.library.Tracks.findPersistentID(songs[1].PersistentId);
            Assert.Equal("Song Two", two.Name);
            Assert.Equal(4f, two.Rating);
            Assert.Equal(songs[1].Location, two.Location);
            DocPlaylist roadTrip = lib.library.FindDocPlaylist("Road Trip");
            Assert.Equal(new[] { 101, 103 }, new[] { roadTrip.Tracks[0].TrackId, roadTrip.Tracks[1].TrackId });
            Assert.NotNull(lib.library.FindDocPlaylist("Library"));
            Assert.Equal("Don't Say \"Stop\" <Live>", lib.library.Tracks.findPersistentID(songs[2].PersistentId).Name);

            two.SirenID = 5005;
            TrackEntry three = lib.library.Tracks.findPersistentID(songs[2].PersistentId);
            three.Rating = 3;
            lib.setRating(three);
            lib.setRating(new TrackEntry { SirenID = 777, Rating = 2, RatingType = 0 });
            two.ClipURL = "http://clips.example/5005.mp3";
            two.AttributeSets = new[] { new AttributeSet(5005, new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 }) };
            lib.library.SaveToBinary(Path.Combine(dir, "Soundflavor.bin"));

            var again = new xmlMediaPlayerLibrary();
            Assert.False(Initialize(again, dir));
            TrackEntry loaded = again.library.Tracks.findPersistentID(songs[1].PersistentId);
            Assert.Equal(5005, loaded.SirenID);
            Assert.Equal(3f, again.library.Tracks.findPersistentID(songs[2].PersistentId).Rating);
            var world = new TrackEntry { SirenID = 777 };
            again.getRating(ref world);
            Assert.Equal(2f, world.Rating);
            Assert.Equal("http://clips.example/5005.mp3", loaded.ClipURL);
            Assert.Equal(5005, loaded.AttributeSets[0].ID);
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 }, loaded.AttributeSets[0].Attributes);
            Assert.Equal(2, again.library.FindDocPlaylist("Road Trip").Tracks.Count);
            // two playlists of one name stay two when the saved library meets iTunes's again
            var mixes = new System.Collections.Generic.List<int>();
            foreach (DocPlaylist playlist in again.library.Playlists)
                if (playlist.Name == "Mix")
                    mixes.Add(playlist.Tracks[0].TrackId);
            Assert.Equal(new[] { 101, 102 }, mixes);
        }

        [Fact]
        public void TheSameTextEncodesTheSameEachTime()
        {
            string first = StringClass.DoSomething("http://clips.example/1.mp3");
            StringClass.DoSomething("something else in between");
            Assert.Equal(first, StringClass.DoSomething("http://clips.example/1.mp3"));
            Assert.Equal("http://clips.example/1.mp3", StringClass.UndoSomething(first));
        }

        [Fact]
        public void SynchedIsKeptApartFromShared()
        {
            var playlist = new DocPlaylist();
            playlist.Shared = true;
            playlist.Synched = false;
            Assert.True(playlist.Shared);
            playlist.Synched = true;
            playlist.Shared = false;
            Assert.True(playlist.Synched);
        }

        [Fact]
        public void CopiesOfAdvertsAndTicketsKeepTheirKind()
        {
            var advert = new AdvertEntry { Name = "Ad", Description = "Buy it" };
            var ticket = new TicketEntry { Name = "Show", Venue = "Hall" };

            var advertCopy = Assert.IsType<AdvertEntry>(advert.Copy());
            var ticketCopy = Assert.IsType<TicketEntry>(ticket.Copy());
            Assert.Equal("Buy it", advertCopy.Description);
            Assert.Equal("Hall", ticketCopy.Venue);
            Assert.Equal("Show", ticketCopy.Name);
        }
    }
}
