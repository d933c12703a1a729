using System.Text.Json;
using System.Text.Json.Nodes;

namespace DravaTra.Money;

/// <summary>Reads the receipt branding from a location's appearance settings and names an order's channel.</summary>
public static class ReceiptBrandingParser
{
    private static readonly string[] Aggregators = ["aggregator", "wolt", "glovo", "yandex", "deliveroo", "ubereats", "uber", "foodpanda", "bolt"];

    /// <summary>
    /// The branding from the appearance JSON (its "receipt" object, or the root): logoPng,
    /// footerCode, bigTotal, qrOnPrecheck, lines (an array, or an object of arrays by channel with
    /// "default" for the rest). Broken or missing JSON gives <see cref="ReceiptBranding.None"/>.
    /// </summary>
    public static ReceiptBranding ParseAppearance(string? json)
    {
        if (string.IsNullOrWhiteSpace(json)) return ReceiptBranding.None;
        JsonObject? root;
        try { root = JsonNode.Parse(json) as JsonObject; }
        catch (JsonException) { return ReceiptBranding.None; }
        if (root is null) return ReceiptBranding.None;
        var r = root["receipt"] as JsonObject ?? root;
        var channelLines = new Dictionary<string, IReadOnlyList<string>>(StringComparer.Ordinal);
        IReadOnlyList<string> common = [];
        switch (r["lines"])
        {
            case JsonArray a: common = Strings(a); break;
            case JsonObject o:
                foreach (var (k, v) in o)
                    if (v is JsonArray arr)
                    {
                        if (k == "default") common = Strings(arr);
                        else channelLines[k] = Strings(arr);
                    }
                break;
        }
        return new ReceiptBranding
        {
            LogoPng = Text(r["logoPng"]),
            FooterCode = Text(r["footerCode"]),
            BigTotal = Flag(r["bigTotal"]),
            QrOnPrecheck = Flag(r["qrOnPrecheck"]),
            Lines = common,
            ChannelLines = channelLines,
        };
    }

    /// <summary>The paper channel of an order: aggregator sources first, then delivery, pickup, else dine-in.</summary>
    public static string ChannelOf(string? orderType, string? source)
    {
        var src = (source ?? "").ToLowerInvariant();
        if (src.Length > 0 && Aggregators.Any(a => src.Contains(a, StringComparison.Ordinal))) return "aggregator";
        return (orderType ?? "").ToLowerInvariant() switch
        {
            "delivery" => "delivery",
            "pickup" or "takeaway" or "to-go" or "togo" => "pickup",
            _ => "dine-in",
        };
    }

    private static IReadOnlyList<string> Strings(JsonArray a) =>
        a.Select(n => n is JsonValue v && v.TryGetValue<string>(out var s) ? s : null).OfType<string>().ToList();

    private static string? Text(JsonNode? n) => n is JsonValue v && v.TryGetValue<string>(out var s) && s.Length > 0 ? s : null;

    private static bool Flag(JsonNode? n) => n is JsonValue v && v.TryGetValue<bool>(out var b) && b;
}
