/*
 * Reads and writes an image descriptor: a separator, four 16-bit position and size values, then
 * one packed byte. From the top bit down, the packed byte holds the local table flag, interlace
 * flag, sort flag, two reserved bits and a three-bit table size, and GetBytes rebuilds it from the
 * same positions.
 */
#region Using Directives

using System;
using System.Collections.Generic;

#endregion

namespace SimpleGif.Internal
{
    internal class ImageDescriptor : Block
    {
        public UInt16 Left;
        public UInt16 Top;
        public UInt16 Width;
        public UInt16 Height;
        public Byte LocalColorTableFlag;
        public Byte InterlaceFlag;
        public Byte SortFlag;
        public Byte Reserved;
        public Byte LocalColorTableSize;

        public ImageDescriptor(Byte[] bytes, ref Int32 index)
        {
            if (bytes[index++] != ImageSeparator)
                throw new Exception(p.t.H() + ImageSeparator);
            // Unlike the extensions, no size byte precedes these fields.
            Left = BitUtils.ReadUInt16(bytes, ref index);
            Top = BitUtils.ReadUInt16(bytes, ref index);
            Width = BitUtils.ReadUInt16(bytes, ref index);
            Height = BitUtils.ReadUInt16(bytes, ref index);
            LocalColorTableFlag = BitUtils.ReadBits(bytes[index], 0, 1);
            InterlaceFlag = BitUtils.ReadBits(bytes[index], 1, 1);
            SortFlag = BitUtils.ReadBits(bytes[index], 2, 1);
            Reserved = BitUtils.ReadBits(bytes[index], 3, 2);
            // Only this last read advances index, because all five fields come from one byte; no
            // terminator follows, since GifParser reads the local table or the image data next.
            LocalColorTableSize = BitUtils.ReadBits(bytes[index++], 5, 3);
        }

        public ImageDescriptor(UInt16 left, UInt16 top, UInt16 width, UInt16  height, Byte localColorTableFlag, Byte interlaceFlag, Byte sortFlag, Byte reserved, Byte localColorTableSize)
        {
            Left = left;
            Top = top;
            Width = width;
            Height = height;
            LocalColorTableFlag = localColorTableFlag;
            InterlaceFlag = interlaceFlag;
            SortFlag = sortFlag;
            Reserved = reserved;
            LocalColorTableSize = localColorTableSize;
        }

        public List<Byte> GetBytes()
        {
            var result = new List<Byte> { ImageSeparator };
            result.AddRange(BitConverter.GetBytes(Left));
            result.AddRange(BitConverter.GetBytes(Top));
            result.AddRange(BitConverter.GetBytes(Width));
            result.AddRange(BitConverter.GetBytes(Height));
            // e.g. local table flag 1 with size 7 packs to 0x87; size bits above the third are
            // dropped.
            var packed =
                BitUtils.PackBits(LocalColorTableFlag == 1, InterlaceFlag == 1, SortFlag == 1, BitUtils.GetBit(Reserved, 1), BitUtils.GetBit(Reserved, 0), BitUtils.GetBit(LocalColorTableSize, 2),
                            BitUtils.GetBit(LocalColorTableSize, 1), BitUtils.GetBit(LocalColorTableSize, 0));
            result.Add(packed);
            return result;
        }
    }
}
