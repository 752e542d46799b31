using System;
using System.IO;
using System.Collections;

namespace Utilities
{
    // Содержит матрицу корреляций жанров
    public class GenreModel
    {
        float[,] matrix;
        float parameter, weight, selfCorrelation;

        // Матрица однозначно индексируется парой идентификаторов под-жанров
        // Но в сохраненном списке присутствуют также GenreIds = 0 (не указан жанр) и BadGenresIds = 76
        // Кроме того, в матрице не все жанры присутствуют
        // Поэтому необходимо связать Genre.Id с индексом матрицы
        // Индексы в GenreIndex также соответствуют GenreId, но не соотносятся с BadGenre
        int[] indexes = null;


        //Инициализирует матрицу 
        public GenreModel(BinaryReader br)
        {
            // Stream layout: three floats (parameter, weight, self correlation), an Int32 count
            // mn, mn Int32 ids, then mn*mn floats row by row.
            System.Collections.ArrayList genreIndex = new System.Collections.ArrayList();
            this.parameter = br.ReadSingle();
            this.weight = br.ReadSingle();
            this.selfCorrelation = br.ReadSingle();
            int mn = br.ReadInt32();
            for (int i = 0; i < mn; i++)
            {
                int gid = br.ReadInt32();
                // Pads unused ids with -1 so that indexes[id] gives the matrix row. Ids must come
                // in strictly ascending order. For example, ids 3 and 5 give [-1,-1,-1,0,-1,1].
                while (genreIndex.Count < gid)
                    genreIndex.Add(-1);
                genreIndex.Add(i);
            }
            indexes = (int[])(genreIndex.ToArray(typeof(int)));
            matrix = new float[mn, mn];
            for (ushort j = 0; j < mn; j++)
                for (ushort k = 0; k < mn; k++)
                    matrix[j, k] = br.ReadSingle();
        }

        public int GenreCount()
        {
            // The matrix is square, so the root of its element count is mn.
            return (int)Math.Sqrt(matrix.Length);
        }

        public int GetSubGenreIndex(int genreId)
        {
            if (genreId < indexes.Length)
                return indexes[genreId];
            return -1;
        }

        public short LastMappedIndex()
        {
            int last = indexes.Length - 1;
            // Highest id that has a matrix row, or -1 when none has one.
            for (; last > -1 && indexes[last] < 0; last--) ;
            return (short)last;
        }


        // g1, g2 - id жанров, для которых определяется корреляция
        public float GetSimilarity(int g1, int g2)
        {
            // Ids at or beyond the index table score 0, even when they are equal.
            if (this.weight == 0)
                return 0.0f;

            if (g1 >= indexes.Length || g2 >= indexes.Length)
                return 0.0f;

            // Equal ids in range return selfCorrelation even if they have no matrix row.
            if (g1 == g2)
                return selfCorrelation;

            int index1 = indexes[g1];
            int index2 = indexes[g2];

            if (-1 == index1 || -1 == index2)
                return 0.0f;
            else
                return matrix[index1, index2];
        }
    }
}
