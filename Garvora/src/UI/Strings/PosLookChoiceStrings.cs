/*
 * Gives the look-section labels in one language fixed at creation, and every property looks its
 * key up again on each access.
 */
using Garvora.UI.Localization;

namespace Garvora.UI.Strings;

/// <summary>Texts of the till's look section (interface scale, ticket side) in one language.</summary>
public sealed class PosLookChoiceStrings
{
    private readonly string _lang;
    private PosLookChoiceStrings(string lang) => _lang = lang;

    public static PosLookChoiceStrings For(string lang) => new(lang);

    /// <summary>
    /// Reads only Garvora's own catalogue, never an app's registered table; a missing key falls
    /// back to English, then to the key itself.
    /// </summary>
    private string T(string key) => GarvoraStrings.Own.Get(key, _lang);

    public string Scale => T("PosLookScale");
    public string ScaleNormal => T("PosLookScaleNormal");
    public string ScaleLarger => T("PosLookScaleLarger");
    public string Side => T("PosLookSide");
    public string SideRight => T("PosLookSideRight");
    public string SideLeft => T("PosLookSideLeft");
}
