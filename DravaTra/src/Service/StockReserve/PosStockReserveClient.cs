using System.Text.Json.Nodes;
using DravaTra.Host;
using DravaTra.Taking;
using Garvora.Orders.Data;

namespace DravaTra.Service.StockReserve;

/// <summary>
/// The network stock and reservations API of the staff API (<c>POST {ApiBase}/inventory/...</c>): an item's stock per
/// location, the location's reservations, making one (idempotent on its id) and acting on one (release, sent, fulfil).
/// The server counts and reserves; an error status throws <see cref="StaffApiException"/>.
/// </summary>
public sealed class PosStockReserveClient(Func<string, JsonNode?, CancellationToken, Task<JsonNode?>> post)
{
    public async Task<PosProductAvailability> AvailabilityAsync(string ownerId, string sku, CancellationToken ct)
    {
        var o = await post("inventory/availability", new JsonObject { ["ownerId"] = ownerId, ["sku"] = sku }, ct).ConfigureAwait(false) as JsonObject;
        var locations = (o?["locations"] as JsonArray ?? []).OfType<JsonObject>()
            .Select(l => new PosLocationQty(Str(l["locationId"]) ?? "", Str(l["locationName"]) ?? "", Num(l["qty"]) ?? 0, Num(l["reserved"]) ?? 0))
            .Where(l => l.LocationId.Length > 0).ToList();
        return new PosProductAvailability(Str(o?["name"]), Str(o?["unit"]), o?["tracked"] is not JsonValue t || !t.TryGetValue(out bool tracked) || tracked, locations);
    }

    /// <summary>The reservations this location picks up, holds or made; <paramref name="status"/> narrows them (null: open ones).</summary>
    public async Task<IReadOnlyList<PosReservation>> ListAsync(string ownerId, string locationId, string? status, CancellationToken ct)
    {
        var reply = await post("inventory/reservations/list", new JsonObject
        {
            ["ownerId"] = ownerId, ["locationId"] = locationId, ["status"] = status ?? "open",
        }, ct).ConfigureAwait(false);
        return [.. ((reply as JsonObject)?["reservations"] ?? reply) is JsonArray a ? a.OfType<JsonObject>().Select(Reservation) : []];
    }

    public async Task<PosReserveResult> ReserveAsync(PosReserveInput i, CancellationToken ct)
    {
        var o = await post("inventory/reservations/create", new JsonObject
        {
            ["ownerId"] = i.OwnerId, ["locationId"] = i.LocationId, ["reservationId"] = i.ReservationId, ["atLocationId"] = i.AtLocationId,
            ["itemId"] = i.ItemId, ["variantId"] = i.VariantId, ["sku"] = PosStockReserve.LineSku(i.ItemId, i.VariantId),
            ["itemName"] = i.ItemName, ["qty"] = i.Qty, ["customerName"] = i.CustomerName.Trim(),
            ["customerPhone"] = Blank(i.CustomerPhone), ["until"] = i.Until, ["note"] = Blank(i.Note), ["transfer"] = i.Transfer, ["byName"] = i.ByName,
        }, ct).ConfigureAwait(false) as JsonObject;
        var reserved = o?["reserved"] is JsonValue r && r.TryGetValue(out bool ok) ? ok : o?["reservation"] is JsonObject;
        var tracked = o?["tracked"] is not JsonValue t || !t.TryGetValue(out bool tr) || tr;
        return new PosReserveResult(reserved, tracked, Num(o?["available"]), o?["reservation"] is JsonObject res ? Reservation(res) : null);
    }

    /// <summary>Acts on a reservation: <c>release</c>, <c>sent</c> (the transfer left) or <c>fulfil</c> (handed over and paid).</summary>
    public Task ActionAsync(string ownerId, string locationId, string reservationId, string atLocationId, string action, CancellationToken ct) =>
        post("inventory/reservations/action", new JsonObject
        {
            ["ownerId"] = ownerId, ["locationId"] = locationId, ["reservationId"] = reservationId, ["atLocationId"] = atLocationId, ["action"] = action,
        }, ct);

    /// <summary>The account has no network stock: the API is not there (404, 501), not allowed (403) or switched off.</summary>
    public static bool IsUnavailable(Exception e) =>
        e is StaffApiException { Status: 403 or 404 or 501 } or StaffApiException { ErrorCode: "feature_disabled" or "not_enabled" };

    /// <summary>The HTTP status of a refused call; null for any other failure.</summary>
    public static int? StatusOf(Exception e) => (e as StaffApiException)?.Status;

    private static PosReservation Reservation(JsonObject o) => new()
    {
        Id = Str(o["id"]) ?? "", ItemId = Str(o["itemId"]) ?? "", VariantId = Str(o["variantId"]), Sku = Str(o["sku"]) ?? "",
        ItemName = Str(o["itemName"]) ?? "", Qty = Num(o["qty"]) ?? 0,
        AtLocationId = Str(o["atLocationId"]) ?? "", AtLocationName = Str(o["atLocationName"]) ?? "",
        FromLocationId = Str(o["fromLocationId"]) ?? Str(o["atLocationId"]) ?? "", FromLocationName = Str(o["fromLocationName"]) ?? Str(o["atLocationName"]) ?? "",
        Until = Str(o["until"]) ?? "", CustomerName = Str(o["customerName"]) ?? "", CustomerPhone = Str(o["customerPhone"]),
        Note = Str(o["note"]), ByName = Str(o["byName"]),
        Transfer = o["transfer"] is JsonObject t
            ? new PosReservationTransfer(Str(t["sourceLocationName"]) ?? "", Str(t["toLocationName"]) ?? "", t["sent"] is JsonValue s && s.TryGetValue(out bool sent) && sent)
            : null,
    };

    private static string? Blank(string? s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();

    private static string? Str(JsonNode? n) => n is JsonValue v && v.TryGetValue(out string? s) && s.Length > 0 ? s : null;

    private static double? Num(JsonNode? n) => n is JsonValue v && v.TryGetValue(out double d) ? d : null;
}

/// <summary>How a reservation ended: made or not; whether the item's stock is counted at all; what was free when refused.</summary>
public sealed record PosReserveResult(bool Reserved, bool Tracked, double? Available, PosReservation? Reservation);
