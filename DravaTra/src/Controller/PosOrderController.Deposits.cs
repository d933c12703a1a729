/*
 * Layaway and advance (prepayment) operations of the order controller. Each one is a server round
 * trip through CallAsync, followed by local bookkeeping. The prepare methods read the server's
 * state into a LayawayState or an AdvanceQuote, and the deposit, cancel and take methods consume
 * those objects, so a prepare call comes first. Once the server has booked money, the code records
 * or prints a receipt, moves cash in or out of the shift drawer when a shift is given, and writes
 * a risk event. For deposits and advances, the first flag of the result separates a definite
 * refusal from a failure whose outcome is unknown, which may be resent with the same operation id.
 */
using System.Globalization;
using System.Text.Json.Nodes;
using DravaTra.Money;
using DravaTra.Money.Advance;
using DravaTra.Money.Layaway;
using Garvora.Core.Models;
using Garvora.Orders.Data;
using Garvora.Orders.Pay;

namespace DravaTra.Controller;

public sealed partial class PosOrderController
{
    // ── layaways ──

    /// <summary>
    /// The order's layaway state from the server: the layaway (if made), what it owes and what was paid on it, and
    /// whether the fiscal part can take a prepayment (<paramref name="fiscalPrepay"/>: the location prints prepayment receipts).
    /// </summary>
    public async Task<LayawayPrepare> PrepareLayawayAsync(OrderSummary order, bool fiscalPrepay, CancellationToken ct)
    {
        // Returns at once without any request when the controller is offline.
        if (!Online) return new LayawayPrepare(LayawayBlock.Offline);
        JsonObject reply;
        try
        {
            // A 409 or a receipt_in_progress error means a receipt is already being made for the
            // order. Any other staff API error is a plain failure, and a network error counts as
            // offline.
            reply = await CallAsync("layaway/state", new JsonObject { ["orderId"] = order.OrderId, ["locationId"] = order.LocationId, ["fiscal"] = fiscalPrepay }, ct)
                .ConfigureAwait(false);
        }
        catch (StaffApiException e) when (e.ErrorCode is "receipt_in_progress" || e.Status == 409) { return new LayawayPrepare(LayawayBlock.ReceiptInProgress); }
        catch (StaffApiException) { return new LayawayPrepare(LayawayBlock.Failed); }
        catch (HttpRequestException) { return new LayawayPrepare(LayawayBlock.Offline); }
        // The server can also report a receipt in progress inside a successful reply.
        if (Flag(reply["receiptInProgress"])) return new LayawayPrepare(LayawayBlock.ReceiptInProgress);
        // When the reply has no total, the order's own total is used.
        var total = Num(reply["total"]) ?? order.TotalAmount;
        // Missing minor amounts fall back to the total converted to minor units, with nothing
        // paid. Non-object advance entries are skipped. FiscalReady holds only when the caller
        // asked for fiscal prepayment and the server did not say fiscalReady is false; a missing
        // flag counts as ready.
        var state = new LayawayState(order, order.LocationId, Str(reply["currency"]) ?? QrPayCurrency(order), total, LayawayOf(reply["layaway"]),
            new LayawayMoney((long)(Num(reply["totalMinor"]) ?? PosLayaways.ToMinor(total)), (long)(Num(reply["paidMinor"]) ?? 0)),
            [.. (reply["advances"] as JsonArray ?? []).OfType<JsonObject>().Select(a => new LayawayPayment(Str(a["paidAt"]) ?? "", Str(a["method"]) ?? "",
                Num(a["amount"]) ?? 0, Str(a["refundedBy"])))],
            fiscalPrepay && (ViewBool(reply["fiscalReady"]) ?? true), Flag(reply["hasPartials"]));
        return new LayawayPrepare(LayawayBlock.Succeeded, state);
    }

    /// <summary>
    /// A deposit on a layaway (the layaway is made with it when <paramref name="created"/>), once per <paramref name="opId"/>:
    /// the server books it, its receipt is recorded, and a cash deposit moves into the drawer. A lost answer is neither
    /// refused nor signalled: the same attempt may be sent again.
    /// </summary>
    public async Task<LayawayDepositResult> LayawayDepositAsync(LayawayState state, PosLayaway layaway, bool created, long amountMinor, string method,
        string? shiftId, string opId, string lineName, string movementLabel, ReceiptAudit? audit, JsonObject? terminal, CancellationToken ct)
    {
        // A zero or negative amount is refused before any request. The first flag true marks a
        // definite refusal, here with the code "amount".
        if (amountMinor <= 0) return new LayawayDepositResult(true, false, false, "amount");
        JsonObject reply;
        try
        {
            // The opId lets the server recognise a resent attempt. The terminal object is
            // deep-cloned because a JsonNode can belong to only one parent. A 4xx answer is a
            // refusal. Any other exception except cancellation returns false, meaning the outcome
            // is unknown, and cancellation propagates.
            reply = await CallAsync("layaway/deposit", new JsonObject
            {
                ["orderId"] = state.Order.OrderId, ["locationId"] = state.LocationId, ["create"] = created, ["layaway"] = ToJson(layaway),
                ["amountMinor"] = amountMinor, ["method"] = method, ["shiftId"] = shiftId, ["opId"] = opId, ["audit"] = AuditJson(audit),
                ["terminal"] = terminal?.DeepClone(), ["staff"] = ActorJson(),
            }, ct).ConfigureAwait(false);
        }
        catch (StaffApiException e) when (e.Status is >= 400 and < 500) { return new LayawayDepositResult(true, false, false, e.ErrorCode ?? e.Message); }
        catch (Exception e) when (e is not OperationCanceledException) { return new LayawayDepositResult(false, false, false, e.Message); }
        // An error field in an otherwise successful reply is treated as a refusal too.
        if (Str(reply["error"]) is { Length: > 0 } error) return new LayawayDepositResult(true, false, false, error);
        var amount = PosLayaways.Major(amountMinor);
        // The receipt and the drawer movement use ids derived from opId with the suffixes _rc and
        // _mv, so a resent attempt reuses the same ids. The receipt's result is not checked here.
        await MoneyReceiptAsync(state.LocationId, shiftId, opId + "_rc", "layaway", lineName, amount, method, audit, terminal, state.Order.OrderId, ct)
            .ConfigureAwait(false);
        var movementFailed = false;
        // Only a cash deposit made with a shift moves money into the drawer. A failed movement is
        // reported and flagged in the result but does not undo the deposit the server already
        // booked.
        if (method == "cash" && shiftId is not null)
            try { await AddShiftMovementAsync(state.LocationId, shiftId, CashMovementType.PayIn, amount, movementLabel, opId + "_mv", ct).ConfigureAwait(false); }
            catch (Exception e) when (e is not OperationCanceledException) { Report(e, "layaway cash"); movementFailed = true; }
        RecordRisk("layaway_deposit", state.LocationId, amount, layaway.CustomerName, state.Order.OrderId,
            state.Order.OrderNumber.ToString(CultureInfo.InvariantCulture), paymentMethod: method, reference: opId);
        // The layaway from the reply is preferred; the one that was sent is the fallback.
        return new LayawayDepositResult(false, true, movementFailed, null, LayawayOf(reply["layaway"]) ?? layaway);
    }

    /// <summary>
    /// Cancels a layaway (the goods go back on sale): the server refunds what was paid (the card part to the card), the
    /// refund's receipt is recorded and printed, and the cash part leaves the drawer. Counts what did not go through.
    /// </summary>
    public async Task<LayawayCancelResult> LayawayCancelAsync(LayawayState state, string? shiftId, string reason, string lineName, string refundReason,
        ReceiptAudit? audit, ReceiptApproval? approval, CancellationToken ct)
    {
        // Offline gives the localized offline text as the failure message.
        if (!Online) return new LayawayCancelResult(false, Words.Offline(_locale));
        JsonObject reply;
        try
        {
            reply = await CallAsync("layaway/cancel", new JsonObject
            {
                ["orderId"] = state.Order.OrderId, ["locationId"] = state.LocationId, ["reason"] = reason, ["shiftId"] = shiftId,
                ["audit"] = AuditJson(audit), ["approval"] = ApprovalJson(approval), ["staff"] = ActorJson(),
            }, ct).ConfigureAwait(false);
        }
        catch (StaffApiException e) { return new LayawayCancelResult(false, e.ErrorCode ?? e.Message); }
        if (Str(reply["error"]) is { Length: > 0 } error) return new LayawayCancelResult(false, error);
        // The refunded amount falls back to what the state says was paid, and the card part falls
        // back to zero. The cash part is the rest, clamped at zero: with refunded 5000 and card
        // 2000, cash is 3000; with card 6000, cash is 0.
        var refunded = (long)(Num(reply["refundedMinor"]) ?? state.Money.PaidMinor);
        var card = (long)(Num(reply["cardMinor"]) ?? 0);
        var cash = Math.Max(0, refunded - card);
        int fiscalFailed = 0, registryMissing = 0, movementFailed = 0;
        // When prepayment is not fiscal-ready, no fiscal refund is printed and the result says so.
        var unsupported = !state.FiscalReady;
        if (refunded > 0)
        {
            // The op id is fixed per order, so a repeated cancel for the same order reuses the
            // same receipt id.
            var opId = "lwc_" + state.Order.OrderId;
            // The amount is negative because this is a refund. The method follows the split:
            // refunded 5000 with card 2000 gives mixed, card only gives card, and otherwise it is
            // cash.
            var recorded = await MoneyReceiptAsync(state.LocationId, shiftId, opId, "layaway_refund", lineName, -PosLayaways.Major(refunded),
                card > 0 && cash > 0 ? "mixed" : card > 0 ? "card" : "cash", audit, null, state.Order.OrderId, ct,
                new JsonObject { ["type"] = "refund", ["reason"] = refundReason }).ConfigureAwait(false);
            // A receipt that was not recorded while the sale saga store still holds the op is
            // counted as missing from the registry.
            if (recorded is null && _services.SaleSagas?.Load(opId) is not null) registryMissing++;
            if (!unsupported && _services.Fiscal is { } fiscal)
            {
                var printed = await fiscal.SaleAsync(state.LocationId, new JsonObject
                {
                    ["type"] = "refund", ["kind"] = "refund", ["opId"] = opId, ["orderId"] = state.Order.OrderId, ["amount"] = PosLayaways.Major(refunded), ["line"] = lineName,
                }, ct).ConfigureAwait(false);
                // A print that was skipped does not count as a failure.
                if (!printed.Ok && !printed.Skipped) fiscalFailed++;
            }
            // Only the cash part leaves the drawer, and only when a shift is given. A failure is
            // reported and counted rather than thrown.
            if (cash > 0 && shiftId is not null)
                try { await AddShiftMovementAsync(state.LocationId, shiftId, CashMovementType.PayOut, PosLayaways.Major(cash), refundReason, opId + "_mv", ct).ConfigureAwait(false); }
                catch (Exception e) when (e is not OperationCanceledException) { Report(e, "layaway refund cash"); movementFailed++; }
        }
        // The risk event is written even when nothing was refunded.
        RecordRisk("layaway_cancel", state.LocationId, PosLayaways.Major(refunded), reason, state.Order.OrderId,
            state.Order.OrderNumber.ToString(CultureInfo.InvariantCulture), approval: approval);
        // Starts a refresh of the orders feed without waiting for it.
        _ = _services.Orders?.RefreshAsync();
        return new LayawayCancelResult(true, null, refunded, card, unsupported, fiscalFailed, registryMissing, movementFailed);
    }

    /// <summary>Moves the layaway's end day (<c>yyyy-MM-dd</c>, not before today); online only.</summary>
    public async Task<LifecycleResult> LayawayChangeUntilAsync(LayawayState state, string until, CancellationToken ct)
    {
        // The day must match yyyy-MM-dd exactly. A day before today's local date is rejected,
        // while today itself is allowed.
        if (!DateOnly.TryParseExact(until, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var day)
            || day < DateOnly.FromDateTime(DateTime.Now)) return new LifecycleResult(LifecycleOutcome.Rejected, "until");
        // Nothing changes locally after the call, hence the empty callback.
        return await LifecycleCallAsync("layaway/until", state.Order, new JsonObject { ["until"] = until }, ct, () => { }).ConfigureAwait(false);
    }

    /// <summary>
    /// A layaway is read only when the object carries an until value; otherwise it counts as none.
    /// </summary>
    private static PosLayaway? LayawayOf(JsonNode? n) => n is JsonObject o && Str(o["until"]) is { } until
        ? new PosLayaway(until, Str(o["customerName"]) ?? "", Str(o["customerPhone"]), Str(o["note"]), Str(o["createdBy"]), Str(o["createdAt"]) ?? "", Str(o["hold"]))
        : null;

    // ── advances (prepayments) ──

    /// <summary>What the order owes before an advance: its total, what was prepaid, the rest; or why none can be taken.</summary>
    public async Task<AdvancePrepare> PrepareAdvanceAsync(OrderSummary order, CancellationToken ct)
    {
        if (!Online) return new AdvancePrepare(AdvanceBlock.Offline);
        // Lines still unsent on this same order in the open ticket block an advance.
        if (Taking.Value.TargetOrder?.OrderId == order.OrderId && Taking.Value.UnsentCount > 0) return new AdvancePrepare(AdvanceBlock.Unsent);
        JsonObject reply;
        try
        {
            // A 409 means stale state and a network error means offline. Other staff API errors
            // are not caught here.
            reply = await CallAsync("orders/advance/quote", new JsonObject { ["orderId"] = order.OrderId, ["locationId"] = order.LocationId }, ct).ConfigureAwait(false);
        }
        catch (StaffApiException e) when (e.Status == 409) { return new AdvancePrepare(AdvanceBlock.StaleState); }
        catch (HttpRequestException) { return new AdvancePrepare(AdvanceBlock.Offline); }
        var total = Num(reply["total"]) ?? order.TotalAmount;
        var prior = Num(reply["prior"]) ?? 0;
        // Remaining comes from the server, or else is total minus prior. It is clamped at zero and
        // rounded to two decimals away from zero, so total 100 with prior 120 gives 0 and
        // therefore NothingDue.
        var remaining = Math.Round(Math.Max(0, Num(reply["remaining"]) ?? total - prior), 2, MidpointRounding.AwayFromZero);
        if (remaining <= 0) return new AdvancePrepare(AdvanceBlock.NothingDue);
        return new AdvancePrepare(AdvanceBlock.None, new AdvanceQuote(order.OrderId, order.LocationId, Str(reply["currency"]) ?? QrPayCurrency(order), total, prior, remaining));
    }

    /// <summary>
    /// Takes an advance on the order (once per <paramref name="draftKey"/>) and prints its prepayment receipt. Refused by the
    /// server, or signalled with the receipt; a lost answer is neither, and the same attempt may be sent again.
    /// </summary>
    public async Task<AdvanceResult> TakeAdvanceAsync(AdvanceQuote quote, double amount, string method, string? shiftId, string draftKey, string lineName,
        ReceiptAudit? audit, CancellationToken ct)
    {
        // An advance needs an open shift; without one it is refused with the code "shift".
        if (shiftId is null) return new AdvanceResult(true, false, "shift");
        // The amount is checked against the quote's remaining balance before any request.
        if (PosAdvances.Check(amount, quote.Remaining) != AdvanceAmountCheck.Ok) return new AdvanceResult(true, false, "amount");
        JsonObject reply;
        try
        {
            // Math.Round here uses its default midpoint rounding (to even), unlike the
            // away-from-zero rounding in the quote. The draftKey serves as the server's op id.
            reply = await CallAsync("orders/advance", new JsonObject
            {
                ["orderId"] = quote.OrderId, ["locationId"] = quote.LocationId, ["amount"] = Math.Round(amount, 2), ["method"] = method, ["shiftId"] = shiftId,
                ["opId"] = draftKey, ["line"] = lineName, ["audit"] = AuditJson(audit), ["staff"] = ActorJson(),
            }, ct).ConfigureAwait(false);
        }
        catch (StaffApiException e) when (e.Status is >= 400 and < 500) { return new AdvanceResult(true, false, e.ErrorCode ?? e.Message); }
        catch (Exception e) when (e is not OperationCanceledException) { return new AdvanceResult(false, false, e.Message); }
        if (Str(reply["error"]) is { Length: > 0 } error) return new AdvanceResult(true, false, error);
        var receipt = reply["receipt"] as JsonObject;
        // The prepayment receipt is printed only when a fiscal channel exists; otherwise the
        // outcome stays null. The server's receipt is passed along as a clone.
        FiscalOutcome? fiscal = _services.Fiscal is { } channel
            ? await channel.SaleAsync(quote.LocationId, new JsonObject
            {
                ["type"] = "prepayment", ["opId"] = draftKey, ["orderId"] = quote.OrderId, ["amount"] = Math.Round(amount, 2), ["method"] = method,
                ["line"] = lineName, ["receipt"] = receipt?.DeepClone(),
            }, ct).ConfigureAwait(false)
            : null;
        // The risk event carries the line name in place of a customer.
        RecordRisk("advance", quote.LocationId, amount, lineName, quote.OrderId, paymentMethod: method, reference: draftKey);
        // The receipt id falls back to the draftKey and its number to 0 when the reply lacks them.
        return new AdvanceResult(false, true, null,
            new AdvanceReceipt(Str(receipt?["id"]) ?? draftKey, DravaTra.Catalog.ViewJson.Int(receipt?["number"]) ?? 0, fiscal));
    }
}
