/*
 * Compresses index bytes with GIF-style LZW: a dictionary of byte strings keyed by content, a
 * clear code first, codes widening as the dictionary grows and an end code last, with bits packed
 * least significant first.
 */
#region Using Directives

using System;
using System.Collections.Generic;

#endregion

namespace SimpleGif.Internal
{
    static class LzwEncoder
    {
        #region Static Methods

        /// <summary>
        /// Returns the smallest width, at least 2, whose range exceeds maxIndex; e.g. maxIndex 5
        /// gives 3 and 255 gives 8.
        /// </summary>
        public static Byte GetMinCodeSize(Byte maxIndex)
        {
            Byte size = 2;
            for (; (1 << size) <= maxIndex; size++) ;
            return size;
        }

        public static Byte[] Encode(Byte[] bytes, Int32 minCodeSize)
        {
            var dictionary = InitDictionary(minCodeSize);
            var clearCode = 1 << minCodeSize;
            var endCode = clearCode + 1;
            // bytes[0] is read directly, so an empty input throws.
            var current = new Byte[] {bytes[0]};
            var codeSize = minCodeSize + 1;
            var bits = new List<Boolean>();
            WriteCode(clearCode, codeSize, ref bits);
            for (var i = 1; i < bytes.Length; i++)
            {
                var next = new Byte[current.Length + 1];
                Array.Copy(current, next, current.Length);
                next[next.Length - 1] = bytes[i];
                if (dictionary.ContainsKey(next))
                    current = next;
                else
                {
                    WriteCode(dictionary[current], codeSize, ref bits);
                    current = new Byte[] {bytes[i]};
                    // New codes are numbered after the root values and the clear and end codes,
                    // hence Count + 2; e.g. with minCodeSize 2 the first added string gets code 6.
                    if (dictionary.Count + 2 < 4096)
                    {
                        dictionary.Add(next, dictionary.Count + 2);
                        // Widens once the code just assigned reaches 2^codeSize; e.g. at width 3,
                        // the switch to 4 follows the assignment of code 8.
                        if ((dictionary.Count + 2 - 1) == (1 << codeSize))
                            codeSize++;
                    }
                }
            }
            // Flushes the pending string and then the end code, both at the final width.
            WriteCode(dictionary[current], codeSize, ref bits);
            WriteCode(endCode, codeSize, ref bits);
            return ToBytes(bits);
        }

        static Dictionary<Byte[], Int32> InitDictionary(Int32 minCodeSize)
        {
            var dictionary = new Dictionary<Byte[], Int32>(new ByteArrayComparer());
            for (var i = 0; i < (1 << minCodeSize); i++)
                dictionary.Add(new Byte[] {(Byte) i}, i);
            return dictionary;
        }

        static void WriteCode(Int32 code, Int32 codeSize, ref List<Boolean> bits)
        {
            for (var i = 0; i < codeSize; i++)
                bits.Add(GetBit(code, i));
        }

        static Boolean GetBit(Int32 value, Int32 bit)
        {
            return (value & (1 << bit)) != 0;
        }

        /// <summary>
        /// Bit i goes to byte i/8 at position i%8, and the unused bits of a partial last byte stay
        /// zero.
        /// </summary>
        static Byte[] ToBytes(IList<Boolean> bits)
        {
            var length = bits.Count >> 3;
            if ((bits.Count & 7) != 0)
                length++;
            var result = new Byte[length];
            for (var i = 0; i < bits.Count; i++)
                if (bits[i])
                    result[i >> 3] |= (Byte) (1 << (i & 7));
            return result;
        }

        #endregion
    }
}
