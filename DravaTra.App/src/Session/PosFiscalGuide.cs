using System.Globalization;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Garvora.UI.Localization;

namespace DravaTra.App.Session;

/// <summary>
/// Reads the fiscal guide (<see cref="PosFiscalGuideData"/>): which failure a register's answer names, what
/// the cashier can do about it in their language, and the wording of the fiscal panels. A language the
/// guide lacks reads as English; a key missing there too reads as the key itself.
/// </summary>
public static class PosFiscalGuide
{
    private const string Fallback = "en";
    private const string UnknownCode = "unknown";

    private static readonly Lazy<Data> Parsed = new(Load);

    /// <summary>A text of the fiscal panels (X/Z reports, cash in/out, shift status).</summary>
    public static string Panel(string key, string? lang) => Text(Parsed.Value.Panel, key, lang);

    /// <summary>A text of the failure sheet and its confirmations.</summary>
    public static string Label(string key, string? lang) => Text(Parsed.Value.Labels, key, lang);

    /// <summary>Replaces each <c>{name}</c> of <paramref name="template"/>; a name without a value stays as written.</summary>
    public static string Fill(string template, params (string Name, object? Value)[] values)
    {
        foreach (var (name, value) in values)
            template = template.Replace("{" + name + "}", Convert.ToString(value, CultureInfo.InvariantCulture) ?? "", StringComparison.Ordinal);
        return template;
    }

    /// <summary>True when a Z report's answer leaves unknown whether the day was closed (no answer, a lost link).</summary>
    public static bool IsZOutcomeUnknown(string? error) =>
        !string.IsNullOrWhiteSpace(error) && Parsed.Value.ZUnknown?.IsMatch(error) == true;

    /// <summary>
    /// The guide for a register's failure: the first rule whose pattern matches <paramref name="rawError"/>
    /// names it (none matching: <c>unknown</c>); its behaviour says what the sheet offers, its content in
    /// <paramref name="lang"/> what happened and what to do. The answer itself, without a leading
    /// <c>FAIL:</c> / <c>ERROR:</c>, is kept for support.
    /// </summary>
    public static FiscalFailureGuide Guide(string? rawError, string? lang)
    {
        var data = Parsed.Value;
        var raw = Remainder(rawError);
        var code = raw.Length == 0 ? UnknownCode
            : data.Rules.FirstOrDefault(r => r.Pattern.IsMatch(raw)).Code ?? UnknownCode;
        var how = data.Behaviour[code] as JsonObject ?? data.Behaviour[UnknownCode] as JsonObject;
        var what = Pick(data.Content, lang)?[code] as JsonObject
            ?? data.Content[Fallback]?[code] as JsonObject
            ?? data.Content[Fallback]?[UnknownCode] as JsonObject;
        var steps = (what?["steps"] as JsonArray)?.Select(s => s?.GetValue<string>()).OfType<string>().ToList() ?? [];
        bool Flag(string name) => how?[name] is JsonValue v && v.TryGetValue(out bool b) && b;
        return new FiscalFailureGuide(code,
            what?["title"]?.GetValue<string>() ?? code,
            what?["cause"]?.GetValue<string>() ?? "",
            steps,
            Flag("atRegister"), Flag("offerZReport"), Flag("offerRetry"), Flag("offerZThenRetry"),
            Flag("zAckHintOnFail"), raw)
        {
            OfferCancelThenRetry = Flag("offerCancelThenRetry"),
        };
    }

    /// <summary>The answer trimmed, with one leading <c>FAIL:</c> or <c>ERROR:</c> taken off.</summary>
    private static string Remainder(string? rawError)
    {
        var t = (rawError ?? "").Trim();
        foreach (var prefix in new[] { "FAIL:", "ERROR:" })
            if (t.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) return t[prefix.Length..].Trim();
        return t;
    }

    private static string Text(JsonObject texts, string key, string? lang) =>
        (Pick(texts, lang)?[key] ?? texts[Fallback]?[key])?.GetValue<string>() ?? key;

    /// <summary>The part of <paramref name="byLang"/> for the base language of <paramref name="lang"/>; null when it has none.</summary>
    private static JsonObject? Pick(JsonObject byLang, string? lang) => byLang[GarvoraLanguage.Key(lang)] as JsonObject;

    private static Regex? Pattern(JsonNode? rule)
    {
        if (rule?["pattern"]?.GetValue<string>() is not { Length: > 0 } pattern) return null;
        var flags = rule["flags"]?.GetValue<string>() ?? "";
        return new Regex(pattern, RegexOptions.CultureInvariant
            | (flags.Contains('i') ? RegexOptions.IgnoreCase : RegexOptions.None));
    }

    private static Data Load()
    {
        var root = JsonNode.Parse(PosFiscalGuideData.Json)!.AsObject();
        var rules = (root["rules"] as JsonArray ?? [])
            .Select(r => (Code: r?["code"]?.GetValue<string>(), Pattern: Pattern(r)))
            .Where(r => r.Code is not null && r.Pattern is not null)
            .Select(r => (r.Code, r.Pattern!))
            .ToList();
        return new Data(rules, Pattern(root["zUnknown"]),
            root["behaviour"] as JsonObject ?? [], root["content"] as JsonObject ?? [],
            root["labels"] as JsonObject ?? [], root["panel"] as JsonObject ?? []);
    }

    private sealed record Data(IReadOnlyList<(string? Code, Regex Pattern)> Rules, Regex? ZUnknown,
        JsonObject Behaviour, JsonObject Content, JsonObject Labels, JsonObject Panel);
}
