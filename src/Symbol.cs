/*
 * Holds one sample character as a [column, row] PixelColor grid, serializable so SymbolSet can
 * store lists of them, and turns it into either a network input vector or a viewable bitmap.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace EyeBro
{
    [Serializable]
    public class Symbol
    {
        private BitmapSourceHelper.PixelColor[,] _pixels;
        private double[] _values;

        public Symbol(BitmapSourceHelper.PixelColor[,] pixels)
        {
            _pixels = pixels;
        }

        /// <summary>
        /// Flattens row by row from _pixels[column, row], so index = row * columnCount + column,
        /// and the grid must be at least columnCount by rowCount; when _values is set it is
        /// returned instead and the sizes are ignored.
        /// </summary>
        public double[] GetEquivalentVector(int rowCount, int columnCount)
        {
            if (_values == null)
            {
                var vector = new double[rowCount*columnCount];
                var index = 0;
                for (int j = 0; j < rowCount; j++)
                {
                    for (int i = 0; i < columnCount; i++)
                    {
                        vector[index] = _pixels[i, j].GetInputValue();
                        index++;
                    }
                }
                return vector;
            }
            return _values;
        }

        public BitmapSourceHelper.PixelColor[,] GetPixels()
        {
            return _pixels;
        }
        public BitmapSource GetImage(int width, int height)
        {
            var image = new WriteableBitmap(width, height, 96, 96, PixelFormats.Bgra32, null);
            var pixels = new byte[height * width * 4];
            var p = 0;
            // For a square grid, buffer row x, column y is filled from _pixels[y, x], which is
            // column y of row x, matching the [column, row] layout.
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    pixels[p++] = _pixels[y, x].Blue;
                    pixels[p++] = _pixels[y, x].Green;
                    pixels[p++] = _pixels[y, x].Red;
                    pixels[p++] = _pixels[y, x].Alpha;
                }
            }
            var rect = new Int32Rect(0, 0, width, height);
            var stride = 4 * width;
            image.WritePixels(rect, pixels, stride, 0);
            return image;
        }
    }
}
