/*
 * Carries a track id with its final score plus the running totals SongRecommender fills while
 * comparing one candidate with several seeds, and provides two recursive quicksorts that put an
 * inclusive range of an array into descending order.
 */
namespace Geometry
{
    #region Рекомендация
    /// <summary>
    /// Рекомендация
    /// </summary>
    public class ScoredTrack
    {
        #region Variables

        public int TrackId;

        // Сумма отсчетов близости
        public float TotalScore;

        // Итоговый отсчет близости
        public float Score;

        // Число рекомендаций
        public int ContributionCount = 0;

        // Максимальная близость к одной из исходных дорожек
        public float MaxScore = 0f;

        // Индекс исходной дорожки с максимальной близостью
        public int BestSeedIndex = -1;
        #endregion

        #region Конструкторы
        public ScoredTrack()
        {
        }

        public ScoredTrack(int trackId, float iscore)
        {
            TrackId = trackId;
            Score = iscore;
        }
        #endregion

        #region Сортировка рекомендаций по убыванию близости
        public static void Swap(ScoredTrack[] recs, int i, int j)
        {
            ScoredTrack uArray2 = recs[i];
            recs[i] = recs[j];
            recs[j] = uArray2;
        }
        public static void SortByScore(ScoredTrack[] recs, int left, int right)
        {
            if (left >= right)
                return;
            // The middle element is moved to left as the pivot and entries with a higher Score are
            // gathered right after it, so the range ends up in descending order; a range with
            // right at or below left is left as is.
            Swap(recs, left, (left + right) / 2);
            int index1 = left;
            for (int index2 = left + 1; index2 <= right; ++index2)
            {
                // Equal scores stay on the pivot's lower side, so ties keep no fixed order.
                if ((double)recs[index2].Score > (double)recs[left].Score)
                    Swap(recs, ++index1, index2);
            }
            Swap(recs, left, index1);
            SortByScore(recs, left, index1 - 1);
            SortByScore(recs, index1 + 1, right);
        }
        #endregion

        #region Сортировка рекомендаций по убыванию id
        public static void SortByTrackId(ScoredTrack[] recs, int left, int right)
        {
            if (left >= right)
                return;
            // Same scheme as SortByScore but on TrackId, also descending: ids 3, 9, 5 end as 9, 5,
            // 3.
            Swap(recs, left, (left + right) / 2);
            int index1 = left;
            for (int index2 = left + 1; index2 <= right; ++index2)
            {
                if (recs[index2].TrackId > recs[left].TrackId)
                    Swap(recs, ++index1, index2);
            }
            Swap(recs, left, index1);
            SortByTrackId(recs, left, index1 - 1);
            SortByTrackId(recs, index1 + 1, right);
        }
        #endregion
    }
    #endregion
}
