/*
 * Scores how alike two tracks are by genre, using one GenreModel for genres and one GenreModel per
 * genre for its sub-genres, all read in sequence from the same reader. ScoreGenres pairs each
 * non-empty genre slot of one track with each non-empty slot of the other, mixes genre similarity
 * with, for equal genres, sub-genre similarity, and combines the best pair with the average pair.
 */
using System;
using System.IO;

namespace Measurement
{
    #region Set of correlations of genres
    /// <summary>
    /// Contains set of correlations of genres
    /// </summary>
    public class GenreRecommender
    {
        #region Variables

        private global::Utilities.GenreModel genreModel;
        private global::Utilities.GenreModel[] subGenreModels;
        #endregion

        #region Конструктор
        public GenreRecommender(BinaryReader br)
        {
            this.genreModel = new global::Utilities.GenreModel(br);

            // One sub-genre model per matrix row of the genre model; they must follow it in the
            // stream in that order.
            this.subGenreModels = new global::Utilities.GenreModel[this.genreModel.GenreCount()];

            for (int i = 0; i < this.subGenreModels.Length; i++)
                this.subGenreModels[i] = new global::Utilities.GenreModel(br);
        }
        #endregion

        #region Определение схожести двух треков
        /// <summary>
        /// Определяет схожесть двух треков
        /// </summary>
        /// <param name="t1">Первый трек</param>
        /// <param name="t2">Второй трек</param>
        /// <returns>
        /// Вернет: NaN или число с плавающей точкой от -1.0 до 1.0
        /// </returns>
        public float ScoreTracks(global::Geometry.Track t1, global::Geometry.Track t2)
        {
            return ScoreGenres(t1.Genres, t2.Genres, t1.SubGenres, t2.SubGenres);
        }

        public short MaxSubGenreIndex()
        {
            // Highest sub-genre id that maps to a matrix entry in any sub-genre model;
            // short.MinValue when there are no models.
            short m = short.MinValue, index;
            foreach (var g in this.subGenreModels)
            {
                index = g.LastMappedIndex();
                if (index > m)
                    m = index;
            }
            return m;
        }

        public float ScoreGenres(byte[] genres1, byte[] genres2, short[] subGenres1, short[] subGenres2)
        {
            float M = float.MinValue;
            float acc = 0.0f;
            int count = 0;
            // Both tracks need 5 genre and 5 sub-genre slots; slot i of the genres pairs with slot
            // i of the sub-genres.
            for (int i1 = 0; i1 < 5; i1++)
            {
                int g1 = genres1[i1];
                if (g1 == 0)
                    continue;
                for (int i2 = 0; i2 < 5; i2++)
                {
                    int g2 = genres2[i2];
                    if (g2 == 0)
                        continue;
                    float v;

                    float m = 0.0f;
                    v = this.genreModel.GetSimilarity(g1, g2);
                    if (!float.IsNaN(v))
                        m += GenreMixWeight * v;
                    // Если жанры совпадают, добавим корреляцию поджанров
                    if (g1 == g2)
                    {
                        var i = this.genreModel.GetSubGenreIndex(g1);
                        // A genre with no sub-genre model skips the pair entirely, so it counts
                        // toward neither the best nor the average.
                        if (i < 0) continue;
                        int s1 = subGenres1[i1];
                        int s2 = subGenres2[i2];
                        v = subGenreModels[i].GetSimilarity(s1, s2);
                        if (!float.IsNaN(v))
                            m += (1.0f - GenreMixWeight) * v;
                    }

                    if (m > M)
                        M = m;
                    // Pairs scoring exactly zero are left out of the average but can still set the
                    // best.
                    if (Math.Abs(m) > float.Epsilon)
                    {
                        acc += m;
                        count++;
                    }
                }
            }

            if (count < 1) return 0.0f;

            // Pairs scoring 0.8 and 0.4 give 0.9*0.8 + 0.1*0.6 = 0.78.
            return 0.9f * M + 0.1f * (acc / count);
        }
        #endregion

        /// <summary>
        /// Static, so a change affects every instance; the rest of the weight goes to sub-genre
        /// similarity.
        /// </summary>
        public static float GenreMixWeight = 0.5f;

    }
    #endregion
}
