using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using DravaTra.Catalog;
using DravaTra.Design.Look;
using DravaTra.Design.Model;

namespace DravaTra.App.Design.Windows.Money;

/// <summary>The ids, zone ids, window ids, and origins of the three money windows.</summary>
public static class PosMoneyWindowIds
{
    /// <summary>The payment window.</summary>
    public const string Payment = "payment";

    /// <summary>The open-bills window.</summary>
    public const string OpenBills = "openBills";

    /// <summary>The receipts window.</summary>
    public const string Receipts = "receipts";

    /// <summary>The payment window's method buttons.</summary>
    public const string PayMethods = "payMethods";

    /// <summary>The payment window's done buttons.</summary>
    public const string PayDone = "payDone";

    /// <summary>The open-bills window's tools row.</summary>
    public const string OpenBillsTools = "openBillsTools";

    /// <summary>The receipts window's filter ribbon.</summary>
    public const string ReceiptsFilters = "receiptsFilters";

    /// <summary>The receipts window's row buttons.</summary>
    public const string ReceiptRow = "receiptRow";

    /// <summary>The payment window's payment-option zone.</summary>
    public const string PaySectionsZone = "payment";

    /// <summary>The payment window's payment-option row.</summary>
    public const string PaySectionsRow = "paySections";

    /// <summary>The open-bills window's open-bill list.</summary>
    public const string OpenBillsList = "openBills";

    /// <summary>The receipts window's receipt list.</summary>
    public const string ReceiptsList = "receipts";

    /// <summary>The window a name means, or null.</summary>
    public static string? Normalize(string window) => window switch
    {
        "payment" => Payment,
        "openBills" or "open-bills" => OpenBills,
        "receipts" => Receipts,
        _ => null,
    };

    /// <summary>The zones of <paramref name="window"/>, in the markup's reading order.</summary>
    public static IReadOnlyList<string> ZonesOf(string window) => Normalize(window) switch
    {
        Payment => [PayMethods, PayDone],
        OpenBills => [OpenBillsTools],
        Receipts => [ReceiptsFilters, ReceiptRow],
        _ => [],
    };

    /// <summary>The list zones of <paramref name="window"/>.</summary>
    public static IReadOnlyList<string> ListsOf(string window) => Normalize(window) switch
    {
        OpenBills => [OpenBillsList],
        Receipts => [ReceiptsList],
        _ => [],
    };

    /// <summary>The method button a method names, or null.</summary>
    public static string? MethodElement(string method) => method switch
    {
        "cash" => "payMethodCash",
        "card" => "payMethodCard",
        "online" => "payMethodOnline",
        "giftcard" => "payMethodGiftCard",
        "corporate" => "payMethodCorporate",
        "debt" => "payMethodDebt",
        "mixed" => "payMethodMixed",
        _ => null,
    };

    /// <summary>Every window.</summary>
    public static IReadOnlyList<string> Windows { get; } = [Payment, OpenBills, Receipts];

    /// <summary>The payment methods, in their reading order.</summary>
    public static IReadOnlyList<string> TodayMethods { get; } =
        ["cash", "card", "online", "giftcard", "corporate", "debt", "mixed"];

    /// <summary>Today's buttons under <paramref name="zone"/>, in their reading order.</summary>
    public static IReadOnlyList<string> Today(string zone) => zone switch
    {
        PayMethods => [.. TodayMethods.Select(MethodElement)],
        PayDone => TodayDone,
        OpenBillsTools => TodayOpenBillsTools,
        ReceiptsFilters => TodayReceiptsFilters,
        ReceiptRow => TodayReceiptRow,
        _ => [],
    };

    /// <summary>Today's done buttons, in their reading order.</summary>
    public static IReadOnlyList<string> TodayDone { get; } =
        ["payDoneSend", "payDoneQr", "payDoneOrderTicket", "payDoneReprint", "payDoneNext"];

    /// <summary>Today's receipt row buttons, in their reading order.</summary>
    public static IReadOnlyList<string> TodayReceiptRow { get; } =
        ["receiptCopy", "receiptRowSend", "receiptRefund", "receiptExchange", "receiptLoyaltyClaim"];

    /// <summary>Today's receipts filters, in their reading order.</summary>
    public static IReadOnlyList<string> TodayReceiptsFilters { get; } =
        ["receiptsNoReceiptRefund", "receiptsPeriod", "receiptsPay", "receiptsDiscount"];

    /// <summary>Today's open-bills tools, in their reading order.</summary>
    public static IReadOnlyList<string> TodayOpenBillsTools { get; } =
        ["openBillsSearch", "openBillsKind", "openBillsPrint"];
}

/// <summary>
/// The three money windows' parts of the workspace's <b>design</b> slot — their zones
/// and the numbers the cashier keeps for their buttons and lists.
/// </summary>
/// <remarks>
/// The layout holds where buttons stand and which are cleared; the design holds
/// what the cashier typed. One parse answers a running pane and the editor,
/// so what the cashier sets is what the pane then shows.
/// </remarks>
public sealed class PosWindowDesign
{
    private readonly IReadOnlyDictionary<string, IReadOnlyList<string>> _zones;
    private readonly HashSet<string> _hidden;
    private readonly PosScreenDesign _design;

    private PosWindowDesign(IReadOnlyDictionary<string, IReadOnlyList<string>> zones,
        IEnumerable<string> hidden, string partKey, JsonObject designPart)
    {
        _zones = zones;
        // The ids are copied into an ordinal set. Hides still checks each id against the catalog.
        _hidden = new HashSet<string>(hidden, StringComparer.Ordinal);
        PartKey = partKey;
        // Only the part key and the design part are handed on. The zones and cleared ids stay in
        // this class.
        _design = new PosScreenDesign(partKey, null, null,
            new Dictionary<string, List<string>>(StringComparer.Ordinal), Array.Empty<string>(), designPart,
            [], [], null, [], null);
    }

    /// <summary>The part this was read for — the open form's, which is what goes back.</summary>
    public string PartKey { get; }

    /// <summary>The part's workspace design, for the shared reads and the writers.</summary>
    public PosScreenDesign Design => _design;

    /// <summary>This form's window parts, or none.</summary>
    public static PosWindowDesign Of(PosViewSettings? v)
    {
        if (v is null)
        {
            return None;
        }

        var saved = v.Workspace.Workspace;
        var layout = saved?.Layout ?? v.ScreenLayout;
        // A layout computed for the screen with nothing saved holds no choice of the cashier's, so
        // today's windows stand.
        if (layout is null || (v.LayoutComputed && saved is null))
        {
            return None;
        }

        var form = v.Screen.FormFactor;
        var part = PosScreenLayouts.PartFor(layout, form);
        // The key names the form factor only when the layout carries its own entry for it, and is
        // "base" otherwise. The design part is read under the same key, and PartKey is where
        // writes go back.
        var key = form is { } f && layout.Forms.ContainsKey(f)
            ? PosFormFactors.Id(f)
            : "base";
        var zones = new Dictionary<string, IReadOnlyList<string>>(StringComparer.Ordinal);
        foreach (var (zone, ids) in part.Zones)
        {
            // Only window zones are kept. A zone listed twice keeps its first ids.
            if (PosDesignCatalog.IsWindowZone(zone) && !zones.ContainsKey(zone))
            {
                zones[zone] = ids;
            }
        }

        return new PosWindowDesign(zones, part.Hidden, key, PosScreenDesigns.PartOf(saved?.Design, key));
    }

    /// <summary>The part for <paramref name="formFactor"/> of <paramref name="workspace"/>'s layout.</summary>
    public static PosWindowDesign Of(JsonObject? workspace, string formFactor)
    {
        // A missing layout object, or one the sanitizer rejects, reads as no design.
        if (workspace?["layout"] is not JsonObject layoutNode
            || PosDesignLayout.SanitizeLayout(layoutNode) is not { } layout)
        {
            return None;
        }

        var key = PosScreenDesigns.PartKey(layout, formFactor);
        var part = PosDesignLayout.PartOf(layout, key);
        var zones = new Dictionary<string, IReadOnlyList<string>>(StringComparer.Ordinal);
        // This uses the same filter as the settings reader, so the editor and a running pane see
        // the same zones.
        foreach (var (zone, ids) in PosDesignLayout.ZoneEntries(part))
        {
            if (PosDesignCatalog.IsWindowZone(zone) && !zones.ContainsKey(zone))
            {
                zones[zone] = ids;
            }
        }

        return new PosWindowDesign(zones, PosDesignLayout.HiddenIds(part), key, PosScreenDesigns.PartOf(workspace["design"], key));
    }

    /// <summary>Whether the cashier laid <paramref name="zone"/> at all.</summary>
    public bool Laid(string zone) => _zones.ContainsKey(zone);

    /// <summary>Whether the cashier cleared <paramref name="id"/> out of <paramref name="zone"/>.</summary>
    public bool Hides(string id, string zone)
    {
        if (!_hidden.Contains(id))
        {
            return false;
        }

        var element = PosDesignCatalog.Element(id);
        // Being listed as hidden is not enough. An unknown id, one that is not a window element,
        // or a required one is never cleared.
        if (element is null || !element.IsWindowElement || element.Required)
        {
            return false;
        }

        var z = PosDesignCatalog.Zone(zone);
        // An unknown zone, or one without an ops list, allows clearing. A zone with ops must name
        // "hide".
        return z is null || z.Ops is null || z.Ops.Contains("hide");
    }

    /// <summary>The buttons of <paramref name="zone"/>, laid ones first, what is there today after; cleared ones out.</summary>
    public IReadOnlyList<string> Arrange(string zone, IReadOnlyList<string> today)
    {
        var laid = _zones.GetValueOrDefault(zone);
        // When nothing is laid and nothing is cleared, today's own list comes back, so Changes
        // sees no difference.
        if (laid is null && !today.Any(id => Hides(id, zone)))
        {
            return today;
        }

        var known = new HashSet<string>(today, StringComparer.Ordinal);
        var arranged = new List<string>();
        if (laid is not null)
        {
            foreach (var id in laid)
            {
                // Laid order comes first. Ids that today lacks, repeats and cleared ids are
                // dropped. With today [a, b, c, d], laid [c, x, a, c] and b cleared, this gives
                // [c, a] here and [c, a, d] once today's rest follows.
                if (known.Contains(id) && !arranged.Contains(id) && !Hides(id, zone))
                {
                    arranged.Add(id);
                }
            }
        }

        foreach (var id in today)
        {
            // Buttons the layout never names still appear, in today's order, so a button new to
            // today is not lost under an older layout.
            if (!arranged.Contains(id) && !Hides(id, zone))
            {
                arranged.Add(id);
            }
        }

        return arranged;
    }

    /// <summary>Whether <paramref name="zone"/> differs from what it is today.</summary>
    public bool Changes(string zone, IReadOnlyList<string> today) => !Arrange(zone, today).SequenceEqual(today, StringComparer.Ordinal);

    /// <summary>The face of <paramref name="id"/> in <paramref name="zone"/>, or null when today stands.</summary>
    public PosCommandFace? Face(string id, string zone, string commandName, PosLookInput input)
    {
        if (_design.Look(id) is null)
        {
            return null; // no hand was set, and today drew it correctly
        }

        var face = PosCommandLook.Face(_design, id, zone, commandName, input);
        // A face equal to today's also gives null: today's metrics, no icon and the command's own
        // name as label. The button is then left as drawn.
        return face.Metrics.Today && face.Icon is null && face.Label == commandName
            ? null : face;
    }

    /// <summary>The hand laid over one list of <paramref name="listId"/>, or null today.</summary>
    public PosListLook? List(string listId, PosLookInput input, bool designMode = false)
    {
        var hand = PosListViews.Of(_design, listId, "windows",
            input, designMode, PosMoneyWindowLists.Views);
        // A hand that reproduces today's list also gives null, so callers need only test for null.
        return hand is null || hand.Today ? null : hand;
    }

    /// <summary>The empty design — today's window.</summary>
    public static PosWindowDesign None { get; } =
        new(new Dictionary<string, IReadOnlyList<string>>(StringComparer.Ordinal),
            [], "base", PosScreenDesigns.PartOf(null, "base"));
}
