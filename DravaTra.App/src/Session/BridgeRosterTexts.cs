/*
 * Maps bridge device roles and health states to localized strings and icon glyphs for the device
 * roster, and builds a card subtitle from a device's role and model. Role, Glyph and Health are
 * pure switches over the enums, and Subtitle reuses Role.
 */
using DravaTra.App.Strings;
using DravaTra.Bridge;

namespace DravaTra.App.Session;

/// <summary>
/// Unlisted enum values fall back to the Other name and a generic glyph, while Health returns null
/// so the caller shows no badge. The three general and receipt or kitchen printer roles share one
/// glyph, but LabelPrinter has its own. In Subtitle, the model is dropped when it is null or
/// already appears in the name, ignoring case. For example, with name "Printer XP-58" and model
/// "xp-58" the subtitle is the role alone; otherwise it reads "Role · Model".
/// </summary>
public static class BridgeRosterTexts
{
    /// <summary>Localized device role name</summary>
    public static string Role(BridgeDeviceRole r) => r switch
    {
        BridgeDeviceRole.Fiscal => PosAppStrings.WinBridgeRoleFiscal,
        BridgeDeviceRole.Terminal => PosAppStrings.WinBridgeRoleTerminal,
        BridgeDeviceRole.ReceiptPrinter => PosAppStrings.WinBridgeRoleReceiptPrinter,
        BridgeDeviceRole.KitchenPrinter => PosAppStrings.WinBridgeRoleKitchenPrinter,
        BridgeDeviceRole.LabelPrinter => PosAppStrings.WinBridgeRoleLabelPrinter,
        BridgeDeviceRole.Printer => PosAppStrings.WinBridgeRolePrinter,
        BridgeDeviceRole.Drawer => PosAppStrings.WinBridgeRoleDrawer,
        BridgeDeviceRole.Scale => PosAppStrings.WinBridgeRoleScale,
        BridgeDeviceRole.Scanner => PosAppStrings.WinBridgeRoleScanner,
        BridgeDeviceRole.Display => PosAppStrings.WinBridgeRoleDisplay,
        BridgeDeviceRole.Egais => PosAppStrings.WinBridgeRoleEgais,
        BridgeDeviceRole.Pour => PosAppStrings.WinBridgeRolePour,
        _ => PosAppStrings.WinBridgeRoleOther,
    };

    /// <summary>Short icon for device card</summary>
    public static string Glyph(BridgeDeviceRole r) => r switch
    {
        BridgeDeviceRole.Fiscal => "\U0001F9FE",
        BridgeDeviceRole.Terminal => "\U0001F4B3",
        BridgeDeviceRole.ReceiptPrinter or BridgeDeviceRole.KitchenPrinter or BridgeDeviceRole.Printer => "\U0001F5A8",
        BridgeDeviceRole.LabelPrinter => "\U0001F3F7",
        BridgeDeviceRole.Drawer => "\U0001F4B5",
        BridgeDeviceRole.Scale => "\u2696",
        BridgeDeviceRole.Scanner => "\u25A5",
        BridgeDeviceRole.Display => "\U0001F5A5",
        BridgeDeviceRole.Egais => "\U0001F377",
        BridgeDeviceRole.Pour => "\U0001F6B0",
        _ => "\U0001F50C",
    };

    /// <summary>State badge: null for unknown state — nothing to show</summary>
    public static string? Health(BridgeDeviceHealth h) => h switch
    {
        BridgeDeviceHealth.Ok => PosAppStrings.WinBridgeStateReady,
        BridgeDeviceHealth.Warning => PosAppStrings.WinBridgeStateWarning,
        BridgeDeviceHealth.Error => PosAppStrings.WinBridgeStateError,
        BridgeDeviceHealth.Offline => PosAppStrings.WinBridgeStateOffline,
        _ => null,
    };

    /// <summary>Subtitle = role. Model in subtitle only if it's not a duplicate of the name</summary>
    public static string Subtitle(BridgeRosterDevice d)
        => d.Model is null || d.Name.Contains(d.Model, StringComparison.OrdinalIgnoreCase)
            ? Role(d.Role)
            : Role(d.Role) + " · " + d.Model;
}
