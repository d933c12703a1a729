using System.Text.Json.Nodes;

namespace Garvora.Orders.Bill;

/// <summary>
/// This register's choice for a location: the printer its pre-checks go to (null: the bridge's receipt printer
/// by role) and whether to ask for a printer on every pre-check.
/// </summary>
public sealed record DevicePrinterPref(PrinterTarget? Receipt, bool AskOnPrecheck)
{
    public static DevicePrinterPref Empty { get; } = new(null, false);

    public bool IsEmpty => Receipt is null && !AskOnPrecheck;

    /// <summary><c>{"receipt": {"deviceId", "bridgeId", "name"}, "ask": true}</c>, each part only when set.</summary>
    public JsonObject ToJson()
    {
        var o = new JsonObject();
        if (Receipt is { } r)
        {
            var t = new JsonObject { ["deviceId"] = r.DeviceId };
            if (!string.IsNullOrEmpty(r.BridgeId)) t["bridgeId"] = r.BridgeId;
            if (!string.IsNullOrEmpty(r.Name)) t["name"] = r.Name;
            o["receipt"] = t;
        }
        if (AskOnPrecheck) o["ask"] = true;
        return o;
    }
}
