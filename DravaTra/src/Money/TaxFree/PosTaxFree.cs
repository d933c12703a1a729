using System.Globalization;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using DravaTra.Money.GiftReceipt;
using Garvora.Core.Support;

namespace DravaTra.Money.TaxFree;

/// <summary>
/// Tax-free (VAT refund to tourists): the country rules, which receipt lines count, the minimum purchase, the
/// tourist's details, the bodies of issue and void, and the A4 sheet printed from the browser. A seller's own
/// document (<c>self</c>) or an operator's form (Global Blue, Planet, another) is issued on a registered sale.
/// </summary>
public static class PosTaxFree
{
    private static readonly string[] AllOperators = ["self", "globalBlue", "planet", "other"];
    private static readonly string[] Eaeu = ["RU", "AM", "BY", "KZ", "KG"];

    private static readonly Dictionary<string, TaxFreeCountryRule> Rules = new TaxFreeCountryRule[]
    {
        new("RU", "НК РФ ст. 169.1", true, 10_000m, true, AllOperators, LatinName: true, ExcludeExcise: true, BlockedPassports: Eaeu),
        new("DE", "UStG § 6 (3a)", true, 50.01m, true, AllOperators),
        new("FR", "CGI art. 262-0 bis", true, 100.01m, true, AllOperators),
        new("IT", "DPR 633/72 art. 38-quater", true, 70.01m, true, AllOperators),
        new("AT", "UStG 1994 § 7", true, 75.01m, true, AllOperators),
        new("PL", "Ustawa o VAT art. 126", true, 200m, true, AllOperators),
        new("CZ", "Zákon o DPH § 84", true, 2_001m, true, AllOperators),
        new("ES", "Ley 37/1992 art. 21.2", true, null, true, AllOperators),
    }.ToDictionary(r => r.Country, StringComparer.OrdinalIgnoreCase);

    /// <summary>The country's rule; null for a country without one.</summary>
    public static TaxFreeCountryRule? RuleOf(string? country) => country is null ? null : Rules.GetValueOrDefault(country.Trim());

    /// <summary>The operators offered in the country.</summary>
    public static IReadOnlyList<string> OperatorsFor(string? country) => RuleOf(country)?.Operators ?? AllOperators;

    /// <summary>The seller's own document when the location makes its forms itself, an operator's form otherwise.</summary>
    public static string KindOf(TaxFreeSettings settings, string? country) =>
        settings.Operator == "self" && OperatorsFor(country).Contains("self") ? "document" : "operator";

    /// <summary>Checks a receipt: which lines count, the sums, and whether a form can be issued for it.</summary>
    public static TaxFreeCheck Check(TaxFreeReceipt receipt, IReadOnlyList<TaxFreeReceipt> receipts, TaxFreeSettings settings, string? country)
    {
        var rule = RuleOf(country);
        var refunded = receipts.Where(x => x.Type == "refund" && x.OriginalReceiptId == receipt.Id)
            .SelectMany(x => x.Items).Select(i => i.Idx).ToHashSet();
        var approx = false;
        var lines = new List<TaxFreeLine>();
        foreach (var i in receipt.Items)
        {
            var vat = i.Vat ?? (i.VatRatePct is > 0 and var rate ? Math.Round(i.Total * rate / (100 + rate), 2, MidpointRounding.AwayFromZero) : 0m);
            string? excluded = i.Kind == "service" ? "service"
                : i.Kind == "excise" && rule?.ExcludeExcise == true ? "excise"
                : refunded.Contains(i.Idx) ? "refunded"
                : vat <= 0 ? "noVat" : null;
            if (excluded is null && i.Vat is null) approx = true;
            lines.Add(new TaxFreeLine(i.Idx, i.Name, i.Qty, i.Total, vat, i.VatRatePct, excluded, i.Article));
        }
        var goods = lines.Where(l => l.Excluded is null).ToList();
        var goodsTotal = goods.Sum(l => l.Total);
        var vatTotal = goods.Sum(l => l.Vat);
        (decimal, bool)? threshold = settings.MinTotal is { } own ? (own, settings.MinIncludesVat)
            : rule?.MinTotal is { } min ? (min, rule.MinIncludesVat) : null;
        var block = receipt.Type != "sale" ? "not_sale"
            : receipt.Pending ? "pending"
            : goods.Count == 0 ? "no_lines"
            : threshold is { } th && (th.Item2 ? goodsTotal : goodsTotal - vatTotal) < th.Item1 ? "below_min"
            : null;
        return new TaxFreeCheck(lines, goods, goodsTotal, vatTotal, approx, threshold, block);
    }

    /// <summary>
    /// The tourist's details that are wrong, by field (<c>name</c>, <c>passport</c>, <c>passportCountry</c>) with
    /// the problem (<c>name</c>, <c>nameLatin</c>, <c>passport</c>, <c>eaeu</c>, <c>country</c>); empty when all are right.
    /// The seller's own document wants the name in Latin letters where the country says so.
    /// </summary>
    public static IReadOnlyDictionary<string, string> Validate(TaxFreeTourist tourist, string kind, string? country)
    {
        var rule = RuleOf(country);
        var errors = new Dictionary<string, string>(StringComparer.Ordinal);
        var name = tourist.Name.Trim();
        if (name.Length < 2) errors["name"] = "name";
        else if (kind == "document" && rule?.LatinName == true && name.Any(c => char.IsLetter(c) && c > '\u024F')) errors["name"] = "nameLatin";
        var passport = new string(tourist.Passport.Where(c => !char.IsWhiteSpace(c)).ToArray());
        if (passport.Length is < 5 or > 20 || !passport.All(char.IsAsciiLetterOrDigit)) errors["passport"] = "passport";
        var pc = tourist.PassportCountry.Trim().ToUpperInvariant();
        if (pc.Length != 2) errors["passportCountry"] = "country";
        else if (rule?.BlockedPassports?.Contains(pc) == true) errors["passportCountry"] = pc is "RU" or "AM" or "BY" or "KZ" or "KG" ? "eaeu" : "country";
        return errors;
    }

    /// <summary>An operator's form number: 6 to 40 letters, digits, dashes or slashes.</summary>
    public static bool FormNumberOk(string? number)
    {
        var n = (number ?? "").Trim();
        return n.Length is >= 6 and <= 40 && n.All(c => char.IsAsciiLetterOrDigit(c) || c is '-' or '/');
    }

    /// <summary>The operation id of an issue or void attempt; a retry counts up, so it is a new operation.</summary>
    public static string OpId(string receiptId, string op, int attempt) =>
        "tf-" + receiptId + "-" + op + "-" + attempt.ToString(CultureInfo.InvariantCulture);

    /// <summary>The body of an issue: the receipt, who makes the form, its number (an operator's form), the tourist and the goods.</summary>
    public static JsonObject IssueBody(string locationId, string receiptId, string opId, string kind, string op, string? formNumber,
        TaxFreeTourist tourist, TaxFreeCheck check) => new()
    {
        ["locationId"] = locationId,
        ["receiptId"] = receiptId,
        ["opId"] = opId,
        ["kind"] = kind,
        ["operator"] = op,
        ["formNumber"] = kind == "operator" ? formNumber?.Trim() : null,
        ["tourist"] = new JsonObject
        {
            ["name"] = tourist.Name.Trim(),
            ["passport"] = new string(tourist.Passport.Where(c => !char.IsWhiteSpace(c)).ToArray()).ToUpperInvariant(),
            ["passportCountry"] = tourist.PassportCountry.Trim().ToUpperInvariant(),
            ["residenceCountry"] = tourist.ResidenceCountry.Trim().ToUpperInvariant() is { Length: > 0 } rc ? rc : null,
        },
        ["lines"] = new JsonArray([.. check.Goods.Select(l => (JsonNode)l.Idx)]),
        ["goodsTotal"] = check.GoodsTotal,
        ["vatTotal"] = check.VatTotal,
    };

    public static JsonObject VoidBody(string locationId, string receiptId, string opId, string? reason) => new()
    {
        ["locationId"] = locationId,
        ["receiptId"] = receiptId,
        ["opId"] = opId,
        ["reason"] = string.IsNullOrWhiteSpace(reason) ? null : reason.Trim(),
    };

    /// <summary>The code as a Code 128 barcode image of the given height, as an SVG data URL; null when it cannot be drawn.</summary>
    public static string? BarcodeDataUrl(string code, int height)
    {
        var svg = PosGiftReceipt.BarcodeSvg(code);
        if (svg.Length == 0) return null;
        svg = svg.Replace("height=\"60\"", "height=\"" + height.ToString(CultureInfo.InvariantCulture) + "\"", StringComparison.Ordinal);
        return "data:image/svg+xml;base64," + Convert.ToBase64String(Encoding.UTF8.GetBytes(svg));
    }

    /// <summary>The A4 sheet: header, seller, tourist, the goods table with totals, the customs box and the signatures.</summary>
    public static string BuildDocHtml(DocInput d)
    {
        static string E(string? s) => WebUtility.HtmlEncode(s ?? "");
        var l = d.Labels;
        var title = d.Kind == "document" ? l.TitleDocument : l.TitleOperator;
        var sb = new StringBuilder("<!doctype html><html lang=\"").Append(E(d.Locale)).Append("\"><head><meta charset=\"utf-8\"><title>")
            .Append(E(title)).Append("</title><style>@page{size:A4;margin:15mm}body{font:12px sans-serif}h1{font-size:18px}")
            .Append("table{width:100%;border-collapse:collapse}td,th{border:1px solid #444;padding:3px 5px}td.n{text-align:right}")
            .Append(".box{border:1px solid #444;height:90px;margin-top:12px;padding:4px}.sign{margin-top:28px}</style></head>")
            .Append("<body onload=\"window.print()\"><h1>").Append(E(title)).Append("</h1><p>");
        if (d.Number is { Length: > 0 }) sb.Append(E(d.Kind == "document" ? l.Number : l.FormNumber)).Append(": <b>").Append(E(d.Number)).Append("</b> · ");
        sb.Append(E(d.At)).Append("<br>").Append(E(l.Receipt)).Append(" №").Append(d.Receipt.Number.ToString(CultureInfo.InvariantCulture))
            .Append(" · ").Append(E(d.Receipt.IssuedAt));
        if (d.BarcodeUrl is not null) sb.Append("<br><img alt=\"\" src=\"").Append(d.BarcodeUrl).Append("\">");
        sb.Append("</p><p><b>").Append(E(l.Seller)).Append(":</b> ").Append(E(d.SellerName)).Append("<br>").Append(E(l.SellerTaxId)).Append(": ")
            .Append(E(d.SellerTaxId)).Append("<br>").Append(E(l.SellerAddress)).Append(": ").Append(E(d.SellerAddress));
        if (d.Kind != "document") sb.Append("<br>").Append(E(l.Operator)).Append(": ").Append(E(d.OperatorName))
            .Append("<br>").Append(E(l.MerchantId)).Append(": ").Append(E(d.MerchantId));
        sb.Append("</p><p><b>").Append(E(l.Tourist)).Append(":</b> ").Append(E(d.Tourist.Name)).Append("<br>").Append(E(l.Passport)).Append(": ")
            .Append(E(d.Tourist.Passport)).Append("<br>").Append(E(l.PassportCountry)).Append(": ").Append(E(d.Tourist.PassportCountry))
            .Append("<br>").Append(E(l.ResidenceCountry)).Append(": ").Append(E(d.Tourist.ResidenceCountry)).Append("</p><table><tr>");
        foreach (var h in new[] { l.ColNo, l.ColName, l.ColArticle, l.ColUnit, l.ColQty, l.ColVat, l.ColTotal }) sb.Append("<th>").Append(E(h)).Append("</th>");
        sb.Append("</tr>");
        var no = 0;
        foreach (var g in d.Goods)
            sb.Append("<tr><td>").Append(++no).Append("</td><td>").Append(E(g.Name)).Append("</td><td>").Append(E(g.Article)).Append("</td><td>")
                .Append(E(l.UnitPcs)).Append("</td><td class=\"n\">").Append(g.Qty.ToString("0.###", CultureInfo.InvariantCulture))
                .Append("</td><td class=\"n\">").Append(E(d.Money(g.Vat))).Append(g.VatRatePct is { } p ? " (" + p + "%)" : "")
                .Append("</td><td class=\"n\">").Append(E(d.Money(g.Total))).Append("</td></tr>");
        sb.Append("<tr><th colspan=\"5\">").Append(E(l.Total)).Append("</th><th class=\"n\">").Append(E(d.Money(d.VatTotal)))
            .Append("</th><th class=\"n\">").Append(E(d.Money(d.GoodsTotal))).Append("</th></tr></table>");
        if (d.Approx) sb.Append("<p><small>").Append(E(l.ApproxNote)).Append("</small></p>");
        return sb.Append("<div class=\"box\">").Append(E(l.CustomsMark)).Append("</div><p class=\"sign\">").Append(E(l.SellerSign))
            .Append(" ____________________ &nbsp; ").Append(E(l.TouristSign)).Append(" ____________________</p></body></html>").ToString();
    }
}
