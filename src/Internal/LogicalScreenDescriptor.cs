/*
 * Reads and writes the logical screen descriptor that follows the six header bytes: width, height,
 * a packed byte of colour-table settings, background colour index and pixel aspect ratio. It has
 * no leading marker, so the caller must start it at the right offset.
 */
#region Using Directives

using System;
using System.Collections.Generic;

#endregion

namespace SimpleGif.Internal
{
    internal class LogicalScreenDescriptor
    {
        public UInt16 Width;
        public UInt16 Height;
        public Byte GlobalColorTableFlag;
        public Byte ColorResolution;
        public Byte SortFlag;
        public Byte GlobalColorTableSize;
        public Byte BackgroundColorIndex;
        public Byte PixelAspectRatio;

        public LogicalScreenDescriptor(Byte[] bytes, ref Int32 index)
        {
            Width = BitUtils.ReadUInt16(bytes, ref index);
            Height = BitUtils.ReadUInt16(bytes, ref index);
            GlobalColorTableFlag = BitUtils.ReadBits(bytes[index], 0, 1);
            ColorResolution = BitUtils.ReadBits(bytes[index], 1, 3);
            SortFlag = BitUtils.ReadBits(bytes[index], 4, 1);
            // From the top bit: the global table flag, three bits of colour resolution, the sort
            // flag and three bits of table size; GifParser passes the size to ColorTable, so 7
            // means 768 table bytes.
            GlobalColorTableSize = BitUtils.ReadBits(bytes[index++], 5, 3);
            BackgroundColorIndex = bytes[index++];
            PixelAspectRatio = bytes[index++];
        }

        public LogicalScreenDescriptor(UInt16 width, UInt16 height, Byte globalColorTableFlag, Byte colorResolution,
            Byte sortFlag, Byte globalColorTableSize, Byte backgroundColorIndex, Byte pixelAspectRatio)
        {
            Width = width;
            Height = height;
            GlobalColorTableFlag = globalColorTableFlag;
            ColorResolution = colorResolution;
            SortFlag = sortFlag;
            GlobalColorTableSize = globalColorTableSize;
            BackgroundColorIndex = backgroundColorIndex;
            PixelAspectRatio = pixelAspectRatio;
        }

        public List<Byte> GetBytes()
        {
            var result = new List<Byte>();
            result.AddRange(BitConverter.GetBytes(Width));
            result.AddRange(BitConverter.GetBytes(Height));
            // e.g. global flag 1, resolution 7 and size 7 pack to 0xF7; flag values other than 1
            // write as 0.
            var packed =
                BitUtils.PackBits(GlobalColorTableFlag == 1, BitUtils.GetBit(ColorResolution, 2),
                    BitUtils.GetBit(ColorResolution, 1), BitUtils.GetBit(ColorResolution, 0), SortFlag == 1,
                    BitUtils.GetBit(GlobalColorTableSize, 2), BitUtils.GetBit(GlobalColorTableSize, 1),
                    BitUtils.GetBit(GlobalColorTableSize, 0));
            result.Add(packed);
            result.Add(BackgroundColorIndex);
            result.Add(PixelAspectRatio);
            return result;
        }
    }
}
