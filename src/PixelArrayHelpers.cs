/*
 * Provides static image operations on two-dimensional PixelColor arrays indexed [x, y], where
 * dimension 0 is the width and dimension 1 the height. Create, clone, crop, resize, the circular
 * shifts and both grayscale methods return a new array, while the Set* filters overwrite the array
 * they are given, so a caller that needs the original must clone it first. The filters and the
 * resize rebuild each pixel with 255 as the first constructor argument instead of reading the
 * source Alpha. A second group serves text detection: a histogram keyed by each pixel's hex string
 * picks a background and a foreground color, and row and column scans built on
 * BitmapSourceHelper.IsColorWithinThreshold find gaps between words and vertical text bounds.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EyeBro
{
    /// <summary>
    /// Has only static members and keeps no state between calls; each method works only on the
    /// arrays and values passed to it.
    /// </summary>
    public class PixelArrayHelpers
	{
        /// <summary>
        /// Creates a pixel array with the background color
        /// </summary>
        public static BitmapSourceHelper.PixelColor[,] CreatePixelArray(BitmapSourceHelper.PixelColor background, int width, int height)
        {
            // The first dimension is the width, matching how every other method here reads
            // GetLength(0) as x and GetLength(1) as y.
            var createdArray = new BitmapSourceHelper.PixelColor[width, height];
            // Each cell is assigned the same background value; a zero width or height gives an
            // empty array and the loops do nothing.
            for (var i = 0; i < createdArray.GetLength(0); i++)
                for (var j = 0; j < createdArray.GetLength(1); j++)
                    createdArray[i, j] = background;
            return createdArray;
        }

        /// <summary>
        /// Copies the top-left destinationWidth by destinationHeight block of source into
        /// destination at (destinationX, destinationY); for example destinationX 5 and width 3
        /// write destination columns 5 to 7 from source columns 0 to 2.
        /// </summary>
        public static void CopyPixelArray(BitmapSourceHelper.PixelColor[,] source, BitmapSourceHelper.PixelColor[,] destination, int destinationX, int destinationY, int destinationWidth, int destinationHeight)
        {
            // Both range checks run before any write, so when one throws the destination is left
            // unchanged; they test only the bottom and right edges of the destination, and the
            // source must hold at least destinationWidth by destinationHeight pixels or indexing
            // throws partway through the copy.
            if (destinationY + destinationHeight > destination.GetLength(1))
                throw new ArgumentOutOfRangeException(nameof(destinationHeight));
            if (destinationX + destinationWidth > destination.GetLength(0))
                throw new ArgumentOutOfRangeException(nameof(destinationWidth));
            // yCount and xCount walk the source from 0 while x and y walk the destination from the
            // offset, keeping the two positions aligned.
            var yCount = 0;
            for (var y = destinationY; y < destinationY + destinationHeight; y++)
            {
                var xCount = 0;
                for (var x = destinationX; x < destinationX + destinationWidth; x++)
                {
                    // A new PixelColor is built from the four channels, Alpha included, instead of
                    // assigning the source element.
                    destination[x, y] = new BitmapSourceHelper.PixelColor()
                    {
                        Blue = source[xCount, yCount].Blue,
                        Green = source[xCount, yCount].Green,
                        Red = source[xCount, yCount].Red,
                        Alpha = source[xCount, yCount].Alpha,
                    };
                    xCount++;
                }
                yCount++;
            }
        }

        /// <summary>
        /// Returns an array of the same size in which each element is a freshly built PixelColor
        /// carrying all four channels of its source, so later edits to the clone go through new
        /// values instead of the source elements.
        /// </summary>
        public static BitmapSourceHelper.PixelColor[,] ClonePixelArray(BitmapSourceHelper.PixelColor[,] source)
        {
            var width = source.GetLength(0);
            var height = source.GetLength(1);
            var destination = new BitmapSourceHelper.PixelColor[width, height];
            // Rows are the outer loop here; the order does not change the result because each cell
            // is written once from the same cell of the source.
            for (var y = 0; y < source.GetLength(1); y++)
            {
                for (var x = 0; x < source.GetLength(0); x++)
                {
                    destination[x, y] = new BitmapSourceHelper.PixelColor()
                    {
                        Blue = source[x, y].Blue,
                        Green = source[x, y].Green,
                        Red = source[x, y].Red,
                        Alpha = source[x, y].Alpha,
                    };
                }
            }
            return destination;
        }

        /// <summary>
        /// Returns the width by height block whose top-left corner is (X, Y); for X 2, Y 1 the
        /// result cell [0, 0] is pixels[2, 1]. The block must lie inside pixels, otherwise indexing
        /// throws.
        /// </summary>
        public static BitmapSourceHelper.PixelColor[,] CropPixelArray(BitmapSourceHelper.PixelColor[,] pixels, int X, int Y, int width, int height)
        {
            var result = new BitmapSourceHelper.PixelColor[width, height];

            // newX restarts at 0 for each row and newY advances once per row, mapping source (x,
            // y) to result (x - X, y - Y).
            var newX = 0;
            var newY = 0;
            for (var y = Y; y < Y + height; y++)
            {
                newX = 0;
                for (var x = X; x < X + width; x++)
                {
                    // The source element is assigned directly, unlike ClonePixelArray, which
                    // builds a new PixelColor for each cell.
                    result[newX++, newY] = pixels[x, y];
                }
                newY++;
            }
            return result;
        }

        /// <summary>
        /// Resizes the pixel array using bilinear interpolation
        /// </summary>
        public static BitmapSourceHelper.PixelColor[,] ResizePixelArray(BitmapSourceHelper.PixelColor[,] pixels, int newWidth, int newHeight)
        {
            // Source dimensions are read before the early exit so the ratios below can use them.
            var width = pixels.GetLength(0);
            var height = pixels.GetLength(1);
            var result = new BitmapSourceHelper.PixelColor[newWidth, newHeight];

            // A zero target size returns the empty array before the ratio division, which would
            // otherwise divide by zero.
            if (newWidth == 0 || newHeight == 0)
            {
                return result;
            }
            // Each ratio maps a target coordinate back to the source; for a width 4 to 8 upscale
            // ratioX is 0.5, and for 8 to 4 it is 2.
            var ratioX = (double)width / (double)newWidth;
            var ratioY = (double)height / (double)newHeight;
            for (int i = 0; i < newWidth; i++)
            {
                for (int j = 0; j < newHeight; j++)
                {
                    // x_l and y_l are the source pixel at or left of and above the mapped point;
                    // since i is at most newWidth - 1, i * ratioX stays below width, so x_l is a
                    // valid column.
                    var x_l = (int)Math.Floor(i * ratioX);
                    var y_l = (int)Math.Floor(j * ratioY);
                    // The right neighbour is clamped back to x_l on the last column, so edge
                    // pixels blend with themselves instead of reading past the array.
                    var x_h = x_l + 1;
                    if (x_h >= width)
                    {
                        x_h = x_l;
                    }
                    var y_h = y_l + 1;
                    if (y_h >= height)
                    {
                        y_h = y_l;
                    }
                    // The weights are the fractional parts of the mapped position; for i 3 with
                    // ratioX 0.5 the point is 1.5, so x_l is 1, x_h is 2 and x_weight is 0.5,
                    // giving an even mix of columns 1 and 2.
                    var x_weight = (i * ratioX) - x_l;
                    var y_weight = (j * ratioY) - y_l;

                    // i_w and j_w are the complementary weights, so each blend's two weights sum
                    // to 1 and the result stays within 0 to 255.
                    var i_w = 1 - x_weight;
                    var j_w = 1 - y_weight;
                    // a and b are the upper pair of neighbours and c and d the lower pair; on the
                    // last row or column some of them are the same pixel.
                    var a = pixels[x_l, y_l];
                    var b = pixels[x_h, y_l];
                    var c = pixels[x_l, y_h];
                    var d = pixels[x_h, y_h];

                    // Each channel is blended horizontally along the upper and lower rows first,
                    // each partial result truncated to a byte, and these two are then blended
                    // vertically and truncated again; Alpha is not interpolated.
                    var pixel = j_w * ((byte)(i_w * a.Blue + x_weight * b.Blue)) + y_weight * ((byte)(i_w * c.Blue + x_weight * d.Blue));
                    var blue = (byte)(pixel);
                    pixel = j_w * ((byte)(i_w * a.Green + x_weight * b.Green)) + y_weight * ((byte)(i_w * c.Green + x_weight * d.Green));
                    var green = (byte)(pixel);
                    pixel = j_w * ((byte)(i_w * a.Red + x_weight * b.Red)) + y_weight * ((byte)(i_w * c.Red + x_weight * d.Red));
                    var red = (byte)(pixel);

                    // The output Alpha is fixed at 255 through the first constructor argument,
                    // whatever the source pixels held.
                    result[i, j] = new BitmapSourceHelper.PixelColor(255, red, green, blue);
                }
            }

            return result;
        }

        /// <summary>
        /// Inverts the pixels of the passed PixelColor array
        /// </summary>
        public static void SetInvert(BitmapSourceHelper.PixelColor[,] pixels)
        {
            // Each channel c becomes 255 - c, so 0 maps to 255 and 200 to 55; applying it twice
            // restores the channels, but Alpha is reset to 255.
            for (int i = 0; i < pixels.GetLength(0); i++)
            {
                for (int j = 0; j < pixels.GetLength(1); j++)
                {
                    var color = pixels[i, j];
                    pixels[i, j] = new BitmapSourceHelper.PixelColor(
                                         255, 255 - color.Red,
                                         255 - color.Green,
                                         255 - color.Blue);
                }
            }
        }

        /// <summary>
        /// Applies a gamma correction to each color channel of the image
        /// </summary>
        public static void SetGamma(BitmapSourceHelper.PixelColor[,] pixels, double red, double green, double blue)
        {
            // One 256-entry lookup table is built per channel, so the power function runs 768
            // times however large the image is.
            var gammaArrayRed = PixelArrayHelpers.CreateGammaArray(red);
            var gammaArrayGreen = PixelArrayHelpers.CreateGammaArray(green);
            var gammaArrayBlue = PixelArrayHelpers.CreateGammaArray(blue);
            for (var i = 0; i < pixels.GetLength(0); i++)
            {
                for (var j = 0; j < pixels.GetLength(1); j++)
                {
                    var color = pixels[i, j];
                    // Each channel value indexes its own table directly, which is valid because a
                    // channel lies in 0 to 255 and each table has 256 entries.
                    pixels[i, j] = new BitmapSourceHelper.PixelColor
                        (
                            255,
                            gammaArrayRed[color.Red],
                            gammaArrayGreen[color.Green],
                            gammaArrayBlue[color.Blue]);
                }
            }
        }

        /// <summary>
        /// Maps each channel value i to 255 * (i / 255)^(1 / color), rounded by adding 0.5 before
        /// truncation; for color 2 and i 64 this is 255 * 0.501 = 127.75, stored as 128, while
        /// color 1 leaves every value unchanged.
        /// </summary>
        private static byte[] CreateGammaArray(double color)
        {
            var gammaArray = new byte[256];
            for (int i = 0; i < 256; ++i)
            {
                // The Math.Min caps the rounded result at 255 before the byte cast.
                gammaArray[i] = (byte)Math.Min(255, (int)((255.0 * Math.Pow(i / 255.0, 1.0 / color)) + 0.5));
            }
            return gammaArray;
        }
        /// <summary>
        /// Selects the one channel SetColorFilter keeps.
        /// </summary>
        public enum ColorFilterTypes
        {
            Red,
            Green,
            Blue
        }
        /// <summary>
        /// Keeps the chosen channel and drives the other two to 0; for example (200, 100, 50) under
        /// Red becomes (200, 0, 0).
        /// </summary>
        public static void SetColorFilter(BitmapSourceHelper.PixelColor[,] pixels, ColorFilterTypes colorFilterType)
        {
            for (var i = 0; i < pixels.GetLength(0); i++)
            {
                for (var j = 0; j < pixels.GetLength(1); j++)
                {
                    var color = pixels[i, j];
                    // The channels start at 0, so a filter value outside the three named members
                    // yields a black pixel.
                    var red = 0;
                    var green = 0;
                    var blue = 0;
                    if (colorFilterType == ColorFilterTypes.Red)
                    {
                        red = color.Red;
                        // Subtracting 255 from a channel of at most 255 gives a value of at most
                        // 0, which the clamping below turns into 0.
                        green = color.Green - 255;
                        blue = color.Blue - 255;
                    }
                    else if (colorFilterType == ColorFilterTypes.Green)
                    {
                        red = color.Red - 255;
                        green = color.Green;
                        blue = color.Blue - 255;
                    }
                    else if (colorFilterType == ColorFilterTypes.Blue)
                    {
                        red = color.Red - 255;
                        green = color.Green - 255;
                        blue = color.Blue;
                    }
                    // Clamping to 0 to 255 keeps each value valid for the byte casts below.
                    red = Math.Max(red, 0);
                    red = Math.Min(255, red);
                    green = Math.Max(green, 0);
                    green = Math.Min(255, green);
                    blue = Math.Max(blue, 0);
                    blue = Math.Min(255, blue);
                    pixels[i, j] = new BitmapSourceHelper.PixelColor
                        (
                            255,
                            (byte)red,
                            (byte)green,
                            (byte)blue);
                }
            }
        }

        /// <summary>
        /// Scales each channel's distance from mid-grey by a factor derived from contrast, which is
        /// first clamped to -100 to 100.
        /// </summary>
        public static void SetContrast(BitmapSourceHelper.PixelColor[,] pixels, double contrast)
        {
            if (contrast < -100)
            {
                contrast = -100;
            }
            if (contrast > 100)
            {
                contrast = 100;
            }
            // The factor is ((100 + contrast) / 100) squared: 0 gives 1 and no change, 50 gives
            // 2.25, 100 gives 4, and -100 gives 0, which sends every channel to 127.5 and so to
            // 127 after the cast.
            contrast = (100.0 + contrast) / 100.0;
            contrast *= contrast;

            for (int i = 0; i < pixels.GetLength(0); i++)
            {
                for (int j = 0; j < pixels.GetLength(1); j++)
                {
                    var c = pixels[i, j];
                    // With factor 2.25, red 100 becomes (0.392 - 0.5) * 2.25 + 0.5 = 0.257, times
                    // 255 is 65.6, stored as 65; red 200 reaches 290.5 and is clamped to 255.
                    double pR = c.Red / 255.0;
                    pR -= 0.5;
                    pR *= contrast;
                    pR += 0.5;
                    pR *= 255;
                    if (pR < 0)
                    {
                        pR = 0;
                    }
                    if (pR > 255)
                    {
                        pR = 255;
                    }
                    // Green and blue repeat the red steps exactly: center on 0.5, scale, shift
                    // back, rescale to 255 and clamp.
                    double pG = c.Green / 255.0;
                    pG -= 0.5;
                    pG *= contrast;
                    pG += 0.5;
                    pG *= 255;
                    if (pG < 0)
                    {
                        pG = 0;
                    }
                    if (pG > 255)
                    {
                        pG = 255;
                    }
                    double pB = c.Blue / 255.0;
                    pB -= 0.5;
                    pB *= contrast;
                    pB += 0.5;
                    pB *= 255;
                    if (pB < 0)
                    {
                        pB = 0;
                    }
                    if (pB > 255)
                    {
                        pB = 255;
                    }
                    // The byte casts truncate the clamped doubles, so 65.6 becomes 65.
                    pixels[i, j] = new BitmapSourceHelper.PixelColor(
                                        255,
                                        (byte)pR,
                                        (byte)pG,
                                        (byte)pB);
                }
            }
        }

       

       

        /// <summary>
        /// Replaces each pixel with opaque black or opaque white depending on whether
        /// IsColorWithinThreshold accepts it against black with thresholdNone as the threshold.
        /// </summary>
        public static void SetMonochrome(BitmapSourceHelper.PixelColor[,] pixels, int thresholdNone)
        {
            // The threshold is clamped to 0 to 3 * 256 before any pixel is tested.
            if (thresholdNone < 0)
            {
                thresholdNone = 0;
            }
            if (thresholdNone > (3 * 256))
            {
                thresholdNone = 3 * 256;
            }

            // The two colors are built once and assigned to every pixel instead of being
            // constructed per pixel.
            var colorBlack = new BitmapSourceHelper.PixelColor(255, 0, 0, 0);
            var colorWhite = new BitmapSourceHelper.PixelColor(255, 255, 255, 255);
            for (int i = 0; i < pixels.GetLength(0); i++)
            {
                for (int j = 0; j < pixels.GetLength(1); j++)
                {
                    if (BitmapSourceHelper.IsColorWithinThreshold(pixels[i, j], colorBlack, thresholdNone))
                    {
                        pixels[i, j] = colorBlack;
                    }
                    else
                    {
                        pixels[i, j] = colorWhite;
                    }
                }
            }
        }

        /// <summary>
        /// Adds the same offset, clamped to -255 to 255, to the three color channels of every pixel
        /// in place.
        /// </summary>
        public static void SetBrightness(BitmapSourceHelper.PixelColor[,] pixels, int brightness)
        {
            if (brightness < -255)
            {
                brightness = -255;
            }
            if (brightness > 255)
            {
                brightness = 255;
            }

            for (int i = 0; i < pixels.GetLength(0); i++)
            {
                for (int j = 0; j < pixels.GetLength(1); j++)
                {
                    pixels[i, j] = SetPixelBrightness(pixels[i, j], brightness);
                }
            }
        }

        /// <summary>
        /// Returns a new pixel with brightness added to each color channel and Alpha set to 255;
        /// for example (250, 100, 0) with +10 gives (255, 110, 10) after the upper clamp.
        /// </summary>
        public static BitmapSourceHelper.PixelColor SetPixelBrightness(BitmapSourceHelper.PixelColor c, int brightness)
        {
            var r = c.Red + brightness;
            var g = c.Green + brightness;
            var b = c.Blue + brightness;
            if (r < 0) { r = 1; }
            if (r > 255) { r = 255; }
            if (g < 0) { g = 1; }
            if (g > 255) { g = 255; }
            if (b < 0) { b = 1; }
            if (b > 255) { b = 255; }
            return new BitmapSourceHelper.PixelColor(255, (byte)r, (byte)g, (byte)b);
        }

        /// <summary>
        /// Returns a new array rotated one column left: column i takes column i + 1, and the first
        /// column wraps round to the last, so no pixel is lost and the input array is not modified.
        /// </summary>
        public static BitmapSourceHelper.PixelColor[,] ShiftPixelsLeft(BitmapSourceHelper.PixelColor[,] pixels)
        {
            var backUp = new BitmapSourceHelper.PixelColor[pixels.GetLength(0), pixels.GetLength(1)];
            for (var i = 0; i < pixels.GetLength(0) - 1; i++)
            {
                for (var j = 0; j < pixels.GetLength(1); j++)
                {
                    backUp[i, j] = pixels[i + 1, j];
                }
            }
            for (var j = 0; j < pixels.GetLength(1); j++)
            {
                // This wrap step fills the last column, which the loop above leaves empty.
                backUp[pixels.GetLength(0) - 1, j] = pixels[0, j];
            }
            return backUp;
        }

        /// <summary>
        /// Rotates one column right: column i takes column i - 1, and the last column wraps round
        /// to column 0; the input is not modified.
        /// </summary>
        public static BitmapSourceHelper.PixelColor[,] ShiftPixelsRight(BitmapSourceHelper.PixelColor[,] pixels)
        {
            var backUp = new BitmapSourceHelper.PixelColor[pixels.GetLength(0), pixels.GetLength(1)];
            for (var i = 1; i < pixels.GetLength(0); i++)
            {
                for (var j = 0; j < pixels.GetLength(1); j++)
                {
                    backUp[i, j] = pixels[i - 1, j];
                }
            }
            for (var j = 0; j < pixels.GetLength(1); j++)
            {
                backUp[0, j] = pixels[pixels.GetLength(0) - 1, j];
            }
            return backUp;
        }

        /// <summary>
        /// Rotates one row up: row j takes row j + 1, and the top row (index 0) wraps round to the
        /// bottom row.
        /// </summary>
        public static BitmapSourceHelper.PixelColor[,] ShiftPixelsUp(BitmapSourceHelper.PixelColor[,] pixels)
        {
            var backUp = new BitmapSourceHelper.PixelColor[pixels.GetLength(0), pixels.GetLength(1)];
            for (var i = 0; i < pixels.GetLength(0); i++)
            {
                for (var j = 0; j < pixels.GetLength(1) - 1; j++)
                {
                    backUp[i, j] = pixels[i, j + 1];
                }
            }
            for (var i = 0; i < pixels.GetLength(0); i++)
            {
                backUp[i, pixels.GetLength(1) - 1] = pixels[i, 0];
            }
            return backUp;
        }

        /// <summary>
        /// Rotates one row down: row j takes row j - 1, and the bottom row wraps round to row 0.
        /// </summary>
        public static BitmapSourceHelper.PixelColor[,] ShiftPixelsDown(BitmapSourceHelper.PixelColor[,] pixels)
        {
            var backUp = new BitmapSourceHelper.PixelColor[pixels.GetLength(0), pixels.GetLength(1)];
            for (var i = 0; i < pixels.GetLength(0); i++)
            {
                for (var j = 1; j < pixels.GetLength(1); j++)
                {
                    backUp[i, j] = pixels[i, j - 1];
                }
            }
            for (var i = 0; i < pixels.GetLength(0); i++)
            {
                backUp[i, 0] = pixels[i, pixels.GetLength(1) - 1];
            }
            return backUp;
        }

        /// <summary>
        /// Returns a new grey array in which each pixel gets the same value on all three channels
        /// and Alpha 255.
        /// </summary>
        public static BitmapSourceHelper.PixelColor[,] PixelColorArrayToGrayscale(BitmapSourceHelper.PixelColor[,] pixels, bool use_average)
        {
            var width = pixels.GetLength(0);
            var height = pixels.GetLength(1);
            var backUp = new BitmapSourceHelper.PixelColor[width, height];
            for (var i = 0; i < pixels.GetLength(0); i++)
            {
                for (var j = 0; j < pixels.GetLength(1); j++)
                {
                    var c = pixels[i, j];
                    // The average uses integer division, so (10 + 10 + 11) / 3 is 10; the weighted
                    // branch uses 0.3, 0.5 and 0.2, which sum to 1, so (200, 100, 50) gives 60 +
                    // 50 + 10 = 120.
                    var pixelColor = use_average ?
                          (byte)((c.Red + c.Green + c.Blue) / 3) :
                          (byte)((0.3 * c.Red) + (0.5 * c.Green) + (0.2 * c.Blue));
                    backUp[i, j] = new BitmapSourceHelper.PixelColor(255, pixelColor, pixelColor, pixelColor);
                }
            }
            return backUp;
        }

        /// <summary>
        /// Same as PixelColorArrayToGrayscale except for the weighted branch's coefficients.
        /// </summary>
        public static BitmapSourceHelper.PixelColor[,] PixelColorArrayToGrayscale_V2(BitmapSourceHelper.PixelColor[,] pixels, bool use_average)
        {
            var width = pixels.GetLength(0);
            var height = pixels.GetLength(1);
            var backUp = new BitmapSourceHelper.PixelColor[width, height];
            for (var i = 0; i < pixels.GetLength(0); i++)
            {
                for (var j = 0; j < pixels.GetLength(1); j++)
                {
                    var c = pixels[i, j];
                    // With weights 0.299, 0.587 and 0.114, which also sum to 1, (200, 100, 50)
                    // gives 59.8 + 58.7 + 5.7 = 124.2, truncated to 124.
                    var pixelColor = use_average ?
                          (byte)((c.Red + c.Green + c.Blue) / 3) :
                          (byte)((0.299 * c.Red) + (0.587 * c.Green) + (0.114 * c.Blue));
                    backUp[i, j] = new BitmapSourceHelper.PixelColor(255, pixelColor, pixelColor, pixelColor);
                }
            }
            return backUp;
        }


        /// <summary>
        /// This method will detect the gap between words, must be used with a binary image
        /// Will return the X position after which the word ends, then the apt position of the next word 
        /// will start after the last index in the returned value
        /// </summary>
        public static List<Boundary> DetectTokenBoundariesUsingColor(BitmapSourceHelper.PixelColor[,] pca, BitmapSourceHelper.PixelColor color, int threshold)
        {
            // Each Boundary is a run of whole columns with no pixel matching color; Start is the
            // run's first column and End is the first column after it, so End is exclusive.
            var list = new List<Boundary>();
            // start is -1 while no gap run is open, and otherwise the column where the current run
            // began.
            var start = -1;
            for (var x = 0; x < pca.GetLength(0); x++) //Go horizontal
            {
                var vertical = true;
                for (var y = 0; y < pca.GetLength(1); y++)//Go Vertical
                {
                    // A single matching pixel marks the whole column as occupied, so the row scan
                    // stops at the first hit.
                    if (BitmapSourceHelper.IsColorWithinThreshold(pca[x, y], color, threshold))
                    {
                        if (start != -1)
                        {
                            // Reaching an occupied column closes the open run; for columns 0 to 2
                            // empty and column 3 occupied this adds { Start = 0, End = 3 }.
                            list.Add(new Boundary() { Start = start, End = x});
                            start = -1;
                        }
                        vertical = false;
                        break;
                    }
                }
                // An empty column opens a run only when none is open, so consecutive empty columns
                // extend the same run.
                if (vertical && start == -1)
                {
                    start = x;
                }
            }
            // A run still open at the right edge is closed with End equal to the width.
            if (start != -1)
            {
                list.Add(new Boundary() { Start = start, End = pca.GetLength(0) });
            }
            return list;
        }
        /// <summary>
        /// Scans rows top down and returns the index of the row just above the first row holding a
        /// matching pixel; -1 means no match, and a match on row 0 also yields -1.
        /// </summary>
        public static int DetectTextTopUsingColor(BitmapSourceHelper.PixelColor[,] pca, BitmapSourceHelper.PixelColor color, int threshold)
        {
            for (var y = 0; y < pca.GetLength(1); y++) // Go vertical
            {
                for (var x = 0; x < pca.GetLength(0); x++) // go Horizontal
                {
                    if (BitmapSourceHelper.IsColorWithinThreshold(pca[x, y], color, threshold))
                    {
                        return y - 1;
                    }
                }
            }
            return -1;
        }
        /// <summary>
        /// Returns (start, end) rows for the first block of text: start is the first row with a
        /// matching pixel and end is one past the first later row with none.
        /// </summary>
        public static Tuple<int, int> DetectTextBoundsUsingColor(BitmapSourceHelper.PixelColor[,] pca, BitmapSourceHelper.PixelColor color, int threshold)
        {
            // If no row matches, the defaults are returned: start 0 and end at the last row index.
            var start = 0;
            var end = pca.GetLength(1) - 1;
            var wasFirstColor = false;
            for (var y = 0; y < pca.GetLength(1); y++) // Go vertical until you find at least 1 dot
            {
                // hasColor stays true only while no matching pixel is counted in this row once the
                // text has begun, so a true value marks the row where the text ends.
                var hasColor = true;
                for (var x = 0; x < pca.GetLength(0); x++) // go Horizontal
                {
                    var hasPixel = BitmapSourceHelper.IsColorWithinThreshold(pca[x, y], color, threshold);
                    // Within the row where the first match occurs, only matches after the first
                    // one clear hasColor, because wasFirstColor is set by that first match; a
                    // starting row holding one matching pixel therefore ends the scan at once.
                    if (wasFirstColor && hasPixel)
                    {
                        hasColor = false;
                    }
                    if (hasPixel && !wasFirstColor)
                    {
                        start = y;
                        wasFirstColor = true;
                    }
                }
                if (wasFirstColor && hasColor)
                {
                    // For text on rows 4 to 6 and row 7 empty, this returns (4, 8): end is one
                    // past the empty row.
                    end = y + 1;
                    return new Tuple<int, int>(start, end);
                }
            }
            return new Tuple<int, int>(start, end);
        }

        /// <summary>
        /// Treats the most frequent color as the background and the most frequent color outside
        /// absoluteColorVariation of it, by IsColorWithinThreshold, as the foreground.
        /// </summary>
        public static Tuple<BitmapSourceHelper.PixelColor, BitmapSourceHelper.PixelColor> GetColors_FirstImpl(BitmapSourceHelper.PixelColor[,] pca, int absoluteColorVariation)
        {
            // The descending count order means histogram.First() is the commonest color and the
            // loop meets candidates from most to least frequent; on an empty array First throws.
            var histogram = GetColorHistogram(pca).OrderByDescending(v => v.Value);
            var backgroundColorHex = histogram.First().Key;
            var backgroundColor = new BitmapSourceHelper.PixelColor(backgroundColorHex);
            var color = new BitmapSourceHelper.PixelColor();
            var found = false;
            foreach (var item in histogram)
            {
                var pixelColor = new BitmapSourceHelper.PixelColor(item.Key);
                if (!BitmapSourceHelper.IsColorWithinThreshold(pixelColor, backgroundColor, absoluteColorVariation))
                {
                    color = pixelColor;
                    found = true;
                    break;
                }
            }

            if (found)
            {
                return new Tuple<BitmapSourceHelper.PixelColor, BitmapSourceHelper.PixelColor>(color, backgroundColor);
            }

            // Reached only when every color in the image lies within the threshold of the
            // background.
            throw new InvalidOperationException("No foreground color found.");
        }

        /// <summary>
        /// Picks as foreground the color with the largest summed channel difference from the most
        /// frequent color, however rarely it occurs.
        /// </summary>
        public static Tuple<BitmapSourceHelper.PixelColor, BitmapSourceHelper.PixelColor> GetColors(BitmapSourceHelper.PixelColor[,] pca, int absoluteColorVariation)
        {
            var histogram = GetColorHistogram(pca).OrderByDescending(v => v.Value);
            var backgroundColorHex = histogram.First().Key;
            var backgroundColorPixel = new BitmapSourceHelper.PixelColor(backgroundColorHex);
            var foregroundColor = new BitmapSourceHelper.PixelColor();
            // Starting at 0 with a strict comparison means the background itself never wins and an
            // earlier, more frequent color keeps a tie; if every pixel equals the background, the
            // foreground stays a default PixelColor.
            double topDistance = 0;
            foreach (var item in histogram)
            {
                var pixelColor = new BitmapSourceHelper.PixelColor(item.Key);
                var dist = CalculateColorDistance(pixelColor, backgroundColorPixel, true);
                if (dist > topDistance)
                {
                    topDistance = dist;
                    foregroundColor = pixelColor;
                }
            }
            return new Tuple<BitmapSourceHelper.PixelColor, BitmapSourceHelper.PixelColor>(foregroundColor, backgroundColorPixel);
        }
        /// <summary>
        /// Takes the ten colors farthest from the background and, among them, returns the one with
        /// the highest pixel count, balancing contrast against frequency.
        /// </summary>
        public static Tuple<BitmapSourceHelper.PixelColor, BitmapSourceHelper.PixelColor> GetColors2(BitmapSourceHelper.PixelColor[,] pca, int absoluteColorVariation)
        {
            var histogram = GetColorHistogram(pca).OrderByDescending(v => v.Value);
            var backgroundColorHex = histogram.First().Key;
            var backgroundColorPixel = new BitmapSourceHelper.PixelColor(backgroundColorHex);
            var foregroundColor = new BitmapSourceHelper.PixelColor();
            // Keyed by hex string, each entry holds the pixel count (Item1) and the distance from
            // the background (Item2).
            var colorDistanceDictionary = new Dictionary<string, Tuple<int, double>>();
            foreach (var item in histogram)
            {
                var pixelColor = new BitmapSourceHelper.PixelColor(item.Key);
                var dist = CalculateColorDistance(pixelColor, backgroundColorPixel, true);
                // Colors at distance 0 are left out, so the background never becomes the
                // foreground.
                if (dist > 0)
                {
                    colorDistanceDictionary[item.Key] = new Tuple<int, double>(item.Value, dist);
                }
            }
            var topCount = 0;
            // The first loop picks the ten largest distances, and the foreach then keeps the
            // highest count among them, with the earlier entry winning a tie.
            foreach (var data in colorDistanceDictionary.OrderByDescending(d => d.Value.Item2).Take(10).ToList())
            {
                if (data.Value.Item1 > topCount)
                {
                    topCount = data.Value.Item1;
                    foregroundColor = new BitmapSourceHelper.PixelColor(data.Key);
                }
            }
            return new Tuple<BitmapSourceHelper.PixelColor, BitmapSourceHelper.PixelColor>(foregroundColor, backgroundColorPixel);
        }
        /// <summary>
        /// Same selection as GetColors2, but colors covering no more than one percent of the pixels
        /// are dropped first, so scattered noise cannot become the foreground.
        /// </summary>
        public static Tuple<BitmapSourceHelper.PixelColor, BitmapSourceHelper.PixelColor> GetColors3(BitmapSourceHelper.PixelColor[,] pca, int absoluteColorVariation)
        {
            var pixelCount = pca.GetLength(0) * pca.GetLength(1);

            var histogram = GetColorHistogram(pca).OrderByDescending(v => v.Value);
            var backgroundColorHex = histogram.First().Key;
            var backgroundColorPixel = new BitmapSourceHelper.PixelColor(backgroundColorHex);
            var foregroundColor = new BitmapSourceHelper.PixelColor();
            var colorDistanceDictionary = new Dictionary<string, Tuple<int, double>>();
            // The cut-off uses integer division: for 10000 pixels a color needs more than 100 of
            // them.
            var newList = histogram.Where(h => h.Value > (pixelCount / 100)); // lets only take colors that are >1%
            foreach (var item in newList)
            {
                var pixelColor = new BitmapSourceHelper.PixelColor(item.Key);
                var dist = CalculateColorDistance(pixelColor, backgroundColorPixel, true);
                if (dist > 0)
                {
                    colorDistanceDictionary[item.Key] = new Tuple<int, double>(item.Value, dist);
                }
            }
            var topCount = 0;
            // With no color above the cut-off, or every remaining one at distance 0, the loop does
            // nothing and a default PixelColor is returned as foreground.
            foreach (var data in colorDistanceDictionary.OrderByDescending(d => d.Value.Item2).Take(10).ToList())
            {
                if (data.Value.Item1 > topCount)
                {
                    topCount = data.Value.Item1;
                    foregroundColor = new BitmapSourceHelper.PixelColor(data.Key);
                }
            }
            return new Tuple<BitmapSourceHelper.PixelColor, BitmapSourceHelper.PixelColor>(foregroundColor, backgroundColorPixel);
        }

        /// <summary>
        /// Returns the sum of absolute red, green and blue differences, from 0 to 765; (10, 20, 30)
        /// against (0, 0, 0) gives 60, and with ignoreAlpha false the result is 0.
        /// </summary>
        private static double CalculateColorDistance(BitmapSourceHelper.PixelColor colorPixel, BitmapSourceHelper.PixelColor backgroundColor, bool ignoreAlpha)
        {
            var distance = 0.0;
            if (ignoreAlpha)
            {
                var red = Math.Abs(colorPixel.Red - backgroundColor.Red);
                var green = Math.Abs(colorPixel.Green - backgroundColor.Green);
                var blue = Math.Abs(colorPixel.Blue - backgroundColor.Blue);
                distance = red + green + blue;
            }
            return distance;
        }

        /// <summary>
        /// Counts pixels per distinct ToHex string; the string is used as the key, and the
        /// get-colors methods rebuild each PixelColor from it.
        /// </summary>
        public static Dictionary<string, int> GetColorHistogram(BitmapSourceHelper.PixelColor[,] pixels)
        {
            var colorCount = new Dictionary<string, int>();
            var height = pixels.GetLength(1);
            var width = pixels.GetLength(0);
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    var color = pixels[x, y];
                    var hex = color.ToHex();
                    // The first sighting of a hex string stores 1 and each later one increments
                    // its count.
                    if (colorCount.ContainsKey(hex))
                    {
                        colorCount[hex]++;
                    }
                    else
                    {
                        colorCount[hex] = 1;
                    }
                }
            }
            return colorCount;
        }
    }
}
