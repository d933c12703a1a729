using System.Text.Json;
using System.Text.Json.Nodes;
using DravaTra.Taking;
using Garvora.Print.Bridge;

namespace Garvora.Orders.Bill;

/// <summary>
/// Printer routing rules of the pre-check and guest papers: the location's printer groups, the printers its
/// bridges report (<c>GET /devices</c> of this register's bridge, or the account inventory), this register's
/// remembered choice, and the picker's sections.
/// </summary>
public static class PrinterGroups
{
    /// <summary>A section of the printer picker.</summary>
    public sealed record Section(string Title, PrinterChoiceKind Kind, string? GroupId, IReadOnlyList<PrinterTarget> Printers);

    /// <summary>The groups in the location view's appearance (<c>printerGroups: [{id, name, printers: [{deviceId, bridgeId, name}]}]</c>); none on bad JSON.</summary>
    public static IReadOnlyList<PrinterGroup> ParseAppearance(string? appearanceJson)
    {
        JsonObject? root;
        try { root = string.IsNullOrWhiteSpace(appearanceJson) ? null : JsonNode.Parse(appearanceJson) as JsonObject; }
        catch (JsonException) { return []; }
        return Objects(root?["printerGroups"])
            .Where(g => Str(g, "id") is not null)
            .Select(g => new PrinterGroup(Str(g, "id")!, Str(g, "name") ?? Str(g, "id")!,
                Objects(g["printers"]).Select(TargetOf).OfType<PrinterTarget>().ToList()))
            .ToList();
    }

    /// <summary>The printers of this register's bridge from its <c>GET /devices</c> answer; the fiscal register and non-printers left out.</summary>
    public static IReadOnlyList<LocationPrinter> FromLocalDevices(JsonNode? devices) =>
        PrintersOf(devices, Str(devices as JsonObject, "bridgeId") ?? Str(devices as JsonObject, "deviceId"), false);

    /// <summary>
    /// The location's printers from the account's <c>GET /bridge/account</c> reply: every bridge of the location
    /// with its inventory (<c>inventoryJson</c> text or <c>inventory</c>); a bridge that is offline marks its printers offline.
    /// </summary>
    public static IReadOnlyList<LocationPrinter> FromInventoryReply(JsonNode? reply, string locationId)
    {
        var bridges = reply as JsonArray ?? (reply as JsonObject)?["bridges"] as JsonArray;
        var result = new List<LocationPrinter>();
        foreach (var b in bridges?.OfType<JsonObject>() ?? [])
        {
            var locations = (b["locations"] as JsonArray)?.Select(n => n is JsonValue v && v.TryGetValue(out string? s) ? s : null).ToList() ?? [];
            if (Str(b, "locationId") != locationId && !locations.Contains(locationId)) continue;
            JsonNode? inventory = b["inventory"];
            if (inventory is null && Str(b, "inventoryJson") is { } text)
            {
                try { inventory = JsonNode.Parse(text); }
                catch (JsonException) { continue; }
            }
            result.AddRange(PrintersOf(inventory, Str(b, "id"), !(b["online"] is JsonValue on && on.TryGetValue(out bool up) && up)));
        }
        return result;
    }

    /// <summary>What the target printer (else the bridge's receipt printer) can do; null when the list does not have it.</summary>
    public static PrintDocPrinterCaps? CapsFromLocalDevices(JsonNode? devices, string? deviceId)
    {
        var all = Objects((devices as JsonObject)?["devices"] ?? devices);
        var d = string.IsNullOrEmpty(deviceId)
            ? all.FirstOrDefault(o => Str(o, "role") == "receipt_printer")
            : all.FirstOrDefault(o => IdOf(o) == deviceId);
        if (d is null) return null;
        var caps = OrdersJson.DeviceCaps(d);
        var max = OrdersJson.Num(d["maxCopies"]) is { } m and >= 1 ? (int)m : caps.Contains("print.copies") ? 5 : 1;
        return new PrintDocPrinterCaps(caps.Contains("print.font-small"), caps.Contains("print.font-b"), max);
    }

    /// <summary>A stored choice cleaned: a printer without a device id is dropped, names and ids trimmed; anything unreadable is empty.</summary>
    public static DevicePrinterPref SanitizePref(JsonNode? stored)
    {
        if (stored is not JsonObject o) return DevicePrinterPref.Empty;
        var receipt = o["receipt"] is JsonObject r ? TargetOf(r) : null;
        return new DevicePrinterPref(receipt, o["ask"] is JsonValue a && a.TryGetValue(out bool ask) && ask);
    }

    /// <summary>Where a pre-check goes when nothing is picked: the remembered printer, null for the receipt printer by role.</summary>
    public static PrinterTarget? PrecheckTarget(DevicePrinterPref pref) => pref.Receipt;

    /// <summary>Where a pre-check goes after a pick: the picked printer (named as remembered when the pick has no name), null for by role.</summary>
    public static PrinterTarget? PrecheckTarget(DevicePrinterPref pref, PrinterTarget? choice) =>
        choice is not null && string.IsNullOrEmpty(choice.Name) && SamePrinter(pref.Receipt, choice)
            ? choice with { Name = pref.Receipt!.Name }
            : choice;

    /// <summary>One printer: the same device (and register flag), on the same bridge where both name one.</summary>
    public static bool SamePrinter(PrinterTarget? a, PrinterTarget? b)
    {
        if (a is null || b is null) return a is null && b is null;
        return a.Fiscal == b.Fiscal && string.Equals(a.DeviceId, b.DeviceId, StringComparison.Ordinal)
            && (string.IsNullOrEmpty(a.BridgeId) || string.IsNullOrEmpty(b.BridgeId) || a.BridgeId == b.BridgeId);
    }

    /// <summary>
    /// The picker's sections: this register's remembered printer, then each group with its printers, then every
    /// other available printer. A printer shows once, in its first section; empty sections are left out.
    /// </summary>
    public static IReadOnlyList<Section> Sections(DevicePrinterPref pref, IReadOnlyList<PrinterGroup>? groups,
        IReadOnlyList<PrinterTarget> available, string deviceTitle, string othersTitle)
    {
        var shown = new List<PrinterTarget>();
        var sections = new List<Section>();
        void Add(string title, PrinterChoiceKind kind, string? id, IEnumerable<PrinterTarget> printers)
        {
            var fresh = printers.Where(p => !shown.Any(s => SamePrinter(s, p))).ToList();
            if (fresh.Count == 0) return;
            shown.AddRange(fresh);
            sections.Add(new Section(title, kind, id, fresh));
        }
        if (pref.Receipt is { } mine) Add(deviceTitle, PrinterChoiceKind.ThisTerminal, null, [mine]);
        foreach (var g in groups ?? []) Add(g.Name, PrinterChoiceKind.Group, g.Id, g.Printers);
        Add(othersTitle, PrinterChoiceKind.All, null, available);
        return sections;
    }

    private static List<LocationPrinter> PrintersOf(JsonNode? devices, string? bridgeId, bool bridgeOffline) =>
        Objects((devices as JsonObject)?["devices"] ?? devices)
            .Where(d => IdOf(d) is not null && Str(d, "role") is { } role && role.EndsWith("printer", StringComparison.Ordinal)
                        && !role.StartsWith("fiscal", StringComparison.Ordinal))
            .Select(d => new LocationPrinter(new PrinterTarget(IdOf(d)!, bridgeId, Str(d, "name")), Str(d, "role"),
                bridgeOffline || Offline(d)))
            .ToList();

    /// <summary>A device reads offline when it says so (<c>online: false</c>) or its health is an error.</summary>
    internal static bool Offline(JsonObject d) =>
        d["online"] is JsonValue v && v.TryGetValue(out bool on) ? !on : Str(d, "health") is "error" or "offline";

    private static PrinterTarget? TargetOf(JsonObject o) =>
        (Str(o, "deviceId") ?? Str(o, "id"))?.Trim() is { Length: > 0 } id
            ? new PrinterTarget(id, Str(o, "bridgeId")?.Trim(), Str(o, "name")?.Trim())
            : null;

    private static string? IdOf(JsonObject o) => Str(o, "id") ?? Str(o, "deviceId");

    private static List<JsonObject> Objects(JsonNode? n) => (n as JsonArray)?.OfType<JsonObject>().ToList() ?? [];

    private static string? Str(JsonObject? o, string key) =>
        o?[key] is JsonValue v && v.TryGetValue(out string? s) && !string.IsNullOrWhiteSpace(s) ? s : null;
}
