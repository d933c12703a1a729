using System.Globalization;

namespace Garvora.UI.Localization;

/// <summary>
/// The UI language of the process: the system language unless a per-device override is set.
/// Changing the override raises <see cref="Changed"/>; <see cref="Choose"/> also hands the choice
/// to <see cref="Persist"/> so it survives a restart.
/// </summary>
public static class GarvoraLanguage
{
    /// <summary>The language every table falls back to.</summary>
    public const string Fallback = "en";

    private static string? _override;

    /// <summary>Raised after the effective language may have changed.</summary>
    public static event EventHandler? Changed;

    /// <summary>Saves a chosen override (null = follow the system); set once at start-up.</summary>
    public static Action<string?>? Persist { get; set; }

    /// <summary>The per-device override, or null when the UI follows the system language.</summary>
    public static string? Override => _override;

    /// <summary>Base code of the operating system's UI language ("ru" for ru-RU).</summary>
    public static string System => Key(CultureInfo.CurrentUICulture.Name) is { Length: > 0 } k ? k : Fallback;

    /// <summary>The effective language code: the override, else the system language when the UI has it, else English.</summary>
    public static string Current => _override ?? (Of(System)?.Code ?? Fallback);

    /// <summary>The description of <see cref="Current"/>.</summary>
    public static LanguageInfo CurrentInfo => Of(Current) ?? GarvoraLanguages.All[0];

    /// <summary>Culture for dates and numbers in <see cref="Current"/>; invariant when .NET does not know it.</summary>
    public static CultureInfo Culture
    {
        get
        {
            try { return CultureInfo.GetCultureInfo(Current); }
            catch (CultureNotFoundException) { return CultureInfo.InvariantCulture; }
        }
    }

    /// <summary>Base language of a locale, lower case: "en-US", "EN" and "en_GB" give "en"; null or blank gives "".</summary>
    public static string Key(string? locale)
    {
        var s = (locale ?? "").Trim();
        var cut = s.IndexOfAny(['-', '_']);
        return (cut >= 0 ? s[..cut] : s).ToLowerInvariant();
    }

    /// <summary>The UI language for a locale, or null when the UI has no such language.</summary>
    public static LanguageInfo? Of(string? locale)
    {
        var key = Key(locale);
        return Array.Find(GarvoraLanguages.All, l => l.Code == key);
    }

    /// <summary>Sets the override for this run only (not saved). An unknown code clears it.</summary>
    public static void SetOverride(string? code)
    {
        var next = Of(code)?.Code;
        if (next == _override) return;
        _override = next;
        Changed?.Invoke(null, EventArgs.Empty);
    }

    /// <summary>The user's pick: sets the override and saves it through <see cref="Persist"/>.</summary>
    public static void Choose(string? code)
    {
        SetOverride(code);
        Persist?.Invoke(_override);
    }
}
