/*
 * Trains NeuQuant on four flat colours in the quadrants of a 100x100 image. For palettes of 64 and
 * 256 entries, it checks that Process returns three bytes per entry and that Map sends each source
 * colour to an entry within 8 of it in every channel.
 */
#region Using Directives

using System;
using System.Linq;
using SimpleGif.Data;
using SimpleGif.GifCore;
using Xunit;

#endregion

namespace SimpleGif.Tests
{
    public class NeuQuantTests
    {
        [Fact]
        public void InstancesOfDifferentSizesMapFewColoursNearThemselves()
        {
            var colors = new[] {new Color32(255, 0, 0, 255), new Color32(0, 160, 0, 255), new Color32(20, 40, 220, 255), new Color32(250, 250, 250, 255)};
            // i%100/50 picks the left or right half (0 or 1), and 2*(i/5000) picks the top or
            // bottom (0 or 2). For example, i = 5075 gives 1 + 2 = 3, the near-white colour.
            var pixels = Enumerable.Range(0, 100*100).Select(i => colors[(i%100/50) + 2*(i/5000)]).ToArray();
            foreach (var size in new[] {64, 256})
            {
                var quant = new NeuQuant(pixels, pixels.Length, 10, size);
                var palette = quant.Process();
                Assert.Equal(3*size, palette.Length);
                foreach (var color in colors)
                {
                    var index = quant.Map(color.r, color.g, color.b);
                    Assert.InRange(Math.Abs(palette[3*index] - color.r), 0, 8);
                    Assert.InRange(Math.Abs(palette[3*index + 1] - color.g), 0, 8);
                    Assert.InRange(Math.Abs(palette[3*index + 2] - color.b), 0, 8);
                }
            }
        }
    }
}
