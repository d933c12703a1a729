using System.Globalization;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using Garvora.Orders.Bill;
using Garvora.Print.Label;
using Garvora.Print.Render;

namespace DravaTra.Money.GiftReceipt;

/// <summary>
/// The gift receipt: a slip without prices for the lines of a sale that were not refunded, with the sale's
/// gift code (<c>GR{number}-{check}</c>) the shop finds the sale by, and for an exchange slip the last day
/// an exchange is taken. Printed on the receipt printer or as an HTML page.
/// </summary>
public static class PosGiftReceipt
{
    /// <summary>A parsed gift code: the receipt number and the check part.</summary>
    public sealed record GiftCode(int Number, string Check);

    /// <summary>What a gift receipt prints: the sale, the lines given and the value of the lines printed with a price.</summary>
    public sealed record GiftReceiptPlan(Receipt Receipt, IReadOnlyList<GiftReceiptLine> Lines, IReadOnlyDictionary<int, double> Amounts);

    public const int MaxDays = 365;

    /// <summary>A gift receipt is made for a valid sale with lines.</summary>
    public static bool Allowed(Receipt? receipt) => receipt is { Type: "sale", Void: null, Items.Count: > 0 };

    /// <summary>The sale's lines with what is left of each after refunds; lines with nothing left are dropped.</summary>
    public static IReadOnlyList<GiftReceiptLine> Lines(Receipt receipt, IReadOnlyDictionary<int, double>? remaining) =>
        [.. receipt.Items.Select(i => new GiftReceiptLine(i.Idx, i.Name, i.Options,
                Math.Min(i.Qty, remaining is null ? i.Qty : remaining.GetValueOrDefault(i.Idx))))
            .Where(l => l.Qty > 0)];

    /// <summary>The lines as picked: a line without an entry keeps all of it, an entry of 0 drops it, more than there is is cut.</summary>
    public static IReadOnlyList<GiftReceiptLine> Pick(IReadOnlyList<GiftReceiptLine> lines, IReadOnlyDictionary<int, double> qty) =>
        [.. lines.Select(l => l with { Qty = qty.TryGetValue(l.Idx, out var q) ? Math.Min(Math.Max(q, 0), l.Qty) : l.Qty })
            .Where(l => l.Qty > 0)];

    /// <summary>
    /// The print plan of a sale: the lines picked and left after refunds, less those left off, and the value of the
    /// lines printed with a price (the line total for the quantity given).
    /// </summary>
    public static GiftReceiptPlan Plan(Receipt receipt, IReadOnlyDictionary<int, double> qty, IReadOnlyDictionary<int, double>? remaining,
        IReadOnlyCollection<int> leaveOff, IReadOnlyCollection<int> priced)
    {
        var lines = Pick(Lines(receipt, remaining), qty).Where(l => !leaveOff.Contains(l.Idx)).ToList();
        var amounts = new Dictionary<int, double>();
        foreach (var l in lines.Where(l => priced.Contains(l.Idx)))
            if (receipt.Items.FirstOrDefault(i => i.Idx == l.Idx) is { Qty: > 0 } item)
                amounts[l.Idx] = Math.Round(item.LineTotal * l.Qty / item.Qty, 2, MidpointRounding.AwayFromZero);
        return new(receipt, lines, amounts);
    }

    /// <summary>The sale's gift code; null while the registry has not numbered it.</summary>
    public static string? Code(Receipt receipt) =>
        receipt.Number > 0 ? "GR" + receipt.Number.ToString(CultureInfo.InvariantCulture) + "-" + Check(receipt.Id) : null;

    /// <summary>A gift code as typed or scanned (case and spaces do not matter); null when the text is not one.</summary>
    public static GiftCode? Parse(string? text)
    {
        var t = new string((text ?? "").Where(c => !char.IsWhiteSpace(c)).ToArray()).ToUpperInvariant();
        var dash = t.IndexOf('-');
        if (!t.StartsWith("GR", StringComparison.Ordinal) || dash < 3 || t.Length - dash - 1 != 4) return null;
        return int.TryParse(t.AsSpan(2, dash - 2), NumberStyles.None, CultureInfo.InvariantCulture, out var n) && n > 0
            ? new(n, t[(dash + 1)..]) : null;
    }

    /// <summary>The text is this sale's gift code.</summary>
    public static bool Matches(Receipt receipt, string? text) =>
        Parse(text) is { } c && c.Number == receipt.Number && c.Check == Check(receipt.Id);

    /// <summary>Exchange days as typed: 1 to 365; null otherwise.</summary>
    public static int? DaysOf(string? text) =>
        int.TryParse((text ?? "").Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out var d) && d is >= 1 and <= MaxDays ? d : null;

    /// <summary>The last day of exchange: the sale's local day plus the days; null without days or a readable sale time.</summary>
    public static DateOnly? ExchangeUntil(string issuedAt, int? days, TimeZoneInfo? zone)
    {
        if (days is not { } d || !DateTimeOffset.TryParse(issuedAt, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var at))
            return null;
        return DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(at, zone ?? TimeZoneInfo.Local).DateTime).AddDays(d);
    }

    /// <summary>The operation id of one print of a sale's gift receipt.</summary>
    public static string NewOpId(string receiptId, TimeProvider? clock) =>
        "gr-" + receiptId + "-" + (clock ?? TimeProvider.System).GetUtcNow().ToUnixTimeMilliseconds().ToString(CultureInfo.InvariantCulture);

    /// <summary>The stored choices of a location: <c>{kind, days}</c>; a gift without days when none are stored.</summary>
    public static GiftReceiptPrefs PrefsOf(JsonNode? json) => new(
        (string?)json?["kind"] == "exchange" ? GiftReceiptKind.Exchange : GiftReceiptKind.Gift,
        json?["days"] is JsonValue v && v.TryGetValue(out int d) && d is >= 1 and <= MaxDays ? d : null);

    public static JsonObject PrefsJson(GiftReceiptPrefs prefs) => new()
    {
        ["kind"] = prefs.Kind == GiftReceiptKind.Exchange ? "exchange" : "gift",
        ["days"] = prefs.ExchangeDays,
    };

    /// <summary>The receipt printer document of the gift receipt; <paramref name="note"/> is printed last when given.</summary>
    public static PrintDocument? Document(GiftReceiptPrintData d, string? note)
    {
        if (d.Lines.Count == 0) return null;
        var l = d.Labels;
        var lines = new List<PrintLine>
        {
            Text(d.Kind == GiftReceiptKind.Exchange ? l.TitleExchange : l.TitleGift, "center", bold: true, size: 2),
        };
        if (!string.IsNullOrWhiteSpace(d.LocationName)) lines.Add(Text(d.LocationName, "center"));
        lines.Add(new() { Type = "rule" });
        lines.Add(Cols(l.Receipt, d.Receipt.Number > 0 ? "№" + d.Receipt.Number.ToString(CultureInfo.InvariantCulture) : "—"));
        if (d.Issued is { Length: > 0 } issued) lines.Add(Cols(l.Date, issued));
        lines.Add(new() { Type = "rule" });
        foreach (var line in d.Lines)
        {
            lines.Add(Cols(line.Name, "×" + line.Qty.ToString("0.###", CultureInfo.InvariantCulture)));
            if (!string.IsNullOrWhiteSpace(line.Options)) lines.Add(Text("  " + line.Options));
        }
        lines.Add(new() { Type = "rule" });
        if (d.Kind == GiftReceiptKind.Exchange && ExchangeUntil(d.Receipt.IssuedAt, d.ExchangeDays, null) is { } until)
            lines.Add(Cols(l.ExchangeUntil, until.ToString("d", CultureInfo.CurrentCulture), bold: true));
        if (Code(d.Receipt) is { } code)
        {
            lines.Add(Text(l.Code + ": " + code, "center"));
            lines.Add(new() { Type = "barcode", Code = code, Symbology = "CODE128", Align = "center" });
        }
        lines.Add(Text(l.Hint));
        lines.Add(Text(l.Notice));
        if (!string.IsNullOrWhiteSpace(note)) lines.Add(Text(note));
        lines.Add(new() { Type = "feed", Count = 3 });
        return new PrintDocument(lines, d.Width);
    }

    /// <summary>The gift receipt as a page for the browser's print dialog, with the code's barcode when given.</summary>
    public static string? Html(GiftReceiptPrintData d, string? barcodeSvg, string? note)
    {
        if (d.Lines.Count == 0) return null;
        static string E(string? s) => WebUtility.HtmlEncode(s ?? "");
        var l = d.Labels;
        var sb = new StringBuilder("<!doctype html><html><head><meta charset=\"utf-8\"><title>")
            .Append(E(d.Kind == GiftReceiptKind.Exchange ? l.TitleExchange : l.TitleGift))
            .Append("</title><style>body{font:14px sans-serif;max-width:360px;margin:24px auto}h1{text-align:center;font-size:20px}")
            .Append(".c{text-align:center}table{width:100%;border-collapse:collapse}td{padding:4px 0;border-bottom:1px solid #ddd}")
            .Append("td.q{text-align:right;white-space:nowrap}small{color:#555}</style></head><body onload=\"window.print()\">")
            .Append("<h1>").Append(E(d.Kind == GiftReceiptKind.Exchange ? l.TitleExchange : l.TitleGift)).Append("</h1>");
        if (!string.IsNullOrWhiteSpace(d.LocationName)) sb.Append("<p class=\"c\">").Append(E(d.LocationName)).Append("</p>");
        sb.Append("<p>").Append(E(l.Receipt)).Append(' ').Append(d.Receipt.Number > 0 ? "№" + d.Receipt.Number.ToString(CultureInfo.InvariantCulture) : "—");
        if (d.Issued is { Length: > 0 } issued) sb.Append("<br>").Append(E(l.Date)).Append(' ').Append(E(issued));
        sb.Append("</p><table>");
        foreach (var line in d.Lines)
            sb.Append("<tr><td>").Append(E(line.Name))
                .Append(string.IsNullOrWhiteSpace(line.Options) ? "" : "<br><small>" + E(line.Options) + "</small>")
                .Append("</td><td class=\"q\">×").Append(line.Qty.ToString("0.###", CultureInfo.InvariantCulture)).Append("</td></tr>");
        sb.Append("</table>");
        if (d.Kind == GiftReceiptKind.Exchange && ExchangeUntil(d.Receipt.IssuedAt, d.ExchangeDays, null) is { } until)
            sb.Append("<p><b>").Append(E(l.ExchangeUntil)).Append(' ').Append(E(until.ToString("d", CultureInfo.CurrentCulture))).Append("</b></p>");
        if (Code(d.Receipt) is { } code)
            sb.Append("<p class=\"c\">").Append(barcodeSvg ?? "").Append("<br>").Append(E(l.Code)).Append(": ").Append(E(code)).Append("</p>");
        sb.Append("<p><small>").Append(E(l.Hint)).Append("<br>").Append(E(l.Notice));
        if (!string.IsNullOrWhiteSpace(note)) sb.Append("<br>").Append(E(note));
        return sb.Append("</small></p></body></html>").ToString();
    }

    /// <summary>The code as a Code 128 barcode in SVG; an empty string when the code cannot be drawn.</summary>
    public static string BarcodeSvg(string code)
    {
        if (Barcodes.Linear(code, Symbology.Code128) is not { } bars) return "";
        var sb = new StringBuilder()
            .Append("<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"").Append(bars.Width * 2).Append("\" height=\"60\" viewBox=\"0 0 ")
            .Append(bars.Width).Append(" 30\" shape-rendering=\"crispEdges\">");
        for (var x = 0; x < bars.Width; x++)
            if (bars.Modules[x]) sb.Append("<rect x=\"").Append(x).Append("\" width=\"1\" height=\"30\"/>");
        return sb.Append("</svg>").ToString();
    }

    private static string Check(string receiptId) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(receiptId)))[..4];

    private static PrintLine Text(string text, string? align = null, bool bold = false, int? size = null) =>
        new() { Type = "text", Text = text, Align = align, Bold = bold, Size = size };

    private static PrintLine Cols(string left, string right, bool bold = false) =>
        new() { Type = "cols", Left = left, Right = right, Bold = bold };
}
