namespace DravaTra.Money;

/// <summary>Helpers the money texts share: the language pick and "{key}" substitution.</summary>
public static class MoneyTexts
{
    /// <summary>True for Russian locales ("ru", "ru-RU").</summary>
    public static bool IsRu(string? locale) => (locale ?? "").StartsWith("ru", StringComparison.OrdinalIgnoreCase);

    /// <summary>Replaces each "{key}" in <paramref name="template"/> with its value.</summary>
    public static string Fill(string template, params (string Key, string Value)[] values) =>
        values.Aggregate(template, (s, v) => s.Replace("{" + v.Key + "}", v.Value, StringComparison.Ordinal));

    public static string Fill(string template, string key, string value) => Fill(template, (key, value));
}
