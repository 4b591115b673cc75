#region Using Directives

using System;

#endregion

namespace SimpleGif.Internal
{
    internal class CommentExtension : Block
    {
        public Byte[] Data;

        /// <summary>
        /// The comment sub-blocks are kept as raw bytes, with no character decoding.
        /// </summary>
        public CommentExtension(Byte[] bytes, ref Int32 index)
        {
            if (bytes[index++] != 0x21)
                throw new Exception(p.t.H() + 0x21);
            if (bytes[index++] != 0xFE)
                throw new Exception(p.t.H() + 0xFE);
            Data = ReadSubBlocks(bytes, ref index);
            if (bytes[index++] != 0x00)
                throw new Exception(p.t.H() + 0x00);
        }
    }
}
