/*
 * Parses a whole GIF byte array into its header text, screen descriptor, optional global colour
 * table and an ordered list of blocks. ReadBlocks switches on the byte at the current position.
 * Extension labels go to their block types. An image separator yields a descriptor, an optional
 * local colour table and the image data, in that order. The trailer ends parsing. Each block
 * constructor advances the shared index, so blocks are read strictly in sequence.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Text;

#endregion

namespace SimpleGif.Internal
{
    internal class GifParser
    {
        public String Header;
        public LogicalScreenDescriptor ScreenDescriptor;
        public ColorTable GlobalColorTable;
        public List<Block> Blocks;

        public GifParser(Byte[] bytes)
        {
            // The first six bytes are the header text, so the descriptor starts at index 6.
            var index = 6;
            Header = Encoding.UTF8.GetString(bytes, 0, 6);
            ScreenDescriptor = new LogicalScreenDescriptor(bytes, ref index);
            if (ScreenDescriptor.GlobalColorTableFlag == 1)
                GlobalColorTable = new ColorTable(ScreenDescriptor.GlobalColorTableSize, bytes, ref index);
            Blocks = ReadBlocks(bytes, ref index);
        }
        #region Static Methods

        /// <summary>
        /// Works on a copy of offset, so the caller's index does not advance.
        /// </summary>
        private static List<Block> ReadBlocks(Byte[] bytes, ref Int32 offset)
        {
            var blocks = new List<Block>();
            var index = offset;
            while (true)
            {
                // An unknown block byte or extension label raises NotSupportedException, and input
                // that ends without a trailer throws when it indexes past the array.
                switch (bytes[index])
                {
                    // trailer
                    case 0x3B:
                        return blocks;
                    case Block.ExtensionIntroducer:
                        switch (bytes[index + 1])
                        {
                            case Block.PlainTextLabel:
                                blocks.Add(new PlainTextExtension(bytes, ref index));
                                break;
                            case Block.GraphicControlLabel:
                                blocks.Add(new GraphicControlExtension(bytes, ref index));
                                break;
                            case Block.CommentLabel:
                                blocks.Add(new CommentExtension(bytes, ref index));
                                break;
                            case Block.ApplicationLabel:
                                blocks.Add(new ApplicationExtension(bytes, ref index));
                                break;
                            default:
                                throw new NotSupportedException(p.t.e());
                        }
                        continue;
                    case Block.ImageSeparator:
                        var descriptor = new ImageDescriptor(bytes, ref index);
                        blocks.Add(descriptor);
                        // The local table is added between its descriptor and the image data, so
                        // it directly follows its descriptor in Blocks.
                        if (descriptor.LocalColorTableFlag == 1)
                        {
                            var colorTable = new ColorTable(descriptor.LocalColorTableSize, bytes, ref index);
                            blocks.Add(colorTable);
                        }
                        var data = new ImageData(bytes, ref index);
                        blocks.Add(data);
                        continue;
                    default:
                        throw new NotSupportedException(String.Format(p.t.F(), bytes[index]));
                }
            }
        }

        #endregion
    }
}
