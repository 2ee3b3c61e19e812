/*
 * Packs a fixed number of boolean flags into bytes, most significant bit first, and moves the
 * packed bytes to and from a binary stream. The constructor sizes the array once. Read and Write
 * carry only the bytes, with no count, so both ends must build the field with the same count.
 */
using System.IO;

namespace Igor
{
    public class BitField
    {
        byte[] bytes;
        int count;
        int byteCount;

        public BitField(int count)
        {
            InitSize(count);
        }

        public BitField(params bool[] values)
        {
            InitSize(values.Length);
            int i = 0;
            foreach (var value in values)
            {
                this[i] = value;
                i++;
            }
        }

        public int Count
        {
            get
            {
                return count;
            }
        }

        /// <summary>
        /// Bit index i lives in byte i &gt;&gt; 3 under Mask(i). For index 10 that is byte 1 with
        /// mask 0x80 &gt;&gt; 2 = 0x20. Only the array bound is checked, not Count.
        /// </summary>
        public bool this[int index]
        {
            get
            {
                int byteIndex = index >> 3;
                return (bytes[byteIndex] & Mask(index)) != 0;
            }

            set
            {
                int byteIndex = index >> 3;
                if (value)
                {
                    bytes[byteIndex] |= (byte)Mask(index);
                }
                else
                {
                    bytes[byteIndex] &= (byte)~Mask(index);
                }
            }
        }

        int Mask(int index)
        {
            return 0x80 >> (index & 7);
        }

        void InitSize(int count)
        {
            this.count = count;
            // Rounds up to whole bytes: count 10 gives 1 + 1 = 2 bytes, and count 16 gives exactly
            // 2.
            this.byteCount = (count >> 3) + (count % 8 == 0 ? 0 : 1);
            this.bytes = new byte[byteCount];
        }

        public void Write(BinaryWriter writer)
        {
            writer.Write(this.bytes);
        }

        public void Read(BinaryReader reader)
        {
            this.bytes = reader.ReadBytes(byteCount);
        }
    }
}
