using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using Garvora.Core.Signal;
using static Garvora.Orders.Logic.Coursing;

namespace DravaTra.App.Session;

/// Pure recognition of kitchen-relevant signal commands: an order create with
/// items → kitchen change; a valid kitchenReprint payload → reprint;
/// itemChanges carrying a kitchen-affecting key (or a cancelled/rejected line
/// status), or a cancelled order → kitchen change. Everything else is none.
public enum PosKitchenSignalKind { None, Change, Reprint }

public static class PosKitchenSignals
{
    /// Whether an itemChanges entry touches the kitchen ticket.
    public static bool IsKitchenLineChange(JsonObject e)
    {
        // Key presence is enough. An explicit JSON null reads as absent through the indexer.
        if (e["itemId"] != null || e["quantity"] != null || e["held"] != null || e["prepAhead"] != null) return true;
        // Only a boolean true counts. A string "true" does not.
        if (e["delete"] is JsonValue dv && dv.TryGetValue<bool>(out var d) && d) return true;
        var status = Str(e, "workflowStatus");
        return status is "cancelled" or "rejected";
    }

    /// Classify a public-log command. Anything not addressed to an order, or
    /// any order change the pos doesn't act on, is None. A valid reprint
    /// payload takes precedence over item changes.
    public static (PosKitchenSignalKind Kind, KitchenReprint? Reprint) Classify(SignalCommand c)
    {
        if (c.Target is not SignalTarget.Order t) return (PosKitchenSignalKind.None, null);
        var payload = c.Payload;
        // A create is judged only by its items. Reprint payloads and status are ignored here.
        if (t.Action == "create")
            return payload["items"] is JsonArray items && items.Count > 0
                ? (PosKitchenSignalKind.Change, null)
                : (PosKitchenSignalKind.None, null);
        // The raw node is re-parsed into a copy that is detached from the payload. An invalid
        // reprint falls through to the item-change check.
        if (payload["kitchenReprint"] is { } raw
            && KitchenReprintOf(JsonNode.Parse(raw.ToJsonString())) is { } rp)
            return (PosKitchenSignalKind.Reprint, rp);
        // Entries that are not objects are skipped.
        if (payload["itemChanges"] is JsonArray changes
            && changes.OfType<JsonObject>().Any(IsKitchenLineChange))
            return (PosKitchenSignalKind.Change, null);
        // A cancelled order counts as a kitchen change even when it has no line changes.
        return Str(payload, "status") == "cancelled"
            ? (PosKitchenSignalKind.Change, null)
            : (PosKitchenSignalKind.None, null);
    }

    internal static string? Str(JsonObject? o, string k) => o?[k] is JsonValue v && v.GetValueKind() == JsonValueKind.String ? v.GetValue<string>() : null;
}
