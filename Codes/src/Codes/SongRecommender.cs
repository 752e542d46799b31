/*
 * Scores and ranks the tracks held in a FeatureIndex against a set of seed tracks. The constructor
 * builds the spectrum tables and the index, then loads the genre model from the "genres" file and
 * the mood model from the "lyrics" file under the startup path. Every public query holds the
 * index's reader lock for its whole run and releases it in finally. The main path, Recommend,
 * expands the seeds through GetTrackChildren, scores index entries with ScoreCandidates (which
 * uses CalcFitness), narrows them with FilterCandidates, fans each survivor out to its
 * SimilarTrackIds, averages duplicate ids and returns the best by score.
 */
using System;
using System.IO;
using System.Collections;


namespace Codes
{
    #region Класс Recommendation Agent
    /// <summary>
    /// Выдает рекомендации треков по исходным трекам
    /// </summary>
    public class SongRecommender
    {
        /// <summary>
        /// Genre id treated as unwanted by ScoreCandidates: tracks carrying it are dropped unless a
        /// seed carries it too.
        /// </summary>
        private const byte BadGenreId = 76;

        public global::Geometry.FeatureIndex Database;
        global::Measurement.GenreRecommender genreRecommender;
        global::Utilities.MoodScorer moodScorer;
        global::Measurement.SpectrumTable[] tables;

        public SongRecommender(string startupPath)
        {
            tables = global::Measurement.SpectrumTable.Build();
            Database = new global::Geometry.FeatureIndex(tables);

            // Both files must exist under startupPath; if either is missing, File.OpenRead throws
            // and no recommender is created.
            using (Stream fs = File.OpenRead(Path.Combine(startupPath, "genres")))
            {
                BinaryReader br = new BinaryReader(fs);
                genreRecommender = new global::Measurement.GenreRecommender(br);
            }
            using (Stream fs = File.OpenRead(Path.Combine(startupPath, "lyrics")))
            {
                BinaryReader br = new BinaryReader(fs);
                moodScorer = new global::Utilities.MoodScorer(br);
            }
        }


        // Выдает рекомендации basedOn = trackids

        public global::Geometry.ScoredTrack[] RecommendInFeatureRange(int[] trackids, int count)
        {
            System.Collections.ArrayList recs = new System.Collections.ArrayList();
            ushort gmin = ushort.MaxValue;
            ushort gmax = ushort.MinValue;
            try
            {
                // The lock is requested with a timeout of -1; the finally block releases it even
                // on the early return of null.
                Database.GetLock().AcquireReaderLock(-1);
                global::Geometry.Track currVector;
                short year;
                // Определение диапазона годов для рекомендаций
                for (int i = 0; i < trackids.Length; i++)
                {
                    currVector = Database.FindFeature(trackids[i]);
                    if (currVector == null) continue;
                    // Features[2] is used as the year; values of 0 or below are treated as unknown
                    // and ignored.
                    year = (short)currVector.Features[2];
                    if (year < gmin && year > 0)
                        gmin = (ushort)year;
                    if (year > gmax && year > 0)
                        gmax = (ushort)year;
                }
                // No seed was found or none had a positive year, so there is no range to search.
                if (gmin == ushort.MaxValue && gmax == ushort.MinValue)
                    return null;
                // Widens the range by 2 on each side, e.g. seed years 1995 and 1999 give 1993 to
                // 2001; the seed tracks fall inside it and are returned too.
                gmin = (ushort)(gmin - 2);
                gmax = (ushort)(gmax + 2);
                // Далее выбрать треки с подобным годом (+/-2)
                int j;
                global::Geometry.Track v;
                short year2;
                for (j = 0; j < Database.GetFeatureCount(); j++)
                {
                    v = Database.GetFeature(j);
                    year2 = (short)v.Features[2];
                    if (year2 >= gmin && year2 <= gmax)
                        recs.Add(new global::Geometry.ScoredTrack(v.Id, 100f));
                }
            }
            finally
            {
                Database.GetLock().ReleaseReaderLock();
            }
            return (global::Geometry.ScoredTrack[])recs.ToArray(typeof(global::Geometry.ScoredTrack));
        }

        // Выдает рекомендации basedOn = trackids
        public global::Geometry.ScoredTrack[] RecommendBySubGenre(int[] trackids, int count)
        {
            ArrayList recs = new ArrayList();
            ArrayList aids = new ArrayList();
            try
            {
                Database.GetLock().AcquireReaderLock(-1);
                // Собрать поджанры исходных треков
                for (int k1 = 0; k1 < trackids.Length; k1++)
                {
                    var gd = Database.FindFeature(trackids[k1]);
                    // Only positive sub-genre ids are collected, each once, so empty zero slots
                    // never match in the scan below.
                    if (gd != null)
                        for (int k2 = 0; k2 < gd.SubGenres.Length; k2++)
                            if (gd.SubGenres[k2] > 0 && !aids.Contains((int)gd.SubGenres[k2]))
                                aids.Add((int)gd.SubGenres[k2]);
                }
                for (int j = 0; j < Database.GetFeatureCount(); j++)
                {
                    var gd = Database.GetFeature(j);
                    if (gd.SubGenres != null)
                        for (int k = 0; k < gd.SubGenres.Length; k++)
                            if (aids.Contains((int)gd.SubGenres[k]))
                            {
                                recs.Add(new global::Geometry.ScoredTrack(gd.Id, 100f));
                                // Stops at the first shared sub-genre so each track is added at
                                // most once.
                                break;
                            }
                }
            }
            finally
            {
                Database.GetLock().ReleaseReaderLock();
            }
            return (global::Geometry.ScoredTrack[])recs.ToArray(typeof(global::Geometry.ScoredTrack));
        }

        // Выдает рекомендации basedOn = trackids
        // Cкорофиксированное оптимальное смешивание: 50% muse, 25% genres, 25% misc
        public global::Geometry.ScoredTrack[] RecommendWithoutSeeds(int[] trackids, int count)
        {
            return Recommend(trackids, count, includeSeedTracks: false);
        }

        public global::Geometry.ScoredTrack[] Recommend(int[] trackids, int count, bool includeSeedTracks)
        {
            global::Geometry.ScoredTrack[] recs;
            try
            {
                Database.GetLock().AcquireReaderLock(-1);
                var trackSeeds = new ArrayList();
                foreach (var id in trackids)
                {
                    // Each seed is replaced by its children from the index, without duplicates;
                    // these values, not the ids passed in, are what gets scored.
                    foreach (int rec in this.Database.GetTrackChildren(id))
                    {
                        if (!trackSeeds.Contains(rec))
                        {
                            trackSeeds.Add(rec);
                        }
                    }
                }

                int[] sortedTrackIds = (int[])trackSeeds.ToArray(typeof(int));
                recs = ScoreCandidates(sortedTrackIds);
                if (recs == null || recs.Length < 1)
                {
                    // Nothing scored: the null or empty result is returned as is, and the finally
                    // block still releases the lock.
                    return recs;
                }
                                            
                // Ограничим кандидатов диапазонами признаков исходных треков
                recs = FilterCandidates(sortedTrackIds, recs);

                // Генерируем список рекомендаций
                var recs1 = new ArrayList();
                // Each surviving candidate is replaced by its similar tracks, each inheriting the
                // candidate's score, so a track reachable from several candidates appears several
                // times.
                foreach (var rec in recs)
                {
                    var v = Database.GetFeature(rec.TrackId);
                    if (v != null && v.SimilarTrackIds != null)
                    {
                        foreach (var r in v.SimilarTrackIds)
                            recs1.Add(new global::Geometry.ScoredTrack(r, rec.Score));
                    }
                }
                recs = (global::Geometry.ScoredTrack[])(recs1.ToArray(typeof(global::Geometry.ScoredTrack)));

                // Sorting by id puts duplicates next to each other so the loop below can merge
                // each run.
                global::Geometry.ScoredTrack.SortByTrackId(recs, 0, recs.Length - 1);
                {
                    int num = 0;
                    float scoreSum = 0f;
                    int lastId = -1;
                    int sameCount = 0;

                    // Merges runs of equal ids in place: the merged entry goes to position num,
                    // which is always behind index, so no unread entry is overwritten. For ids 9,
                    // 9, 4 with scores 80, 60, 50 the front becomes (9, 70), (4, 50) and num ends
                    // at 2.
                    for (int index = 0; index < recs.Length; ++index)
                    {
                        var rec = recs[index];
                        if (rec.TrackId != lastId && index > 0)
                        {
                            // Итоговая оценка дорожки = средняя всех близостей
                            recs[num].TrackId = lastId;
                            recs[num++].Score = scoreSum / sameCount;
                            scoreSum = 0f;
                            sameCount = 0;
                        }
                        scoreSum += rec.Score;  // Индивидуальная оценка дорожки
                        lastId = rec.TrackId;
                        sameCount++;
                    }


                    // Closes the last run, which the loop closes only when a different id follows;
                    // an empty list skips this and num stays 0.
                    if (recs.Length > 0)
                    {

                        // Итоговая оценка дорожки = средняя всех близостей

                        recs[num].TrackId = lastId;
                        recs[num++].Score = scoreSum / sameCount;
                    }

                    // Only the first num entries hold merged results; the rest of the array is
                    // ignored from here on.
                    global::Geometry.ScoredTrack.SortByScore(recs, 0, num - 1);

                    var recs2 = new ArrayList();
                    for (int index1 = 0; index1 < num; ++index1)
                    {
                        var rec = recs[index1];
                        // Seed exclusion checks the ids passed in, not the expanded children.
                        if (includeSeedTracks || Array.IndexOf(trackids, (int)rec.TrackId) < 0)
                            recs2.Add(rec);
                        // A count of 0 or below means no limit.
                        if (count > 0 && recs2.Count >= count)
                            break;
                    }

                    recs = (global::Geometry.ScoredTrack[])recs2.ToArray(typeof(global::Geometry.ScoredTrack));
                }
            }
            finally
            {
                Database.GetLock().ReleaseReaderLock();
            }

            return recs;
        }

        // trackIndexes - интересующие дорожки
        // recs - все дорожки-кандидаты
        // ограничить все дорожки-кандидаты близкими со всех точек зрения
        public global::Geometry.ScoredTrack[] FilterCandidates(int[] trackIndexes, global::Geometry.ScoredTrack[] recs)
        {
            // tempMinYear and tempMaxYear collect the range of Features[6]; recMinYear and
            // recMaxYear collect the range of Features[2].
            int tempMinYear = ushort.MaxValue;
            int tempMaxYear = 0;
            int recMinYear = ushort.MaxValue;
            int recMaxYear = 0;
            ArrayList proc = new ArrayList();

            // Для seedTracks определим диапазон разброса по тональности
            // Определим диапазон разброса лет

            var nomoreWideRanges = true;
            var singleTrackSeed = true;
            for (int i = 0; i < trackIndexes.Length; i++)
            {
                var vector = Database.GetFeature(trackIndexes[i]);
                var recYear = (short)vector.Features[2];
                var recTone = (short)vector.Features[6];
                // The Features[6] check is switched off when every seed has Features[5] equal to
                // 1, or when there are fewer than two seeds (below).
                nomoreWideRanges &= vector.Features[5] == 1.0f;
                // The year check is switched off only when no seed has a positive year.
                singleTrackSeed &= recYear < 1;
                if (recTone < tempMinYear && recTone > 0)
                    tempMinYear = recTone;

                if (recTone > tempMaxYear && recTone > 0)
                    tempMaxYear = recTone;

                if (recYear < recMinYear && recYear > 0)
                    recMinYear = recYear;

                if (recYear > recMaxYear && recYear > 0)
                    recMaxYear = recYear;

            }
            nomoreWideRanges |= trackIndexes.Length < 2;


            if (!singleTrackSeed)
            {
                // Widens the year range by its own spread on each side, but by at least 5: seeds
                // from 1990 and 1993 give 1985 to 1998.
                int increment = recMaxYear - recMinYear;
                if (increment < 5) increment = 5;
                recMinYear -= increment;
                recMaxYear += increment;
            }

            if (!nomoreWideRanges)
            {
                // Widens the Features[6] range by 75% of its spread, but the bounds never pass 80%
                // of the minimum or 120% of the maximum. For 10000 and 12000 the increment is
                // 1500, giving 8500 and 13500.
                int increment = (int)((tempMaxYear - tempMinYear) * 0.75);
                if (tempMinYear - increment < tempMinYear * 0.8)
                    tempMinYear = (int)(tempMinYear * 0.8);
                else
                    tempMinYear -= increment;

                if (tempMaxYear + increment > tempMaxYear * 1.2)
                    tempMaxYear = (int)(tempMaxYear * 1.2);
                else
                    tempMaxYear += increment;

                // Enforces a width of at least 4000 around the centre of the current range: 9625
                // and 10875 become 8250 and 12250.
                if (tempMaxYear - tempMinYear < 4000)
                {
                    tempMinYear -= (4000 - (tempMaxYear - tempMinYear)) / 2;
                    tempMaxYear = tempMinYear + 4000;
                }
            }

            for (int index = 0; index < recs.Length; ++index)
            {
                var r = recs[index];
                // TrackId here is the position ScoreCandidates stored, so it is passed straight
                // back to GetFeature.
                var rv = Database.GetFeature(r.TrackId);
                short recYear = (short)rv.Features[2];
                short recTone = (short)rv.Features[6];

                // A candidate must pass each enabled range check; a switched-off check lets
                // everything through.
                if ((singleTrackSeed || ((int)recYear >= recMinYear && (int)recYear <= recMaxYear))
                    && (nomoreWideRanges || ((int)recTone >= tempMinYear && (int)recTone <= tempMaxYear)))
                    proc.Add(r);
            }

            return (global::Geometry.ScoredTrack[])proc.ToArray(typeof(global::Geometry.ScoredTrack));
        }

        // Выдает за O(m*n) рекомендации из всех дорожек индекса
        // точно по одной рекомендации на каждую дорожку-кандидата
        // trackIndexes - номера дорожек из индекса

        private global::Geometry.ScoredTrack[] ScoreCandidates(int[] trackIndexes)
        {
            // One slot per index entry; slot i stands for GetFeature(i).
            var recs = new global::Geometry.ScoredTrack[Database.GetFeatureCount()];
            float[] weights = global::Utilities.TableOps.ExtractValues(tables, 0, 12);

            var aids = new ArrayList();

            // Правила минимизации списка кандидатов
            // - те которые содержат плохие жанры (альбомы и другой шлак)
            // - Те которые имеют хоть один поджанр из выборки
            float maxFitness = float.MinValue;
            float genreWeight = 0.25f;
            float lyricsWeight = 0.25f;
            float extWeight = 0.2f;
            float musicWeight = 1f - (genreWeight + lyricsWeight);
            // The mask gathers the default feature set plus features selected from each seed's
            // FirstVector; a candidate is kept later only if its SecondVector has no bit outside
            // it.
            BitVector seedMask = global::Utilities.TableOps.DefaultFeatureSet();
            bool skipBadGenres = true;
            for (int j = 0; j < trackIndexes.Length; j++)
            {
                var vectorCurrSeed = Database.GetFeature(trackIndexes[j]);
                seedMask.UnionWith(global::Utilities.TableOps.SelectFeatures(vectorCurrSeed.FirstVector));
                // If any seed has the bad genre, candidates with it are no longer excluded.
                for (int ig = 0; skipBadGenres && ig < vectorCurrSeed.Genres.Length; ig++)
                    if (vectorCurrSeed.Genres[ig] > 0 && vectorCurrSeed.Genres[ig] == BadGenreId)
                        skipBadGenres = false;
                for (int ic = 0; ic < vectorCurrSeed.SubGenres.Length; ic++)
                    if (vectorCurrSeed.SubGenres[ic] > 0 && !aids.Contains((int)vectorCurrSeed.SubGenres[ic]))
                        aids.Add((int)vectorCurrSeed.SubGenres[ic]);
            }

            for (int i = 0; i < recs.Length; i++)
                recs[i] = new global::Geometry.ScoredTrack();

            for (int j = 0; j < trackIndexes.Length; j++)
            {
                int trackindex = trackIndexes[j];
                // Negative positions are left out of scoring.
                if (trackindex < 0) continue;

                // Далее по всему индексу => вычислить рекомендации
                for (int i = 0; i < recs.Length; i++)
                {
                    // пропустить плохие жанры
                    bool ok = true;
                    var vectorI = Database.GetFeature(i);
                    if (skipBadGenres)
                    {
                        for (int jx = 0; jx < vectorI.Genres.Length; jx++)
                        {
                            if (vectorI.Genres[jx] == BadGenreId)
                            {
                                ok = false;
                                break;
                            }
                        }
                        if (!ok) continue;
                    }
                    // A candidate must share at least one positive sub-genre with the seeds; a
                    // seed with a positive sub-genre passes as well and is scored against itself.
                    ok = false;
                    for (int jx = 0; jx < vectorI.SubGenres.Length; jx++)
                    {
                        if (vectorI.SubGenres[jx] > 0 && aids.Contains((int)vectorI.SubGenres[jx]))
                        {
                            ok = true;
                            break;
                        }
                    }
                    if (!ok) continue;
                    float f = CalcFitness(trackindex, i, musicWeight, genreWeight, lyricsWeight, weights);
                    // maxFitness is the highest single seed-to-candidate fitness and later sets
                    // the top of the percentage scale.
                    if (f > maxFitness) maxFitness = f;
                    // MaxScore starts at 0, so BestSeedIndex is set only once some fitness is
                    // positive.
                    if (f > recs[i].MaxScore)
                    {
                        recs[i].MaxScore = f;
                        recs[i].BestSeedIndex = j;
                    }

                    recs[i].TrackId = i;
                    recs[i].TotalScore += f;
                    recs[i].ContributionCount++;
                }
            }

            var newrecs = new global::Geometry.ScoredTrack[recs.Length];
            double mean = 0, deviation = 0;
            int count = 0;
            int newRecCount = 0;
            for (int i = 0; i < recs.Length; ++i)
            {
                float f = 0;
                if (recs[i].ContributionCount > 0)
                {
                    // Blends 80% of the mean fitness over seeds with 20% of the best one: fitness
                    // values 0.6 and 0.4 give 0.8*0.5 + 0.2*0.6 = 0.52.
                    f += (1 - extWeight) * (recs[i].TotalScore / recs[i].ContributionCount);
                    if (recs[i].BestSeedIndex >= 0)
                        f += extWeight * recs[i].MaxScore;
                    // Mean and deviation are taken over positive blended scores, including those
                    // the mask check then drops.
                    if (f > float.Epsilon)
                    {
                        mean += f;
                        deviation += f * f;
                        count++;
                    }
                    recs[i].TotalScore = float.MinValue;
                    var recVector = Database.GetFeature(i);
                    if (recVector.SecondVector.CountNotIn(seedMask) <= 0)
                    {
                        recs[i].TotalScore = f;
                        newrecs[newRecCount++] = recs[i];
                    }
                }
            }

            // Population standard deviation from the sums, sqrt((S2 - S1*S1/n)/n); with no
            // positive scores this is NaN, which falls back to 1.
            deviation = (float)Math.Sqrt((deviation - mean * mean / count) / count);
            if (double.IsNaN(deviation) || deviation <= 0)
                deviation = 1;
            if (count > 0)
                mean = mean / count;
            float mind = 0;
            // Normalised position of maxFitness; scores are mapped linearly from 0 (the mean) up
            // to this value.
            float maxd = (float)((maxFitness - mean) / deviation);
            recs = new global::Geometry.ScoredTrack[newRecCount];
            for (int i = 0; i < newRecCount; i++)
            {
                // Поправить нормированные отсчеты близости
                if (newrecs[i].ContributionCount >= 1)
                {

                    // Example: mean 0.3, deviation 0.1 and maxFitness 0.6 give maxd 3; a score of
                    // 0.45 gives 1.5, then 0.5, then 50 percent. Anything below the mean becomes
                    // 0.
                    var f = (float)((newrecs[i].TotalScore - mean) / deviation);
                    newrecs[i].TotalScore = f;  // нормированная близость

                    // Далее следует поставить в соответствие отсчетам нормированной близости проценты
                    // Max = 1.0f, Min = 0.0f
                    if (f > maxd)
                        f = 1.0f;
                    else if (f < mind)
                        f = 0.0f;
                    else if (maxd > mind)
                        f = (f - mind) / (maxd - mind);
                    else
                        f = 1.0f;
                    newrecs[i].Score = (int)Math.Round(f * 100);  // процент близости
                    recs[i] = newrecs[i];
                }
            }
            return recs;
        }

        /// <summary>
        /// i is the seed position and j the candidate position in the index.
        /// </summary>
        private float CalcFitness(int i, int j, float musicWeight, float genreWeight, float lyricsWeight, float[] weightVector)
        {
            float musicCorrelation, genreCorrelation, lyricsCorrelation;

            global::Geometry.Track first = Database.GetFeature(i);
            global::Geometry.Track second = Database.GetFeature(j);

            // Подсчитать корреляции для настроений
            float[] v1 = first.Profile;
            float[] v2 = second.Profile;

            float tempC = BitVector.Similarity(first.FirstVector, second.FirstVector);
            float tempF = BitVector.Similarity(first.SecondVector, second.SecondVector);
                               
            // Weighted correlation of the two Profile arrays; NaN or infinity counts as 0, and the
            // result is mixed 65% with the FirstVector (25%) and SecondVector (10%) similarities.
            musicCorrelation = WeightedCorrelation(v1, v2, weightVector);
            if (float.IsNaN(musicCorrelation) || float.IsInfinity(musicCorrelation)) musicCorrelation = 0;

            // Смешивание музыкальных корреляций
            musicCorrelation = tempC * 0.25f + tempF * 0.1f + musicCorrelation * 0.65f;

            // Подсчитать корреляции для жанров
            genreCorrelation = genreRecommender.ScoreTracks(first, second);
            if (float.IsNaN(genreCorrelation) || float.IsInfinity(genreCorrelation))
                genreCorrelation = 0f;

            // Подсчитать корреляции для лирики
            lyricsCorrelation = moodScorer.ScoreTracks(first, second);
            if (float.IsNaN(lyricsCorrelation) || float.IsInfinity(lyricsCorrelation)) lyricsCorrelation = 0;

            // Weighted sum of the three parts; ScoreCandidates passes 0.5, 0.25 and 0.25.
            return musicWeight * musicCorrelation + genreWeight * genreCorrelation + lyricsWeight * lyricsCorrelation;
        }

        public void GetSubGenreWeights(int[] trackIds, out short[] subGenreIds, out float[] weights)
        {
            try
            {
                Database.GetLock().AcquireReaderLock(-1);
                // Indexed directly by sub-genre id, so ids above MaxSubGenreIndex are not counted.
                GenreWeight[] genrecors = new GenreWeight[genreRecommender.MaxSubGenreIndex() + 1];
                int count = 0;
                for (int i = 0; i < trackIds.Length; i++)
                {
                    var vector = Database.FindFeature(trackIds[i]);
                    if (vector == null) continue;
                    // Assumes five sub-genre slots per track; zero slots are empty.
                    for (int ii = 0; ii < 5; ii++)
                    {
                        var genreId = vector.SubGenres[ii];
                        if (genreId != 0 && genreId <= genrecors.Length - 1)
                        {
                            if (genrecors[genreId] == null)
                            {
                                genrecors[genreId] = new GenreWeight();
                                genrecors[genreId].GenreId = genreId;
                            }
                            genrecors[genreId].Weight++;
                            count++;
                        }
                    }
                }
                // Ascending by Weight with empty (null) slots first, then reversed, so the most
                // frequent ids come first and the nulls last.
                System.Array.Sort(genrecors);
                System.Array.Reverse(genrecors);
                // Вычислить только 0.9 корреляции
                float meancor = 0f;
                int j = -1;
                // Takes the shortest prefix whose counts reach 90% of all counted slots; because
                // the non-null weights add up to count, it stops before any null. Counts 6, 3, 1
                // give j = 1 and two ids with weights 0.6 and 0.3. With no counts j stays -1 and
                // both arrays are empty.
                while (meancor < 0.9f * count)
                {
                    meancor += genrecors[++j].Weight;
                }
                // Найдено пересечение j эллементов

                subGenreIds = new short[j + 1];
                weights = new float[j + 1];
                for (int i = 0; i < j + 1; i++)
                {
                    subGenreIds[i] = genrecors[i].GenreId;
                    weights[i] = genrecors[i].Weight / count;
                }
            }
            finally
            {
                Database.GetLock().ReleaseReaderLock();
            }
        }

        // Аналог PearsonCorrelate с весами
        public static float WeightedCorrelation(float[] v1, float[] v2, float[] w)
        {
            // w must be at least as long as v1. Elements whose weight is below float.Epsilon are
            // left out of both the means and the sums.
            if (v1.Length != v2.Length) return 0;

            double meanv1 = 0, meanv2 = 0;
            int count = 0;
            for (int i = 0; i < v1.Length; i++)
            {
                if (w[i] < float.Epsilon) continue;
                meanv1 += v1[i];
                meanv2 += v2[i];
                count++;
            }
            meanv1 = meanv1 / count;
            meanv2 = meanv2 / count;
            double covv12 = 0, covv11 = 0, covv22 = 0;
            for (int i = 0; i < v1.Length; i++)
            {
                if (w[i] < float.Epsilon) continue;
                // The means are unweighted; only the deviations are scaled by the weight.
                double tmp1 = (v1[i] - meanv1) * w[i], tmp2 = (v2[i] - meanv2) * w[i];
                covv12 += tmp1 * tmp2;
                covv11 += tmp1 * tmp1;
                covv22 += tmp2 * tmp2;
            }
            // A vector with no variation over the kept elements gives -1; if no element was kept
            // the means are NaN and so is the result, which CalcFitness turns into 0.
            if (covv11 * covv22 <= 0) return -1;
            return (float)(covv12 / Math.Sqrt(covv11 * covv22));
        }

        #region Вспомогательный класс - поиск вектора весов

        private class GenreWeight : IComparable
        {
            public short GenreId;
            public float Weight;   // число вхождений поджанра

            #region ClaSS: Implement IComparable
            /// <summary>
            /// Orders by Weight only; a null argument sorts before this instance.
            /// </summary>
            public int CompareTo(object obj)
            {
                if (null == obj)
                    return 1;
                else
                    return this.Weight.CompareTo(((GenreWeight)obj).Weight);
            }
            #endregion
        }
        #endregion
    }
    #endregion
}
