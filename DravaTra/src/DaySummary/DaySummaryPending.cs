/*
 * Reads receipt commands from the sync journal for one location, skipping failed commands and
 * payloads that do not parse, and returns them marked pending for the day summary.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using DravaTra.Money;
using Garvora.Core.Json;
using Garvora.Orders.Data;
using Garvora.Sync;

namespace DravaTra.DaySummary;

/// <summary>Receipts of a location still waiting in the sync journal (its <c>rpc:receipts</c> commands), marked pending.</summary>
public static class DaySummaryPending
{
    public static IReadOnlyList<Receipt> FromJournal(IReadOnlyList<CommandRecord> records, string locationId)
    {
        var list = new List<Receipt>();
        foreach (var rec in records.Where(r => r.Route == ReceiptsJournal.Route && r.State is not CommandState.Failed))
        {
            JsonObject? body;
            try { body = JsonNode.Parse(rec.PayloadJson) as JsonObject; }
            catch (JsonException) { continue; }
            // The receipt may be nested under "receipt" or be the whole payload; one lacking an id
            // or a total is skipped.
            var node = body?["receipt"] as JsonObject ?? body;
            if (node?["id"] is null || node["total"] is null) continue;
            Receipt? r;
            try { r = node.Deserialize<Receipt>(GarvoraJson.Options); }
            catch (JsonException) { continue; }
            // A receipt naming no location falls back to the payload's locationId.
            if (r is null || (r.LocationId ?? (string?)body?["locationId"]) != locationId) continue;
            list.Add(r with { LocationId = locationId, Pending = true });
        }
        return list;
    }
}
