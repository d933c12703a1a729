using Garvora.UI.Localization;

namespace Garvora.UI.Strings;

/// <summary>Texts of the till's theme section («Site / Own») in one language.</summary>
public sealed class PosThemeStrings
{
    private readonly string _lang;
    private PosThemeStrings(string lang) => _lang = lang;

    /// <summary>The texts in <paramref name="lang"/> (English where the catalogue lacks one).</summary>
    public static PosThemeStrings For(string lang) => new(lang);

    private string T(string key) => GarvoraStrings.Own.Get(key, _lang);

    public string Title => T("PosThemeTitle");
    public string Site => T("PosThemeSite");
    public string Own => T("PosThemeOwn");
    public string OwnHint => T("PosThemeOwnHint");

    /// <summary>«Now: {name}» under the site choice.</summary>
    public string Now(string name) => GarvoraStringTable.Fill(T("PosThemeNow"), [("name", name)]);

    /// <summary>A theme's name in this language; the English name when the catalogue has none for the id.</summary>
    public string Name(string id, string nameEn) => GarvoraStrings.Own.Find("PosThemeName." + id, _lang) ?? nameEn;
}
