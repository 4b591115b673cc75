/*
 * Helpers that read bytes and 16-bit values at a position they advance, and that read and pack bit
 * fields within a byte.
 */
#region Using Directives

using System;

#endregion

namespace SimpleGif.Internal
{
    static class BitUtils
    {
        #region Static Methods

        /// <summary>
        /// Array.Copy throws when fewer than count bytes remain, and index moves only after a
        /// successful copy.
        /// </summary>
        public static Byte[] ReadBytes(Byte[] bytes, Int32 count, ref Int32 index)
        {
            var result = new Byte[count];
            Array.Copy(bytes, index, result, 0, count);
            index += count;
            return result;
        }

        public static UInt16 ReadUInt16(Byte[] bytes, ref Int32 index)
        {
            // Byte order is the one BitConverter uses, which matches how the GetBytes methods
            // write these values.
            var value = BitConverter.ToUInt16(bytes, index);
            index += 2;
            return value;
        }

        /// <summary>
        /// start counts from the most significant bit; e.g. value 0xF7, start 5, length 3 gives
        /// shift 0 and mask 7, returning 7.
        /// </summary>
        public static Byte ReadBits(Byte value, Int32 start, Int32 length)
        {
            var shift = 8 - (start + length);
            var mask = (1 << length) - 1;
            return (Byte) ((value >> shift) & mask);
        }

        /// <summary>
        /// Arguments run from the high bit down to the low bit.
        /// </summary>
        public static Byte PackBits(Boolean bit7, Boolean bit6, Boolean bit5, Boolean bit4, Boolean bit3, Boolean bit2, Boolean bit1, Boolean bit0)
        {
            var result = (Byte) 0;
            if (bit7) result |= 0x80;
            if (bit6) result |= 0x40;
            if (bit5) result |= 0x20;
            if (bit4) result |= 0x10;
            if (bit3) result |= 0x08;
            if (bit2) result |= 0x04;
            if (bit1) result |= 0x02;
            if (bit0) result |= 0x01;
            return result;
        }

        /// <summary>
        /// Bit numbers count from the least significant end, unlike the start argument of ReadBits.
        /// </summary>
        public static Boolean GetBit(Byte value, Int32 bit)
        {
            return (value & (1 << bit)) != 0;
        }

        #endregion
    }
}
