/*
 * Builds the localized display text for a screen-size classification, including the class name,
 * where the size came from, a combined status line and a diagonal label. Name and Source are the
 * building blocks that Status and DiagSource join with separators. Conflict and Choice look up
 * size classes and turn the result into a warning string or a label for a selection.
 */
using DravaTra.App.Strings;
using DravaTra.Catalog;
using DravaTra.Data;

namespace DravaTra.App.Session;

/// <summary>לייבלים וסטטוס לכיתות גודל מסך.</summary>
public static class PosScreenSizeTexts
{
    /// <summary>
    /// Any id other than the four listed falls back to the monitor word, and the class label is
    /// then appended after a space.
    /// </summary>
    public static string Name(PosScreenSizeClass c) => c.Id switch
    {
        "phone" => PosAppStrings.WinScreenSizePhone,
        "small-tablet" => PosAppStrings.WinScreenSizeSmallTablet,
        "tablet" => PosAppStrings.WinScreenSizeTablet,
        "terminal" => PosAppStrings.WinScreenSizeTerminal,
        _ => PosAppStrings.WinScreenSizeMonitor,
    } + " " + c.Label;

    /// <summary>
    /// A manual diagonal overrides the Source value, and any unmatched source reads as estimated.
    /// </summary>
    public static string Source(PosScreenSize s) => s.ManualDiagonal ? PosAppStrings.WinScreenDiagManual
        : s.Source switch
        {
            PosScreenSizeSource.FromPassportDiag => PosAppStrings.WinScreenDiagPassport,
            PosScreenSizeSource.Manual => PosAppStrings.WinScreenSizeManual,
            _ => PosAppStrings.WinScreenSizeEstimated,
        };

    public static string Status(PosScreenSize s) => Name(s.Class) + " · " + Source(s);

    /// <summary>מקור האבחנה בצגים: «6.1″ · από διαβατήριο».</summary>
    public static string DiagSource(PosScreenSize s)
    {
        // When no diagonal is known, only the source label is returned, with no number or
        // separator.
        if (s.DiagonalIn is not { } diag) return Source(s);
        return PosScreenDiag.Format(diag) + "″ · " + Source(s);
    }

    /// <summary>אזהרת קונפליקט למסלול הטאצ' נבחר; null כשאין.</summary>
    public static string? Conflict(double? passportDiagIn, string choice)
    {
        // A warning is built only when the class check yields a device/chosen pair; otherwise the
        // caller gets null.
        if (PosScreenSizeClass.Conflict(passportDiagIn, choice) is var (dev, chosen))
            return PosAppStrings.WinScreenSizeConflict(dev.Label, chosen.Label);
        return null;
    }

    /// <summary>לייבל לבחירה ידנית: אוטומטי → «Αυτόματο», או שם כיתה.</summary>
    public static string Choice(string id)
    {
        var c = PosScreenSizeClass.ById(id);
        // An id that matches no class, such as the automatic option, gets the automatic label.
        return c == null ? PosAppStrings.WinTouchAuto : c.Label;
    }
}
