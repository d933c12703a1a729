/*
 * Encodes QR and linear barcodes with Barcodes, draws their modules into a grey bitmap and decodes
 * that bitmap with ZXing. The decoded text and format must match what was encoded, and inputs that
 * a symbology cannot take must be refused.
 */
using Garvora.Print.Label;
using Garvora.Print.Render;
using ZXing;
using ZXing.Common;
using ZXing.OneD;
using ZXing.QrCode;

namespace DravaTra.Tests.Device;

public sealed class BarcodeEncodingTests
{
    // Draws modules 4 px each with a 4-module white margin, as 8-bit grey.
    private static BinaryBitmap Image(int w, int h, Func<int, int, bool> dark)
    {
        // Each module becomes a 4×4 block of pixels inside a 4-module white margin. A 21-module
        // QR, for example, becomes (21 + 8) × 4 = 116 pixels wide.
        const int px = 4, quiet = 4;
        int W = (w + 2 * quiet) * px, H = (h + 2 * quiet) * px;
        var bytes = new byte[W * H];
        for (var y = 0; y < H; y++)
            for (var x = 0; x < W; x++)
            {
                // Pixel coordinates map back to module coordinates, so margin pixels fall outside
                // 0..w-1 or 0..h-1 and stay white.
                int mx = x / px - quiet, my = y / px - quiet;
                bytes[y * W + x] = mx >= 0 && my >= 0 && mx < w && my < h && dark(mx, my) ? (byte)0 : (byte)255;
            }
        return new BinaryBitmap(new HybridBinarizer(new RGBLuminanceSource(bytes, W, H, RGBLuminanceSource.BitmapFormat.Gray8)));
    }

    [Fact]
    public void A_qr_symbol_reads_back_as_its_text()
    {
        const string text = "garvora://pair?v=1#is=example.test/Ключ";
        var m = Barcodes.Qr(text)!;
        // QR sizes are 17 plus 4 per version, so the remainder is 0 for any valid symbol.
        Assert.Equal(0, (m.Size - 17) % 4);
        // The UTF-8 hint lets the Cyrillic tail decode.
        var read = new QRCodeReader().decode(Image(m.Size, m.Size, (x, y) => m[x, y]),
            new Dictionary<DecodeHintType, object> { [DecodeHintType.CHARACTER_SET] = "UTF-8" });
        Assert.Equal(text, read.Text);
        // Empty text yields no symbol.
        Assert.Null(Barcodes.Qr(""));
    }

    /// <summary>
    /// Twelve digits under Ean13 get the check digit 1 appended. Under Auto, a valid 12-digit
    /// number reads as UPC-A, 8 digits as EAN-8, and mixed text as Code 128.
    /// </summary>
    [Theory]
    [InlineData("4006381333931", Symbology.Auto, BarcodeFormat.EAN_13, "4006381333931")]
    [InlineData("400638133393", Symbology.Ean13, BarcodeFormat.EAN_13, "4006381333931")]
    [InlineData("036000291452", Symbology.Auto, BarcodeFormat.UPC_A, "036000291452")]
    [InlineData("96385074", Symbology.Auto, BarcodeFormat.EAN_8, "96385074")]
    [InlineData("SKU-42/a", Symbology.Auto, BarcodeFormat.CODE_128, "SKU-42/a")]
    public void A_linear_code_reads_back_in_its_symbology(string text, Symbology sym, BarcodeFormat format, string expected)
    {
        // A linear code has one row of modules, drawn 20 modules tall.
        var code = Barcodes.Linear(text, sym)!;
        var read = new MultiFormatOneDReader(new Dictionary<DecodeHintType, object>
            { [DecodeHintType.POSSIBLE_FORMATS] = new List<BarcodeFormat> { format } })
            .decode(Image(code.Width, 20, (x, _) => code.Modules[x]));
        Assert.Equal(format, read.BarcodeFormat);
        Assert.Equal(expected, read.Text);
    }

    [Fact]
    public void A_wrong_check_digit_or_foreign_text_is_not_encoded()
    {
        Assert.Null(Barcodes.Linear("4006381333932", Symbology.Ean13));
        // Under explicit EAN-13 a wrong check digit is refused, and letters are refused under
        // EAN-8; below, 95 is the module width of an EAN-13 symbol.
        Assert.Null(Barcodes.Linear("12AB", Symbology.Ean8));
        // Thirteen digits with a wrong check digit are no EAN: Auto falls back to Code 128.
        Assert.NotEqual(95, Barcodes.Linear("4006381333932", Symbology.Auto)!.Width);
    }
}
