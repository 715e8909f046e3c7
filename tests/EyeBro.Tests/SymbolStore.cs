using System;
using System.IO;
using Xunit;

namespace EyeBro.Tests
{
    /// <summary>
    /// SymbolSet keeps one static directory and a static cache of sets, so every test that
    /// touches it shares this folder and runs in this collection, one test at a time.
    /// </summary>
    [CollectionDefinition(Name)]
    public class SymbolStore
    {
        public const string Name = "SymbolSet";
        public static readonly string Folder = Directory.CreateTempSubdirectory("EyeBro.Tests.").FullName;
        // The code joins "\NN.rcs" to this path: on Linux that makes one file name in Folder.
        public static readonly string SymbolDirectory = Path.Combine(Folder, "Symbols");

        /// <summary>
        /// A 12x12 cell, [x, y] indexed: opaque black, with white wherever lit says.
        /// </summary>
        public static BitmapSourceHelper.PixelColor[,] Cell(Func<int, int, bool> lit)
        {
            var cell = PixelArrayHelpers.CreatePixelArray(new BitmapSourceHelper.PixelColor(255, 0, 0, 0), 12, 12);
            for (var x = 0; x < 12; x++)
                for (var y = 0; y < 12; y++)
                    if (lit(x, y))
                        cell[x, y] = new BitmapSourceHelper.PixelColor(255, 255, 255, 255);
            return cell;
        }
    }
}
