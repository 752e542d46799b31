/*
 * Holds one track's features and the byte layout used to store them: the buffer constructor reads,
 * and WriteTo writes, 5 genre bytes, 3 tone, 3 feeling and 3 activity bytes, 5 Int16 sub-genres,
 * an Int32 count with that many floats, then two BitVectors. Id, Profile and SimilarTrackIds are
 * not part of the buffer. Instances compare by Id.
 */
using System;
using System.IO;

namespace Geometry
{
    #region Трек
    public class Track : IComparable
    {
        public int Id;

        public float[] Profile = null;

        public int[] SimilarTrackIds;
        public float[] Features;
        public global::Codes.BitVector FirstVector;
        public global::Codes.BitVector SecondVector;
        public byte[] Genres;
        public short[] SubGenres;
        public byte[] Tones;
        public byte[] Feelings;
        public byte[] Activities;
        /// <summary>
        /// Конструктор по Id трека
        /// </summary>
        /// <param name="id">id трека</param>
        public Track(int id)
        {
            this.Id = id;
        }
        /// <summary>
        /// Из Id и вектора
        /// </summary>
        /// <param name="id">id трека</param>
        /// <param name="buffer">Вектор трека</param>
        public Track(int id, byte[] buffer)
            : this(id)
        {
            using (System.IO.MemoryStream m = new MemoryStream(buffer, false))
            {
                BinaryReader br = new BinaryReader(m);


                // GenreRecommender loops over 5 genre slots and MoodScorer over 3 tone, feeling
                // and activity slots, so these counts must stay in step with them.
                Genres = br.ReadBytes(5); // genres
                Tones = br.ReadBytes(3);
                Feelings = br.ReadBytes(3);
                Activities = br.ReadBytes(3);
                SubGenres = new short[5];
                for (int i = 0; i < 5; ++i)
                    SubGenres[i] = br.ReadInt16();

                int n = br.ReadInt32();
                Features = new float[n];
                for (int i = 0; i < n; ++i)
                    Features[i] = br.ReadSingle();
                FirstVector = global::Codes.BitVector.ReadFrom(br);
                SecondVector = global::Codes.BitVector.ReadFrom(br);
            }
        }

        /// <summary>
        /// Глубокое копирование трека
        /// </summary>
        public Track Copy()
        {
            // The copy shares every array and both BitVectors with this track, so changes to their
            // contents show in both; only SimilarTrackIds is not carried over.
            Track copy = new Track(this.Id);
            copy.SimilarTrackIds = null;
            copy.Features = this.Features;
            copy.Profile = this.Profile;
            copy.FirstVector = this.FirstVector;
            copy.SecondVector = this.SecondVector;
            copy.Genres = this.Genres;
            copy.SubGenres = this.SubGenres;
            copy.Tones = this.Tones;
            copy.Feelings = this.Feelings;
            copy.Activities = this.Activities;
            return copy;
        }
        /// <summary>
        /// Запись в буфер
        /// </summary>
        /// <param name="buffer">Буфер</param>
        public void WriteTo(byte[] buffer)
        {
            // The stream wraps the given buffer and cannot grow, so the buffer must be at least as
            // long as the encoded track; bytes past the written part keep their old values.
            using (MemoryStream m = new MemoryStream(buffer, true))
            {
                BinaryWriter bw = new BinaryWriter(m);

                bw.Write(Genres); // genres
                bw.Write(Tones);
                bw.Write(this.Feelings);
                bw.Write(this.Activities);

                // Writes every sub-genre slot while the reader takes exactly 5, so SubGenres must
                // hold 5 entries for a round trip.
                for (int i = 0; i < SubGenres.Length; ++i)
                    bw.Write(SubGenres[i]);
                bw.Write(Features.Length);
                for (int i = 0; i < Features.Length; ++i)
                    bw.Write(Features[i]);
                FirstVector.WriteTo(bw);
                SecondVector.WriteTo(bw);
            }
        }


        #region State: Implement IComparable

        public int CompareTo(object obj)
        {
            if (null == obj)
            {
                return 1;
            }
            else
            {
                // Throws if obj is not a Track.
                return this.Id.CompareTo(((Track)obj).Id);
            }
        }
        #endregion
    }
    #endregion
}
