using System.Text.Json;
using System.Text.Json.Nodes;
using DravaTra.Money;
using Garvora.Orders.Data;

namespace Garvora.Core.Net;

/// <summary>
/// Supplier payables of the account through the money API: finding the supplier a cash payout
/// goes to (<c>POST payables/suppliers/search</c>) and laying a payout from the till on the
/// supplier's payables (<c>POST payables/payments</c>).
/// </summary>
public sealed class SupplierPayablesClient(MoneyPost money)
{
    /// <summary>Suppliers of the location matching <paramref name="query"/>; none when the search cannot be made.</summary>
    public async Task<IReadOnlyList<SupplierCard>> SearchAsync(string locationId, string query, CancellationToken ct)
    {
        try
        {
            var reply = await money.PostAsync("payables/suppliers/search",
                new JsonObject { ["locationId"] = locationId, ["query"] = query.Trim() }, ct).ConfigureAwait(false);
            var list = reply is JsonObject o ? o["suppliers"] as JsonArray : reply as JsonArray;
            return [.. (list ?? []).OfType<JsonObject>()
                .Select(s => new SupplierCard(Text(s["id"]) ?? "", Text(s["name"]) ?? Text(s["id"]) ?? ""))
                .Where(s => s.Id.Length > 0)];
        }
        catch (Exception ex) when (ex is StaffApiException or HttpRequestException or JsonException
                                   || ex is TaskCanceledException && !ct.IsCancellationRequested)
        {
            return [];
        }
    }

    /// <summary>Posts <paramref name="payment"/> (the payout's payables record) for the location and says how it went.</summary>
    public async Task<PayableOutcome> PostPaymentAsync(string locationId, JsonObject payment, CancellationToken ct)
    {
        var body = (JsonObject)payment.DeepClone();
        body["locationId"] = locationId;
        try
        {
            await money.PostAsync("payables/payments", body, ct).ConfigureAwait(false);
            return PayableOutcome.Posted;
        }
        catch (StaffApiException e)
        {
            return e.Status is 401 or 403 ? PayableOutcome.Forbidden
                : e.ErrorCode is "not_supplier" or "not-supplier" ? PayableOutcome.NotSupplier
                : e.Status is 408 or 429 or >= 500 ? PayableOutcome.Offline
                : PayableOutcome.Failed;
        }
        catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException && !ct.IsCancellationRequested)
        {
            return PayableOutcome.Offline;
        }
    }

    private static string? Text(JsonNode? v) => v is JsonValue j && j.TryGetValue<string>(out var s) && s.Length > 0 ? s : null;
}
