/*
 * Decompresses GIF LZW data: codes of growing width are read from a BitArray, mapped through a
 * dictionary of byte strings and appended to the output. The dictionary starts with one entry per
 * root value plus the clear and end codes. A clear code rebuilds it, and codes widen when its size
 * reaches the next power of two, up to 12 bits.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

#endregion

namespace SimpleGif.Internal
{
    static class LzwDecoder
    {
        #region Static Methods

        public static Byte[] Decode(Byte[] bytes, Int32 minCodeSize)
        {
            // BitArray numbers each byte's bits from the least significant, the same packing
            // LzwEncoder.ToBytes produces.
            var bits = new BitArray(bytes);

            var clearCode = 1 << minCodeSize;
            var endCode = clearCode + 1;
            var codeSize = minCodeSize + 1;
            var dictionary = InitDictionary(minCodeSize);
            // position starts at codeSize, skipping the first code without reading it; the code
            // read next is looked up directly, so it must already be in the dictionary.
            var position = codeSize;
            var code = ReadCode(bits, codeSize, ref position);
            var previous = dictionary[code];
            var result = dictionary[code].ToList();

            // Decoding also stops when fewer than codeSize bits remain, even without an end code.
            while (position + codeSize <= bits.Length)
            {
                code = ReadCode(bits, codeSize, ref position);
                if (code == clearCode)
                {
                    codeSize = minCodeSize + 1;
                    dictionary = InitDictionary(minCodeSize);
                    code = ReadCode(bits, codeSize, ref position);
                    result.AddRange(previous = dictionary[code]);
                }
                else if (code == endCode)
                {
                    break;
                }
                else
                {
                    // Once the dictionary holds 4096 entries nothing more is added, but codes
                    // still decode.
                    if (dictionary.Count < 4096)
                    {
                        var entry = previous.ToList();
                        // A known code adds previous plus the first byte of that code's string. An
                        // unknown code is the one about to be defined, so it becomes previous plus
                        // previous's first byte; e.g. previous [A] gives [A, A].
                        if (dictionary.ContainsKey(code))
                        {
                            entry.Add(dictionary[code][0]);
                            dictionary.Add(dictionary.Count, entry);
                        }
                        else
                        {
                            entry.Add(previous[0]);
                            dictionary.Add(code, entry);
                        }
                        // e.g. with minCodeSize 2, codes start 3 bits wide and widen to 4 once the
                        // dictionary reaches 8 entries.
                        if (dictionary.Count == (1 << codeSize) && codeSize < 12)
                            codeSize++;
                    }
                    result.AddRange(previous = dictionary[code]);
                }
            }

            return result.ToArray();
        }

        static Dictionary<Int32, List<Byte>> InitDictionary(Int32 minCodeSize)
        {
            var dictionary = new Dictionary<Int32, List<Byte>>();
            for (var i = 0; i < (1 << minCodeSize) + 2; i++)
                dictionary.Add(i, new List<Byte> { (Byte) i });
            return dictionary;
        }

        static Int32 ReadCode(BitArray bits, Int32 codeSize, ref Int32 position)
        {
            var code = 0;
            for (var i = 0; i < codeSize; i++)
                if (bits[position + i])
                    code += 1 << i;
            position = position + codeSize;
            return code;
        }

        #endregion
    }
}
