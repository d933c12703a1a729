using System.Globalization;
using System.Text.Json.Nodes;
using DravaTra.Hotel;
using DravaTra.Money;
using DravaTra.Money.GiftReceipt;
using DravaTra.Service.Appointments;
using Garvora.Core.Json;
using Garvora.Core.Models;
using Garvora.Orders.Bill;
using Garvora.Orders.Hall;
using Garvora.Orders.Taking;
using Garvora.Sync;
using Garvora.UI.Input;

namespace DravaTra.Controller;

public sealed partial class PosOrderController
{
    // ── appointments ──

    /// <summary>The booked visit the ticket was opened for; null for a plain ticket.</summary>
    public Reservation? AppointmentVisit { get; private set; }

    /// <summary>Today's bookings at the ticket's location: fresh (and kept), or the kept ones with when, offline.</summary>
    public async Task<CopyRead<IReadOnlyList<Reservation>>> AppointmentsAsync(CancellationToken ct = default)
    {
        var loc = Taking.Value.Location?.Id ?? _services.HomeLocationId?.Invoke();
        if (loc is null) return new CopyRead<IReadOnlyList<Reservation>>(CopyState.Missing, null, null);
        try
        {
            var reply = await Api.PostAsync("appointments/today", new JsonObject { ["locationId"] = loc }, ct).ConfigureAwait(false);
            var list = ((reply?["appointments"] ?? reply) as JsonArray ?? []).OfType<JsonObject>()
                .Select(o => FromJson<Reservation>(o)).OfType<Reservation>().Where(r => r.Id.Length > 0).ToList();
            Keep("appointments/" + loc, ToJson(list));
            return new CopyRead<IReadOnlyList<Reservation>>(CopyState.Fresh, list, null);
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            return Kept("appointments/" + loc) is { } k && FromJson<List<Reservation>>(k.Value) is { } kept
                ? new CopyRead<IReadOnlyList<Reservation>>(CopyState.Cached, kept, k.AtMs, e)
                : new CopyRead<IReadOnlyList<Reservation>>(CopyState.Failed, null, null, e);
        }
    }

    /// <summary>The location's staff (who provides the booked services); the kept list offline, empty when never read.</summary>
    public async Task<IReadOnlyList<EmployeeEntry>> StaffAsync(CancellationToken ct = default)
    {
        try
        {
            var reply = await Api.PostAsync("staff/employees", new JsonObject { ["locationId"] = Taking.Value.Location?.Id }, ct).ConfigureAwait(false);
            var list = ((reply?["employees"] ?? reply) as JsonArray ?? []).OfType<JsonObject>()
                .Select(o => GarvoraJson.Deserialize<EmployeeEntry>(o.ToJsonString())).OfType<EmployeeEntry>().ToList();
            Keep("staff", ToJson(list));
            return list;
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            Report(e, "staff");
            return Kept("staff") is { } k ? FromJson<List<EmployeeEntry>>(k.Value) ?? [] : [];
        }
    }

    /// <summary>
    /// Opens a booked visit as a bill: the server says whether it is billable, paid or waits for a deposit; billable, a
    /// new ticket carries the booked service (by <paramref name="catalog"/>) stamped with the provider, for the guest.
    /// </summary>
    public async Task<VisitOpenResult> OpenAppointmentVisitAsync(Reservation visit, string locationId, Func<string, VisitCatalogHit> catalog,
        PosAppointmentCheckout.Provider? provider, CancellationToken ct)
    {
        if (!Online) return new VisitOpenResult(VisitOpenOutcome.Failed);
        JsonObject reply;
        try
        {
            reply = await CallAsync("appointments/visit", new JsonObject { ["reservationId"] = visit.Id, ["locationId"] = locationId }, ct).ConfigureAwait(false);
        }
        catch (Garvora.Orders.Data.StaffApiException e) when (e.Status == 404) { return new VisitOpenResult(VisitOpenOutcome.NotFound); }
        var outcome = Str(reply["status"]) switch
        {
            "not_billable" => VisitOpenOutcome.NotBillable,
            "paid" => VisitOpenOutcome.AlreadyPaid,
            "deposit" => VisitOpenOutcome.NeedsDeposit,
            "billable" or null => VisitOpenOutcome.Opened,
            _ => VisitOpenOutcome.Failed,
        };
        if (outcome != VisitOpenOutcome.Opened) return new VisitOpenResult(outcome, (long)(Num(reply["depositMinor"]) ?? 0));
        var services = ViewJsonStrings(reply["serviceIds"]) is { Count: > 0 } ids ? ids : visit.ServiceId is { } one ? [one] : [];
        StartNewOrder(locationId);
        AppointmentVisit = visit;
        foreach (var hit in services.Select(catalog).Where(h => h.Id.Length > 0))
        {
            var line = new TicketLine
            {
                LineId = NewLineId(), ItemId = hit.Id, Name = hit.Name, Quantity = 1, ItemPrice = Math.Round(hit.Price, 2, MidpointRounding.AwayFromZero),
                Item = MenuItem(hit.Id), ProviderSub = provider?.Sub,
            };
            Place(line, true);
        }
        if (!string.IsNullOrWhiteSpace(visit.Phone))
            Update(t => t with { Customer = new PosTicketCustomer(visit.Phone!, visit.Name ?? "") });
        return new VisitOpenResult(VisitOpenOutcome.Opened);
    }

    /// <summary>The back-office booking page (for the ticket's visit, when there is one).</summary>
    public Task<string?> BookVisitUrlAsync(string? adminWebBase, string locale, CancellationToken ct) =>
        WebPageAsync(adminWebBase, locale, "appointments/book",
            new() { ["location"] = Taking.Value.Location?.Id ?? _services.HomeLocationId?.Invoke(), ["visit"] = AppointmentVisit?.Id }, ct);

    /// <summary>The web checkout of a visit's deposit (taken on the web, not at the terminal).</summary>
    public Task<string?> VisitWebCheckoutUrlAsync(string reservationId, string locationId, string? adminWebBase, string locale, CancellationToken ct) =>
        WebPageAsync(adminWebBase, locale, "appointments/checkout", new() { ["location"] = locationId, ["visit"] = reservationId }, ct);

    private static IReadOnlyList<string> ViewJsonStrings(JsonNode? n) => DravaTra.Catalog.ViewJson.Strings(n);

    // ── hotel folios ──

    private readonly Dictionary<string, (double? MinPrice, IReadOnlyList<string> Categories)> _mealRules = new(StringComparer.Ordinal);

    /// <summary>
    /// Puts the ticket's bill on a guest's room folio (with the meal package it uses, if any): new lines go first (a parked
    /// bill whole, as a live order), then the server charges the folio and the ticket starts over. Fails with the reason.
    /// </summary>
    public async Task<FolioCharge> ChargeToFolioAsync(string folioId, string? folioLabel, MealChoice? meal, string? reason, CancellationToken ct)
    {
        if (!Online) return new FolioCharge(false, Words.Offline(_locale), "");
        if (Taking.Value.UnsentCount > 0 || Taking.Value.DraftMode)
        {
            var sent = await SubmitTicketAsync(ct).ConfigureAwait(false);
            if (sent.OrderId is null) return new FolioCharge(false, Taking.Value.Error ?? "", "");
        }
        if (Taking.Value.TargetOrder is not { } order) return new FolioCharge(false, Words.NothingToSend(_locale), "");
        var total = Taking.Value.Total;
        try
        {
            var reply = await CallAsync("pms/folio/charge", new JsonObject
            {
                ["folioId"] = folioId, ["folioLabel"] = folioLabel, ["orderId"] = order.OrderId, ["locationId"] = order.LocationId, ["amount"] = total,
                ["reason"] = reason, ["staff"] = ActorJson(),
                ["meal"] = meal is null ? null : new JsonObject
                {
                    ["meal"] = meal.Meal, ["covers"] = meal.Covers, ["day"] = meal.Day,
                    ["lineIds"] = new JsonArray([.. meal.LineIds.Select(id => (JsonNode)JsonValue.Create(id)!)]),
                },
            }, ct).ConfigureAwait(false);
            if (Str(reply["error"]) is { Length: > 0 } error) return new FolioCharge(false, Str(reply["message"]) ?? error, order.OrderId);
        }
        catch (Garvora.Orders.Data.StaffApiException e) { return new FolioCharge(false, e.ErrorCode ?? e.Message, order.OrderId); }
        RecordRisk("folio_charge", order.LocationId, total, folioLabel ?? folioId, order.OrderId, order.OrderNumber.ToString(CultureInfo.InvariantCulture));
        StartNewOrder(order.LocationId);
        return new FolioCharge(true, null, order.OrderId);
    }

    /// <summary>The folio the ticket is tied to is settled: the ticket lets go of it.</summary>
    public void ForgetFolio(string folioId) => Update(t => t.FolioId == folioId ? t with { FolioId = null } : t);

    /// <summary>
    /// Records the receipt of a folio settled at the till (its balance by the plan's tenders) on the shift. Refused by the
    /// registry, it says so; queued offline, it comes back pending.
    /// </summary>
    public async Task<PosReceiptResult> RecordFolioSettleReceiptAsync(string locationId, string shiftId, FolioSettlePlan plan, string label, ReceiptAudit? audit,
        CancellationToken ct)
    {
        var currency = CurrencyAt(locationId);
        var amount = BillMoney.FromMinor(plan.BalanceMinor, currency);
        var split = new JsonArray([.. plan.Tenders.Select(t => (JsonNode)new JsonObject { ["method"] = t.Method, ["amount"] = BillMoney.FromMinor(t.AmountMinor, currency) })]);
        var method = plan.Tenders.Select(t => t.Method).Distinct().Count() == 1 ? plan.Tenders[0].Method : "mixed";
        try
        {
            var reply = await MoneyReceiptAsync(locationId, shiftId, "folio_" + plan.Op, "folio_settle", label, amount, method, audit, null, null, ct,
                new JsonObject { ["split"] = split, ["change"] = plan.Change, ["payOnly"] = plan.PayOnly }).ConfigureAwait(false);
            return reply is null ? new PosReceiptResult(null, true, false) : new PosReceiptResult(ReceiptOf(reply), ReceiptOf(reply) is null, false);
        }
        catch (InvalidOperationException e) { return new PosReceiptResult(null, false, true, e.Message); }
    }

    /// <summary>Which ticket lines a meal package may cover at the location (its price floor and categories); all priced lines when it sets none.</summary>
    public async Task<Func<TicketLine, bool>> MealPriceFloorAsync(LocationInfo location, CancellationToken ct)
    {
        (double? MinPrice, IReadOnlyList<string> Categories) rules;
        try
        {
            var reply = await CallAsync("pms/meal-rules", new JsonObject { ["locationId"] = location.Id }, ct).ConfigureAwait(false);
            rules = (Num(reply["minPrice"]), ViewJsonStrings(reply["categories"]));
            lock (_gate) _mealRules[location.Id] = rules;
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            Report(e, "meal rules");
            lock (_gate) rules = _mealRules.GetValueOrDefault(location.Id, (null, []));
        }
        var categories = Taking.Value.Categories;
        return line => line.ItemPrice > 0 && (rules.MinPrice is not { } min || line.ItemPrice >= min)
            && (rules.Categories.Count == 0 || categories.Any(c => rules.Categories.Contains(c.Id ?? "") && c.Items.Any(i => i.Id == line.ItemId)));
    }
}

/// <summary>How charging the ticket to a room folio went: done (the order charged) or refused with the reason.</summary>
public sealed record FolioCharge(bool Ok, string? Error, string OrderId);
