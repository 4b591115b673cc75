/*
 * Reads a colour table of 3*2^(size+1) bytes; size 7 gives 256 RGB triples, 768 bytes.
 */
#region Using Directives

using System;

#endregion

namespace SimpleGif.Internal
{
    internal class ColorTable : Block
    {
        public Byte[] Colors;

        public ColorTable(Int32 size, Byte[] bytes, ref Int32 index)
        {
            var length = 3*(1 << (size + 1));
            Colors = BitUtils.ReadBytes(bytes, length, ref index);
        }
    }
}
