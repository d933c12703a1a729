using System.Globalization;
using System.Text.Json.Nodes;
using DravaTra.Money;
using Garvora.Core.Models;

namespace DravaTra.Host.Shifts;

/// <summary>
/// Reads a location's cash shifts from the money API (<c>{ApiBase}/cash-shift/list</c>): the open ones, or the latest
/// ones newest first. Changes to shifts go through the sync journal, not this client.
/// </summary>
public sealed class CashShiftClient(MoneyPost money)
{
    /// <summary>The location's open shifts.</summary>
    public Task<IReadOnlyList<CashShiftRecord>> ListOpenShiftsAsync(string locationId, CancellationToken ct = default) =>
        ListAsync(new JsonObject { ["locationId"] = locationId, ["status"] = "open" }, ct);

    /// <summary>The location's latest <paramref name="limit"/> shifts, open or closed, newest first.</summary>
    public Task<IReadOnlyList<CashShiftRecord>> ListShiftsAsync(string locationId, int limit = 20, string? before = null, CancellationToken ct = default) =>
        ListAsync(new JsonObject { ["locationId"] = locationId, ["limit"] = Math.Clamp(limit, 1, 200), ["before"] = before }, ct);

    private async Task<IReadOnlyList<CashShiftRecord>> ListAsync(JsonObject body, CancellationToken ct)
    {
        var reply = await money.PostAsync("cash-shift/list", body, ct).ConfigureAwait(false);
        var list = (reply?["shifts"] ?? reply) as JsonArray ?? [];
        return [.. list.OfType<JsonObject>().Select(Parse).OfType<CashShiftRecord>().OrderByDescending(s => s.OpenedAt, StringComparer.Ordinal)];
    }

    /// <summary>A shift from its JSON; null without an id.</summary>
    public static CashShiftRecord? Parse(JsonObject o)
    {
        static string? S(JsonNode? n) => DravaTra.Catalog.ViewJson.Str(n);
        if (S(o["id"] ?? o["shiftId"]) is not { Length: > 0 } id) return null;
        var c = o["cashier"] as JsonObject;
        var opening = o["openingFloat"] is JsonValue f && f.TryGetValue<double>(out var d) ? d
            : double.TryParse(S(o["openingFloat"]), NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : 0;
        return new CashShiftRecord
        {
            Id = id, LocationId = S(o["locationId"]), Status = S(o["status"]) ?? (S(o["closedAt"]) is null ? "open" : "closed"),
            Cashier = new StaffIdentity(S(c?["sub"]) ?? S(o["cashierSub"]) ?? "", S(c?["name"]) ?? S(o["cashierName"]), S(c?["role"])),
            OpenedAt = S(o["openedAt"]) ?? "", ClosedAt = S(o["closedAt"]), OpeningFloat = opening,
        };
    }
}
