/*
 * Reads a number from a captured bitmap. GetSymbols finds the text and background colours and the
 * token boundaries, then cuts each character into a 12 by 12 cell on black. ParseNumber scores
 * each cell against the text colour, normalizes it, passes it to SymbolNetwork.Recognize and
 * concatenates the results in order. A character wider than the cell makes GetSymbols throw, which
 * aborts the whole read.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;

namespace EyeBro
{
    class TokenExtractTokenStrategy
    {
        const string NETWORKSPATH = @"\Networks";
        public List<Boundary> DetectBoundaries(BitmapSource bmpSource, int colorVariance)
        {
            var pixels = BitmapSourceHelper.GetPixels(bmpSource);
            var textColor = PixelArrayHelpers.GetColors(pixels, colorVariance).Item1;
            return PixelArrayHelpers.DetectTokenBoundariesUsingColor(pixels, textColor, colorVariance);
        }
        public List<BitmapSourceHelper.PixelColor[,]> GetSymbols(BitmapSource bmpSource, int characterSize, int colorVarianceMax, double thresholdNone, double thresholdFuzzy)
        {
            var symbols = new List<BitmapSourceHelper.PixelColor[,]>();// 1 dimension: characters, 2 dimensions: pixel of symbol
            var pixels = BitmapSourceHelper.GetPixels(bmpSource);
            var colors = PixelArrayHelpers.GetColors(pixels, colorVarianceMax);
            var textColor = colors.Item1;
            var backgroundColor = colors.Item2;
            var tokenBoundaries = PixelArrayHelpers.DetectTokenBoundariesUsingColor(pixels, textColor, colorVarianceMax);
            var textBounds = PixelArrayHelpers.DetectTextBoundsUsingColor(pixels, textColor, colorVarianceMax);
            var textTop = PixelArrayHelpers.DetectTextTopUsingColor(pixels, textColor, colorVarianceMax);
            // A negative top is clamped so that crops start inside the image.
            if(textTop < 0)
                textTop = 0;
            // Dark text on a light background is inverted and made monochrome, so characters are
            // light on dark like the black cells they are copied into.
            if (textColor.GetInputValue_flat() < backgroundColor.GetInputValue_flat())
            {
                PixelArrayHelpers.SetInvert(pixels);
                PixelArrayHelpers.SetMonochrome(pixels, 70);
            }
            var height = textBounds.Item2 - textBounds.Item1;
            // Text taller than 12 rows is scaled per character; shorter text is cropped at its own
            // size.
            if (height > 12)
            {
                // un-aspect ratio
                for (int i = 0; i < tokenBoundaries.Count-1; i++)
                {
                    // Each character lies between the End of one boundary and the Start of the
                    // next, so n boundaries give n - 1 characters.
                    var left = tokenBoundaries[i].End;
                    var width = tokenBoundaries[i + 1].Start - tokenBoundaries[i].End;
                    var croppedPixelArray = PixelArrayHelpers.CropPixelArray(pixels, left-1, textTop+1, width+2, height+1);
                    // Scales to 12 rows while keeping proportions: a 10 by 20 crop gives ratio 0.6
                    // and width 6, leaving remainder 6 and zeroLeft 3, so the character is copied
                    // from column 2.
                    var ratio = 12d / croppedPixelArray.GetLength(1);
                    var newWidth = (int)(croppedPixelArray.GetLength(0) * ratio);
                    var resizedPixelArray = PixelArrayHelpers.ResizePixelArray(croppedPixelArray, newWidth, 12);
                    var resizedWidth = resizedPixelArray.GetLength(0);
                    var remainder = characterSize - resizedWidth;
                    if (remainder < 0)
                    {
                        throw new NotImplementedException();
                    }
                    var zeroLeft = remainder / 2;
                    // Opaque black (alpha 255, zero red, green and blue) fills the cell around the
                    // character.
                    var theCharacter = PixelArrayHelpers.CreatePixelArray(new BitmapSourceHelper.PixelColor(255, 0, 0, 0), 12, 12);
                    PixelArrayHelpers.CopyPixelArray(resizedPixelArray, theCharacter, zeroLeft - 1, 0, resizedWidth, 12);
                    symbols.Add(theCharacter);
                }
            }
            else
            {
                for (int i = 0; i < tokenBoundaries.Count - 1; i++)
                {
                    var left = tokenBoundaries[i].End;
                    var width = tokenBoundaries[i + 1].Start - tokenBoundaries[i].End;
                    // Centring uses the unpadded width: width 8 leaves 4, so zeroLeft is 2 and the
                    // 10 padded columns are copied from column 1.
                    var remainder = characterSize - width;
                    if (remainder < 0)
                    {
                        throw new NotImplementedException();
                    }
                    var zeroLeft = remainder / 2;
                    var croppedPixelArray = PixelArrayHelpers.CropPixelArray(pixels, left - 1, textTop + 1, width + 2, characterSize);
                    var theCharacter = PixelArrayHelpers.CreatePixelArray(new BitmapSourceHelper.PixelColor(255, 0, 0, 0), 12, 12);
                    PixelArrayHelpers.CopyPixelArray(croppedPixelArray, theCharacter, zeroLeft - 1, 0, width+2, 12);
                    symbols.Add(theCharacter);
                }
            }
            return symbols;
        }
        public string ParseNumber(BitmapSource bmpSource, int characterSize, int colorVarianceMax, double thresholdNone, double thresholdFuzzy)
        {
            var symbols = GetSymbols(bmpSource, characterSize, colorVarianceMax, thresholdNone, thresholdFuzzy);
            // The text colour is recomputed from the original capture and inverted as GetSymbols
            // inverted its cells, so that black text is not a black reference.
            var colors = PixelArrayHelpers.GetColors(BitmapSourceHelper.GetPixels(bmpSource), colorVarianceMax);
            var textColor = colors.Item1;
            if (textColor.GetInputValue_flat() < colors.Item2.GetInputValue_flat())
                textColor = new BitmapSourceHelper.PixelColor(255, 255 - textColor.Red, 255 - textColor.Green, 255 - textColor.Blue);
            // An empty symbol list yields an empty string.
            var numberString = "";
            foreach (var symbol in symbols)
            {
                // Values are laid out row by row as y * characterSize + x, the same order as
                // Symbol.GetEquivalentVector.
                var values = new double[characterSize * characterSize];
                var k = 0;
                for (int y = 0; y < characterSize; y++)// row/height
                {
                    for (int x = 0; x < characterSize; x++)// column/width
                    {
                        values[k++] = symbol[x, y].GetInputValueRelativeTo(textColor);
                    }
                }
                var targetMatrix = MatrixHelpers.GetThresholdNormalizedVector(values, thresholdNone, thresholdFuzzy);
                var result = SymbolNetwork.Recognize(targetMatrix, AppDomain.CurrentDomain.BaseDirectory + NETWORKSPATH);
                PrintValueMatrix(targetMatrix, characterSize);
                numberString += result.Item1;
            }
            return numberString;
        }
        private void PrintValueMatrix(double[] targetMatrix, int characterSize)
        {
            var k = 0;
            for (int y = 0; y < characterSize; y++)// row/height
            {
                var line = "";
                for (int x = 0; x < characterSize; x++)// column/width
                {
                    var val = targetMatrix[k];
                    // Below 0.2 prints a blank, below 0.4 a dot, and otherwise '0'.
                    if (val < 0.2)
                        line += " ";
                    else if (val < 0.4)
                        line += ".";
                    else
                        line += "0";
                    k++;
                }
                Console.WriteLine(line);
            }
        }
    }
}
