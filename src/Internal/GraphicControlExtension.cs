/*
 * Reads and writes a graphic control extension: introducer, label, size byte, one packed byte of
 * flags, a 16-bit delay, a transparent colour index and a terminator. The parsing constructor
 * splits the packed byte into reserved bits, disposal method and two flags, and GetBytes packs the
 * fields back into the same bit positions.
 */
#region Using Directives

using System;
using System.Collections.Generic;

#endregion

namespace SimpleGif.Internal
{
    internal class GraphicControlExtension : Block
    {
        public Byte BlockSize;
        public Byte Reserved;
        public Byte DisposalMethod;
        public Byte UserInputFlag;
        public Byte TransparentColorFlag;
        public UInt16 DelayTime;
        public Byte TransparentColorIndex;

        public GraphicControlExtension(Byte[] bytes, ref Int32 index)
        {
            if (bytes[index++] != ExtensionIntroducer)
                throw new Exception(p.t.H() + ExtensionIntroducer);
            if (bytes[index++] != GraphicControlLabel)
                throw new Exception(p.t.H() + GraphicControlLabel);
            BlockSize = bytes[index++];
            // ReadBits counts from the top bit: bits 7-5 are reserved, bits 4-2 the disposal
            // method, bit 1 user input and bit 0 transparency; index advances only on the last
            // read.
            Reserved = BitUtils.ReadBits(bytes[index], 0, 3);
            DisposalMethod = BitUtils.ReadBits(bytes[index], 3, 3);
            UserInputFlag = BitUtils.ReadBits(bytes[index], 6, 1);
            TransparentColorFlag = BitUtils.ReadBits(bytes[index++], 7, 1);
            DelayTime = BitUtils.ReadUInt16(bytes, ref index);
            TransparentColorIndex = bytes[index++];
            if (bytes[index++] != BlockTerminator)
                throw new Exception(p.t.H() + BlockTerminator);
        }

        public GraphicControlExtension(Byte blockSize, Byte reserved, Byte disposalMethod, Byte userInputFlag, Byte transparentColorFlag, UInt16 delayTime, Byte transparentColorIndex)
        {
            BlockSize = blockSize;
            Reserved = reserved;
            DisposalMethod = disposalMethod;
            UserInputFlag = userInputFlag;
            TransparentColorFlag = transparentColorFlag;
            DelayTime = delayTime;
            TransparentColorIndex = transparentColorIndex;
        }

        public List<Byte> GetBytes()
        {
            var result = new List<Byte> { ExtensionIntroducer, GraphicControlLabel, BlockSize };
            // Only the low three bits of Reserved and DisposalMethod are written, and a flag
            // counts as set only when it equals 1; e.g. disposal 2 with transparency 1 packs to
            // 0x09.
            var packed =
                BitUtils.PackBits(BitUtils.GetBit(Reserved, 2), BitUtils.GetBit(Reserved, 1), BitUtils.GetBit(Reserved, 0),
                            BitUtils.GetBit(DisposalMethod, 2), BitUtils.GetBit(DisposalMethod, 1), BitUtils.GetBit(DisposalMethod, 0), UserInputFlag == 1,  TransparentColorFlag == 1);
            result.Add(packed);
            // DelayTime is written with BitConverter, matching how ReadUInt16 reads it.
            result.AddRange(BitConverter.GetBytes(DelayTime));
            result.Add(TransparentColorIndex);
            result.Add(BlockTerminator);
            return result;
        }
    }
}
