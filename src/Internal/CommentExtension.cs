/*
 * Parses a comment extension: it checks the introducer and comment label, joins its sub-blocks
 * into Data, then requires a terminator, leaving index just past it.
 */
#region Using Directives

using System;

#endregion

namespace SimpleGif.Internal
{
    internal class CommentExtension : Block
    {
        public Byte[] Data;

        public CommentExtension(Byte[] bytes, ref Int32 index)
        {
            if (bytes[index++] != ExtensionIntroducer)
                throw new Exception(p.t.H() + ExtensionIntroducer);
            if (bytes[index++] != CommentLabel)
                throw new Exception(p.t.H() + CommentLabel);
            Data = ReadSubBlocks(bytes, ref index);
            if (bytes[index++] != BlockTerminator)
                throw new Exception(p.t.H() + BlockTerminator);
        }
    }
}
