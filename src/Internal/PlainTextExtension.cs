/*
 * Parses a plain text extension. After the introducer, label and size byte come the text grid's
 * position and size as 16-bit values, the cell width and height, and the foreground and background
 * colour indexes, then the text as sub-blocks and a terminator. index ends just past the
 * terminator, ready for GifParser's next block.
 */
#region Using Directives

using System;

#endregion

namespace SimpleGif.Internal
{
    internal class PlainTextExtension : Block
    {
        public Byte BlockSize;
        public UInt16 Left;
        public UInt16 Top;
        public UInt16 Width;
        public UInt16 Height;
        public Byte CellWidth;
        public Byte CellHeight;
        public Byte ForegroundColorIndex;
        public Byte BackgroundColorIndex;
        public Byte[] Data;

        public PlainTextExtension(Byte[] bytes, ref Int32 index)
        {
            if (bytes[index++] != ExtensionIntroducer)
                throw new Exception(p.t.h() + ExtensionIntroducer);
            if (bytes[index++] != PlainTextLabel)
                throw new Exception(p.t.h() + PlainTextLabel);
            BlockSize = bytes[index++];
            Left = BitUtils.ReadUInt16(bytes, ref index);
            Top = BitUtils.ReadUInt16(bytes, ref index);
            Width = BitUtils.ReadUInt16(bytes, ref index);
            Height = BitUtils.ReadUInt16(bytes, ref index);
            CellWidth = bytes[index++];
            CellHeight = bytes[index++];
            ForegroundColorIndex = bytes[index++];
            BackgroundColorIndex = bytes[index++];
            Data = ReadSubBlocks(bytes, ref index);
            if (bytes[index++] != BlockTerminator)
                throw new Exception(p.t.H() + BlockTerminator);
        }
    }
}
