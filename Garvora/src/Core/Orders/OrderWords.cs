namespace Garvora.Core.Orders;

/// <summary>Picks the wording of a UI language: "ru", "ka", or English for anything else.</summary>
internal static class OrderWords
{
    public static string Lang(string? locale)
    {
        var s = (locale ?? "").Trim().ToLowerInvariant();
        var cut = s.IndexOfAny(['-', '_']);
        return (cut >= 0 ? s[..cut] : s) switch { "ru" => "ru", "ka" => "ka", _ => "en" };
    }

    public static string Pick(string? locale, string en, string ru, string ka) =>
        Lang(locale) switch { "ru" => ru, "ka" => ka, _ => en };
}
