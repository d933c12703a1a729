using System.Text.Json.Nodes;
using DravaTra.Controller;
using DravaTra.Design.Draft;
using Garvora.Core.Models;
using Garvora.UI.Theme;

namespace DravaTra.Catalog;

/// <summary>
/// A location's view settings as this register applies them: the appearance (tiles, geometry, catalogue, quick menu,
/// extras, work mode), the screen layout and the workspace resolved for this device. Built from the location's view
/// file (<see cref="Compose"/>) and re-resolved for the device with <see cref="ForDevice"/>.
/// </summary>
public sealed record PosViewSettings
{
    /// <summary>No settings: every default.</summary>
    public static PosViewSettings Empty { get; } = new();

    public string? LocationId { get; init; }

    /// <summary>The file's revision (0 for none).</summary>
    public int Rev { get; init; }

    /// <summary>Where the settings came from: <c>file</c> or <c>default</c>.</summary>
    public string Source { get; init; } = "default";

    /// <summary>The view file as read, kept to re-resolve the screen for another device state.</summary>
    public JsonObject? File { get; init; }

    /// <summary>The appearance object as JSON text (receipt branding, printers and kitchen plans read their parts).</summary>
    public string? AppearanceJson { get; init; }

    public PosScreenView Screen { get; init; } = PosScreenView.None;
    public PosScreenLayout? ScreenLayout { get; init; }

    /// <summary>The layout was derived from the appearance, not saved by anyone.</summary>
    public bool LayoutComputed { get; init; }
    public PosWorkspaceSet? Workspaces { get; init; }
    public PosActiveWorkspace Workspace { get; init; } = PosActiveWorkspace.None;
    public PosTileLook TileLook { get; init; } = PosTileLook.Default;

    /// <summary>Whose tile look stands: the workspace's design, the site's appearance, or the default.</summary>
    public string TileLookOrigin { get; init; } = "default";
    public PosTakingGeometry Geometry { get; init; } = PosTakingGeometry.Default;

    /// <summary>The theme the site set (null: the device's own), and the theme in force on this screen.</summary>
    public string? ThemeSource { get; init; }
    public PosScreenTheme? ActiveTheme { get; init; }

    public PosLayout CatalogView { get; init; } = PosLayout.Tiles;
    public PosCategoryNavMode CategoryNav { get; init; } = PosCategoryNavMode.Strip;
    public int CatalogListColumns { get; init; } = 1;
    public IReadOnlyList<string> TileOrder { get; init; } = [];
    public IReadOnlyDictionary<string, IReadOnlyList<string>> CategoryOrder { get; init; } = new Dictionary<string, IReadOnlyList<string>>();
    public IReadOnlyDictionary<string, PosQuickTile> QuickTiles { get; init; } = new Dictionary<string, PosQuickTile>();
    public IReadOnlyList<IReadOnlyList<string>> QuickMenuTabs { get; init; } = [];
    public Extras MenuExtras { get; init; } = Extras.None;
    public CoursingSettings Coursing { get; init; } = CoursingSettings.Off;
    public Flags ScreenFlags { get; init; } = Flags.None;
    public WorkSettings Work { get; init; } = WorkSettings.Default;

    public bool ShowCodeNumpad { get; init; }
    public bool ShowOrderNote { get; init; } = true;
    public bool ShowOrderTypeToggle { get; init; } = true;
    public bool TouchNumpadAuto { get; init; }
    public bool PrecheckBillCode { get; init; }
    public bool TablePickerButton { get; init; }

    /// <summary>Hours after which an open bill counts as stale; 0 turns the mark off.</summary>
    public int StaleBillHours { get; init; }
    public PosServiceMode? PointServiceMode { get; init; }
    public PosServiceModeSource? PointServiceModeSource { get; init; }
    public JsonObject? CustomerScreen { get; init; }
    public string? ReceiptSecondLanguage { get; init; }

    /// <summary>How many minutes of device logs the register keeps sending; null: the default.</summary>
    public int? DeviceLogsMinutes { get; init; }

    /// <summary>Device kinds the brand switched off here (<see cref="Garvora.Core.Config.BrandPosDevices"/>).</summary>
    public IReadOnlyList<string> DevicesOff { get; init; } = [];

    /// <summary>Menu extras: the variant picker on tap, the shared terminal, the stock shown on tiles.</summary>
    /// <param name="QuickMenuFirstNonEmpty">The quick menu opens on its first tab that has tiles.</param>
    public sealed record Extras(bool SkuPickOnTap, PosSharedTerminal SharedTerminal, PosStockOnTileMode StockOnTile, bool QuickMenuFirstNonEmpty = false)
    {
        public static Extras None { get; } = new(false, PosSharedTerminal.Off, PosStockOnTileMode.Off);
    }

    /// <summary>The screen's switches for catalogue elements that have one (<see cref="PosScreenCatalog.Entry.Flag"/>).</summary>
    public sealed record Flags(IReadOnlyDictionary<string, bool> Values)
    {
        public static Flags None { get; } = new(new Dictionary<string, bool>());

        /// <summary>An element without a flag is always on; one with a flag only when it is set.</summary>
        public bool On(PosScreenCatalog.Entry element) => element.Flag is not { } f || Values.GetValueOrDefault(f);
    }

    /// <summary>The site's work mode: keyboard shortcuts, feedback sounds, auto-lock and the step after payment.</summary>
    /// <param name="InstantPayKeys">The quick-pay keys pay at once, without a confirming press.</param>
    public sealed record WorkSettings(bool KeyboardShortcuts, PosFeedbackSound Sound, int AutoLockMinutes, bool AutoNextAfterPay,
        bool HapticsUnsupported, bool InstantPayKeys = false)
    {
        public static WorkSettings Default { get; } = new(true, PosFeedbackSound.Scans, 0, false, true);
    }

    /// <summary>
    /// Reads a view file: the appearance, the layout (saved, else derived from the appearance), the workspaces, and the
    /// screen resolved for the device (<paramref name="formFactor"/>, <paramref name="deviceId"/>, the cashier's
    /// <paramref name="chosenWorkspace"/>).
    /// </summary>
    public static PosViewSettings Compose(JsonObject file, PosFormFactor? formFactor, string? deviceId, string? chosenWorkspace)
    {
        var a = file["appearance"] as JsonObject ?? new JsonObject();
        var savedLayout = PosDesignLayout.SanitizeLayout(file["screenLayout"]);
        var layoutJson = savedLayout ?? new JsonObject { ["v"] = 1, ["base"] = PosDesignLayout.DerivePart(a, false), ["forms"] = new JsonObject() };
        var extras = a["menuExtras"] as JsonObject;
        var work = a["work"] as JsonObject;
        var view = new PosViewSettings
        {
            LocationId = ViewJson.Str(file["locationId"]),
            Rev = ViewJson.Int(file["rev"]) ?? 0,
            Source = "file",
            File = file,
            AppearanceJson = a.ToJsonString(),
            ScreenLayout = PosScreenLayout.Of(layoutJson),
            LayoutComputed = savedLayout is null,
            Workspaces = PosWorkspaces.Read(file),
            Geometry = PosTakingGeometry.Of(a["geometry"] as JsonObject),
            ThemeSource = ViewJson.Str(a["theme"]),
            CatalogView = ViewJson.Str(a["catalogView"]) == "list" ? PosLayout.List : PosLayout.Tiles,
            CategoryNav = ViewJson.Enum<PosCategoryNavMode>(a["categoryNav"]) ?? PosCategoryNavMode.Strip,
            CatalogListColumns = Math.Clamp(ViewJson.Int(a["catalogListColumns"]) ?? 1, 1, 4),
            TileOrder = ViewJson.Strings(a["tileOrder"]),
            CategoryOrder = a["categoryOrder"] is JsonObject co
                ? co.ToDictionary(p => p.Key, p => ViewJson.Strings(p.Value), StringComparer.Ordinal)
                : new Dictionary<string, IReadOnlyList<string>>(),
            QuickTiles = PosQuickTiles.Read(a["quickTiles"]),
            QuickMenuTabs = a["quickMenuTabs"] is JsonArray tabs ? [.. tabs.Select(ViewJson.Strings)] : [],
            MenuExtras = new Extras(ViewJson.Bool(extras?["skuPickOnTap"]) ?? false, PosSharedTerminal.Of(a["sharedTerminal"] as JsonObject),
                ViewJson.Enum<PosStockOnTileMode>(extras?["stockOnTile"]) ?? PosStockOnTileMode.Off,
                ViewJson.Bool(extras?["quickMenuFirstNonEmpty"]) ?? false),
            Coursing = CoursingSettings.Of(a["coursing"] as JsonObject),
            ScreenFlags = new Flags(a["screenFlags"] is JsonObject sf
                ? sf.Where(p => ViewJson.Bool(p.Value) is not null).ToDictionary(p => p.Key, p => ViewJson.Bool(p.Value)!.Value, StringComparer.Ordinal)
                : new Dictionary<string, bool>()),
            Work = work is null ? WorkSettings.Default : new WorkSettings(
                ViewJson.Bool(work["keyboardShortcuts"]) ?? true,
                ViewJson.Enum<PosFeedbackSound>(work["feedbackSound"]) ?? PosFeedbackSound.Scans,
                Math.Clamp(ViewJson.Int(work["autoLockMinutes"]) ?? 0, 0, 120),
                ViewJson.Bool(work["autoNextAfterPay"]) ?? false,
                ViewJson.Bool(work["hapticsUnsupported"]) ?? true,
                ViewJson.Bool(work["instantPayKeys"]) ?? false),
            ShowCodeNumpad = ViewJson.Bool(a["showCodeNumpad"]) ?? false,
            ShowOrderNote = ViewJson.Bool(a["showOrderNote"]) ?? true,
            ShowOrderTypeToggle = ViewJson.Bool(a["showOrderTypeToggle"]) ?? true,
            TouchNumpadAuto = ViewJson.Bool(a["touchNumpadAuto"]) ?? false,
            PrecheckBillCode = ViewJson.Bool(a["precheckBillCode"]) ?? false,
            TablePickerButton = ViewJson.Bool(a["tablePickerButton"]) ?? false,
            StaleBillHours = Math.Max(0, ViewJson.Int(a["staleBillHours"]) ?? 0),
            PointServiceMode = ViewJson.Str(a["serviceMode"]) switch { "table" or "tables" => PosServiceMode.Table, "counter" => PosServiceMode.Counter, _ => null },
            PointServiceModeSource = ViewJson.Enum<PosServiceModeSource>(a["serviceModeSource"]),
            CustomerScreen = a["customerScreen"]?.DeepClone() as JsonObject,
            ReceiptSecondLanguage = ViewJson.Str(a["receiptSecondLanguage"]) is { Length: > 0 } l ? l : null,
            DevicesOff = ViewJson.Strings(a["devicesOff"]),
            DeviceLogsMinutes = ViewJson.Int(a["deviceLogsMinutes"]) is > 0 and var m ? m : null,
        };
        return view.ForDevice(formFactor, deviceId, [], chosenWorkspace);
    }

    /// <summary>
    /// The settings for this device: the workspace it shows (the cashier's pick, its route, the default …), the screen
    /// resolved from that workspace's layout (else the location's) for <paramref name="formFactor"/>, and the tile look
    /// and theme, the workspace's design over the site's appearance.
    /// </summary>
    public PosViewSettings ForDevice(PosFormFactor? formFactor, string? deviceId, IReadOnlyCollection<string> knownDevices, string? chosenWorkspace)
    {
        var active = PosWorkspaces.Resolve(Workspaces, new PosWorkspaceContext(deviceId, chosenWorkspace, null, knownDevices, "pos", formFactor));
        var ws = active.Workspace;
        var appearance = AppearanceJson is { } text ? JsonNode.Parse(text) as JsonObject : null;
        var designLook = ws?.Design?["tileLook"] as JsonObject;
        var siteLook = appearance?["tileLook"] as JsonObject;
        var layout = ws?.Layout ?? ScreenLayout;
        var layoutJson = ws?.LayoutJson ?? (File is { } f ? PosDesignLayout.SanitizeLayout(f["screenLayout"]) : null);
        return this with
        {
            Workspace = active,
            Screen = PosScreenView.Of(layout, layoutJson, formFactor),
            TileLook = PosTileLook.Of(designLook ?? siteLook),
            TileLookOrigin = designLook is not null ? "workspace" : siteLook is not null ? "site" : "default",
            ActiveTheme = ScreenTheme(ViewJson.Str(ws?.Design?["theme"]) ?? ThemeSource),
            Geometry = PosTakingGeometry.Of(ws?.Design?["geometry"] as JsonObject ?? appearance?["geometry"] as JsonObject),
        };
    }

    /// <summary>The screen theme of a built-in theme id: its accent, and its colours as the palette of its own mode; null for none or an unknown id.</summary>
    private static PosScreenTheme? ScreenTheme(string? id)
    {
        if (DravaTraThemes.ById(id) is not { } t) return null;
        var palette = new PosScreenPalette(t.BgSurface & 0xFFFFFF, t.BgPanel & 0xFFFFFF, t.BgApp & 0xFFFFFF, t.Border & 0xFFFFFF,
            t.TextPrimary & 0xFFFFFF, t.TextMuted & 0xFFFFFF);
        return new PosScreenTheme(t.Accent & 0xFFFFFF, t.IsDark ? null : palette, t.IsDark ? palette : null);
    }
}
