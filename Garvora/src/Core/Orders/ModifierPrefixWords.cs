namespace Garvora.Core.Orders;

/// <summary>The words of modifier prefixes ("no", "light", "extra", "double", "side") in the UI language.</summary>
public static class ModifierPrefixWords
{
    /// <summary>The word of <paramref name="code"/>; an unknown code is shown as it is.</summary>
    public static string Word(string code, string locale) => code switch
    {
        "no" => OrderWords.Pick(locale, "No", "Без", "გარეშე"),
        "light" => OrderWords.Pick(locale, "Light", "Немного", "ცოტა"),
        "extra" => OrderWords.Pick(locale, "Extra", "Побольше", "მეტი"),
        "double" => OrderWords.Pick(locale, "Double", "Двойной", "ორმაგი"),
        "side" => OrderWords.Pick(locale, "On the side", "Отдельно", "ცალკე"),
        _ => code,
    };

    /// <summary>The option's name with its prefix word in front ("No onion"); the bare name without a prefix.</summary>
    public static string Label(string name, string? prefix, string locale) =>
        string.IsNullOrEmpty(prefix) ? name : Word(prefix, locale) + " " + name;
}
