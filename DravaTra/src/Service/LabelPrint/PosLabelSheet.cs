using System.Globalization;
using System.Net;
using System.Text;
using Garvora.Orders.Bill;
using Garvora.Print.Label;
using Garvora.Print.Render;

namespace DravaTra.Service.LabelPrint;

/// <summary>
/// Lays labels out: the blocks of one label face, the copies of a print, an A4/Letter sheet as HTML (for the office
/// printer through the browser), and a thermal label as a printer document for the bridge.
/// </summary>
public static class PosLabelSheet
{
    /// <summary>The face of a label top to bottom, sized to the label's height and the font scale.</summary>
    public static IReadOnlyList<LabelBlock> Blocks(LabelData d, PosLabelSettings s)
    {
        double k = s.FontScale <= 0 ? 1 : s.FontScale, h = Math.Max(10, s.HeightMm);
        double small = Math.Clamp(h * 0.08, 1.8, 3.5) * k;
        var list = new List<LabelBlock>();
        void Add(LabelBlockKind kind, string? text, double size, bool bold = false)
        {
            if (!string.IsNullOrWhiteSpace(text)) list.Add(new LabelBlock(kind, text.Trim(), size, bold));
        }
        Add(LabelBlockKind.Offer, d.Offer, small * 1.2, true);
        Add(LabelBlockKind.Name, d.Name, Math.Clamp(h * 0.11, 2.2, 6) * k, true);
        if (d.Price is { Length: > 0 } price)
            list.Add(new LabelBlock(LabelBlockKind.Price, price, Math.Clamp(h * 0.26, 4, 18) * k, true, false, d.OldPrice, d.PricePer, d.Offer is not null));
        Add(LabelBlockKind.Footer, string.Join(" · ", new[] { d.Unit, d.Category, d.Storage }.Where(x => !string.IsNullOrWhiteSpace(x))), small);
        Add(LabelBlockKind.Code, d.Code, small);
        if (d.Barcode is { Length: > 0 } code)
        {
            var ean = code.All(char.IsAsciiDigit) && code.Length is 8 or 12 or 13;
            list.Add(new LabelBlock(LabelBlockKind.Barcode, code, Math.Clamp(h * 0.22, 5, 15), Hri: s.Fields.BarcodeText && !ean));
            if (s.Fields.BarcodeText && ean) Add(LabelBlockKind.Ean, code, small);
        }
        if (d.Qr is { Length: > 0 } qr) list.Add(new LabelBlock(LabelBlockKind.Qr, qr, Math.Clamp(Math.Min(h, s.WidthMm) * 0.35, 8, 30)));
        Add(LabelBlockKind.Date, d.PackedDate, small);
        Add(LabelBlockKind.Date, d.Expiry, small, true);
        Add(LabelBlockKind.Footer, d.Supplier, small);
        if (s.Template != LabelTemplate.Warehouse) Add(LabelBlockKind.Footer, s.PriceTag.StoreName, small);
        return list;
    }

    /// <summary>Each label as many times as its copies (at least once), in order.</summary>
    public static IReadOnlyList<LabelData> Expand(IEnumerable<(LabelData Label, int Copies)> labels) =>
        [.. labels.SelectMany(x => Enumerable.Repeat(x.Label, Math.Max(1, x.Copies)))];

    /// <summary>The bridge operation id of label <paramref name="index"/> of a print batch.</summary>
    public static string OpId(string batch, int index) => $"lbl_{batch}_{index.ToString(CultureInfo.InvariantCulture)}";

    /// <summary>A thermal label as a printer document: the face's lines, the barcode and QR as printer codes, then a cut feed.</summary>
    public static PrintDocument ThermalDocument(LabelData d, PosLabelSettings s)
    {
        var lines = new List<PrintLine>();
        foreach (var b in Blocks(d, s))
        {
            lines.Add(b.Kind switch
            {
                LabelBlockKind.Barcode => new PrintLine { Type = "barcode", Code = b.Text, Symbology = LabelWire.Wire(s.Symbology), Align = "center" },
                LabelBlockKind.Qr => new PrintLine { Type = "qr", Code = b.Text, Align = "center" },
                LabelBlockKind.Price => new PrintLine
                {
                    Type = "text", Align = "center", Bold = true, Size = 2,
                    Text = (b.Old is { } old ? old + " → " : "") + b.Text + (b.Mark ? "*" : "") + (b.Per is { } per ? "  " + per : ""),
                },
                _ => new PrintLine { Type = "text", Text = b.Text, Align = "center", Bold = b.Bold },
            });
        }
        lines.Add(new PrintLine { Type = "feed", Count = 1 });
        return new PrintDocument(lines, Math.Max(16, (int)(s.WidthMm / 1.5)));
    }

    /// <summary>An HTML page of label sheets at true size (mm), with barcodes and QR codes as SVG, ready to print from the browser.</summary>
    public static string SheetHtml(IReadOnlyList<LabelData> labels, PosLabelSettings s, string title)
    {
        var (pw, ph) = PosLabelSettingsRules.Page(s.PageSize);
        var (cols, rows, perSheet) = PosLabelSettingsRules.SheetCapacity(s);
        if (perSheet <= 0) (cols, rows, perSheet) = (1, 1, 1);
        var css = string.Create(CultureInfo.InvariantCulture,
            $"@page{{size:{pw}mm {ph}mm;margin:0}}body{{margin:0;font-family:Arial,sans-serif}}.sheet{{width:{pw}mm;height:{ph}mm;padding:{s.MarginMm}mm;box-sizing:border-box;display:grid;grid-template-columns:repeat({cols},{s.WidthMm}mm);grid-auto-rows:{s.HeightMm}mm;gap:{s.GutterMm}mm;page-break-after:always}}")
            + ".label{overflow:hidden;box-sizing:border-box;padding:1.5mm;text-align:center;display:flex;flex-direction:column;justify-content:center"
            + (s.PriceTag.CutLines ? ";outline:0.2mm dashed #bbb" : "") + "}.old{text-decoration:line-through;color:#555}";
        var html = new StringBuilder($"<!doctype html><html><head><meta charset=\"utf-8\"><title>{Esc(title)}</title><style>{css}</style></head><body>");
        for (var i = 0; i < labels.Count; i += perSheet)
        {
            html.Append("<div class=\"sheet\">");
            foreach (var d in labels.Skip(i).Take(perSheet)) html.Append("<div class=\"label\">").Append(Face(d, s)).Append("</div>");
            html.Append("</div>");
        }
        return html.Append("</body></html>").ToString();
    }

    private static string Face(LabelData d, PosLabelSettings s)
    {
        var sb = new StringBuilder();
        foreach (var b in Blocks(d, s))
        {
            var font = string.Create(CultureInfo.InvariantCulture, $"font-size:{b.FontMm:0.##}mm;{(b.Bold ? "font-weight:bold;" : "")}");
            switch (b.Kind)
            {
                case LabelBlockKind.Barcode when Barcodes.Linear(b.Text, s.Symbology) is { } code:
                    sb.Append(BarsSvg(code, b.FontMm));
                    if (b.Hri) sb.Append($"<div style=\"font-size:2mm\">{Esc(b.Text)}</div>");
                    break;
                case LabelBlockKind.Qr when Barcodes.Qr(b.Text) is { } m:
                    sb.Append(QrSvg(m, b.FontMm));
                    break;
                case LabelBlockKind.Price:
                    sb.Append($"<div style=\"{font}\">{(b.Old is { } old ? $"<span class=\"old\">{Esc(old)}</span> " : "")}{Esc(b.Text)}{(b.Mark ? "*" : "")}")
                      .Append(b.Per is { } per ? $" <span style=\"font-size:2.4mm\">{Esc(per)}</span>" : "").Append("</div>");
                    break;
                default:
                    sb.Append($"<div style=\"{font}{(b.Kind == LabelBlockKind.Ean ? "font-style:italic;" : "")}\">{Esc(b.Text)}</div>");
                    break;
            }
        }
        return sb.ToString();
    }

    private static string BarsSvg(LinearCode code, double heightMm)
    {
        var sb = new StringBuilder(string.Create(CultureInfo.InvariantCulture,
            $"<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 {code.Width} 10\" preserveAspectRatio=\"none\" style=\"width:100%;height:{heightMm:0.##}mm\">"));
        for (var x = 0; x < code.Width; x++)
            if (code.Modules[x]) sb.Append(string.Create(CultureInfo.InvariantCulture, $"<rect x=\"{x}\" width=\"1\" height=\"10\"/>"));
        return sb.Append("</svg>").ToString();
    }

    private static string QrSvg(QrMatrix m, double sideMm)
    {
        var sb = new StringBuilder(string.Create(CultureInfo.InvariantCulture,
            $"<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 {m.Size} {m.Size}\" style=\"width:{sideMm:0.##}mm;height:{sideMm:0.##}mm;margin:auto\">"));
        for (var y = 0; y < m.Size; y++)
            for (var x = 0; x < m.Size; x++)
                if (m[x, y]) sb.Append(string.Create(CultureInfo.InvariantCulture, $"<rect x=\"{x}\" y=\"{y}\" width=\"1\" height=\"1\"/>"));
        return sb.Append("</svg>").ToString();
    }

    private static string Esc(string s) => WebUtility.HtmlEncode(s);
}
