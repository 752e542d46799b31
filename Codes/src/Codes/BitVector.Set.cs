namespace Codes
{
    public partial class BitVector
    {
        public bool A(int index)
        {
            return GetBit(index);
        }

        public void A(int index, bool value)
        {
            SetBit(index, value);
        }

        // Bit i is bit i%8 of byte i/8, low bit first, as GetBit reads it
        public void SetBit(int index, bool value)
        {
            if (value)
                Bits[index / 8] |= (byte)(1 << index % 8);
            else
                Bits[index / 8] &= (byte)~(1 << index % 8);
        }

        public void UnionWith(BitVector other)
        {
            for (int i = 0; i < Bits.Length && i < other.Bits.Length; i++)
                Bits[i] |= other.Bits[i];
        }
    }
}
