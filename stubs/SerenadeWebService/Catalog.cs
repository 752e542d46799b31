// Stand-in for the vendor's web service: its catalog of songs, concert tickets and promoted
// artists, read from catalog.txt. Each song carries one attribute set, under the song's own ID,
// in the layout the local recommender (Codes) reads.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using NorvoRa.RenlaVo;

namespace SerenadeWebServiceStandIn
{
    public class Song
    {
        public int ID, ArtistID, AlbumID;
        public short Year, GlobalRating;
        // 21 for the songs of a promoted artist, whose bio the service gives
        public int VendorID = 1;
        public string Artist, Album, Name, Genre, ClipURL, FreeSongURL, Print;
        public byte[] Genres;
        public short[] SubGenres;
        public float[] Features;
        public byte[] Attributes;

        public IdentifiedTrack ToWire()
        {
            return new IdentifiedTrack
            {
                ID = ID, IDType = TrackIDType.Identified, TrackDescription = Artist + " - " + Name,
                ArtistID = ArtistID, AlbumID = AlbumID, ArtistName = Artist, AlbumName = Album, TrackName = Name, Year = Year,
                ClipVendorID = 1, VendorID = VendorID, ClipURL = ClipURL, FreeSongURL = FreeSongURL, LabelName = Genre, GlobalRating = GlobalRating,
                AttributeSets = new[] { new AttributeSet { ID = ID, Attributes = Attributes } },
            };
        }
    }

    public class Ticket
    {
        public int ArtistID;
        public TicketAdvertisement Advert;
    }

    public class Catalog
    {
        public readonly List<Song> Songs = new List<Song>();
        public readonly List<Ticket> Tickets = new List<Ticket>();
        public readonly Dictionary<int, PromoArtist> Promos = new Dictionary<int, PromoArtist>();
        public string Version = "1.0.0.0";
        float[] mean, deviation;

        public Catalog(string file)
        {
            foreach (string line in File.ReadAllLines(file))
            {
                if (line.Trim().Length == 0 || line.StartsWith("#"))
                    continue;
                string[] f = line.Split('|');
                switch (f[0])
                {
                    case "version":
                        Version = f[1];
                        break;
                    case "song":
                        Songs.Add(ReadSong(f));
                        break;
                    case "ticket":
                        Tickets.Add(new Ticket
                        {
                            ArtistID = int.Parse(f[1]),
                            Advert = new TicketAdvertisement
                            {
                                Kind = AdvertisementKind.Ticket, EventName = f[2], EventDate = DateTime.Parse(f[3], CultureInfo.InvariantCulture),
                                Venue = f[4], PurchaseUrl = f[5], Description = f[6], ArtistName = Songs.First(s => s.ArtistID == int.Parse(f[1])).Artist,
                            },
                        });
                        break;
                    case "promo":
                        Promos[int.Parse(f[1])] = new PromoArtist { URL = f[2], Bio = f[3] };
                        foreach (Song song in Songs.Where(s => s.ArtistID == int.Parse(f[1])))
                            song.VendorID = 21;
                        break;
                }
            }
            int n = Songs[0].Features.Length;
            mean = new float[n];
            deviation = new float[n];
            for (int i = 0; i < n; i++)
            {
                mean[i] = Songs.Average(s => s.Features[i]);
                deviation[i] = (float)Math.Sqrt(Songs.Average(s => (s.Features[i] - mean[i]) * (s.Features[i] - mean[i])));
            }
        }

        static byte[] Bytes(string s)
        {
            return s.Split(' ').Select(byte.Parse).ToArray();
        }

        // song|id|artist id|album id|artist|album|name|genre|year|clip url|free song url|print|
        //   genres|tones|feelings|activities|sub-genres|features (12; the year goes in third)
        static Song ReadSong(string[] f)
        {
            var song = new Song
            {
                ID = int.Parse(f[1]), ArtistID = int.Parse(f[2]), AlbumID = int.Parse(f[3]), Artist = f[4], Album = f[5], Name = f[6],
                Genre = f[7], Year = short.Parse(f[8]), ClipURL = f[9], FreeSongURL = f[10], Print = f[11],
                Genres = Bytes(f[12]), SubGenres = f[16].Split(' ').Select(short.Parse).ToArray(), GlobalRating = short.Parse(f[18]),
            };
            var features = f[17].Split(' ').Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToList();
            features.Insert(2, song.Year);
            song.Features = features.ToArray();
            var m = new MemoryStream();
            var w = new BinaryWriter(m);
            w.Write(song.Genres);
            w.Write(Bytes(f[13]));
            w.Write(Bytes(f[14]));
            w.Write(Bytes(f[15]));
            foreach (short s in song.SubGenres) w.Write(s);
            w.Write(song.Features.Length);
            foreach (float v in song.Features) w.Write(v);
            // the two bit vectors: a bit count, then its bytes (none set)
            w.Write(83); w.Write(new byte[11]);
            w.Write(74); w.Write(new byte[10]);
            song.Attributes = m.ToArray();
            return song;
        }

        public Song Song(int id)
        {
            return Songs.FirstOrDefault(s => s.ID == id);
        }

        public Song Find(string artist, string name)
        {
            if (string.IsNullOrEmpty(artist) || string.IsNullOrEmpty(name))
                return null;
            return Songs.FirstOrDefault(s => string.Equals(s.Artist, artist.Trim(), StringComparison.OrdinalIgnoreCase)
                && string.Equals(s.Name, name.Trim(), StringComparison.OrdinalIgnoreCase));
        }

        // Candidates closest to the reference songs first (distance over the normalized features,
        // and a step for each genre that differs), with a relevancy from 100 down; the reference
        // songs themselves are left out
        public List<KeyValuePair<Song, short>> Rank(int[] referenceIds, IEnumerable<Song> candidates)
        {
            List<Song> references = (referenceIds ?? new int[0]).Select(Song).Where(s => s != null).ToList();
            var ranked = new List<KeyValuePair<Song, short>>();
            if (references.Count == 0)
                return ranked;
            foreach (Song candidate in candidates)
            {
                if (references.Contains(candidate))
                    continue;
                double distance = references.Min(r =>
                {
                    double d = 0;
                    for (int i = 0; i < r.Features.Length; i++)
                    {
                        double z = deviation[i] > 0 ? (r.Features[i] - candidate.Features[i]) / deviation[i] : 0;
                        d += z * z;
                    }
                    return Math.Sqrt(d) + (r.Genres[0] == candidate.Genres[0] ? 0 : 2) + (r.SubGenres[0] == candidate.SubGenres[0] ? 0 : 1);
                });
                ranked.Add(new KeyValuePair<Song, short>(candidate, (short)Math.Round(100 / (1 + distance))));
            }
            return ranked.OrderByDescending(r => r.Value).ToList();
        }
    }
}
