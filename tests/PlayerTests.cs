/*
 * Writes a three-song iTunes library with one playlist into a fresh sandbox, then drives iTunes
 * only through the program's iTunesInterface. The test lists playlists, creates one and fills it
 * from song files, plays a single track and a playlist's first track, searches by artist and reads
 * a track by index. Each play is seen through the OnPlayerPlay event, which one handler turns into
 * a shared variable and a signal.
 */
using System.Linq;
using System.Threading;
using iTunesLib;
using NorvoRa.ObvoTix;
using NorvoRa.SerenadeLibrary;
using Xunit;

namespace Serenade.Tests
{
    public class PlayerTests
    {
        [Fact]
        public void DrivesITunesThroughThePlayerInterface()
        {
            var box = new Sandbox();
            var songs = box.WriteLibrary(new[] { "Band|Song One", "Band|Song Two", "Other|Song Three" }, "Road Trip", new[] { 101, 103 });
            var player = new iTunesInterface();
            // Every later call needs the player started first.
            Assert.True(player.StartUpPlayer(null));

            Assert.Contains("Road Trip", player.GetPlaylists(true).Cast<DocPlaylist>().Select(p => p.Name));

            object made = player.CreatePlaylist("Made Here");
            var tracks = new TrackCollection();
            tracks.Add(new TrackEntry { Location = songs[0].Location }, false);
            tracks.Add(new TrackEntry { Location = songs[2].Location }, false);
            player.AddTracksToMediaPlayerPlaylist(tracks, made);
            Assert.Equal(new[] { "Song One", "Song Three" }, ((IITPlaylist)made).Tracks.Cast<IITTrack>().Select(t => t.Name));

            TrackCollection played = null;
            var playing = new ManualResetEvent(false);
            player.OnPlayerPlay += t => { played = t; playing.Set(); };
            var songTwo = new TrackEntry { Name = "Song Two", Artist = "Band", Album = "Band Album", TrackType = TrackCollection.TrackType.Owned, Location = songs[1].Location };
            Assert.True(player.playTrack(songTwo, false, false, false));
            Assert.True(playing.WaitOne(5000));
            Assert.Equal("Song Two", played[0].Name);

            // one of three files failed to load into the made playlist: it still plays, from its first song
            playing.Reset();
            // Run on its own thread so a call that never returns fails the Join instead of hanging
            // the test.
            var start = new Thread(() => player.PlayFirstTrack(made, 3)) { IsBackground = true };
            start.Start();
            Assert.True(start.Join(10000));
            Assert.True(playing.WaitOne(5000));
            Assert.Equal("Song One", played[0].Name);

            TrackCollection found = player.TrackSearch("band", SearchFieldType.Artist);
            // Sorted because only the set of matches is checked; "band" is expected to match
            // "Band" but not "Other".
            Assert.Equal(new[] { "Song One", "Song Two" }, found.Cast<TrackEntry>().Select(t => t.Name).OrderBy(n => n));

            object all = player.GetAllTrackObjects();
            // iTunes collections start at 1, so index TrackCount, here 3, is the last track.
            Assert.Equal("Song Three", ((IITTrack)player.GetTrackByIndex(all, player.TrackCount(all))).Name);
        }
    }
}
