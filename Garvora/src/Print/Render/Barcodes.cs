using Garvora.Print.Label;
using ZXing;
using ZXing.OneD;
using ZXing.QrCode.Internal;

namespace Garvora.Print.Render;

/// <summary>
/// Encodes text as a QR symbol or a linear barcode for drawing on screen and paper. Nothing is
/// thrown for text a symbology cannot hold: the answer is null and the caller shows the text.
/// </summary>
public static class Barcodes
{
    /// <summary>
    /// The QR symbol of <paramref name="text"/> (UTF-8) at error-correction level
    /// <paramref name="level"/> (<c>L</c>, <c>M</c>, <c>Q</c>, <c>H</c>; <c>M</c> when null); null for empty or too long text.
    /// </summary>
    public static QrMatrix? Qr(string? text, char? level = null)
    {
        if (string.IsNullOrEmpty(text)) return null;
        var ec = char.ToUpperInvariant(level ?? 'M') switch
        {
            'L' => ErrorCorrectionLevel.L,
            'Q' => ErrorCorrectionLevel.Q,
            'H' => ErrorCorrectionLevel.H,
            _ => ErrorCorrectionLevel.M,
        };
        try
        {
            var hints = new Dictionary<EncodeHintType, object> { [EncodeHintType.CHARACTER_SET] = "UTF-8" };
            var m = Encoder.encode(text, ec, hints).Matrix;
            var dark = new bool[m.Width, m.Height];
            for (var y = 0; y < m.Height; y++)
                for (var x = 0; x < m.Width; x++)
                    dark[x, y] = m[x, y] == 1;
            return new QrMatrix(dark);
        }
        catch (WriterException) { return null; }
    }

    /// <summary>
    /// The linear barcode of <paramref name="text"/> in <paramref name="symbology"/>; null when the
    /// text does not fit it. EAN and UPC take digits with or without the check digit (a wrong
    /// check digit is refused). <see cref="Symbology.Auto"/> takes EAN-13 for 13 digits, UPC-A for
    /// 12 and EAN-8 for 8 when the check digit is right, Code 128 otherwise.
    /// </summary>
    public static LinearCode? Linear(string? text, Symbology symbology)
    {
        text = text?.Trim();
        if (string.IsNullOrEmpty(text)) return null;
        if (symbology == Symbology.Auto)
        {
            symbology = text.All(char.IsAsciiDigit) && CheckDigitOk(text) ? text.Length switch
            {
                13 => Symbology.Ean13,
                12 => Symbology.UpcA,
                8 => Symbology.Ean8,
                _ => Symbology.Code128,
            } : Symbology.Code128;
        }
        var digits = text.All(char.IsAsciiDigit);
        bool[]? modules = symbology switch
        {
            Symbology.Ean13 when digits && (text.Length == 12 || text.Length == 13 && CheckDigitOk(text)) => new EAN13Writer().encode(text),
            // UPC-A is EAN-13 with a leading 0: the same bars.
            Symbology.UpcA when digits && (text.Length == 11 || text.Length == 12 && CheckDigitOk(text)) => new EAN13Writer().encode("0" + text),
            Symbology.Ean8 when digits && (text.Length == 7 || text.Length == 8 && CheckDigitOk(text)) => new EAN8Writer().encode(text),
            Symbology.Code128 when text.All(c => c is >= ' ' and <= '~') => new Code128Writer().encode(text),
            _ => null,
        };
        return modules is null ? null : new LinearCode(modules);
    }

    /// <summary>The GS1 check digit (last digit) of an EAN/UPC number is right.</summary>
    public static bool CheckDigitOk(string digits)
    {
        if (digits.Length < 2 || !digits.All(char.IsAsciiDigit)) return false;
        var sum = 0;
        for (int i = digits.Length - 2, w = 3; i >= 0; i--, w = 4 - w) sum += (digits[i] - '0') * w;
        return (10 - sum % 10) % 10 == digits[^1] - '0';
    }
}
