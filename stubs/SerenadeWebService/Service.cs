// Stand-in for the vendor's web service: the work behind each web method, on the stand-in's own
// data (accounts and uploads in the data folder, songs, tickets and promotions in catalog.txt).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Security;
using System.Xml.Serialization;
using NorvoRa.RenlaVo;

namespace SerenadeWebServiceStandIn
{
    public class Account
    {
        public string Email, Password, Country, ZipCode;
        public DateTime BirthDate;
        public int Gender;
    }

    public class Service
    {
        readonly string data;
        readonly object sync = new object();
        readonly List<Account> accounts;
        readonly Dictionary<string, Account> sessions = new Dictionary<string, Account>();
        readonly Catalog catalog;

        public Service(string dataFolder, string catalogFile)
        {
            data = dataFolder;
            Directory.CreateDirectory(data);
            catalog = new Catalog(catalogFile);
            accounts = Load<List<Account>>("accounts.xml") ?? new List<Account>();
        }

        #region Storage

        T Load<T>(string name) where T : class
        {
            string file = Path.Combine(data, name);
            if (!File.Exists(file))
                return null;
            using (var s = File.OpenRead(file))
                return (T)new XmlSerializer(typeof(T)).Deserialize(s);
        }

        void Save<T>(string name, T value)
        {
            string file = Path.Combine(data, name);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            using (var s = File.Create(file))
                new XmlSerializer(typeof(T)).Serialize(s, value);
        }

        // Each upload is kept as a file of its own, numbered in its kind's folder
        int Store<T>(string kind, T value)
        {
            lock (sync)
            {
                string folder = Path.Combine(data, kind);
                Directory.CreateDirectory(folder);
                int id = Directory.GetFiles(folder, "*.xml").Length + 1;
                Save(Path.Combine(kind, id + ".xml"), value);
                return id;
            }
        }

        #endregion

        #region Accounts

        Account Find(string email)
        {
            return accounts.Find(a => string.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase));
        }

        Account LoggedIn(Call call)
        {
            Account account;
            lock (sync)
                if (call.Session != null && sessions.TryGetValue(call.Session, out account))
                    return account;
            throw new Fault("NotLoggedIn", "Not logged in.");
        }

        public void Login(Call call, string username, string password, string version)
        {
            Version parsed;
            if (version == null || !Version.TryParse(version, out parsed) || version.Split('.').Length != 4)
                throw new Fault("InvalidVersion", "Unknown version " + version + ".");
            lock (sync)
            {
                Account account = Find(username);
                if (account == null || account.Password != (password ?? ""))
                    throw new Fault("InvalidLogin", "Account doesn't exist or incorrect password.");
                call.NewSession = Guid.NewGuid().ToString("N");
                sessions[call.NewSession] = account;
            }
        }

        public void Logout(Call call)
        {
            lock (sync)
                if (call.Session != null)
                    sessions.Remove(call.Session);
        }

        public void CreateUser(Call call, string email, string password, string country, string zipCode, DateTime dateOfBirth, char gender)
        {
            lock (sync)
            {
                if (Find(email) != null)
                    throw new Fault("LoginAlreadyExists", "An account for " + email + " already exists.");
                accounts.Add(new Account { Email = email, Password = password ?? "", Country = country, ZipCode = zipCode, BirthDate = dateOfBirth, Gender = gender });
                Save("accounts.xml", accounts);
            }
        }

        public void ChangePassword(Call call, string email, string oldpassword, string newpassword)
        {
            lock (sync)
            {
                Account account = Find(email);
                if (account == null || account.Password != (oldpassword ?? ""))
                    throw new Fault("InvalidLogin", "Account doesn't exist or incorrect password.");
                account.Password = newpassword ?? "";
                Save("accounts.xml", accounts);
            }
        }

        // The logged-in account takes the new details (a guest becomes a registered user)
        public void ChangeUserDetails(Call call, string email, string password, string zipCode, short yearOfBirth, string country, char gender)
        {
            Account account = LoggedIn(call);
            lock (sync)
            {
                Account other = Find(email);
                if (other != null && other != account)
                    throw new Fault("LoginAlreadyExists", "An account for " + email + " already exists.");
                if (email != null) account.Email = email;
                if (password != null) account.Password = password;
                if (zipCode != null) account.ZipCode = zipCode;
                if (country != null) account.Country = country;
                if (yearOfBirth > 0) account.BirthDate = new DateTime(yearOfBirth, 1, 1);
                if (gender != '\0') account.Gender = gender;
                Save("accounts.xml", accounts);
            }
        }

        // The mail goes to the outbox folder
        public void EmailPassword(Call call, string email)
        {
            Account account;
            lock (sync)
                account = Find(email);
            if (account == null)
                throw new Fault("InvalidLogin", "No account for " + email + ".");
            Directory.CreateDirectory(Path.Combine(data, "outbox"));
            File.WriteAllText(Path.Combine(Path.Combine(data, "outbox"), account.Email + ".txt"),
                "To: " + account.Email + "\r\nSubject: Your password\r\n\r\nYour password is " + account.Password + "\r\n");
        }

        public UserDetails GetUserDetails(Call call)
        {
            Account account = LoggedIn(call);
            bool registered = account.Email != null && account.Email.Contains("@");
            return new UserDetails { IsUserSFDJ = registered, IsAuthorizedSFDJ = registered, IsAccountValidated = registered };
        }

        #endregion

        #region Catalog

        public string GetLatestVersion(Call call)
        {
            return catalog.Version;
        }

        public SFDJDirectives WhatShouldSFDJDo(Call call, string strVersion, DateTime dateLastMessage)
        {
            var directives = new SFDJDirectives();
            Version current;
            if (Version.TryParse(strVersion ?? "", out current) && current < Version.Parse(catalog.Version))
            {
                directives.Upgrade = true;
                directives.MsgUpgrade = "Version " + catalog.Version + " is available.";
                directives.UpgradeDate = DateTime.Now;
            }
            return directives;
        }

        public bool Ping(Call call)
        {
            return true;
        }

        public ClientIdentifiedTrack[] GetSirenIds3(Call call, ClientTrack[] tracks)
        {
            LoggedIn(call);
            return (tracks ?? new ClientTrack[0]).Select(t =>
            {
                Song song = catalog.Find(t.VerifiedArtistName, t.VerifiedTrackName) ?? catalog.Find(t.ArtistName, t.TrackName);
                Track found = song != null ? (Track)song.ToWire()
                    : new UnidentifiedTrack { ID = -1, IDType = TrackIDType.Unidentified, ArtistName = t.ArtistName, AlbumName = t.AlbumName, TrackName = t.TrackName };
                return new ClientIdentifiedTrack { ClientID = t.ClientID, Track = found };
            }).ToArray();
        }

        public IdentifiedTrack[] GetTracks(Call call, int[] trackIds)
        {
            LoggedIn(call);
            return (trackIds ?? new int[0]).Select(id => catalog.Song(id)).Where(s => s != null).Select(s => s.ToWire()).ToArray();
        }

        public Recommendation[] GetRecommendationsFromRefTracks3(Call call, int[] trackids)
        {
            LoggedIn(call);
            return catalog.Rank(trackids, catalog.Songs).Take(25)
                .Select(r => new Recommendation { Track = r.Key.ToWire(), Relevancy = r.Value }).ToArray();
        }

        public IdentifiedTrack[] GetPromoRecommendations(Call call, int[] trackIds)
        {
            LoggedIn(call);
            return catalog.Rank(trackIds, catalog.Songs.Where(s => s.FreeSongURL.Length > 0)).Select(r => r.Key.ToWire()).ToArray();
        }

        // Tickets for the artists of the given songs; every ticket when no song is given
        public Advertisement[] GetAdvertisements2(Call call, int[] trackids)
        {
            LoggedIn(call);
            var artists = new HashSet<int>((trackids ?? new int[0]).Select(id => catalog.Song(id)).Where(s => s != null).Select(s => s.ArtistID));
            return catalog.Tickets.Where(t => trackids == null || artists.Contains(t.ArtistID)).Select(t => (Advertisement)t.Advert).ToArray();
        }

        public PromoArtist GetPromoArtist(Call call, int artistId)
        {
            LoggedIn(call);
            PromoArtist promo;
            return catalog.Promos.TryGetValue(artistId, out promo) ? promo : null;
        }

        // The audio of the catalog song whose free-song address has this path: twenty seconds of
        // silent MPEG frames (MPEG-1 layer III, 128 kbit/s, 44.1 kHz, 417 bytes each), then the
        // song's ID3v1 tag (its name, artist, album and year); none for any other
        public byte[] FreeSong(string path)
        {
            Song song = catalog.Songs.FirstOrDefault(s => s.FreeSongURL.Length > 0 && new Uri(s.FreeSongURL).AbsolutePath.ToLower() == path);
            if (song == null)
                return null;
            var audio = new byte[766 * 417 + 128];
            for (int frame = 0; frame < audio.Length - 128; frame += 417)
            {
                audio[frame] = 0xFF;
                audio[frame + 1] = 0xFB;
                audio[frame + 2] = 0x90;
                audio[frame + 3] = 0x44;
            }
            int tag = audio.Length - 128;
            Encoding latin1 = Encoding.GetEncoding("ISO-8859-1");
            latin1.GetBytes("TAG").CopyTo(audio, tag);
            foreach (var field in new[] { Tuple.Create(song.Name, 3, 30), Tuple.Create(song.Artist, 33, 30), Tuple.Create(song.Album, 63, 30), Tuple.Create(song.Year.ToString(), 93, 4) })
            {
                byte[] text = latin1.GetBytes(field.Item1);
                Array.Copy(text, 0, audio, tag + field.Item2, Math.Min(text.Length, field.Item3));
            }
            return audio;
        }

        // The print of a catalog song answers with that song; any other with no track
        public string LookUpFingerprint(string print)
        {
            Song song = catalog.Songs.FirstOrDefault(s => s.Print.Length > 0 && s.Print == print);
            if (song == null)
                return "<?xml version=\"1.0\" encoding=\"UTF-8\"?><metadata/>";
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?><metadata><track id=\"" + song.ID + "\"><title>" + SecurityElement.Escape(song.Name)
                + "</title><artist><name>" + SecurityElement.Escape(song.Artist) + "</name></artist><puid-list><puid id=\"" + song.ID + "\"/></puid-list></track></metadata>";
        }

        #endregion

        #region Uploads

        public Playlist[] UploadPlaylists(Call call, Playlist[] playlists)
        {
            Account account = LoggedIn(call);
            foreach (Playlist playlist in playlists ?? new Playlist[0])
            {
                playlist.UserName = account.Email;
                playlist.DateCreated = DateTime.Now;
                lock (sync)
                {
                    playlist.ID = Directory.Exists(Path.Combine(data, "playlists")) ? Directory.GetFiles(Path.Combine(data, "playlists"), "*.xml").Length + 1 : 1;
                    Save(Path.Combine("playlists", playlist.ID + ".xml"), playlist);
                }
            }
            return playlists;
        }

        // Published playlists carry the catalog details of their songs
        public Playlist GetPlaylist2(Call call, int playlistId)
        {
            LoggedIn(call);
            Playlist playlist;
            lock (sync)
                playlist = Load<Playlist>(Path.Combine("playlists", playlistId + ".xml"));
            if (playlist != null && playlist.Tracks != null)
                playlist.Tracks = playlist.Tracks.Select(t => catalog.Song(t.ID) != null && t.IDType == TrackIDType.Identified ? catalog.Song(t.ID).ToWire() : t).ToArray();
            return playlist;
        }

        public bool UploadRatings(Call call, Track[] tracks, byte[] ratings)
        {
            LoggedIn(call);
            Store("ratings", new RatingUpload { Tracks = tracks, Ratings = ratings });
            return true;
        }

        public void UploadDeletedRatings(Call call, Track[] tracks)
        {
            LoggedIn(call);
            Store("deletedratings", tracks);
        }

        public void UploadStats(Call call, AppStats appStats)
        {
            LoggedIn(call);
            Store("stats", appStats);
        }

        public void UploadAppException(Call call, AppException appException)
        {
            Store("exceptions", appException);
        }

        public void UploadGenrePrint(Call call, GenrePrint gp)
        {
            LoggedIn(call);
            Store("genreprints", gp);
        }

        // A play ID for each play of a song the service doesn't know, in order
        public int[] AddPlays(Call call, Play[] plays)
        {
            LoggedIn(call);
            var ids = new List<int>();
            foreach (Play play in plays ?? new Play[0])
            {
                int id = Store("plays", play);
                if (play.Track == null || play.Track.ID == -1)
                    ids.Add(id);
            }
            return ids.ToArray();
        }

        public int[] AddTopPlays(Call call, TopPlay[] topPlays)
        {
            LoggedIn(call);
            return (topPlays ?? new TopPlay[0]).Select(p => Store("topplays", p)).ToArray();
        }

        public void UpdateFavorites(Call call, int artistID, int trackID)
        {
            LoggedIn(call);
            Store("favorites", new[] { artistID, trackID });
        }

        #endregion
    }

    public class RatingUpload
    {
        public Track[] Tracks;
        public byte[] Ratings;
    }
}
