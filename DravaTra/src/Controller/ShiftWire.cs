/*
 * Turns the shift API's and journal's JSON into cash shift records and builds command JSON back.
 * Shift lets CashShiftClient parse the base record, then attaches movements and, when a report
 * object is present, a report from Report. Report falls back to the shift's own fields for
 * identity, cashier and times. Replied unwraps a delivered journal reply and accepts the shift
 * either under "shift" or as the whole object. CountJson builds the denomination count for an
 * outgoing command, and Refusal maps a refused close's code to a typed refusal.
 */
using System.Text.Json.Nodes;
using DravaTra.Catalog;
using DravaTra.DaySummary;
using DravaTra.Host.Shifts;
using DravaTra.Money;
using Garvora.Core.Support;
using Garvora.Orders.Data;
using Garvora.Sync;

namespace DravaTra.Controller;

/// <summary>Cash shifts, their movements and reports as the shift API and journal send them.</summary>
internal static class ShiftWire
{
    /// <summary>A shift with its movements and (closed) report; null without an id.</summary>
    public static CashShiftRecord? Shift(JsonObject o)
    {
        // The base fields come from CashShiftClient.Parse. When it yields nothing, the whole shift
        // is dropped, movements and report included.
        if (CashShiftClient.Parse(o) is not { } shift) return null;
        // A missing or non-array movements field gives an empty list, and entries that are not
        // objects are skipped. A missing id, type or at becomes an empty string and a missing
        // amount becomes 0, while the optional fields stay null.
        var movements = (o["movements"] as JsonArray ?? []).OfType<JsonObject>().Select(m => new CashMovement
        {
            Id = ViewJson.Str(m["id"]) ?? "", Type = ViewJson.Str(m["type"]) ?? "", Amount = ViewJson.Num(m["amount"]) ?? 0,
            Reason = ViewJson.Str(m["reason"]), At = ViewJson.Str(m["at"]) ?? "", Category = ViewJson.Str(m["category"]),
            Counterparty = ViewJson.Str(m["counterparty"]), SupplierId = ViewJson.Str(m["supplierId"]), DocNumber = ViewJson.Str(m["docNumber"]),
        }).ToList();
        // The record is immutable, so each step derives a copy with a with-expression.
        shift = shift with { Movements = movements };
        // A report field that is not a JSON object is ignored, and Report stays as the parsed
        // record has it.
        return o["report"] is JsonObject r ? shift with { Report = Report(r, shift) } : shift;
    }

    /// <summary>A shift report; what the report leaves out comes from the shift.</summary>
    public static CashReport Report(JsonObject r, CashShiftRecord shift)
    {
        // A missing or non-object line reads as count 0 and total 0, never null.
        static CashReportLine Line(JsonNode? n) => new(ViewJson.Int((n as JsonObject)?["count"]) ?? 0, ViewJson.Num((n as JsonObject)?["total"]) ?? 0);
        // Unlike Line, Opt keeps an absent line as null. It serves the optional tips, tax, service
        // charge and companion lines.
        static CashReportLine? Opt(JsonNode? n) => n is JsonObject ? Line(n) : null;
        static IReadOnlyList<CashReportEntry> Entries(JsonNode? n) => [.. (n as JsonArray ?? []).OfType<JsonObject>()
            .Select(e => new CashReportEntry(ViewJson.Str(e["key"]), ViewJson.Int(e["count"]) ?? 0, ViewJson.Num(e["total"]) ?? 0))];
        // When the report has a cashier, only sub falls back to the shift's cashier. Name and role
        // come from the report alone and may be null.
        var c = r["cashier"] as JsonObject;
        return new CashReport
        {
            ShiftId = ViewJson.Str(r["shiftId"]) ?? shift.Id,
            LocationId = ViewJson.Str(r["locationId"]) ?? shift.LocationId,
            Cashier = c is null ? shift.Cashier : new(ViewJson.Str(c["sub"]) ?? shift.Cashier.Sub, ViewJson.Str(c["name"]), ViewJson.Str(c["role"])),
            OpenedAt = ViewJson.Str(r["openedAt"]) ?? shift.OpenedAt,
            ClosedAt = ViewJson.Str(r["closedAt"]) ?? shift.ClosedAt,
            OpeningFloat = ViewJson.Num(r["openingFloat"]) ?? shift.OpeningFloat,
            Cash = Line(r["cash"]), Card = Line(r["card"]), Other = Line(r["other"]),
            OrdersCount = ViewJson.Int(r["ordersCount"]) ?? 0,
            GrossSales = ViewJson.Num(r["grossSales"]) ?? 0,
            Tips = Opt(r["tips"]), Tax = Opt(r["tax"]), ServiceCharge = Opt(r["serviceCharge"]), Companion = Opt(r["companion"]),
            PayIn = ViewJson.Num(r["payIn"]) ?? 0, PayOut = ViewJson.Num(r["payOut"]) ?? 0, Drops = ViewJson.Num(r["drops"]) ?? 0,
            ExpectedCash = ViewJson.Num(r["expectedCash"]) ?? 0,
            CountedCash = ViewJson.Num(r["countedCash"]),
            Discrepancy = ViewJson.Num(r["discrepancy"]),
            Blind = ViewJson.Bool(r["blind"]) ?? false,
            CashRounding = Entries(r["cashRounding"]),
            Donations = Entries(r["donations"]),
        };
    }

    /// <summary>The count by denomination as the shift command carries it; null when the cash was typed as one sum.</summary>
    public static JsonObject? CountJson(CashCount? count) => count is null ? null : new JsonObject
    {
        ["lines"] = new JsonArray([.. count.Lines.Select(l => (JsonNode)new JsonObject { ["value"] = l.Value, ["count"] = l.Count })]),
        ["rest"] = count.Rest,
        ["total"] = count.Total,
    };

    /// <summary>The shift a delivered command answered with; null when the answer has none.</summary>
    public static CashShiftRecord? Replied(JournalRpcResult res)
    {
        // Any result other than Delivered with reply text gives null, and so does a reply that is
        // not a JSON object.
        if (res is not JournalRpcResult.Delivered { ReplyJson: { } json } || JsonNode.Parse(json) is not JsonObject o) return null;
        // Shift's null for a record without an id carries through to the caller here.
        return Shift(o["shift"] as JsonObject ?? o);
    }

    /// <summary>The recount policy's refusal in a refused close (<c>recount_required</c>, <c>reason_required</c>); null for any other.</summary>
    public static CloseCountRefusal? Refusal(string? code, JsonObject? reply) => (code ?? ViewJson.Str(reply?["code"])) switch
    {
        "recount_required" => new CloseCountRefusal.RecountRequired(ViewJson.Num(reply?["tolerance"]), ViewJson.Num(reply?["discrepancy"])),
        "reason_required" => new CloseCountRefusal.ReasonRequired(ViewJson.Strings(reply?["reasons"])),
        _ => null,
    };
}
