using System.Text.Json.Nodes;

namespace DravaTra.Controller;

/// <summary>Pay later (instalments) through the online payment providers: which providers offer it, their plans' names, the bill link.</summary>
public static class BnplPay
{
    /// <summary>
    /// The ready providers that offer instalments: their status (at the top level or under <c>providers</c>) carries
    /// <c>bnpl: true</c> or a non-empty <c>bnplMethods</c> list.
    /// </summary>
    public static IReadOnlyList<string> Providers(IReadOnlyList<string> ready, JsonObject? statuses) =>
        [.. ready.Where(p => Status(statuses, p) is { } s
            && (s["bnpl"] is JsonValue b && b.TryGetValue(out bool on) && on || s["bnplMethods"] is JsonArray { Count: > 0 }))];

    /// <summary>The instalment plans' names of those providers, once each, in provider order; a provider without names stands by its id.</summary>
    public static IReadOnlyList<string> MethodNames(IReadOnlyList<string> providers, JsonObject? statuses)
    {
        var names = new List<string>();
        foreach (var p in providers)
        {
            var own = (Status(statuses, p)?["bnplMethods"] as JsonArray ?? [])
                .Select(m => m is JsonObject o ? o["name"]?.ToString() : m?.ToString())
                .Where(n => !string.IsNullOrWhiteSpace(n)).Select(n => n!.Trim()).ToList();
            foreach (var n in own.Count > 0 ? own : [p])
                if (!names.Contains(n, StringComparer.OrdinalIgnoreCase)) names.Add(n);
        }
        return names;
    }

    /// <summary>The bill link opened on the instalment choice (<c>pay=bnpl</c> added to its query).</summary>
    public static string BillUrl(string url) =>
        url.Contains("pay=bnpl", StringComparison.Ordinal) ? url : url + (url.Contains('?') ? "&" : "?") + "pay=bnpl";

    private static JsonObject? Status(JsonObject? statuses, string provider) =>
        (statuses?["providers"] as JsonObject ?? statuses)?[provider] as JsonObject;
}
