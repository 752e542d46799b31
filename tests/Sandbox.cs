using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Serenade.Tests
{
    // A fresh home for one test: My Music (where iTunes keeps its library), the app-data folders
    internal class Sandbox
    {
        public readonly string Root, MyMusic, LibraryXml, OpenedPages;

        // Mono's registry (machine keys) for the whole test run
        static Sandbox()
        {
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "serenade-registry-" + Guid.NewGuid().ToString("N")));
            // the browser stand-in (stubs/browser) opens the program's web pages
            string browser = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/browser"));
            Environment.SetEnvironmentVariable("PATH", browser + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
        }

        public Sandbox()
        {
            Root = Path.Combine(Path.GetTempPath(), "serenade-" + Guid.NewGuid().ToString("N"));
            MyMusic = Path.Combine(Root, "Music");
            LibraryXml = Path.Combine(Path.Combine(MyMusic, "iTunes"), "iTunes Music Library.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(LibraryXml));
            Environment.SetEnvironmentVariable("XDG_MUSIC_DIR", MyMusic);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "config"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "data"));
            OpenedPages = Path.Combine(Root, "opened-pages.txt");
            Environment.SetEnvironmentVariable("BROWSER_LOG", OpenedPages);
        }

        // The keys the iTunes installer writes: the program takes iTunes for the player
        public static void InstallITunes()
        {
            // closed, so that what they hold is written for other application domains too
            using (var iTunes = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Apple Computer, Inc.\iTunes"))
                iTunes.SetValue("ProgramFolder", "iTunes");
            using (var mp3 = Microsoft.Win32.Registry.ClassesRoot.CreateSubKey(".mp3"))
                mp3.SetValue("", "iTunes.mp3");
        }

        public ITunesLibraryXml.Song[] WriteLibrary(string[] songs, params object[] playlists)
        {
            ITunesLibraryXml.Song[] written = ITunesLibraryXml.Songs(Path.Combine(Root, "songs"), songs);
            ITunesLibraryXml.Write(LibraryXml, written, playlists);
            return written;
        }
    }
}
