namespace Garvora.Orders;

/// <summary>Picks the English, Russian or Georgian word of a paper by its language ("ru-RU", "ka"); English otherwise.</summary>
internal static class PaperWords
{
    public static string Pick(string? lang, string en, string ru, string ka) =>
        (lang ?? "").Split('-', '_')[0].ToLowerInvariant() switch { "ru" => ru, "ka" => ka, _ => en };
}
