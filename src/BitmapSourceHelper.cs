/*
 * Moves pixels between the screen, WPF bitmaps and a [column, row] grid of PixelColor values, and
 * supplies the colour arithmetic that recognition uses. CaptureAreaToBitmapSource grabs a screen
 * rectangle through GDI+. GetPixels converts any bitmap to Bgra32 and unpacks it with CopyPixels.
 * PixelColor turns each pixel into scalar inputs, brushes or hex text. CreateResizedImage and
 * IsColorWithinThreshold stand alone and share no state with the rest.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Color = System.Windows.Media.Color;
using Point = System.Windows.Point;
using Rectangle = System.Windows.Shapes.Rectangle;

namespace EyeBro
{
    public static class BitmapSourceHelper
    {
        /// <summary>
        /// Frees the GDI bitmap handle returned by GetHbitmap in CaptureAreaToBitmapSource.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);

        public static BitmapFrame CreateResizedImage(ImageSource source, int width, int height, int margin)
        {
            // The image is drawn into a rectangle inset by margin on every side of the width by
            // height target, so margin must be below half of each dimension or Rect rejects the
            // negative size; for 100 by 100 with margin 10 the image fills 80 by 80 starting at
            // (10, 10).
            var rect = new Rect(margin, margin, width - margin * 2, height - margin * 2);

            var group = new DrawingGroup();
            RenderOptions.SetBitmapScalingMode(group, BitmapScalingMode.HighQuality);
            group.Children.Add(new ImageDrawing(source, rect));

            var drawingVisual = new DrawingVisual();
            using (var drawingContext = drawingVisual.RenderOpen())
                drawingContext.DrawDrawing(group);

            var resizedImage = new RenderTargetBitmap(
                width, height,         // Resized dimensions
                96, 96,                // Default DPI values
                PixelFormats.Default); // Default pixel format
            resizedImage.Render(drawingVisual);

            return BitmapFrame.Create(resizedImage);
        }

        /// <summary>
        /// Inclusive per-channel test that ignores alpha: red, green and blue of baseColor must
        /// each lie within absoluteColorVariation of the same channel in color. With color red 100
        /// and variation 65, a base red from 35 to 165 passes, and any channel outside its band
        /// makes the result false.
        /// </summary>
        public static bool IsColorWithinThreshold(PixelColor color, PixelColor baseColor, int absoluteColorVariation)
        {
            var result = true;
            if ((baseColor.Red < color.Red - absoluteColorVariation) || (baseColor.Red > color.Red + absoluteColorVariation))
            {
                result = false;
            }
            if ((baseColor.Green < color.Green - absoluteColorVariation) || (baseColor.Green > color.Green + absoluteColorVariation))
            {
                result = false;
            }
            if ((baseColor.Blue < color.Blue - absoluteColorVariation) || (baseColor.Blue > color.Blue + absoluteColorVariation))
            {
                result = false;
            }
            return result;
        }

        public static PixelColor[,] GetPixels(BitmapSource source)
        {
            // Converting to Bgra32 fixes four bytes per pixel in blue, green, red, alpha order,
            // which the width * 4 stride and the byte unpacking in CopyPixels rely on.
            if (source.Format != PixelFormats.Bgra32)
            {
                source = new FormatConvertedBitmap(source, PixelFormats.Bgra32, null, 0);
            }
            var width = source.PixelWidth;
            var height = source.PixelHeight;
            var pixels = new PixelColor[width, height];
            CopyPixels(source, pixels, width * 4, 0, false);
            return pixels;
        }

        public static BitmapSource CaptureAreaToBitmapSource(Rect captureArea)
        {
            BitmapSource bitmapSource = null;
            // Size and origin are truncated to whole pixels; a width or height below 1 makes the
            // Bitmap constructor throw before the try block, so that error reaches the caller.
            var bmp = new System.Drawing.Bitmap((int)captureArea.Width, (int)captureArea.Height);
            var g = System.Drawing.Graphics.FromImage(bmp);
            var hBitmap = IntPtr.Zero;
            try
            {
                // Any failure while copying or converting is swallowed and leaves bitmapSource
                // null, which is then returned.
                g.CopyFromScreen((int)captureArea.X, (int)captureArea.Y, 0, 0, bmp.Size);
                hBitmap = bmp.GetHbitmap();
                bitmapSource = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
            catch (Exception)
            {
            }
            finally
            {
                // GetHbitmap creates a GDI object that the garbage collector does not free, so it
                // is deleted even on failure; deleting IntPtr.Zero is harmless. The bitmap source
                // holds its own copy, so the Graphics and Bitmap are released too.
                DeleteObject(hBitmap);
                g.Dispose();
                bmp.Dispose();
            }
            return bitmapSource;
        }
        /// <summary>
        /// Unpacks Bgra32 bytes row by row into pixels[x, y]. The offset counts pixels and is split
        /// into a starting row and column of the target grid, so width 10 and offset 23 place the
        /// image from column 3, row 2. The buffer is sized height * width * 4, so stride has to
        /// equal width * 4.
        /// </summary>
        public static void CopyPixels(this BitmapSource source, PixelColor[,] pixels, int stride, int offset, bool dummy)
        {
            var height = source.PixelHeight;
            var width = source.PixelWidth;
            var pixelBytes = new byte[height * width * 4];
            source.CopyPixels(pixelBytes, stride, 0);
            var rowOffset = offset / width;
            var columnOffset = offset - (width * rowOffset);

            for (var y = 0; y < height; y++)
            {
                for (var x = 0; x < width; x++)
                {
                    pixels[x + columnOffset, y + rowOffset] = new PixelColor
                    {
                        Blue = pixelBytes[((y * width) + x) * 4],
                        Green = pixelBytes[((y * width) + x) * 4 + 1],
                        Red = pixelBytes[((y * width) + x) * 4 + 2],
                        Alpha = pixelBytes[((y * width) + x) * 4 + 3]
                    };
                }
            }
        }

        /// <summary>
        /// Serializable so grids of it can be stored inside Symbol in the binary symbol files; the
        /// field order blue, green, red, alpha matches the Bgra32 byte order.
        /// </summary>
        [Serializable]
        public struct PixelColor
        {
            public byte Blue;
            public byte Green;
            public byte Red;
            public byte Alpha;
            public PixelColor(int alpha, int red, int green, int blue)
            {
                Alpha = (byte)alpha;
                Red = (byte)red;
                Green = (byte)green;
                Blue = (byte)blue;
            }
            /// <summary>
            /// Takes six or eight hex digits with an optional leading '#': "#80FF0000" gives alpha
            /// 0x80, red 0xFF, green and blue 0, and "FF0000" gives the same colour fully opaque.
            /// Other lengths throw NotImplementedException, and non-hex digits make byte.Parse
            /// throw FormatException.
            /// </summary>
            public PixelColor(string aRGBString)
            {
                if (aRGBString.StartsWith("#"))
                {
                    aRGBString = aRGBString.Substring(1);
                }
                if (aRGBString.Length == 8) // Contains alpha information
                {
                    Alpha = byte.Parse(aRGBString.Substring(0, 2), NumberStyles.HexNumber);
                    Red = byte.Parse(aRGBString.Substring(2, 2), NumberStyles.HexNumber);
                    Green = byte.Parse(aRGBString.Substring(4, 2), NumberStyles.HexNumber);
                    Blue = byte.Parse(aRGBString.Substring(6, 2), NumberStyles.HexNumber);
                }
                else if (aRGBString.Length == 6) // Only RGB value available
                {
                    Alpha = 255;
                    Red = byte.Parse(aRGBString.Substring(0, 2), NumberStyles.HexNumber);
                    Green = byte.Parse(aRGBString.Substring(2, 2), NumberStyles.HexNumber);
                    Blue = byte.Parse(aRGBString.Substring(4, 2), NumberStyles.HexNumber);
                }
                else
                {
                    throw new NotImplementedException();
                }
            }

            /// <summary>
            /// Packs the three channels into one number in [0, 1) with green most significant, then
            /// blue, then red: green 255 alone gives about 0.996, while red 255 alone gives about
            /// 0.000015.
            /// </summary>
            public double GetInputValue() => ((double) Green*65536 + Blue * 256 + Red) / (256 * 256 * 256);
            public double GetInputValue_Green() => ((double)Green) / 255;
            public double GetInputValue_Red() => ((double)Red) / 255;
            public double GetInputValue_Blue() => ((double)Blue) / 255;
            /// <summary>
            /// Weights this pixel's channels, each scaled to [0, 1], by each channel's share of
            /// relativeColor. A reference of (255, 0, 0) gives weights (1, 0, 0), so a pixel with
            /// red 128 scores about 0.50; a grey reference weights each channel by a third. A black
            /// reference would divide by zero, so it yields 0.
            /// </summary>
            public double GetInputValueRelativeTo(PixelColor relativeColor)
            {
                double denominator = relativeColor.Red + relativeColor.Green + relativeColor.Blue;
                if (denominator == 0)
                    return 0;
                var rel_r = relativeColor.Red / denominator;
                var rel_g = relativeColor.Green / denominator;
                var rel_b = relativeColor.Blue / denominator;
                var this_r = this.Red / 255.0;
                var this_g = this.Green / 255.0;
                var this_b = this.Blue / 255.0;
                return (this_r * rel_r) + (this_g * rel_g) + (this_b * rel_b);
            }
            /// <summary>
            /// Average brightness, from 0 for black to 765 / 768 for white; used to tell dark text
            /// on a light background.
            /// </summary>
            public double GetInputValue_flat() => ((double) Green + Blue + Red) / (3 * 256);
            public string ToHex()
            {
                return $"{Alpha:X2}{Red:X2}{Green:X2}{Blue:X2}";
            }
            public Color GetPixelColor()
            {
                return Color.FromArgb(Alpha, Red, Green, Blue);
            }
            public SolidColorBrush GetBrush()
            {
                return new SolidColorBrush
                {
                    Color = Color.FromArgb(Alpha, Red, Green, Blue)
                };
            }
        }

    }
}
