/*
 * Checks Decode against reference data and its failure paths. A real animation must match
 * externally coalesced RGBA frames pixel for pixel. Non-GIF bytes and an image with bad LZW data
 * must end Completed with an Exception and no Gif. Wait is also used by EncodeTests to poll
 * progress objects.
 */
#region Using Directives

using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using SimpleGif;
using SimpleGif.Data;
using Xunit;

#endregion

namespace SimpleGif.Tests
{
    public class DecodeTests
    {
        /// <summary>
        /// data/anim.gif was made by ImageMagick, with frame 3 re-interlaced by gifsicle, and
        /// data/anim.rgba.gz holds ImageMagick's own coalesced RGBA frames of it.
        /// </summary>
        [Fact]
        public void DecodeComposesFramesAsImageMagickDoes()
        {
            var progress = Gif.Decode(File.ReadAllBytes(Path.Combine("data", "anim.gif")));
            // FrameCount is already known when Decode returns, before the images finish decoding.
            Assert.Equal(5, progress.FrameCount);
            Wait(() => progress.Completed);
            Assert.Null(progress.Exception);
            Assert.Equal(5, progress.Progress);
            var gif = progress.Gif;
            Assert.Equal(72, gif.Width);
            Assert.Equal(72, gif.Height);
            Assert.Equal(new UInt16[] {10, 20, 30, 40, 50}, gif.Frames.Select(frame => frame.Delay));

            byte[] expected;
            // The reference holds 4 bytes per pixel, with frames one after another. For 72x72,
            // frame 1's first pixel starts at 4*(1*5184 + 0) = 20736.
            using (var stream = new GZipStream(File.OpenRead(Path.Combine("data", "anim.rgba.gz")), CompressionMode.Decompress))
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                expected = memory.ToArray();
            }
            var size = gif.Width*gif.Height;
            for (var f = 0; f < gif.Frames.Count; f++)
                for (var i = 0; i < size; i++)
                {
                    var e = 4*(f*size + i);
                    var color = new Color32(expected[e], expected[e + 1], expected[e + 2], expected[e + 3]);
                    Assert.True(color.Equals(gif.Frames[f].Pixels[i]), $"frame {f} pixel ({i%gif.Width}, {i/gif.Width})");
                }
        }

        [Fact]
        public void BytesThatAreNotAGifEndInException()
        {
            var progress = Gif.Decode(Encoding.ASCII.GetBytes("not a gif"));
            // There is no Wait here because the test expects the parse to fail inside Decode
            // itself, before any thread work.
            Assert.True(progress.Completed);
            Assert.NotNull(progress.Exception);
            Assert.Null(progress.Gif);
        }

        [Fact]
        public void AnImageThatFailsToDecodeEndsInException()
        {
            // One 1x1 image whose LZW data is a clear code, then code 7, which is not yet defined.
            var bytes = Encoding.ASCII.GetBytes("GIF89a").Concat(new byte[]
            {
                1, 0, 1, 0, 0x80, 0, 0, 0, 0, 0, 255, 255, 255,
                0x2C, 0, 0, 0, 0, 1, 0, 1, 0, 0, 2, 1, 0x3C, 0, 0x3B
            }).ToArray();
            var progress = Gif.Decode(bytes);
            // Wait is needed because the LZW failure happens in a parallel body, after Decode has
            // returned.
            Wait(() => progress.Completed);
            Assert.NotNull(progress.Exception);
            Assert.Null(progress.Gif);
        }

        internal static void Wait(Func<Boolean> done)
        {
            var deadline = DateTime.UtcNow.AddSeconds(30);
            while (!done() && DateTime.UtcNow < deadline)
                Thread.Sleep(10);
            // done is checked again after the loop, so a timeout fails the test instead of passing
            // silently.
            Assert.True(done(), "timed out");
        }
    }
}
