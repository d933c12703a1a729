using System.Globalization;
using System.Text.Json.Nodes;
using DravaTra.Hall.Timeline;
using DravaTra.Money;
using DravaTra.Money.PayLink;
using DravaTra.Taking;
using Garvora.Core.Json;
using Garvora.Core.Models;
using Garvora.Core.Support;
using Garvora.Orders.Bill;
using Garvora.Orders.Data;
using Garvora.Orders.Logic;
using Garvora.Orders.Pay;
using Garvora.Orders.Taking;
using Garvora.Scan;

namespace DravaTra.Controller;

public sealed partial class PosOrderController
{
    /// <summary>Asks a manager to approve moving lines between bills (the detail names the move); null: refused.</summary>
    public Func<string, Task<ReceiptApproval?>>? MoveApproval { get; set; }

    /// <summary>Where the last bill's lines came from: <c>cloud</c> (the order as the server has it) or <c>ticket</c> (offline, the ticket's lines).</summary>
    public string? PaperSource { get; private set; }

    private readonly Dictionary<string, string> _prechecks = new(StringComparer.Ordinal);

    // ── bills ──

    /// <summary>
    /// The order's bill for the pre-check and the customer screen: the order as the server has it; offline, the ticket's
    /// lines when the ticket holds the order. Null when neither can give it.
    /// </summary>
    public async Task<BillData?> TableBillAsync(OrderSummary order, CancellationToken ct, ReceiptLang.Langs? langs = null, string? locale = null)
    {
        if (Online)
            try
            {
                var reply = await CallAsync("orders/get", new JsonObject { ["orderId"] = order.OrderId, ["locationId"] = order.LocationId, ["locale"] = locale ?? langs?.Primary }, ct)
                    .ConfigureAwait(false);
                PaperSource = "cloud";
                return BillOf(order, reply, _ => true);
            }
            catch (Exception e) when (e is not OperationCanceledException) { Report(e, "bill"); }
        var t = Taking.Value;
        if (t.TargetOrder?.OrderId != order.OrderId) return null;
        PaperSource = "ticket";
        return new BillData(Number(order), t.Table?.Name ?? order.QrCodeName, t.Currency,
            [.. t.AllLines.Select(l => new BillData.Line(l.LineName ?? l.Name, l.Quantity, l.LineTotal, [.. l.OptionNames ?? [], .. l.ComboSelections ?? []]))],
            t.Subtotal, t.CheckDiscountAmount, t.ServiceFeeAmount, t.DeliveryFeeAmount, 0, 0, t.Total);
    }

    /// <summary>One guest's part of the order as a bill (their lines only); null when the guest has nothing or the order cannot be read.</summary>
    public async Task<BillData?> GuestPrecheckBillAsync(OrderSummary order, int guestNo, string guestLabel, CancellationToken ct,
        ReceiptLang.Langs? langs = null, string? locale = null)
    {
        var reply = await CallAsync("orders/get", new JsonObject { ["orderId"] = order.OrderId, ["locationId"] = order.LocationId, ["locale"] = locale ?? langs?.Primary }, ct)
            .ConfigureAwait(false);
        var bill = BillOf(order, reply, o => DravaTra.Catalog.ViewJson.Int(o["guestNo"]) == guestNo);
        return bill.Lines.Count == 0 ? null : bill with { TableName = string.Join(" · ", new[] { bill.TableName, guestLabel }.Where(s => !string.IsNullOrEmpty(s))) };
    }

    /// <summary>The pre-check of a bill as text (lines and total), for the merge sheet to show what will print.</summary>
    public async Task<string?> PrecheckAtAsync(OrderSummary order, CancellationToken ct)
    {
        if (await TableBillAsync(order, ct).ConfigureAwait(false) is not { } bill) return null;
        var lines = bill.Lines.Select(l => $"{l.Name} × {l.Qty.ToString("0.###", CultureInfo.InvariantCulture)}  {BillMoney.Format(l.Amount, bill.Currency)}");
        return string.Join("\n", lines.Append("= " + BillMoney.Format(bill.Total, bill.Currency)));
    }

    /// <summary>Notes that the bill's pre-check was printed at <paramref name="at"/> (the ticket's marks read it).</summary>
    public void NotePrecheck(string orderId, string at)
    {
        lock (_gate) _prechecks[orderId] = at;
    }

    /// <summary>When the bill's pre-check was last printed on this register; null when never.</summary>
    public string? PrecheckAt(string orderId)
    {
        lock (_gate) return _prechecks.GetValueOrDefault(orderId);
    }

    private BillData BillOf(OrderSummary order, JsonObject reply, Func<JsonObject, bool> take)
    {
        var currency = Str(reply["currency"]) ?? (Taking.Value.Location?.Id == order.LocationId ? Taking.Value.Currency : "");
        var all = (reply["items"] as JsonArray ?? []).OfType<JsonObject>().ToList();
        var items = all.Where(take).ToList();
        var lines = items.Select(o => LineOf(o)).Select(l =>
            new BillData.Line(l.LineName ?? l.Name, l.Quantity, l.LineTotal, [.. l.OptionNames ?? [], .. l.ComboSelections ?? []])).ToList();
        var subtotal = Math.Round(lines.Sum(l => l.Amount), 2, MidpointRounding.AwayFromZero);
        var whole = items.Count == all.Count;
        double Sum(string key) => whole ? Num(reply[key]) ?? 0 : 0;
        var discount = Sum("discountAmount") + Sum("couponDiscount");
        var service = Sum("serviceFeeAmount");
        var delivery = Sum("deliveryFee");
        var packaging = Sum("packagingFee");
        var tip = Sum("tipAmount");
        var total = whole && Num(reply["totalAmount"]) is { } t ? t : Math.Round(subtotal - discount + service + delivery + packaging + tip, 2, MidpointRounding.AwayFromZero);
        return new BillData(Number(order), Str(reply["qrCodeName"]) ?? order.QrCodeName, currency, lines, subtotal, discount, service, delivery, packaging, tip, total);
    }

    private static string Number(OrderSummary o) => o.OrderNumber != 0 ? o.OrderNumber.ToString(CultureInfo.InvariantCulture) : o.OrderId;

    /// <summary>The order file as the server keeps it (payments, status); null offline or when it cannot be read.</summary>
    public async Task<OrderFile?> FetchCanonAsync(OrderSummary order, CancellationToken ct)
    {
        if (!Online) return null;
        var reply = await CallAsync("orders/get", new JsonObject { ["orderId"] = order.OrderId, ["locationId"] = order.LocationId }, ct).ConfigureAwait(false);
        try { return GarvoraJson.Deserialize<OrderFile>(reply.ToJsonString()); }
        catch (System.Text.Json.JsonException) { return null; }
    }

    // ── parts of a bill ──

    /// <summary>
    /// The quote for one guest's part: their lines, and the plan to pay them. A guest without lines is empty, a part that
    /// is all that is left is the whole remainder, a bill being paid elsewhere is blocked.
    /// </summary>
    public async Task<GuestPartQuote> GuestPartQuoteAsync(OrderSummary order, int guestNo, CancellationToken ct)
    {
        JsonObject reply;
        try
        {
            reply = await CallAsync("orders/guest-part/quote", new JsonObject { ["orderId"] = order.OrderId, ["locationId"] = order.LocationId, ["guestNo"] = guestNo }, ct)
                .ConfigureAwait(false);
        }
        catch (StaffApiException e) when (e.Status is >= 400 and < 500) { return new GuestPartQuote.Refused(e.Message); }
        var refs = (reply["refs"] as JsonArray ?? []).OfType<JsonObject>()
            .Select(r => new GuestPartQuote.Ref(Str(r["itemId"]) ?? "", Num(r["count"]) ?? 0)).Where(r => r.ItemId.Length > 0 && r.Count > 0).ToList();
        if (Flag(reply["paying"])) return new GuestPartQuote.Blocked();
        if (refs.Count == 0) return new GuestPartQuote.Empty();
        if (Str(reply["refused"]) is { Length: > 0 } text) return new GuestPartQuote.Refused(text);
        var plan = PlanOf(reply);
        if (Num(reply["remainingMinor"]) is { } left && plan.AmountMinor >= (long)left) return new GuestPartQuote.WholeRemainder();
        return new GuestPartQuote.Ready(new GuestPartQuote.PartCheck(guestNo, refs), plan);
    }

    /// <summary>
    /// The quote for the next of <paramref name="parts"/> equal parts of what is left (the last part takes the
    /// remainder); offline it is unavailable, a bill being paid elsewhere is blocked.
    /// </summary>
    public async Task<EqualPartQuote> EqualPartQuoteAsync(OrderSummary order, int parts, string lineLabel, CancellationToken ct)
    {
        if (!Online) return new EqualPartQuote.Unavailable();
        JsonObject state;
        try
        {
            state = await CallAsync("orders/pay-state", new JsonObject { ["orderId"] = order.OrderId, ["locationId"] = order.LocationId }, ct).ConfigureAwait(false);
        }
        catch (StaffApiException e) when (e.Status is >= 400 and < 500) { return new EqualPartQuote.Refused(e.Message); }
        if (Flag(state["paying"])) return new EqualPartQuote.Blocked();
        var remaining = (long)(Num(state["remainingMinor"]) ?? 0);
        if (remaining <= 0) return new EqualPartQuote.Nothing();
        var currency = Str(state["currency"]) ?? Taking.Value.Currency;
        var share = EqualSplit.Compute(remaining, parts, DravaTra.Catalog.ViewJson.Int(state["paidParts"]) ?? 0, currency);
        if (share.Covers) return new EqualPartQuote.WholeRemainder(share);
        var reply = await CallAsync("orders/part-plan", new JsonObject
        {
            ["orderId"] = order.OrderId, ["locationId"] = order.LocationId, ["amountMinor"] = share.ShareMinor, ["line"] = lineLabel,
            ["part"] = share.Index, ["parts"] = share.Parts,
        }, ct).ConfigureAwait(false);
        return new EqualPartQuote.Ready(share, PlanOf(reply) with { AmountMinor = share.ShareMinor, Total = EqualSplit.Major(share) });
    }

    private static EqualPartQuote.PartPlan PlanOf(JsonObject reply)
    {
        var plan = reply["plan"] as JsonObject ?? reply;
        return new EqualPartQuote.PartPlan(Str(plan["planId"]) ?? "", (long)(Num(plan["amountMinor"]) ?? 0), Num(plan["total"]) ?? 0);
    }

    /// <summary>Pays one guest's part by its plan (once per <paramref name="partId"/>) and prints its fiscal receipt.</summary>
    public Task<GuestPartOutcome> PayGuestPartAsync(OrderSummary order, GuestPartQuote.Ready quote, string method, string partId, string? shiftId,
        string? cashierSub, ReceiptAudit? audit, JsonObject? terminal, CancellationToken ct) =>
        PayPartAsync(order, quote.Plan, method, partId, shiftId, cashierSub, audit, terminal,
            new JsonObject { ["guestNo"] = quote.Check.GuestNo }, ct);

    /// <summary>Pays one equal part by its plan (once per <paramref name="partId"/>) and prints its fiscal receipt.</summary>
    public Task<GuestPartOutcome> PayEqualPartAsync(OrderSummary order, EqualPartQuote.Ready quote, string method, string partId, string? shiftId,
        string? cashierSub, ReceiptAudit? audit, JsonObject? terminal, CancellationToken ct) =>
        PayPartAsync(order, quote.Plan, method, partId, shiftId, cashierSub, audit, terminal,
            new JsonObject { ["part"] = quote.Share.Index, ["parts"] = quote.Share.Parts }, ct);

    private async Task<GuestPartOutcome> PayPartAsync(OrderSummary order, EqualPartQuote.PartPlan plan, string method, string partId, string? shiftId,
        string? cashierSub, ReceiptAudit? audit, JsonObject? terminal, JsonObject part, CancellationToken ct)
    {
        if (!Online) return new GuestPartOutcome.Failed(Words.Offline(_locale));
        JsonObject reply;
        try
        {
            reply = await CallAsync("orders/pay-part", new JsonObject
            {
                ["orderId"] = order.OrderId, ["locationId"] = order.LocationId, ["planId"] = plan.PlanId, ["amountMinor"] = plan.AmountMinor,
                ["method"] = method, ["opId"] = partId, ["shiftId"] = shiftId, ["cashierSub"] = cashierSub ?? Actor().Sub,
                ["audit"] = AuditJson(audit), ["terminal"] = terminal?.DeepClone(), ["part"] = part, ["stationId"] = _services.StationId,
            }, ct).ConfigureAwait(false);
        }
        catch (StaffApiException e) when (e.Status is >= 400 and < 500) { return new GuestPartOutcome.Failed(e.ErrorCode ?? e.Message); }
        if (Str(reply["error"]) is { Length: > 0 } error) return new GuestPartOutcome.Failed(error);
        var fiscal = _services.Fiscal is { } channel
            ? await channel.SaleAsync(order.LocationId, new JsonObject
            {
                ["type"] = "sale", ["opId"] = partId, ["orderId"] = order.OrderId, ["method"] = method, ["amount"] = plan.Total,
                ["receipt"] = reply["receipt"]?.DeepClone(),
            }, ct).ConfigureAwait(false)
            : new FiscalOutcome(false, true, null);
        _ = _services.Orders?.RefreshAsync();
        return new GuestPartOutcome.Done(plan, fiscal);
    }

    /// <summary>
    /// A tip added after the bill was paid. Not <paramref name="apply"/>: only checks the server would take it (before a
    /// card charge). Applied, it is booked (once per <paramref name="opId"/>; a card tip with the terminal's record).
    /// </summary>
    public async Task<TipAfterPlan> TipAfterPaymentAsync(string locationId, string orderId, double amount, string method, string? shiftId, string opId,
        JsonObject? card, bool apply, CancellationToken ct)
    {
        if (amount <= 0) return new TipAfterPlan.Rejected("amount");
        try
        {
            var reply = await CallAsync("orders/tip-after", new JsonObject
            {
                ["locationId"] = locationId, ["orderId"] = orderId, ["amount"] = Math.Round(amount, 2), ["method"] = method, ["shiftId"] = shiftId,
                ["opId"] = opId, ["card"] = card?.DeepClone(), ["apply"] = apply, ["staff"] = ActorJson(),
            }, ct).ConfigureAwait(false);
            if (Str(reply["error"]) is { Length: > 0 } code) return new TipAfterPlan.Rejected(Str(reply["reason"]) ?? code);
            return new TipAfterPlan.Ok(Num(reply["amount"]) ?? Math.Round(amount, 2));
        }
        catch (StaffApiException e) when (e.Status is >= 400 and < 500) { return new TipAfterPlan.Rejected(e.ErrorCode ?? e.Message); }
    }

    // ── online payment ──

    /// <summary>The location's online payment providers and their state, as the money API reports them.</summary>
    public Task<JsonObject> PaymentStatusesAsync(string locationId, CancellationToken ct) =>
        CallAsync("payments/providers", new JsonObject { ["locationId"] = locationId }, ct);

    /// <summary>A link the guest pays the bill by (QR on the screen, or on the pre-check); null when the server gives none.</summary>
    public async Task<QrPayLink?> QrPayLinkAsync(OrderSummary order, string locale, CancellationToken ct, bool forPrecheck = false)
    {
        var reply = await CallAsync("payments/qr-link", new JsonObject
        {
            ["orderId"] = order.OrderId, ["locationId"] = order.LocationId, ["locale"] = locale, ["precheck"] = forPrecheck,
        }, ct).ConfigureAwait(false);
        return Str(reply["url"]) is { Length: > 0 } url ? new QrPayLink(url) : null;
    }

    /// <summary>The currency the order is paid in: the ticket's when it holds the order's location, else the order's.</summary>
    public string QrPayCurrency(OrderSummary order) =>
        order.UnknownFields?.TryGetValue("currency", out var c) == true && c.ValueKind == System.Text.Json.JsonValueKind.String && c.GetString() is { Length: > 0 } own ? own
        : Taking.Value.Location?.Id == order.LocationId ? Taking.Value.Currency : "";

    /// <summary>The bill's public page the pay link points to; null when the server gives none.</summary>
    public async Task<string?> PayLinkOrderUrlAsync(OrderSummary order, string locale, CancellationToken ct)
    {
        var reply = await CallAsync("pay-links/order-url", new JsonObject { ["orderId"] = order.OrderId, ["locationId"] = order.LocationId, ["locale"] = locale }, ct)
            .ConfigureAwait(false);
        return Str(reply["url"]);
    }

    /// <summary>Sends the guest a pay link (by <paramref name="channel"/> to <paramref name="contact"/>), once per <paramref name="opId"/>.</summary>
    public Task<PayLinkCall> PayLinkCreateAsync(OrderSummary order, string channel, string? contact, string? note, string locale, string? url, string opId,
        CancellationToken ct) =>
        PayLinkAsync("pay-links/create", new JsonObject
        {
            ["orderId"] = order.OrderId, ["locationId"] = order.LocationId, ["channel"] = channel,
            ["contact"] = string.IsNullOrWhiteSpace(contact) ? null : contact.Trim(), ["note"] = note, ["locale"] = locale, ["url"] = url,
            ["opId"] = opId, ["amount"] = order.TotalAmount,
        }, ct);

    /// <summary>The pay link's state now (sent, opened, paid, expired).</summary>
    public Task<PayLinkCall> PayLinkStatusAsync(OrderSummary order, CancellationToken ct) =>
        PayLinkAsync("pay-links/status", new JsonObject { ["orderId"] = order.OrderId, ["locationId"] = order.LocationId }, ct);

    /// <summary>Cancels the order's pay link.</summary>
    public Task<PayLinkCall> PayLinkCancelAsync(OrderSummary order, CancellationToken ct) =>
        PayLinkAsync("pay-links/cancel", new JsonObject { ["orderId"] = order.OrderId, ["locationId"] = order.LocationId }, ct);

    /// <summary>The guest paid by the link: the order list is read again, and a ticket on the order starts over.</summary>
    public async Task PayLinkPaidAsync(string orderId)
    {
        try { if (_services.Orders is { } orders) await orders.RefreshAsync().ConfigureAwait(false); }
        catch (Exception e) when (e is not OperationCanceledException) { Report(e, "orders after pay link"); }
        if (Taking.Value.TargetOrder?.OrderId == orderId) StartNewOrder(Taking.Value.Location?.Id);
    }

    private async Task<PayLinkCall> PayLinkAsync(string path, JsonObject body, CancellationToken ct)
    {
        try
        {
            var reply = await CallAsync(path, body, ct).ConfigureAwait(false);
            if (Str(reply["error"]) is { Length: > 0 } code) return new PayLinkCall.Refused(code);
            return PayLinkView.Of(reply["link"] ?? reply) is { } view ? new PayLinkCall.Ok(view) : new PayLinkCall.Refused("no_link");
        }
        catch (StaffApiException e) when (e.Status is >= 400 and < 500) { return new PayLinkCall.Refused(e.ErrorCode ?? "refused"); }
    }

    // ── merging bills ──

    /// <summary>A scanned bill code: open the bill, merge it into the open one, or why not; null when the code is no bill code.</summary>
    public BillScanCheck? BillScanOf(string code)
    {
        var t = Taking.Value;
        return BillScanCheck.Of(code, _services.Orders?.Orders ?? [], t.TargetOrder, t.Submitting || t.UnsentCount > 0);
    }

    /// <summary>What a bill may merge with: the location's other open bills, and the tables with no open bill.</summary>
    public BillMergeOptions MergeOptionsFor(OrderSummary current)
    {
        var bills = OpenBills(current.LocationId).Where(o => o.OrderId != current.OrderId)
            .Select(o => new BillMergeBill(o, BillScanCode.Label(o.OrderNumber, o.OrderId) + (o.QrCodeName is { Length: > 0 } n ? " · " + n : ""),
                (int)Math.Round(o.ItemIds.Sum(i => i.Quantity)), o.TotalAmount)).ToList();
        var busy = OpenBills(current.LocationId).Select(o => o.QrCode).OfType<string>().ToHashSet(StringComparer.Ordinal);
        var tables = Taking.Value.AvailableTables.Where(t => t.LocationId == current.LocationId && !busy.Contains(t.Id)).ToList();
        return new BillMergeOptions(current, BillScanCode.Label(current.OrderNumber, current.OrderId), bills, tables);
    }

    /// <summary>Moves every line of <paramref name="source"/> into <paramref name="target"/> (the source bill closes); online only, approved by a manager when the operator may not void.</summary>
    public async Task<MoveLinesOutcome> MergeBillsAsync(OrderSummary source, OrderSummary target, string note, CancellationToken ct)
    {
        if (!Online) return new MoveLinesOutcome.Offline();
        if (source.OrderId == target.OrderId) return new MoveLinesOutcome.Refused("empty");
        ReceiptApproval? approval = null;
        if (VoidPermissions?.Invoke() is { CanVoid: false } && MoveApproval is { } ask)
        {
            approval = await ask(note).ConfigureAwait(false);
            if (approval is null) return new MoveLinesOutcome.Cancelled();
        }
        MoveLinesOutcome outcome;
        try
        {
            var reply = await CallAsync("orders/merge", new JsonObject
            {
                ["fromOrderId"] = source.OrderId, ["toOrderId"] = target.OrderId, ["locationId"] = target.LocationId, ["note"] = note,
                ["approval"] = ApprovalJson(approval), ["staff"] = ActorJson(), ["opId"] = "merge-" + source.OrderId + "-" + target.OrderId,
            }, ct).ConfigureAwait(false);
            outcome = Str(reply["error"]) is { Length: > 0 } code ? MoveOutcome(code) : new MoveLinesOutcome.Moved();
        }
        catch (StaffApiException e)
        {
            outcome = e.Status == 403 ? new MoveLinesOutcome.Forbidden() : e.Status == 409 ? new MoveLinesOutcome.Stale()
                : e.ErrorCode is { Length: > 0 } c ? MoveOutcome(c) : new MoveLinesOutcome.Failed(e.Message);
        }
        catch (HttpRequestException) { outcome = new MoveLinesOutcome.Offline(); }
        if (outcome is MoveLinesOutcome.Moved or MoveLinesOutcome.Duplicate)
        {
            RecordRisk("bill_merge", target.LocationId, source.TotalAmount, note, target.OrderId, target.OrderNumber.ToString(CultureInfo.InvariantCulture), approval: approval);
            if (Taking.Value.TargetOrder?.OrderId is { } open && (open == source.OrderId || open == target.OrderId)) StartAddItems(target, target.QrCode);
            _ = _services.Orders?.RefreshAsync();
        }
        return outcome;
    }

    /// <summary>Merges a scanned bill into the bill open on the ticket.</summary>
    public Task<MoveLinesOutcome> MergeScannedBillAsync(OrderSummary scanned, OrderSummary current, CancellationToken ct) =>
        MergeBillsAsync(scanned, current, "scan " + BillScanCode.Label(scanned.OrderNumber, scanned.OrderId) + " → "
            + BillScanCode.Label(current.OrderNumber, current.OrderId), ct);

    /// <summary>The outcome of a move the server refused with <paramref name="code"/>.</summary>
    internal static MoveLinesOutcome MoveOutcome(string code) => code switch
    {
        "stale" or "revision" => new MoveLinesOutcome.Stale(),
        "duplicate" => new MoveLinesOutcome.Duplicate(),
        "forbidden" or "no_access" => new MoveLinesOutcome.Forbidden(),
        _ => new MoveLinesOutcome.Refused(code),
    };
}
