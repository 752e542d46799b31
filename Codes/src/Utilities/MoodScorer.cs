/*
 * Scores how alike two tracks are by tone, feeling and activity, using three ToneMatrix tables
 * read one after another from the same reader. ScoreMoods compares each non-empty slot of one
 * track with each non-empty slot of the other, keeps the best summed pair and, per kind, the
 * average of the non-zero similarities, and blends the two.
 */
using System;
using System.IO;

namespace Utilities
{
    #region Correlation to lyrics
    /// <summary>
    /// Contains correlation of lyrics
    /// </summary>
    public class MoodScorer
    {
        #region Variables

        // Корелляция лиричностей для Tone.Id и Feeling.Id
        public global::Codes.ToneMatrix ToneModel;
        public global::Codes.ToneMatrix FeelingModel;
        public global::Codes.ToneMatrix ActivityModel;
        #endregion

        #region Определение скоррелированности двух лирик
        /// <summary>
        /// Определяет скоррелированности двух лирик
        /// </summary>
        /// <param name="t1">Первый трек</param>
        /// <param name="t2">Второй трек</param>
        /// <returns>
        /// Число с плавающей точкой от -1.0 до 1.0
        /// </returns>
        public float ScoreTracks(global::Geometry.Track t1, global::Geometry.Track t2)
        {
            return ScoreMoods(t1.Tones, t2.Tones, t1.Feelings, t2.Feelings, t1.Activities, t2.Activities);
        }
        #endregion

        #region Constructor
        public MoodScorer(BinaryReader br)
        {
            // The order must match the stream: tone table first, then feeling, then activity.
            this.ToneModel = new global::Codes.ToneMatrix(br);
            this.FeelingModel = new global::Codes.ToneMatrix(br);
            this.ActivityModel = new global::Codes.ToneMatrix(br);
        }
        #endregion

        #region Определение скоррелированности лирик

        // Определение скоррелированности лирик
        public float ScoreMoods(byte[] tones1, byte[] tones2, byte[] feelings1, byte[] feelings2, byte[] activities1, byte[] activities2)
        {
            float acc = 0.0f;
            float M = float.MinValue;

            float ta = 0.0f;
            float fa = 0.0f;
            float aa = 0.0f;
            byte tc = 0;
            byte fc = 0;
            byte ac = 0;
            // Three slots per kind are assumed; a slot is skipped only when all three of its ids
            // are 0.
            for (int i1 = 0; i1 < 3; i1++)
            {
                if (tones1[i1] == 0 && feelings1[i1] == 0 && activities1[i1] == 0)
                    continue;
                for (int i2 = 0; i2 < 3; i2++)
                {
                    if (tones2[i2] == 0 && feelings2[i2] == 0 && activities2[i2] == 0)
                        continue;

                    float tl = this.ToneModel.GetSimilarity(tones1[i1], tones2[i2]);
                    float fl = this.FeelingModel.GetSimilarity(feelings1[i1], feelings2[i2]);
                    float al = this.ActivityModel.GetSimilarity(activities1[i1], activities2[i2]);

                    // Zero similarities, which ToneMatrix returns for empty or unmapped ids, are
                    // left out of each average.
                    if (Math.Abs(tl) > float.Epsilon)
                    {
                        ta += tl;
                        tc++;
                    }
                    if (Math.Abs(fl) > float.Epsilon)
                    {
                        fa += fl;
                        fc++;
                    }
                    if (Math.Abs(al) > float.Epsilon)
                    {
                        aa += al;
                        ac++;
                    }
                    // The best pair is chosen by the sum of its three similarities, among pairs
                    // with any non-zero part.
                    if (Math.Abs(tl) > float.Epsilon || Math.Abs(fl) > float.Epsilon || Math.Abs(al) > float.Epsilon)
                    {
                        float x = tl + fl + al;
                        if (x > M)
                            M = x;
                    }
                }
            }

            // No pair had any non-zero similarity.
            if (M == float.MinValue) return 0.0f;
            if (tc > 0) acc += ta / tc;
            if (fc > 0) acc += fa / fc;
            if (ac > 0) acc += aa / ac;

            // One pair with tone 0.5, feeling 0.3 and activity 0 gives M = 0.8 and acc = 0.8, so
            // 0.222*0.8 + 0.1112*0.8 = 0.26656.
            return 0.222f * M + 0.1112f * acc;

        }
        #endregion
    }
    #endregion
}
