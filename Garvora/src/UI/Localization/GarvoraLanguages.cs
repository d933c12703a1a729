namespace Garvora.UI.Localization;

/// <summary>A UI language: its base code and its name written in that language.</summary>
public sealed record LanguageInfo(string Code, string Name);

/// <summary>The languages the UI can be switched to, in picker order.</summary>
public static class GarvoraLanguages
{
    /// <summary>English first: it is the fallback of every table.</summary>
    public static readonly LanguageInfo[] All =
    [
        new("en", "English"),
        new("ru", "Русский"),
        new("ka", "ქართული"),
    ];
}
