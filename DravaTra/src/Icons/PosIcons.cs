/*
 * Keeps a fixed table that maps each icon name to 24×24 SVG outline path data, and turns stored
 * icon keys back into those names. PathData reads the table directly. TryParse cuts a key down to
 * its letters and digits and lets the enum parser match it regardless of case, with extra checks
 * so that numeric strings do not pass as enum values. The table is built once in a static
 * initializer and is only read after that.
 */
namespace DravaTra.Icons;

/// <summary>
/// The till's own glyphs: 24×24 outline paths (drawn with the icon stroke) for every
/// <see cref="PosIconName"/>, and icon keys as designs store them ("credit-card", "CreditCard").
/// </summary>
public static class PosIcons
{
    /// <summary>
    /// Keyed by enum value. PathData indexes it with no fallback, so an enum member with no entry
    /// here throws KeyNotFoundException when it is drawn.
    /// </summary>
    private static readonly Dictionary<PosIconName, string> Paths = new()
    {
        [PosIconName.Archive] = "M3 4h18v4H3z M5 8v12h14V8 M10 12h4",
        [PosIconName.Card] = "M3 6h18v12H3z M3 10h18",
        [PosIconName.Cash] = "M2 6h20v12H2z M12 9a3 3 0 1 0 0 6a3 3 0 1 0 0-6 M5 9v6 M19 9v6",
        [PosIconName.Close] = "M6 6L18 18 M18 6L6 18",
        [PosIconName.Copy] = "M8 8h12v12H8z M4 16V4h12",
        [PosIconName.Corporate] = "M4 21V3h10v18 M14 9h6v12 M2 21h20 M7 7h4 M7 11h4 M7 15h4",
        [PosIconName.CreditCard] = "M2 5h20v14H2z M2 9h20 M6 15h4",
        [PosIconName.Debt] = "M6 2h9l5 5v15H6z M15 2v5h5 M9 14h6",
        [PosIconName.DeliveryOrder] = "M1 6h13v10H1z M14 10h4l3 3v3h-7 M5 19a2 2 0 1 0 0-4a2 2 0 1 0 0 4 M17 19a2 2 0 1 0 0-4a2 2 0 1 0 0 4",
        [PosIconName.Design] = "M3 21l4-1L18 9l-3-3L4 17z M14 6l3 3 M16 4l2-2 4 4-2 2",
        [PosIconName.Device] = "M3 4h18v12H3z M8 20h8 M12 16v4",
        [PosIconName.Display] = "M2 5h20v12H2z M7 21h10 M9 17l-1 4 M15 17l1 4",
        [PosIconName.Edit] = "M4 20h4L18 10l-4-4L4 16z M13 7l4 4",
        [PosIconName.External] = "M14 4h6v6 M20 4L10 14 M18 14v6H4V6h6",
        [PosIconName.FiscalDevice] = "M6 9V3h12v6 M4 9h16v8H4z M7 14h10v7H7z",
        [PosIconName.GiftCard] = "M3 8h18v4H3z M5 12v9h14v-9 M12 8v13 M12 8c-2-4-6-4-6-1s4 1 6 1c2 0 6 2 6-1s-4-3-6 1",
        [PosIconName.Keyboard] = "M2 6h20v12H2z M6 10h1 M10 10h1 M14 10h1 M18 10h1 M7 14h10",
        [PosIconName.Lock] = "M5 11h14v10H5z M8 11V7a4 4 0 0 1 8 0v4 M12 15v2",
        [PosIconName.MonetizationOn] = "M12 2a10 10 0 1 0 0 20a10 10 0 1 0 0-20 M15 9c0-1-1-2-3-2s-3 1-3 2 1 2 3 2 3 1 3 2-1 2-3 2-3-1-3-2 M12 5v2 M12 15v2",
        [PosIconName.OpenDrawer] = "M3 10h18v10H3z M5 10l2-6h10l2 6 M9 15h6",
        [PosIconName.Palette] = "M12 3a9 9 0 1 0 0 18c1 0 2-1 2-2s-1-2 0-3 3 0 4 0a3 3 0 0 0 3-3c0-5-4-10-9-10 M7 12h1 M9 8h1 M15 8h1",
        [PosIconName.Receipt] = "M6 2h12v20l-3-2-3 2-3-2-3 2z M9 7h6 M9 11h6 M9 15h4",
        [PosIconName.Restaurant] = "M7 2v20 M4 2v6a3 3 0 0 0 6 0V2 M17 22V2c-2 0-3 3-3 7h3",
        [PosIconName.Save] = "M4 4h13l3 3v13H4z M7 4v5h9V4 M8 20v-6h8v6",
        [PosIconName.Shield] = "M12 2l8 3v6c0 5-3 9-8 11-5-2-8-6-8-11V5z",
        [PosIconName.Shift] = "M12 3a9 9 0 1 0 0 18a9 9 0 1 0 0-18 M12 7v5l3 3",
        [PosIconName.SplitPayment] = "M4 4h7v16H4z M13 4h7v16h-7z",
        [PosIconName.StickyNote2] = "M4 4h16v10l-6 6H4z M14 20v-6h6",
        [PosIconName.Stock] = "M3 13h8v8H3z M13 13h8v8h-8z M8 3h8v8H8z",
        [PosIconName.Sync] = "M4 12a8 8 0 0 1 14-5l2 2 M20 4v5h-5 M20 12a8 8 0 0 1-14 5l-2-2 M4 20v-5h5",
        [PosIconName.Tip] = "M12 21s-8-5-8-11a4 4 0 0 1 8-1a4 4 0 0 1 8 1c0 6-8 11-8 11z",
    };

    /// <summary>The glyph's path data (SVG path syntax on a 24×24 box).</summary>
    public static string PathData(PosIconName name) => Paths[name];

    /// <summary>
    /// The icon a stored key names, ignoring case, dashes, underscores and spaces ("credit_card",
    /// "credit-card", "CreditCard"); false for a key the set does not have.
    /// </summary>
    public static bool TryParse(string? key, out PosIconName name)
    {
        // Dropping every character that is not a letter or digit turns "credit_card",
        // "credit-card" and "Credit Card" into "creditcard", which the case-insensitive parse
        // below maps to CreditCard; a null key becomes empty and is refused.
        var flat = string.Concat((key ?? "").Where(char.IsLetterOrDigit));
        // Set before the checks because they short-circuit and Enum.TryParse may never run, so a
        // false result always leaves the default value.
        name = default;
        // Enum.TryParse also accepts plain numbers such as "3" and returns that numeric value, so
        // all-digit keys are refused first, and IsDefined keeps only declared members.
        return flat.Length > 0 && !flat.All(char.IsDigit) && Enum.TryParse(flat, true, out name) && Enum.IsDefined(name);
    }
}
