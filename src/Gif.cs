/*
 * Converts between GIF bytes and a model of full-screen frames. Decode parses blocks on the
 * caller's thread and pairs each image descriptor with its colour table, control extension and
 * data by position. It then LZW-decodes the images in parallel, and the last one to finish
 * composes the frames. Encode builds one shared global palette and header, encodes each frame in
 * parallel into its own slot, and the last to finish joins the slots. Both report through a
 * progress object whose Completed is set by either finish or fail, so callers poll it rather than
 * block.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SimpleGif.Data;
using SimpleGif.GifCore;
using SimpleGif.Internal;

#endregion

namespace SimpleGif
{
    /// <summary>
    /// A GIF as a logical screen size and one full-screen frame per image.
    /// </summary>
    public class Gif
    {
        #region Fields

        /// <summary>
        /// Width and Height are the logical screen. Encode reads Width*Height pixels from every
        /// frame, so a shorter Pixels array ends the encode in Exception.
        /// </summary>
        public UInt16 Width;
        public UInt16 Height;
        public List<GifFrame> Frames;

        #endregion

        /// <summary>
        /// The frames list is stored as given, not copied, so later changes to it are seen by
        /// Encode.
        /// </summary>
        public Gif(UInt16 width, UInt16 height, List<GifFrame> frames)
        {
            Width = width;
            Height = height;
            Frames = frames;
        }

        #region Methods

        /// <summary>
        /// Builds the palette on the caller's thread, then maps and LZW-encodes the frames on the
        /// thread pool and returns at once. More than 256 colours are quantized through NeuQuant.
        /// Never throws: a failure ends in Exception with Completed set.
        /// </summary>
        public EncodeProgress Encode()
        {
            var progress = new EncodeProgress();
            // Shared by the outer catch and by ParallelNet20.For's exception callback, so setup
            // failures and per-frame failures end the same way.
            Action<Exception> fail = delegate(Exception exception)
            {
                progress.Exception = exception;
                progress.Completed = true;
            };
            try
            {
                // Progress is counted up by one per finished frame and reaches ProgressMax once
                // the result is built.
                progress.ProgressMax = Frames.Count;
                // colors keeps first-seen order and lookup maps each distinct colour to its
                // position there. With 256 colours or fewer, a colour's palette index is the order
                // in which it first appeared.
                var colors = new List<Color32>();
                var lookup = new Dictionary<Color32, Int32>();
                foreach (var frame in Frames)
                    foreach (var color in frame.Pixels)
                        if (!lookup.ContainsKey(color))
                        {
                            lookup.Add(color, colors.Count);
                            colors.Add(color);
                        }

                // Transparency is on only when the exact all-zero Color32 occurs. A pixel with
                // alpha 0 but other channels set is a separate colour here.
                var transparent = lookup.ContainsKey(new Color32());
                var transparentIndex = (Byte) 0;
                Byte[] palette;
                Func<Color32, Byte> map;
                if (colors.Count <= 256)
                {
                    // Only r, g and b go into the palette. The all-zero colour keeps its own
                    // entry, and that entry becomes the transparent index.
                    palette = colors.SelectMany(color => new[] {color.r, color.g, color.b}).ToArray();
                    if (transparent)
                        transparentIndex = (Byte) lookup[new Color32()];
                    map = color => (Byte) lookup[color];
                }
                else
                {
                    // NeuQuant learns only from pixels with alpha above 0. It is asked for 255
                    // colours when transparency is needed, so that slot 255 is free for the black
                    // entry appended below.
                    var opaque = Frames.SelectMany(frame => frame.Pixels).Where(color => color.a > 0).ToArray();
                    var quant = new NeuQuant(opaque, opaque.Length, 10, transparent ? 255 : 256);
                    palette = quant.Process();
                    if (transparent)
                    {
                        palette = palette.Concat(new Byte[3]).ToArray();
                        transparentIndex = 255;
                    }
                    // Every alpha-0 pixel goes to index 255, and every other pixel goes to
                    // NeuQuant's nearest entry.
                    map = color => color.a == 0 ? (Byte) 255 : (Byte) quant.Map(color.r, color.g, color.b);
                }

                // The table is padded to 2^(size+1) entries, the power of two the screen
                // descriptor can express. For 5 colours, size goes 0→1 (2<5), then 1→2 (4<5), then
                // stops (8≥5), giving 8 entries and 24 bytes, with the last 9 bytes zero.
                var count = palette.Length/3;
                var size = 0;
                while ((1 << (size + 1)) < count)
                    size++;
                var table = new Byte[3*(1 << (size + 1))];
                Array.Copy(palette, table, palette.Length);
                var minCodeSize = LzwEncoder.GetMinCodeSize((Byte) (count - 1));
                // The header is the signature, the screen descriptor, the padded global table and
                // an application extension; the round-trip test finds NETSCAPE2.0 in the output.
                // It is built once and only read by the frame bodies.
                var head = new List<Byte>(Encoding.ASCII.GetBytes("GIF89a"));
                head.AddRange(new LogicalScreenDescriptor(Width, Height, 1, 7, 0, (Byte) size, 0, 0).GetBytes());
                head.AddRange(table);
                head.AddRange(new ApplicationExtension().GetBytes());

                // Each frame's bytes go into the slot of its index, so the output keeps the order
                // of Frames whichever thread finishes first.
                var parts = new Byte[Frames.Count][];
                Action finish = delegate
                {
                    // 0x3B is the GIF trailer byte that ends the stream.
                    progress.Result = head.Concat(parts.SelectMany(part => part)).Concat(new Byte[] {0x3B}).ToArray();
                    progress.Completed = true;
                };
                // With no frames, no body runs to reach the final count, so the result (header and
                // trailer only) is built here.
                if (Frames.Count == 0)
                    finish();
                var sync = new Object();
                ParallelNet20.For(0, Frames.Count, delegate(Int32 i)
                {
                    // Every frame is written as a full-screen image at 0,0. Reading Width*Height
                    // pixels throws when Pixels is shorter, and that exception reaches fail.
                    var indexes = new Byte[Width*Height];
                    for (var j = 0; j < indexes.Length; j++)
                        indexes[j] = map(Frames[i].Pixels[j]);
                    var part = new GraphicControlExtension(4, 0, 2, 0, (Byte) (transparent ? 1 : 0), Frames[i].Delay, transparentIndex).GetBytes();
                    part.AddRange(new ImageDescriptor(0, 0, Width, Height, 0, 0, 0, 0, 0).GetBytes());
                    part.AddRange(new ImageData(minCodeSize, LzwEncoder.Encode(indexes, minCodeSize)).GetBytes());
                    // The slot is filled before the counter moves, so once the counter reaches
                    // ProgressMax every slot holds its bytes.
                    parts[i] = part.ToArray();
                    // Incrementing and comparing under the lock lets exactly one body see the
                    // final count. That body calls finish outside the lock.
                    lock (sync)
                    {
                        if (++progress.Progress < progress.ProgressMax)
                            return;
                    }
                    finish();
                }, fail, false);
            }
            catch (Exception exception)
            {
                fail(exception);
            }
            return progress;
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// Parses on the caller's thread, then LZW-decodes the images on the thread pool and
        /// returns at once. Never throws: a failure ends in Exception with Completed set.
        /// </summary>
        public static DecodeProgress Decode(Byte[] bytes)
        {
            var progress = new DecodeProgress();
            Action<Exception> fail = delegate(Exception exception)
            {
                progress.Exception = exception;
                progress.Completed = true;
            };
            try
            {
                // Bytes that are not a GIF fail here, on the caller's thread, and are caught
                // below.
                var parser = new GifParser(bytes);
                var descriptors = new List<ImageDescriptor>();
                var tables = new List<ColorTable>();
                var controls = new List<GraphicControlExtension>();
                var data = new List<ImageData>();
                // control holds the latest graphic control extension until the next image
                // descriptor claims it. An image with none gets null.
                GraphicControlExtension control = null;
                foreach (var block in parser.Blocks)
                {
                    if (block is GraphicControlExtension)
                        control = (GraphicControlExtension) block;
                    else if (block is ImageDescriptor)
                    {
                        descriptors.Add((ImageDescriptor) block);
                        // Each image starts with the global table. A ColorTable block that follows
                        // its descriptor replaces it as that image's local table.
                        tables.Add(parser.GlobalColorTable);
                        controls.Add(control);
                        control = null;
                    }
                    else if (block is ColorTable)
                        tables[tables.Count - 1] = (ColorTable) block;
                    else if (block is ImageData)
                        data.Add((ImageData) block);
                }

                var screen = parser.ScreenDescriptor;
                // FrameCount is set before any thread work, so a caller can show "n of FrameCount"
                // while polling.
                progress.FrameCount = descriptors.Count;
                var indexes = new Byte[progress.FrameCount][];
                Action finish = delegate
                {
                    // Composition runs once, on the thread that decoded the last image, after
                    // every entry of indexes is filled.
                    progress.Gif = new Gif(screen.Width, screen.Height, Compose(screen, descriptors, tables, controls, indexes));
                    progress.Completed = true;
                };
                if (progress.FrameCount == 0)
                    finish();
                var sync = new Object();
                ParallelNet20.For(0, progress.FrameCount, delegate(Int32 i)
                {
                    // A decode failure here, such as an undefined LZW code, goes to fail and
                    // leaves Gif null.
                    indexes[i] = LzwDecoder.Decode(data[i].Data, data[i].LzwMinimumCodeSize);
                    lock (sync)
                    {
                        if (++progress.Progress < progress.FrameCount)
                            return;
                    }
                    finish();
                }, fail, false);
            }
            catch (Exception exception)
            {
                fail(exception);
            }
            return progress;
        }

        /// <summary>
        /// Draws each image over a canvas that starts transparent, copies the canvas into a frame,
        /// then applies the image's disposal: 2 clears its rectangle, 3 restores the canvas as it
        /// was before the image.
        /// </summary>
        private static List<GifFrame> Compose(LogicalScreenDescriptor screen, List<ImageDescriptor> descriptors, List<ColorTable> tables,
            List<GraphicControlExtension> controls, Byte[][] indexes)
        {
            var frames = new List<GifFrame>();
            // The canvas starts as default Color32 values, which is all zero and therefore
            // transparent.
            var canvas = new Color32[screen.Width*screen.Height];
            for (var n = 0; n < descriptors.Count; n++)
            {
                var descriptor = descriptors[n];
                var control = controls[n];
                var colors = tables[n].Colors;
                // An image without a control extension gets disposal 0 and delay 0.
                var disposal = control == null ? 0 : control.DisposalMethod;
                // The snapshot is taken before drawing, so disposal 3 can return the canvas to its
                // state before this image.
                var previous = disposal == 3 ? (Color32[]) canvas.Clone() : null;
                // Extra decoded indexes are ignored, and too few leave the rest of the rectangle
                // as it was.
                var count = Math.Min(indexes[n].Length, descriptor.Width*descriptor.Height);
                for (var i = 0; i < count; i++)
                {
                    var index = indexes[n][i];
                    // A transparent index leaves the canvas pixel untouched, so earlier images
                    // show through.
                    if (control != null && control.TransparentColorFlag == 1 && index == control.TransparentColorIndex)
                        continue;
                    // For a 4-wide image, i = 9 gives row 2 and column 1, which lands at (Left +
                    // 1, Top + 2) unless interlaced.
                    var row = i/descriptor.Width;
                    if (descriptor.InterlaceFlag == 1)
                        row = InterlacedRow(row, descriptor.Height);
                    var x = descriptor.Left + i%descriptor.Width;
                    var y = descriptor.Top + row;
                    // Pixels that fall outside the logical screen are dropped.
                    if (x < screen.Width && y < screen.Height)
                        canvas[x + y*screen.Width] = new Color32(colors[3*index], colors[3*index + 1], colors[3*index + 2], 255);
                }
                // The frame gets a copy, so later drawing and disposal don't change frames already
                // stored.
                frames.Add(new GifFrame {Pixels = (Color32[]) canvas.Clone(), Delay = control == null ? (UInt16) 0 : control.DelayTime});
                if (disposal == 2)
                {
                    // The image's rectangle is cleared to transparent, clipped to the screen.
                    for (var y = descriptor.Top; y < Math.Min(descriptor.Top + descriptor.Height, screen.Height); y++)
                        for (var x = descriptor.Left; x < Math.Min(descriptor.Left + descriptor.Width, screen.Width); x++)
                            canvas[x + y*screen.Width] = new Color32();
                }
                else if (disposal == 3)
                    canvas = previous;
            }
            return frames;
        }

        /// <summary>
        /// Maps the n-th stored row of an interlaced image to its place: every 8th row from 0,
        /// then every 8th from 4, every 4th from 2 and every 2nd from 1.
        /// </summary>
        private static Int32 InterlacedRow(Int32 row, Int32 height)
        {
            var starts = new[] {0, 4, 2, 1};
            var steps = new[] {8, 8, 4, 2};
            for (var pass = 0; pass < 4; pass++)
            {
                // For height 10, the passes hold 2, 1, 2 and 5 rows (0,8 / 4 / 2,6 / 1,3,5,7,9).
                // Stored row 3 passes 2 and 1 rows and lands at 2 + 0*4 = 2.
                var rows = (height - starts[pass] + steps[pass] - 1)/steps[pass];
                if (row < rows)
                    return starts[pass] + row*steps[pass];
                row -= rows;
            }
            // A row beyond all passes maps to height, one past the image's last row.
            return height;
        }

        #endregion
    }
}
