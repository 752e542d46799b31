/*
 * Holds the app's user settings (window position, recommendation choices, account details,
 * playlist names, upload time stamps and player start-up choice) and keeps them in one XML config
 * file in the per-user application data folder, minus its trailing version directory. LoadOptions
 * builds an instance from that file through XmlSerializer; when reading fails it falls back to
 * defaults and writes them straight back to disk. SaveOptions serializes the current instance to
 * the same file. Both pass the file text through StringClass routines and guard file access with
 * one static, unnamed mutex that only orders threads within this process. After each load and
 * save, handleStartupRegistryEntry copies the StartWhenPlayerStarts choice into machine-wide
 * registry values.
 */
using System;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using System.Threading;
using System.Drawing;
using NorvoRa.SerenadeLibrary;

namespace NorvoRa.SerenadeControl {
    /// <summary>
    /// Options containts the information that describes the state of the app in terms of size and location
    /// auto-start, and all recommendation options
    /// it is serialized into an xml config file and deserialized from it.
    /// </summary>
    [Serializable]
    public class Options {
        /// <summary>
        /// Starts with a backslash so it can be appended straight to a folder path that has no
        /// trailing separator, as LoadOptions and SaveOptions do.
        /// </summary>
        public const string SERENADE_CONFIG_NAME = @"\Cynolor.config";
        /// <summary>
        /// Also starts with a backslash; LoadOptions appends it to the My Music folder path when
        /// DownloadFolder is empty.
        /// </summary>
        public const string DEFAULT_DOWNLOAD_FOLDER = @"\Free Songs From Cynolor";

        public enum RecommendationType {
            TracksInCollection,
            TracksNotInCollection,
            TracksBoth
        }

        /// <summary>
        /// The yes and dont aliases share the values of iTunes and None, so
        /// handleStartupRegistryEntry and any other comparison treat them exactly like those two
        /// members.
        /// </summary>
        public enum StartUpWithPlayer {
            iTunes,
            WMP,
            Both,
            None,
            yes = iTunes,
            dont = None,
        }
        public enum MediaPlayerTypes {
            iTunes,
            WMP,
            None,
        }
        /// <summary>
        /// Numbered by declaration order: Low is 0, Medium 1, High 2.
        /// </summary>
        public enum RecommendPriority {
            Low,
            Medium,
            High
        }
        //
        // All private fields
        //
        int number1;
        /// <summary>
        /// number1 through number4 hold the four parts of ConfigSavedWithVersion; being private,
        /// they reach the XML file only through that property.
        /// </summary>
        int number2;
        int number3;
        int number4;

        private int _TrackCount = 1;
        private int _RequestCount = 30;
        private RecommendationType _RecommendType = RecommendationType.TracksBoth;
        private string _RecommendFromPlaylist = "Serenade";
        private string _RecommendToPlaylist = "Serenade";
        private bool _AutoRecommend = true;
        private RecommendPriority _Popularity = RecommendPriority.Low;
        private RecommendPriority _Tempo = RecommendPriority.Medium;
        private RecommendPriority _Year = RecommendPriority.Medium;
        private RecommendPriority _Genre = RecommendPriority.High;
        private RecommendPriority _Lyrics = RecommendPriority.Medium;

        private string _Username = string.Empty;
        /// <summary>
        /// Holds the stored form that PasswordDeCode produces; this is the form written to the
        /// config file.
        /// </summary>
        private string _Password = string.Empty;
        private string _Email = string.Empty;
        private bool _StartWithWindows = true;
        private string _CurrentPlayRecPlaylist = "Serenade Currently Playing";
        private string _RecentPlayRecPlaylist = "Serenade Recently Played";
        private string _RecentAddedRecPlaylist = "Serenade Recently Added";
        private string _SelectedRecPlaylist = "Serenade Selected";
        /// <summary>
        /// Constants are not serialized, so only _HostName and _Website, which start from these
        /// values, travel through the config file.
        /// </summary>
        const string SERENADE_SERVER_NAME = "services.example";
        private string _HostName = SERENADE_SERVER_NAME;
        const string SERENADE_WEB_SITE = "www.djservice.example";
        private string _Website = SERENADE_WEB_SITE;
        private bool _CurrentlyPlayingRec = true;
        private bool _RecentlyPlayedRec = false;
        private bool _RecentlyAddedRec = false;
        private int _AutoAddTrackCount = 10;
        private bool _AutoAdd = true;
        private int _UploadInterval = 60;
        /// <summary>
        /// These three stamps stay at DateTime.MinValue until something assigns them.
        /// </summary>
        private DateTime _LastGetSongPrintIds = DateTime.MinValue;
        private DateTime _LastUploadPlaylists = DateTime.MinValue;
        private DateTime _LastUploadRatings = DateTime.MinValue;

        /// <summary>
        /// Static, so every instance and the static LoadOptions share it; the constructor creates
        /// it lazily.
        /// </summary>
        static Mutex mutex;
        private bool _AlwaysVisible = false;

        /// <summary>
        /// SaveOptions always overwrites X and Y with its appLocation argument, so these start
        /// values last only until the first save.
        /// </summary>
        private int _X = -999999999;
        private int _Y = -999999999;

        private int _LeftWing = 1;
        private int _RightWing = 3;
        private int _Flavorizer = 4;
        private int _WorldRatio = 4;

        private bool _RecSharedLibraries = true;

        private bool _FirstTimeInvoked = true;
        private string _TempDir = string.Empty;

        private int _TracksAdRatio = 3;
        private int _AdsAdRatio = 1;
        /// <summary>
        /// Public fields are serialized by XmlSerializer just like the properties, so both
        /// five-entry arrays are stored in the config file. A loaded file replaces the defaults.
        /// </summary>
        public int[] FlavTracksRecRatio = new int[] { 1, 2, 1, 1, 0 };
        public int[] FlavRecsRecRatio = new int[] { 0, 1, 1, 2, 3 };

        private string _ZipCode = string.Empty;
        private int _TicketRatio = 10;
        private string _Country = "United States of America";
        private DateTime _BirthDate = DateTime.MinValue;
        private string _Gender = string.Empty;
        private DateTime _UpgradeReminder = DateTime.MinValue;
        private bool _NeverRemind = false;
        /// <summary>
        /// Takes the clock at construction; deserializing a file with this element overwrites it,
        /// so a fresh value appears only when defaults are built.
        /// </summary>
        private DateTime _FirstUse = DateTime.Now;

        private MediaPlayerTypes _MediaPlayerType = MediaPlayerTypes.None;
        private bool _PlayClipsInPlaystream = false;
        private bool _PlayClipsInPlaylist = true;
        private StartUpWithPlayer _StartUpWithPlayer = StartUpWithPlayer.iTunes;
        private int _FreeSongRatio = 4;
        private bool _DownloadSongs = false;
        /// <summary>
        /// Left empty here; LoadOptions fills it with a folder under My Music after each load when
        /// it is still empty.
        /// </summary>
        private string _DownloadFolder = string.Empty;
        private bool _FirstDownload = true;

        private bool _SendPlayData = true;


        /// <summary>
        /// Creates the shared mutex on first construction. XmlSerializer also needs this public
        /// parameterless constructor and runs it before filling properties, so the field defaults
        /// stand for any element missing from the file.
        /// </summary>
        public Options() {
            if (mutex == null) {
                mutex = new Mutex();
            }
        }
        /// <summary>
        /// The number of tracks to recommend at one time.
        /// </summary>
        public int RecTrackCount {
            get {
                return _TrackCount;
            }
            set {
                _TrackCount = value;
            }
        }
        public int AutoAddTrackCount {
            get {
                return _AutoAddTrackCount;
            }
            set {
                _AutoAddTrackCount = value;
            }
        }
        public bool AutoAdd {
            get {
                return _AutoAdd;
            }
            set {
                _AutoAdd = value;
            }
        }
        /// <summary>
        /// The number of songs to request from the recommendation engine
        /// </summary>
        public int RequestCount {
            get {
                return _RequestCount;
            }
            set {
                _RequestCount = value;
            }
        }
        public RecommendationType RecommendType {
            get {
                return _RecommendType;
            }
            set {
                _RecommendType = value;
            }
        }
        public string RecommendFromPlaylist {
            get {
                return _RecommendFromPlaylist;
            }
            set {
                _RecommendFromPlaylist = value;
            }
        }
        public string RecommendToPlaylist {
            get {
                return _RecommendToPlaylist;
            }
            set {
                _RecommendToPlaylist = value;
            }
        }
        public bool AutoRecommend {
            get {
                return _AutoRecommend;
            }
            set {
                _AutoRecommend = value;
            }
        }
        public RecommendPriority Popularity {
            get {
                return _Popularity;
            }
            set {
                _Popularity = value;
            }
        }
        public RecommendPriority Tempo {
            get {
                return _Tempo;
            }
            set {
                _Tempo = value;
            }
        }
        public RecommendPriority Year {
            get {
                return _Year;
            }
            set {
                _Year = value;
            }
        }
        public RecommendPriority Genre {
            get {
                return _Genre;
            }
            set {
                _Genre = value;
            }
        }
        public RecommendPriority Lyrics {
            get {
                return _Lyrics;
            }
            set {
                _Lyrics = value;
            }
        }

        public string Username {
            get {
                return _Username;
            }
            set {
                _Username = value;
            }
        }
        public string Password {
            get {
                return _Password;
            }
            set {
                _Password = value;
            }
        }
        /// <summary>
        /// Kept out of the XML by XmlIgnore, so the value in the file is only the stored form held
        /// by Password. The getter returns empty for an empty stored value instead of calling
        /// UndoSomething; the setter stores DoSomething of the given value.
        /// </summary>
        [XmlIgnore()]
        public string PasswordDeCode {
            get {
                return (_Password.Length > 0) ? global::NorvoRa.SerenadeLibrary.StringClass.UndoSomething(_Password) : string.Empty;
            }
            set {
                _Password = global::NorvoRa.SerenadeLibrary.StringClass.DoSomething(value);
            }
        }
        public string Email {
            get {
                return _Email;
            }
            set {
                _Email = value;
            }
        }
        public bool StartWithWindows {
            get {
                return _StartWithWindows;
            }
            set {
                _StartWithWindows = value;
            }
        }
        public string CurrentPlayRecPlaylist {
            get {
                return _CurrentPlayRecPlaylist;
            }
            set {
                _CurrentPlayRecPlaylist = value;
            }
        }
        public string RecentPlayRecPlaylist {
            get {
                return _RecentPlayRecPlaylist;
            }
            set {
                _RecentPlayRecPlaylist = value;
            }
        }
        public string RecentAddedRecPlaylist {
            get {
                return _RecentAddedRecPlaylist;
            }
            set {
                _RecentAddedRecPlaylist = value;
            }
        }
        public string SelectedRecPlaylist {
            get {
                return _SelectedRecPlaylist;
            }
            set {
                _SelectedRecPlaylist = value;
            }
        }
        public string HostName {
            get {
                return _HostName;
            }
            set {
                _HostName = value;
            }
        }
        /// <summary>
        /// The web site's host, for its pages (register, account settings, policy).
        /// </summary>
        public string Website {
            get {
                return _Website;
            }
            set {
                _Website = value;
            }
        }
        public bool CurrentlyPlayingRec {
            get {
                return _CurrentlyPlayingRec;
            }
            set {
                _CurrentlyPlayingRec = value;
            }
        }
        public bool RecentlyPlayedRec {
            get {
                return _RecentlyPlayedRec;
            }
            set {
                _RecentlyPlayedRec = value;
            }
        }
        public bool RecentlyAddedRec {
            get {
                return _RecentlyAddedRec;
            }
            set {
                _RecentlyAddedRec = value;
            }
        }
        public int UploadInterval {
            get {
                return _UploadInterval;
            }
            set {
                _UploadInterval = value;
            }
        }
        public DateTime LastGetSongPrintIds {
            get {
                return _LastGetSongPrintIds;
            }
            set {
                _LastGetSongPrintIds = value;
            }
        }
        public DateTime LastUploadPlaylists {
            get {
                return _LastUploadPlaylists;
            }
            set {
                _LastUploadPlaylists = value;
            }
        }
        public DateTime LastUploadRatings {
            get {
                return _LastUploadRatings;
            }
            set {
                _LastUploadRatings = value;
            }
        }
        public bool AlwaysVisible {
            get {
                return _AlwaysVisible;
            }
            set {
                _AlwaysVisible = value;
            }
        }
        /// <summary>
        /// the version number of the client.
        /// </summary>
        public string ConfigSavedWithVersion {
            get {
                string[] vers = { number1.ToString(), ".", number2.ToString(), ".", number3.ToString(), ".", number4.ToString() };
                return String.Concat(vers);
            }
            set {
                string verStr = value;
                string[] items = verStr.Split(new char[] { '.' }, 4);
                if (items.Length == 4) {
                    number1 = int.Parse(items[0]);
                    number2 = int.Parse(items[1]);
                    number3 = int.Parse(items[2]);
                    number4 = int.Parse(items[3]);
                }
            }

        }
        public int X {
            get {
                return _X;
            }
            set {
                _X = value;
            }
        }
        public int Y {
            get {
                return _Y;
            }
            set {
                _Y = value;
            }
        }
        public int RightWing {
            get {
                return _RightWing;
            }
            set {
                _RightWing = value;
            }
        }
        public int LeftWing {
            get {
                return _LeftWing;
            }
            set {
                _LeftWing = value;
            }
        }
        public int Flavorizer {
            get {
                return _Flavorizer;
            }
            set {
                _Flavorizer = value;
            }
        }
        public int WorldRatio {
            get {
                return _WorldRatio;
            }
            set {
                _WorldRatio = value;
            }
        }
        public bool RecSharedLibraries {
            get {
                return _RecSharedLibraries;
            }
            set {
                _RecSharedLibraries = value;
            }
        }
        public bool FirstTimeInvoked {
            get {
                return _FirstTimeInvoked;
            }
            set {
                _FirstTimeInvoked = value;
            }
        }
        public string TempDir {
            get {
                return _TempDir;
            }
            set {
                _TempDir = value;
            }
        }
        public int TracksAdRatio {
            get {
                return _TracksAdRatio;
            }
            set {
                _TracksAdRatio = value;
            }
        }
        public int AdsAdRatio {
            get {
                return _AdsAdRatio;
            }
            set {
                _AdsAdRatio = value;
            }
        }
        public string ZipCode {
            get {
                return _ZipCode;
            }
            set {
                _ZipCode = value;
            }
        }
        public int TicketRatio {
            get {
                return _TicketRatio;
            }
            set {
                _TicketRatio = value;
            }
        }
        public string Country {
            get {
                return _Country;
            }
            set {
                _Country = value;
            }
        }
        public string Gender {
            get {
                return _Gender;
            }
            set {
                _Gender = value;
            }
        }
        public DateTime BirthDate {
            get {
                return _BirthDate;
            }
            set {
                _BirthDate = value;
            }
        }
        public DateTime UpgradeReminder {
            get {
                return _UpgradeReminder;
            }
            set {
                _UpgradeReminder = value;
            }
        }
        public bool NeverRemind {
            get {
                return _NeverRemind;
            }
            set {
                _NeverRemind = value;
            }
        }
        public DateTime FirstUse {
            get {
                return _FirstUse;
            }
            set {
                _FirstUse = value;
            }
        }
        public MediaPlayerTypes PlayerType {
            get {
                return _MediaPlayerType;
            }
            set {
                _MediaPlayerType = value;
            }
        }
        public bool PlayClipsInPlaystream {
            get {
                return _PlayClipsInPlaystream;
            }
            set {
                _PlayClipsInPlaystream = value;
            }
        }
        public bool PlayClipsInPlaylist {
            get {
                return _PlayClipsInPlaylist;
            }
            set {
                _PlayClipsInPlaylist = value;
            }
        }
        public StartUpWithPlayer StartWhenPlayerStarts {
            get {
                return _StartUpWithPlayer;
            }
            set {
                _StartUpWithPlayer = value;
            }
        }
        public int FreeSongRatio {
            get {
                return _FreeSongRatio;
            }
            set {
                _FreeSongRatio = value;
            }
        }
        public bool DownloadSongs {
            get {
                return _DownloadSongs;
            }
            set {
                _DownloadSongs = value;
            }
        }
        public string DownloadFolder {
            get {
                return _DownloadFolder;
            }
            set {
                _DownloadFolder = value;
            }
        }
        public bool FirstDownload {
            get {
                return _FirstDownload;
            }
            set {
                _FirstDownload = value;
            }
        }
        public bool SendPlayData {
            get {
                return _SendPlayData;
            }
            set {
                _SendPlayData = value;
            }
        }
        /// <summary>
        /// Returns the options read from the config file, or fresh defaults when anything in
        /// reading or deserializing throws. prevVersion receives the version recorded in the file,
        /// and the returned instance is then stamped with currentVersion in memory only. It also
        /// applies the registry start-up choice and fills an empty DownloadFolder.
        /// </summary>
        public static Options LoadOptions(string currentVersion, ref string prevVersion) {
            StreamReader reader = null;
            // Creating an instance here also makes sure the static mutex exists before WaitOne,
            // since this static method may run before any other construction.
            Options opt = new Options();
            try {
                mutex.WaitOne();
                string configFolderPath = noProductVersion(
                    Application.UserAppDataPath
                    );
                XmlDocument doc = new XmlDocument();
                // A missing file or folder throws here, which leads to the default-and-save path.
                reader = new StreamReader(configFolderPath +  SERENADE_CONFIG_NAME);
                // The whole file passes through UndoSomething before it is parsed, the counterpart
                // of the DoSomething step in SaveOptions.
                string xmlStr = global::NorvoRa.SerenadeLibrary.StringClass.UndoSomething(reader.ReadToEnd());
                doc.LoadXml(xmlStr);
                XmlElement root = doc.DocumentElement;
                XmlNodeReader nodeReader = new XmlNodeReader(root);
                XmlSerializer configSerializer = new XmlSerializer(opt.GetType());
                // Replaces the placeholder instance; properties absent from the file keep their
                // constructor defaults.
                opt = (Options)configSerializer.Deserialize(nodeReader);
                mutex.ReleaseMutex();
            } catch (Exception) {
                // Fallback: on any failure a default instance is built and written out at once, so
                // the next load finds a file. Passing Point(-1, -1) stores -1 for X and Y, and the
                // -1 wing values keep the defaults.
                mutex.ReleaseMutex();
                if (reader != null) {
                    reader.Close();
                }
                opt = new Options();
                // SaveOptions takes the mutex itself, which is why it is released just before this
                // call.
                opt.SaveOptions(new Point(-1, -1), -1, -1, -1);
            } finally {
                if (reader != null) {
                    reader.Close();
                }
            }
            prevVersion = opt.ConfigSavedWithVersion;
            opt.ConfigSavedWithVersion = currentVersion;
            handleStartupRegistryEntry(opt.StartWhenPlayerStarts);
            if (opt.DownloadFolder.Length == 0) {
                opt.DownloadFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyMusic) + DEFAULT_DOWNLOAD_FOLDER;
            }
            return opt;
        }
        public static void handleStartupRegistryEntry(StartUpWithPlayer startWhenPlayerStarts) {
            // Writes under HKLM\SOFTWARE\Cynolor, Inc.\CynolorDJ, opened for writing; if the key
            // does not exist nothing is changed. Any exception, such as lacking write access to
            // that hive, is caught and ignored, so callers never see registry failures.
            try {
                Microsoft.Win32.RegistryKey key;
                if (startWhenPlayerStarts != StartUpWithPlayer.None) {
                    // Both covers both branches, so it sets StartWithITunes here and StartWithWMP
                    // below.
                    if (startWhenPlayerStarts == StartUpWithPlayer.iTunes || startWhenPlayerStarts == StartUpWithPlayer.Both) {
                        key = Microsoft.Win32.Registry.LocalMachine;
                        key = key.OpenSubKey("SOFTWARE\\Cynolor, Inc.\\CynolorDJ", true);
                        if (key != null) {
                            // Writes "1" only when the value is absent, so an existing value,
                            // whatever its content, is left as it is.
                            if (key.GetValue("StartWithITunes") == null) {
                                key.SetValue("StartWithITunes", "1");
                            }
                            key.Close();
                        }
                    }
                    if (startWhenPlayerStarts == StartUpWithPlayer.WMP || startWhenPlayerStarts == StartUpWithPlayer.Both) {
                        key = Microsoft.Win32.Registry.LocalMachine;
                        key = key.OpenSubKey("SOFTWARE\\Cynolor, Inc.\\CynolorDJ", true);
                        if (key != null) {
                            if (key.GetValue("StartWithWMP") == null) {
                                key.SetValue("StartWithWMP", "1");
                            }
                            key.Close();
                        }
                    }
                } else {
                    // None removes both values. Passing false makes DeleteValue quiet when a value
                    // is absent.
                    key = Microsoft.Win32.Registry.LocalMachine;
                    key = key.OpenSubKey("SOFTWARE\\Cynolor, Inc.\\CynolorDJ", true);
                    if (key != null) {
                        key.DeleteValue("StartWithITunes", false);
                        key.Close();
                    }
                    key = Microsoft.Win32.Registry.LocalMachine;
                    key = key.OpenSubKey("SOFTWARE\\Cynolor, Inc.\\CynolorDJ", true);
                    if (key != null) {
                        key.DeleteValue("StartWithWMP", false);
                        key.Close();
                    }
                }
            } catch (Exception) {
            }

        }
        /// <summary>
        /// Saves user choosen parameters.
        /// </summary>
        public void SaveOptions(Point appLocation, int leftWing, int rightWing, int flavorizer) {
            StreamWriter writer = null;
            try {
                mutex.WaitOne();
                _X = appLocation.X;
                _Y = appLocation.Y;

                // Negative arguments mean no change: -1 keeps the current LeftWing, RightWing and
                // Flavorizer, while X and Y are always replaced.
                if (leftWing >= 0) {
                    _LeftWing = leftWing;
                }
                if (rightWing >= 0) {
                    _RightWing = rightWing;
                }
                if (flavorizer >= 0) {
                    _Flavorizer = flavorizer;
                }
                // The per-user config folder, where LoadOptions reads it back.
                string folderPath = noProductVersion(
                        Application.UserAppDataPath
                        );
                XmlSerializer configSerializer = new XmlSerializer(this.GetType());
                // serialize to tmp memory string
                MemoryStream tmpMem = new MemoryStream();
                // Serializing into memory first means a serialization failure throws before the
                // config file is opened, so the existing file is not truncated.
                writer = new StreamWriter(tmpMem);
                configSerializer.Serialize(writer, this);
                writer.Close();
                // now pull string out of tmp memory
                writer = new StreamWriter(folderPath + SERENADE_CONFIG_NAME);
                // ToArray still works after the writer closed the MemoryStream. The bytes are
                // UTF-8 because StreamWriter defaults to that encoding, and they are decoded the
                // same way here.
                byte[] bigArray = tmpMem.ToArray();
                writer.Write(global::NorvoRa.SerenadeLibrary.StringClass.DoSomething(System.Text.Encoding.UTF8.GetString(bigArray)));
            } catch (SystemException e) {
                string message = e.Message;
            } finally {
                if (writer != null) {
                    writer.Close();
                }
                mutex.ReleaseMutex();
            }
            // Runs after the mutex is released and whether or not the file write succeeded.
            handleStartupRegistryEntry(this.StartWhenPlayerStarts);
        }
        /// <summary>
        /// returns file path without product version at end for shared user path
        /// </summary>
        public static string noProductVersion(string fullPath) {
            return fullPath.Substring(0, fullPath.LastIndexOf(Path.DirectorySeparatorChar,fullPath.Length - 1, fullPath.Length));
        }
    }
}
