// Makes the training samples and the pair networks that ship in src/Symbols and src/Networks, through
// the program's own SymbolSet and SymbolNetwork.Train. Run it from the repository's root:
//     dotnet run --project tools/MakeNetworks
// Each symbol is drawn as TokenExtractTokenStrategy.GetSymbols hands a character to recognition: a
// light glyph on opaque black, its rows taken from the top of the line's text, a line taller than 12
// pixels scaled down to 12 rows, the glyph centred across a 12x12 cell.
using EyeBro;
using SkiaSharp;

const string symbols = "0123456789,$";
var white = new BitmapSourceHelper.PixelColor(255, 255, 255, 255);
var symbolDirectory = Path.GetFullPath(Path.Combine("src", "Symbols"));
var networkDirectory = Path.GetFullPath(Path.Combine("src", "Networks"));
Directory.CreateDirectory(symbolDirectory);
Directory.CreateDirectory(networkDirectory);

var fonts = new[]
{
    SKTypeface.FromFamilyName("DejaVu Sans"), SKTypeface.FromFamilyName("DejaVu Sans", SKFontStyle.Bold),
    SKTypeface.FromFamilyName("DejaVu Serif"), SKTypeface.FromFamilyName("DejaVu Sans Mono"),
    SKTypeface.FromFamilyName("DejaVu Sans Condensed")
};
foreach (var typeface in fonts)
{
    // Digits from about 8 pixels tall to 15.
    foreach (var size in new[] { 11, 14, 17, 21 })
    {
        using var font = new SKFont(typeface, size);
        var lineRows = LitLines(Draw(font, symbols), false);
        for (var i = 0; i < symbols.Length; i++)
        {
            foreach (var monochrome in new[] { false, true })
            {
                var glyph = Draw(font, symbols[i].ToString());
                // Dark text on a light background reaches recognition inverted and made monochrome.
                if (monochrome)
                    PixelArrayHelpers.SetMonochrome(glyph, 70);
                foreach (var offset in monochrome ? new[] { 0 } : new[] { -1, 0, 1 })
                {
                    var cell = Cell(glyph, lineRows, offset);
                    if (cell != null)
                        SymbolSet.GetSymbol2(i, symbolDirectory).AddInstance(new Symbol(cell));
                }
            }
        }
    }
}
SymbolNetwork.Train(35 * 32, symbolDirectory, networkDirectory);

// The code joins "\NN.rcs" to a directory: on Linux that is one file name beside it.
foreach (var directory in new[] { symbolDirectory, networkDirectory })
{
    var prefix = Path.GetFileName(directory) + "\\";
    foreach (var file in Directory.GetFiles(Path.GetDirectoryName(directory)!).Where(f => Path.GetFileName(f).StartsWith(prefix)))
        File.Move(file, Path.Combine(directory, Path.GetFileName(file).Substring(prefix.Length)), true);
}

// White text on black, [x, y] indexed, with room around it.
static BitmapSourceHelper.PixelColor[,] Draw(SKFont font, string text)
{
    var size = (int)font.Size;
    using var bitmap = new SKBitmap(size * 12, size * 3);
    using (var canvas = new SKCanvas(bitmap))
    using (var paint = new SKPaint { Color = SKColors.White, IsAntialias = true })
    {
        canvas.Clear(SKColors.Black);
        canvas.DrawText(text, size, size * 2, font, paint);
    }
    var pixels = new BitmapSourceHelper.PixelColor[bitmap.Width, bitmap.Height];
    for (var x = 0; x < bitmap.Width; x++)
    {
        for (var y = 0; y < bitmap.Height; y++)
        {
            var color = bitmap.GetPixel(x, y);
            pixels[x, y] = new BitmapSourceHelper.PixelColor(255, color.Red, color.Green, color.Blue);
        }
    }
    return pixels;
}

// The first and last row (or column) that holds a pixel of the text colour.
(int First, int Last) LitLines(BitmapSourceHelper.PixelColor[,] pixels, bool columns)
{
    var lit = Enumerable.Range(0, pixels.GetLength(columns ? 0 : 1)).Where(a => Enumerable.Range(0, pixels.GetLength(columns ? 1 : 0))
        .Any(b => BitmapSourceHelper.IsColorWithinThreshold(columns ? pixels[a, b] : pixels[b, a], white, 65))).ToList();
    return (lit.First(), lit.Last());
}

// GetSymbols' crop, scale and centring, moved across by offset; null where the glyph doesn't fit.
BitmapSourceHelper.PixelColor[,]? Cell(BitmapSourceHelper.PixelColor[,] glyph, (int First, int Last) lineRows, int offset)
{
    var columns = LitLines(glyph, true);
    var width = columns.Last - columns.First + 1;
    var height = lineRows.Last - lineRows.First + 2;
    var crop = PixelArrayHelpers.CropPixelArray(glyph, columns.First - 1, lineRows.First, width + 2, height > 12 ? height + 1 : 12);
    if (height > 12)
    {
        crop = PixelArrayHelpers.ResizePixelArray(crop, (int)(crop.GetLength(0) * 12d / crop.GetLength(1)), 12);
        width = crop.GetLength(0);
    }
    var left = (12 - width) / 2 - 1 + offset;
    if (left < 0 || left + crop.GetLength(0) > 12)
        return null;
    var cell = PixelArrayHelpers.CreatePixelArray(new BitmapSourceHelper.PixelColor(255, 0, 0, 0), 12, 12);
    PixelArrayHelpers.CopyPixelArray(crop, cell, left, 0, crop.GetLength(0), 12);
    return cell;
}
