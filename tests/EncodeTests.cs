/*
 * Encodes Gif models, decodes the bytes back with Gif.Decode and compares the results. The tests
 * cover transparency and delays, a frame large enough to fill the LZW code table, quantization
 * above 256 colours, zero frames, and a frame whose Pixels array is too short. The private Decode
 * helper also asserts that the encode completed without Exception and with Progress at
 * ProgressMax.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SimpleGif;
using SimpleGif.Data;
using Xunit;

#endregion

namespace SimpleGif.Tests
{
    public class EncodeTests
    {
        /// <summary>
        /// Clear equals the default Color32, which is the one colour Encode treats as transparent.
        /// </summary>
        private static readonly Color32 Clear = new Color32(0, 0, 0, 0);

        [Fact]
        public void EncodeThenDecodeGivesBackTheFrames()
        {
            var red = new Color32(255, 0, 0, 255);
            var blue = new Color32(0, 0, 255, 255);
            var frames = new List<GifFrame>
            {
                new GifFrame {Pixels = new[] {red, red, blue, Clear, red, blue}, Delay = 7},
                new GifFrame {Pixels = new[] {Clear, Clear, blue, blue, red, Clear}, Delay = 300}
            };
            // On a 3x2 screen each frame has 6 pixels. With three distinct colours no quantization
            // happens, so the pixels must come back exactly.
            var encoding = new Gif(3, 2, frames).Encode();
            var result = Decode(encoding);
            Assert.StartsWith("GIF89a", Encoding.ASCII.GetString(encoding.Result));
            Assert.Contains("NETSCAPE2.0", Encoding.ASCII.GetString(encoding.Result));
            Assert.Equal(3, result.Width);
            Assert.Equal(2, result.Height);
            // A delay of 300 checks a value above one byte.
            Assert.Equal(frames.Select(frame => frame.Delay), result.Frames.Select(frame => frame.Delay));
            for (var f = 0; f < frames.Count; f++)
                Assert.Equal(frames[f].Pixels, result.Frames[f].Pixels);
        }

        [Fact]
        public void EncodeRoundTripsAFrameThatFillsTheCodeTable()
        {
            var random = new Random(1);
            // The 200 distinct colours stay at or below 256, so the exact path is used. A fixed
            // seed makes the 16384 random pixels the same on every run.
            var colors = Enumerable.Range(0, 200).Select(i => new Color32((byte) i, (byte) (i*7), (byte) (i*13), 255)).ToArray();
            var pixels = Enumerable.Range(0, 128*128).Select(i => colors[random.Next(colors.Length)]).ToArray();
            var result = Decode(new Gif(128, 128, new List<GifFrame> {new GifFrame {Pixels = pixels}}).Encode());
            Assert.Equal(pixels, result.Frames[0].Pixels);
        }

        [Fact]
        public void EncodeQuantizesMoreThan256Colours()
        {
            // r = (i%128)*2 and g = (i/128)*2 make all 16384 colours distinct, forcing NeuQuant.
            // For example, i = 129 gives r = 2 and g = 2.
            var pixels = Enumerable.Range(0, 128*128).Select(i => new Color32((byte) (i%128*2), (byte) (i/128*2), 128, 255)).ToArray();
            // A single Clear pixel turns transparency on, so slot 255 is reserved for it.
            pixels[0] = Clear;
            var result = Decode(new Gif(128, 128, new List<GifFrame> {new GifFrame {Pixels = pixels}}).Encode());
            Assert.Equal(Clear, result.Frames[0].Pixels[0]);
            var errors = pixels.Skip(1).Zip(result.Frames[0].Pixels.Skip(1), (a, b) =>
                Math.Max(Math.Abs(a.r - b.r), Math.Max(Math.Abs(a.g - b.g), Math.Abs(a.b - b.b)))).ToList();
            // Quantized pixels may be off by up to 64 in a channel, and by 16 on average.
            Assert.InRange(errors.Max(), 0, 64);
            Assert.InRange(errors.Average(), 0, 16);
        }

        [Fact]
        public void EncodeWithNoFramesGivesAGifWithNoImage()
        {
            var result = Decode(new Gif(4, 4, new List<GifFrame>()).Encode());
            Assert.Empty(result.Frames);
        }

        [Fact]
        public void AFrameThatFailsToEncodeEndsInException()
        {
            // Three pixels for a 4x4 screen make the frame body read past the array's end.
            var encoding = new Gif(4, 4, new List<GifFrame> {new GifFrame {Pixels = new Color32[3]}}).Encode();
            DecodeTests.Wait(() => encoding.Completed);
            Assert.NotNull(encoding.Exception);
            Assert.Null(encoding.Result);
        }

        private static Gif Decode(EncodeProgress encoding)
        {
            DecodeTests.Wait(() => encoding.Completed);
            Assert.Null(encoding.Exception);
            Assert.Equal(encoding.ProgressMax, encoding.Progress);
            var decoding = Gif.Decode(encoding.Result);
            DecodeTests.Wait(() => decoding.Completed);
            Assert.Null(decoding.Exception);
            return decoding.Gif;
        }
    }
}
