using System;
using System.IO;
using System.Collections;

namespace Codes
{
    #region Correlation of lyrics
    /// <summary>
    /// Contains set of correlations of lyrics
    /// </summary>
    public class ToneMatrix
    {
        #region Variables


        // Массив для конвертирования Tone.Id и Feeling.Id в индекс матрицы
        int[] indexes;


        // Матрица корреляций Tone.Id или Feeling.Id
        float[,] matrix;


        // Свои корреляции для каждого вида
        float ownCorrelation;


        // Общий веc корреляций
        float weight;
        float selfCorrelation;
        #endregion

        #region Constructor
        public ToneMatrix(BinaryReader br)
        {
            // Same layout as GenreModel: three floats, an Int32 count, ascending ids, then a
            // count*count float matrix.
            System.Collections.ArrayList index = new System.Collections.ArrayList();
            this.ownCorrelation = br.ReadSingle();
            this.weight = br.ReadSingle();
            this.selfCorrelation = br.ReadSingle();
            int n = br.ReadInt32();
            for (int i = 0; i < n; i++)
            {
                int liti = br.ReadInt32();
                // Pads missing ids with -1 so that indexes[id] is the matrix row.
                while (index.Count < liti)
                    index.Add(-1);
                index.Add(i);
            }
            indexes = (int[])(index.ToArray(typeof(int)));
            matrix = new float[n, n];
            for (int i = 0; i < n; i++)
                for (int j = 0; j < n; j++)
                    matrix[i, j] = br.ReadSingle();
        }
        #endregion

        #region Определение скоррелированности двух лиричностей

        /// <summary>
        /// Определяет скоррелированности двух лиричностей
        /// </summary>
        /// <param name="g1">Id первой лиричности</param>
        /// <param name="g2">Id второй лиричности</param>
        /// <returns>
        /// число с плавающей точкой от -1.0 до 1.0
        /// </returns>
        public float GetSimilarity(int g1, int g2)
        {
            // Id 0 means the slot is unset, and a weight of 0 switches the whole dimension off.
            if (g1 == 0 || g2 == 0 || this.weight == 0.0f)
                return 0.0f;

            if (g1 >= indexes.Length || g2 >= indexes.Length)
                return 0.0f;

            // Equal ids in range return selfCorrelation even without a matrix row.
            if (g1 == g2)
                return selfCorrelation;

            int index1 = indexes[g1];
            int index2 = indexes[g2];

            if (-1 == index1 || -1 == index2)
                return 0.0f;
            else
                return matrix[index1, index2];
        }
        #endregion
    }
    #endregion
}
