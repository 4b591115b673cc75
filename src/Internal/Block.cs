/*
 * Base for parsed GIF blocks: holds the byte values that mark each block kind and a helper that
 * joins length-prefixed sub-blocks.
 */
#region Using Directives

using System;
using System.Linq;
using System.Collections.Generic;

#endregion

namespace SimpleGif.Internal
{
    internal abstract class Block
    {
        public const Byte ExtensionIntroducer = 0x21;

        public const Byte PlainTextLabel = 0x01;

        public const Byte GraphicControlLabel = 0xF9;

        public const Byte CommentLabel = 0xFE;

        public const Byte ImageSeparator = 0x2C;

        public const Byte ApplicationLabel = 0xFF;

        public const Byte BlockTerminator = 0x00;

        #region Methods

        /// <summary>
        /// Each sub-block is a length byte followed by that many bytes; e.g. 03 A B C 02 D E 00
        /// yields ABCDE and leaves index on the 00, which the caller checks as the terminator.
        /// </summary>
        protected Byte[] ReadSubBlocks(Byte[] bytes, ref Int32 index)
        {
            var result = new List<Byte>();
            while (bytes[index] > 0)
            {
                var block = BitUtils.ReadBytes(bytes, bytes[index++], ref index);
                if (result.Count == 0)
                    result = block.ToList();
                else
                    result.AddRange(block);
            }
            return result.ToArray();
        }

        #endregion
    }
}
