using DravaTra.Catalog;
using Garvora.UI.Localization;

namespace Garvora.UI.Strings;

/// <summary>Texts of a «site or own value» chooser in one language.</summary>
public sealed class PosCatalogChoiceStrings
{
    private readonly string _lang;
    private PosCatalogChoiceStrings(string lang) => _lang = lang;

    public static PosCatalogChoiceStrings For(string lang) => new(lang);

    private string T(string key) => GarvoraStrings.Own.Get(key, _lang);

    /// <summary>The chip that follows the site.</summary>
    public string Site => T("PosChoiceSite");

    /// <summary>Where the value in force comes from: «As on the site: X», or «Own: X (site: Y)».</summary>
    public string Source<TValue>(PosChoice<TValue> choice, Func<TValue, string> name) where TValue : struct =>
        choice.FollowsSite
            ? GarvoraStringTable.Fill(T("PosChoiceFromSite"), [("value", name(choice.Site))])
            : GarvoraStringTable.Fill(T("PosChoiceOwn"), [("value", name(choice.Value)), ("site", name(choice.Site))]);
}
