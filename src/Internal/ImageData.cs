/*
 * Holds an image's LZW minimum code size and compressed data, read from or written to
 * length-prefixed sub-blocks.
 */
#region Using Directives

using System;

#endregion

namespace SimpleGif.Internal
{
    internal class ImageData : Block
    {
        public Byte LzwMinimumCodeSize;
        public Byte[] Data;
        public Byte Terminator;

        public ImageData(Byte[] bytes, ref Int32 index)
        {
            LzwMinimumCodeSize = bytes[index++];
            Data = ReadSubBlocks(bytes, ref index);
            Terminator = bytes[index++];
            if (Terminator != BlockTerminator)
                throw new Exception(p.t.g());
        }

        public ImageData(Byte lzwMinimumCodeSize, Byte[] data)
        {
            LzwMinimumCodeSize = lzwMinimumCodeSize;
            Data = data;
        }

        public Byte[] GetBytes()
        {
            // Adds one length byte per started 255-byte chunk, plus the code-size byte and the
            // terminator; e.g. 600 data bytes need 600+3+2 = 605 bytes.
            var result = new Byte[Data.Length + (Int32) Math.Ceiling(Data.Length/255d) + 2];
            var dataIndex = 0;
            var resultIndex = 0;
            result[resultIndex++] = LzwMinimumCodeSize;
            while (dataIndex < Data.Length)
            {
                // Chunks hold 255 bytes except the last; empty Data writes only the code size and
                // the terminator.
                var blockSize = (Byte) Math.Min(255, Data.Length - dataIndex);
                result[resultIndex] = blockSize;
                Array.Copy(Data, dataIndex, result, resultIndex + 1, blockSize);
                resultIndex += blockSize + 1;
                dataIndex += blockSize;
            }
            result[result.Length - 1] = BlockTerminator;
            return result;
        }
    }
}
