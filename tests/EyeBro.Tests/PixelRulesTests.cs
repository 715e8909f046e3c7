/*
 * Checks the pixel helpers against literal expected bytes on small hand-built arrays, so any
 * change in a helper's rounding, clamping or alpha handling fails here. Every array is indexed [x,
 * y], width first, as Line and Row build them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using PixelColor = EyeBro.BitmapSourceHelper.PixelColor;

namespace EyeBro.Tests
{
    public class PixelRulesTests
    {
        private static readonly PixelColor Dark = Px(16, 16, 16);
        private static readonly PixelColor White = Px(255, 255, 255);

        /// <summary>
        /// Alpha comes first, so these colours are opaque; inputs with alpha 0 call the constructor
        /// directly.
        /// </summary>
        private static PixelColor Px(int red, int green, int blue) => new PixelColor(255, red, green, blue);

        /// <summary>
        /// Two light characters on a dark 8x5 line: columns 1-2 in rows 1-3, column 5 in rows 2-3.
        /// </summary>
        private static PixelColor[,] Line()
        {
            // Width 8, height 5: eight of the forty pixels are lit.
            var line = PixelArrayHelpers.CreatePixelArray(Dark, 8, 5);
            foreach (var (x, y) in new[] { (1, 1), (2, 1), (1, 2), (2, 2), (1, 3), (2, 3), (5, 2), (5, 3) })
                line[x, y] = White;
            return line;
        }

        private static PixelColor[,] Row(params PixelColor[] pixels)
        {
            var row = new PixelColor[pixels.Length, 1];
            for (var x = 0; x < pixels.Length; x++)
                row[x, 0] = pixels[x];
            return row;
        }

        /// <summary>
        /// Cast yields the last index fastest, so a one-row array reads left to right.
        /// </summary>
        private static IEnumerable<PixelColor> All(PixelColor[,] pixels) => pixels.Cast<PixelColor>();

        [Fact]
        public void PixelColorReadsHexWeighsChannelsAndComparesWithinBounds()
        {
            // Eight hex digits read alpha first, six give an opaque colour, and any other length
            // throws.
            Assert.Equal(new PixelColor(0x80, 0x11, 0x22, 0x33), new PixelColor("#80112233"));
            Assert.Equal(Px(0x11, 0x22, 0x33), new PixelColor("112233"));
            Assert.Throws<NotImplementedException>(() => new PixelColor("1234"));

            // The result must match 0.5 to nine decimal places.
            Assert.Equal(0.5, Px(255, 0, 255).GetInputValueRelativeTo(Px(100, 100, 0)), 9);
            Assert.Equal(0, White.GetInputValueRelativeTo(Px(0, 0, 0)));

            var color = Px(100, 100, 100);
            // A gap of 10 in two channels at once passes; 11 in red, or in blue, fails.
            Assert.True(BitmapSourceHelper.IsColorWithinThreshold(color, Px(110, 90, 100), 10));
            Assert.False(BitmapSourceHelper.IsColorWithinThreshold(color, Px(111, 100, 100), 10));
            Assert.False(BitmapSourceHelper.IsColorWithinThreshold(color, Px(100, 100, 89), 10));
        }

        [Fact]
        public void ColorsAndTextBoundsOfALine()
        {
            var line = Line();

            // Item1 is the white text, Item2 the dark background.
            var colors = PixelArrayHelpers.GetColors(line, 65);
            Assert.Equal(White, colors.Item1);
            Assert.Equal(Dark, colors.Item2);
            // Counts cover all 40 pixels; keys read alpha first.
            Assert.Equal(new Dictionary<string, int> { ["FF101010"] = 32, ["FFFFFFFF"] = 8 }, PixelArrayHelpers.GetColorHistogram(line));

            var gaps = PixelArrayHelpers.DetectTokenBoundariesUsingColor(line, White, 65);
            // Text-free column spans, End exclusive: 0, 3-4 and 6-7.
            Assert.Equal(new[] { (0, 1), (3, 5), (6, 8) }, gaps.Select(b => (b.Start, b.End)));

            // The first lit row is 1, yet 0 is expected; with text from row 0, or with none, -1 is
            // expected.
            Assert.Equal(0, PixelArrayHelpers.DetectTextTopUsingColor(line, White, 65));
            Assert.Equal(-1, PixelArrayHelpers.DetectTextTopUsingColor(PixelArrayHelpers.ShiftPixelsUp(line), White, 65));
            Assert.Equal(-1, PixelArrayHelpers.DetectTextTopUsingColor(PixelArrayHelpers.CreatePixelArray(Dark, 8, 5), White, 65));

            Assert.Equal(Tuple.Create(1, 5), PixelArrayHelpers.DetectTextBoundsUsingColor(line, White, 65));
        }

        [Fact]
        public void CreateCropCopyCloneAndResize()
        {
            var line = Line();
            Assert.All(All(PixelArrayHelpers.CreatePixelArray(Dark, 3, 2)), p => Assert.Equal(Dark, p));

            // The 2x3 block at (1, 1) is exactly the first character.
            var crop = PixelArrayHelpers.CropPixelArray(line, 1, 1, 2, 3);
            Assert.Equal(new[] { 2, 3 }, new[] { crop.GetLength(0), crop.GetLength(1) });
            Assert.All(All(crop), p => Assert.Equal(White, p));

            var destination = PixelArrayHelpers.CreatePixelArray(Dark, 4, 4);
            // The crop covers x 2-3 and y 1-3: 6 pixels turn white, 10 stay dark.
            PixelArrayHelpers.CopyPixelArray(crop, destination, 2, 1, 2, 3);
            Assert.Equal(White, destination[2, 1]);
            Assert.Equal(White, destination[3, 3]);
            Assert.Equal(Dark, destination[1, 1]);
            Assert.Equal(10, All(destination).Count(p => p.Equals(Dark)));
            // (0, 2) needs rows 2-4 of a 4-high array, and (3, 0) columns 3-4 of a 4-wide one;
            // each overflow names its dimension.
            Assert.Equal("destinationHeight", Assert.Throws<ArgumentOutOfRangeException>(() => PixelArrayHelpers.CopyPixelArray(crop, destination, 0, 2, 2, 3)).ParamName);
            Assert.Equal("destinationWidth", Assert.Throws<ArgumentOutOfRangeException>(() => PixelArrayHelpers.CopyPixelArray(crop, destination, 3, 0, 2, 3)).ParamName);

            var clone = PixelArrayHelpers.ClonePixelArray(line);
            Assert.NotSame(line, clone);
            Assert.Equal(line, clone);

            // From alpha-0 blues 10 and 20, four opaque blues are expected: 10, 15, 20, 20.
            var resized = PixelArrayHelpers.ResizePixelArray(Row(new PixelColor(0, 0, 0, 10), new PixelColor(0, 0, 0, 20)), 4, 1);
            Assert.Equal(new byte[] { 10, 15, 20, 20 }, All(resized).Select(p => p.Blue));
            Assert.All(All(resized), p => Assert.Equal(255, p.Alpha));
            // A zero width gives an empty array, not an exception.
            Assert.Empty(PixelArrayHelpers.ResizePixelArray(line, 0, 3));
        }

        [Fact]
        public void Adjustments()
        {
            var pixels = Row(new PixelColor(0, 10, 20, 30));
            // Each channel becomes 255 minus itself; alpha 0 comes back as 255.
            PixelArrayHelpers.SetInvert(pixels);
            Assert.Equal(Px(245, 235, 225), pixels[0, 0]);

            pixels = Row(Px(60, 60, 60), Px(80, 0, 0));
            PixelArrayHelpers.SetMonochrome(pixels, 70);
            Assert.Equal(new[] { Px(0, 0, 0), White }, All(pixels));

            pixels = Row(new PixelColor(0, 64, 64, 64));
            // Gammas 2, 1 and 0.5 take 64 to 128, 64 and 16.
            PixelArrayHelpers.SetGamma(pixels, 2, 1, 0.5);
            Assert.Equal(Px(128, 64, 16), pixels[0, 0]);

            pixels = Row(Px(0, 128, 255));
            // Contrast 100 moves only 128, to 129; -300 then flattens all channels to 127.
            PixelArrayHelpers.SetContrast(pixels, 100);
            Assert.Equal(Px(0, 129, 255), pixels[0, 0]);
            PixelArrayHelpers.SetContrast(pixels, -300);
            Assert.Equal(Px(127, 127, 127), pixels[0, 0]);

            pixels = Row(Px(10, 100, 250));
            PixelArrayHelpers.SetBrightness(pixels, -50);
            Assert.Equal(Px(1, 50, 200), pixels[0, 0]);
            // +300 caps each channel at 255.
            Assert.Equal(Px(255, 255, 255), PixelArrayHelpers.SetPixelBrightness(Px(10, 100, 250), 300));

            pixels = Row(new PixelColor(0, 10, 100, 250));
            // Red and blue go to 0; alpha comes back as 255.
            PixelArrayHelpers.SetColorFilter(pixels, PixelArrayHelpers.ColorFilterTypes.Green);
            Assert.Equal(Px(0, 100, 0), pixels[0, 0]);

            pixels = Row(Px(100, 200, 50), Px(100, 0, 0));
            // The flag changes the grey: 140 or 116 for the first pixel, 30 or 33 for the second.
            Assert.Equal(new[] { Px(140, 140, 140), Px(30, 30, 30) }, All(PixelArrayHelpers.PixelColorArrayToGrayscale(pixels, false)));
            Assert.Equal(new[] { Px(116, 116, 116), Px(33, 33, 33) }, All(PixelArrayHelpers.PixelColorArrayToGrayscale(pixels, true)));
            // _V2 gives 29 where PixelColorArrayToGrayscale gives 30.
            Assert.Equal(Px(29, 29, 29), PixelArrayHelpers.PixelColorArrayToGrayscale_V2(pixels, false)[1, 0]);
        }

        [Fact]
        public void ShiftsWrapAround()
        {
            // A 3x3 array with one white pixel at [0, 0].
            var three = PixelArrayHelpers.CreatePixelArray(Dark, 3, 3);
            three[0, 0] = White;

            // From [0, 0], left and up wrap to index 2, right and down move to 1; the pixel is
            // moved, not copied.
            Assert.Equal(White, PixelArrayHelpers.ShiftPixelsLeft(three)[2, 0]);
            Assert.Equal(White, PixelArrayHelpers.ShiftPixelsRight(three)[1, 0]);
            Assert.Equal(White, PixelArrayHelpers.ShiftPixelsUp(three)[0, 2]);
            Assert.Equal(White, PixelArrayHelpers.ShiftPixelsDown(three)[0, 1]);
            Assert.Equal(1, All(PixelArrayHelpers.ShiftPixelsDown(three)).Count(p => p.Equals(White)));
        }

        [Fact]
        public void SymbolVectorIsReadRowByRowFromColumnAndRow()
        {
            // Three columns, two rows; only [2, 0] is lit.
            var pixels = PixelArrayHelpers.CreatePixelArray(Px(0, 0, 0), 3, 2);
            pixels[2, 0] = Px(0, 128, 0);

            // Row 0's three pixels come first, so [2, 0] is index 2; green 128 reads as 0.5.
            var vector = new Symbol(pixels).GetEquivalentVector(2, 3);

            Assert.Equal(new[] { 0, 0, 0.5, 0, 0, 0 }, vector);
        }
    }
}
