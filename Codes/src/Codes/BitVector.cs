/*
 * Fixed-length bit array packed low bit first into bytes, with a shared 256-entry table of
 * per-byte set-bit counts that CountNotIn and Similarity use to count a whole byte at a time. A
 * vector is sized by a constructor, read with GetBit, compared with CountNotIn or Similarity, and
 * stored either through BinaryReader/BinaryWriter or through ISerializable, in both cases as a bit
 * count plus the packed bytes.
 */
using System;
using System.IO;
using System.Runtime.Serialization;

namespace Codes
{
    [Serializable]
    public partial class BitVector : ISerializable
    {
        #region Variables

        // Bit array to hold the data
        public byte[] Bits = null;

        // The number of bits
        public int Length = 0;

       

        #region Количество битов, установленных в байте

        /// <summary>
        /// Entry k holds the number of one bits in byte value k, e.g. entry 5 (binary 101) is 2;
        /// the static constructor fills it once, before any instance is used.
        /// </summary>
        private static int[] bitCounts = new int[256];

        #endregion

        #endregion

        #region Инициализация статических данных

        static BitVector()
        {
            InitBitCounts();
        }
      

        #endregion

        #region Constructors

        // Инициализация битов
        public BitVector(int len)
        {
            this.Length = len;

            // Rounds up to whole bytes: 10 bits need (10+7)/8 = 2 bytes, and the 6 unused high
            // bits of the last byte start at zero.
            this.Bits = new byte[(Length + 7) / 8];
        }

        // Инициализация битов и установка массива false
        public BitVector(int len, int[] falseIndexes) : this(len)
        {
            for (int i = 0; i < this.Length; i++)
            {
                // A linear search runs for every bit, so the cost grows with len times the number
                // of listed indexes; listed indexes outside 0..len-1 have no effect.
                if (Array.IndexOf(falseIndexes, i) < 0)
                    this.SetBit(i, true);
            }
        }

        // Копия
        public BitVector(BitVector right)
        {
            this.Length = right.Length;
            this.Bits = new byte[(Length + 7) / 8];
            // Copies into a fresh array so later changes to either vector do not touch the other;
            // right must hold at least as many bytes as its Length needs.
            for (int i = 0; i < Bits.Length; i++)
                this.Bits[i] = right.Bits[i];
        }
        #endregion


        #region Методы битового массива

        public bool GetBit(int index)
        {
            // Out-of-range indexes read as false instead of throwing.
            if (index < 0 || index >= this.Length)
                return false;
            int num = index / 8;
            // Reads bit index%8 of byte index/8, so index 10 is bit 2 of byte 1.
            return (byte)0 != ((int)this.Bits[num] & (int)(1 << index - num * 8));
        }

        public int CountSet()
        {
            int num = 0;
            for (int index = 0; index < Length; ++index)
            {
                if (this.GetBit(index))
                    ++num;
            }
            return num;
        }

        #endregion

        #region Методы сравнения битовых массивов

        // Возвращает количество бит, установленных здесь и не установленных в b
        public int CountNotIn(BitVector b)
        {
            int num = 0;
            // Walks the bytes covered by b's length from last to first; x ^ (y & x) equals x & ~y,
            // so each byte keeps the bits set here and clear in b, and the table counts them.
            for (int index = (b.Length + 7) / 8; index --> 0; )
            {
                byte uTable3 = (byte)((int)Bits[index] ^ (int)b.Bits[index] & (int)Bits[index]);
                num += (int)bitCounts[(int)uTable3];
            }
            return num;
        }

        // Статический конструктор
        public static void InitBitCounts()
        {
            for (int index1 = 0; index1 < 256; ++index1)
            {
                int num = 0;
                for (byte index2 = (byte)index1; (int)index2 != 0; index2 >>= 1)
                    num += (int)index2 & 1;
                bitCounts[index1] = num;
            }
        }

        #region Определение схожести двух битовых строк
        /// <summary>
        /// Определяет схожесть двух битовых строк
        /// </summary>
        /// <param name="b1">Первая битовая строка</param>
        /// <param name="b2">Вторая битовая строка</param>
        /// <returns>
        /// Доля совпадающих бит - число с плавающей точкой от 0.0 до 1.0
        /// </returns>
        public static float Similarity(BitVector b1, BitVector b2)
        {
            int i = (int)((b1.Length + 7) / 8);
            int numEq = 0;
            for (var index = 0; index < i; ++index)
            {
                // XOR marks the differing bits; its complement marks the equal bits, which the
                // table then counts.
                byte uTable3 = (byte)((uint)b1.Bits[index] ^ (uint)b2.Bits[index]);
                int num = (int)bitCounts[(int)(byte)~(int)uTable3];
                // Padding bits past Length are zero in both vectors and so count as equal; they
                // are taken off the last byte. For Length 10 that is (8-2)%8 = 6 bits, for Length
                // 16 it is 0.
                if (index == i - 1)
                    num -= (8 - b1.Length % 8) % 8;
                numEq += num;
            }
            return (float)numEq / (float)b1.Length;
        }
        #endregion
        #endregion

        #region Сериализация/десериализация

        #region Считывает битовый массив из потока BinaryReader
        public static BitVector ReadFrom(BinaryReader br)
        {
            // Same layout WriteTo produces: an Int32 bit count followed by exactly as many bytes
            // as that count needs.
            int n = br.ReadInt32();
            var arr = new BitVector(n);
            for (int i = 0; i < arr.Bits.Length; i++)
                arr.Bits[i] = br.ReadByte();
            return arr;
        }
        #endregion

        #region Записывает в поток BinaryWriter
        public void WriteTo(BinaryWriter bw)
        {
            bw.Write(Length);
            for (int i = 0; i < Bits.Length; i++)
                bw.Write(Bits[i]);
        }
        #endregion

        #region Реализация ISerializable

        public BitVector(SerializationInfo info, StreamingContext ctxt)
        {
            // The keys "n" and "b" must match those written by GetObjectData; the stored byte
            // array is used as is.
            this.Length = (int)info.GetValue("n", typeof(int));
            this.Bits = (byte[])info.GetValue("b", typeof(byte[]));
        }

        // Implements ISerializable
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("n", this.Length);
            info.AddValue("b", this.Bits);
        }
        #endregion

        #endregion

    }
}
