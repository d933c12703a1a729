/*
 * Builds the order-print-snapshot JSON tree from an OrderPrintSnapshot. ToJson assembles the root
 * object and hands leaves to the coercion helpers N, S and T, line arrays to Lines, and modifier
 * arrays to Mods, which recurses through each modifier's children. The double overload of N writes
 * whole numbers below 1e15 as integers, so 12.0 becomes 12 while 12.5 stays fractional. Each call
 * builds a new tree from the snapshot's current values and keeps no state between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using DravaTra.Paper;

namespace DravaTra.Paper;

/// <summary>
/// Encodes an <see cref="OrderPrintSnapshot"/> as the stamped JSON contract
/// (<c>order-print-snapshot@v1</c>). The keys are written in a fixed order;
/// do not reshuffle them.
///
/// Absent = NULL: an optional leaf the snapshot hasn't resolved is an explicit
/// <c>null</c>, not a missing key. The curbside block is the exception and
/// carries only the keys that are set.
/// </summary>
public static class SnapshotJson
{
    // ── leaf coercions (a missing value reads as a null JSON node) ────────
    private static JsonNode? N(double? v)
        => v is { } d && d % 1 == 0 && Math.Abs(d) < 1e15 ? JsonValue.Create((long)d) : JsonValue.Create(v);
    /// <summary>
    /// The int and long overloads return null for a missing value, so the key is still written and
    /// holds a JSON null rather than being dropped.
    /// </summary>
    private static JsonNode? N(long? v) => v is { } l ? JsonValue.Create(l) : null;
    private static JsonNode? N(int? v) => v is { } i ? JsonValue.Create(i) : null;
    private static JsonNode? S(string? v) => v is null ? null : JsonValue.Create(v);

    /// <summary>
    /// A present time always becomes a two-key object of at and local; only a missing time
    /// collapses to null.
    /// </summary>
    private static JsonNode? T(SnapshotTime? t)
        => t is null ? null : new JsonObject { ["at"] = t.At, ["local"] = t.Local };

    /// <summary>
    /// Mods calls itself on each modifier's Children, so nested modifiers come out as nested
    /// children arrays, one level per level of nesting, ending where a modifier has no children.
    /// </summary>
    private static JsonArray Mods(IEnumerable<SnapshotModifier> ms) => new([.. ms.Select(m => (JsonNode?)new JsonObject
    {
        ["name"] = m.Name,
        ["qty"] = N(m.Qty),
        ["kind"] = m.Kind,
        ["prefix"] = S(m.Prefix),
        ["children"] = Mods(m.Children),
    })]);

    /// <summary>
    /// Lines is shared by the live lines and the cancelled lines, so both arrays have the same
    /// per-line shape; variant is always an array, empty when the line has no variants.
    /// </summary>
    private static JsonArray Lines(IEnumerable<SnapshotLine> ls) => new([.. ls.Select(l => (JsonNode?)new JsonObject
    {
        ["lineId"] = S(l.LineId),
        ["name"] = l.Name,
        ["qty"] = N(l.Qty),
        ["unit"] = S(l.Unit),
        ["weightGrams"] = N(l.WeightGrams),
        ["variant"] = new JsonArray([.. l.Variant.Select(v => (JsonNode?)JsonValue.Create(v))]),
        ["modifiers"] = Mods(l.Modifiers),
        ["note"] = S(l.Note),
        ["course"] = N(l.Course),
        ["totalMinor"] = N(l.TotalMinor),
    })]);

    /// <summary>
    /// Unlike the rest of the snapshot, curbside leaves out unset keys instead of writing nulls.
    /// </summary>
    private static JsonNode? Curbside(Garvora.Core.Orders.OrderCurbside? c)
    {
        if (c is null) return null;
        // A curbside with no fields set still yields an empty object here, which differs from the
        // null returned when there is no curbside at all.
        var k = new JsonObject();
        if (c.Car is not null) k["car"] = c.Car;
        if (c.Color is not null) k["color"] = c.Color;
        if (c.Plate is not null) k["plate"] = c.Plate;
        if (c.Spot is not null) k["spot"] = c.Spot;
        if (c.ArrivedAt is not null) k["arrivedAt"] = c.ArrivedAt;
        return k;
    }

    /// <summary>
    /// Payment fields are read through p with no null check, so Money.Payment must be set; Delivery
    /// is checked before use and may be null.
    /// </summary>
    public static JsonObject ToJson(OrderPrintSnapshot s)
    {
        var p = s.Money.Payment;
        var d = s.Delivery;

        // JsonObject keeps keys in the order they are added, so this initializer's order is the
        // order of the serialized keys. Arrays differ by field: warnings is always an array,
        // possibly empty, while promoCodes is null when absent, which keeps null distinct from an
        // empty array. Table is null when there is no label and otherwise an object holding only
        // the label.
        var o = new JsonObject
        {
            ["contract"] = "order-print-snapshot",
            ["v"] = 1,
            ["orderId"] = s.OrderId,
            ["takenAt"] = s.TakenAt,
            ["revision"] = N(s.Revision),
            ["basedOn"] = s.BasedOn,
            ["complete"] = s.Complete,
            ["warnings"] = new JsonArray(s.Warnings.Select(w => (JsonNode?)JsonValue.Create(w)).ToArray()),
            ["location"] = new JsonObject { ["id"] = S(s.Location.Id), ["name"] = S(s.Location.Name), ["timeZone"] = S(s.Location.TimeZone) },
            ["number"] = new JsonObject { ["internal"] = s.Number.Internal, ["external"] = S(s.Number.External), ["externalPlatform"] = S(s.Number.ExternalPlatform) },
            ["source"] = new JsonObject { ["code"] = s.Source.Code, ["manual"] = s.Source.Manual, ["brand"] = S(s.Source.Brand) },
            ["fulfillment"] = s.Fulfillment,
            ["table"] = s.TableLabel is null ? null : new JsonObject { ["label"] = s.TableLabel },
            ["state"] = new JsonObject { ["code"] = s.State.Code, ["status"] = S(s.State.Status), ["cancelReason"] = S(s.State.CancelReason) },
            ["times"] = new JsonObject
            {
                ["received"] = T(s.Times.Received),
                ["accepted"] = T(s.Times.Accepted),
                ["prepareFrom"] = T(s.Times.PrepareFrom),
                ["readyBy"] = T(s.Times.ReadyBy),
                ["deliverBy"] = T(s.Times.DeliverBy),
                ["preorder"] = s.Times.Preorder,
                ["asap"] = s.Times.Asap,
            },
            ["guest"] = new JsonObject
            {
                ["name"] = S(s.Guest.Name),
                ["phone"] = S(s.Guest.Phone),
                ["contactViaPlatform"] = s.Guest.ContactViaPlatform,
            },
            // Delivery is NULL (not absent) when the snapshot has none — the
            // raw address fields, unnormalized.
            ["delivery"] = d is null ? null : new JsonObject
            {
                ["address"] = S(d.Address),
                ["entrance"] = S(d.Entrance),
                ["floor"] = S(d.Floor),
                ["apartment"] = S(d.Apartment),
                ["doorCode"] = S(d.DoorCode),
                ["landmark"] = S(d.Landmark),
                ["lat"] = N(d.Lat),
                ["lng"] = N(d.Lng),
            },
            ["curbside"] = Curbside(s.Curbside),
            ["notes"] = new JsonObject { ["order"] = S(s.Notes.Order), ["courier"] = S(s.Notes.Courier) },
            ["cutlery"] = new JsonObject { ["status"] = s.Cutlery.Status, ["count"] = N(s.Cutlery.Count) },
            ["lines"] = Lines(s.Lines),
            ["cancelledLines"] = Lines(s.CancelledLines),
            ["money"] = new JsonObject
            {
                ["currency"] = S(s.Money.Currency),
                ["exponent"] = N(s.Money.Exponent),
                ["totalMinor"] = N(s.Money.TotalMinor),
                ["deliveryFeeMinor"] = N(s.Money.DeliveryFeeMinor),
                ["packagingFeeMinor"] = N(s.Money.PackagingFeeMinor),
                ["tipMinor"] = N(s.Money.TipMinor),
                ["discountMinor"] = N(s.Money.DiscountMinor),
                ["promoCodes"] = s.Money.PromoCodes is null ? null : new JsonArray(s.Money.PromoCodes.Select(c => (JsonNode?)JsonValue.Create(c)).ToArray()),
                ["payment"] = new JsonObject
                {
                    ["state"] = p.State,
                    ["paidMinor"] = N(p.PaidMinor),
                    ["dueMinor"] = N(p.DueMinor),
                    ["method"] = S(p.Method),
                    ["collectedBy"] = S(p.CollectedBy),
                    ["changeFromMinor"] = N(p.ChangeFromMinor),
                    ["changeMinor"] = N(p.ChangeMinor),
                },
            },
            ["handoff"] = new JsonObject
            {
                ["pickupCode"] = S(s.Handoff.PickupCode),
                ["shelf"] = S(s.Handoff.Shelf),
            },
        };

        // The tree is returned unserialized; the method itself does not turn it into text.
        return o;
    }
}
