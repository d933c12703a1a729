/*
 * Settles a hotel folio in a fixed order: capture the card part from the folio's active terminal
 * hold, record a receipt when a balance is due, send all payments in one update, then release a
 * hold that was not captured. A capture or receipt that fails returns before the update is built,
 * so nothing reaches the folio. The hold's saved state follows the terminal's answer: "captured"
 * with the amount taken, or "voided" after a successful release.
 */
using System.Globalization;
using System.Text.Json.Nodes;
using DravaTra.Card;
using DravaTra.Controller;
using DravaTra.Hotel;
using Garvora.Core.Models;

namespace DravaTra.Service;

/// <summary>
/// Settles a hotel folio: the card part is taken from the guest's card hold (refused when it is more than the hold),
/// the settlement gets its receipt, the payments go to the folio as one update signal, and on departure a hold left
/// unused is released.
/// </summary>
public static class FolioSettleRun
{
    public static async Task<FolioSettleResult> RunAsync(PosFolio folio, FolioSettlePlan plan, FolioSettleDeps deps, CancellationToken ct)
    {
        // With no active terminal hold, card tenders settle with no capture and nothing is
        // released.
        var hold = BarPreauth.ActiveTerminalHold(folio);
        // All card tenders add up; for example, 3000 and 2000 give 5000, which the hold's amount
        // must cover.
        var cardMinor = plan.Tenders.Where(t => t.Method == "card").Sum(t => t.AmountMinor);
        CaptureHoldResult? capture = null;
        if (hold is not null && cardMinor > 0)
        {
            // Refuses before the terminal is contacted, so the hold is left as it was.
            if (cardMinor > hold.AmountMinor)
                return new(FolioSettleStatus.Exceeds, new HoldSettlePlan.Exceeds(cardMinor, hold), null, null, null, false, null, null);
            // The capture's operation id is the hold's OpId with "-capture" added. A missing
            // device id becomes empty, and a hold without a currency uses the folio's.
            var o = await deps.Bridge.CaptureAsync(new TerminalCaptureRequest(hold.DeviceId ?? "", hold.OpId + "-capture",
                hold.TransactionId!, cardMinor, hold.Currency ?? deps.Currency), ct).ConfigureAwait(false);
            // An approval takes the terminal's amount when it is positive, else the requested one.
            // A reply that is not an approval is a refusal, a request never sent gives null, and
            // any other result is unknown.
            capture = o switch
            {
                { Ok: true, Value: { Approved: true } v } => new CaptureHoldResult.Captured(v.AmountMinor > 0 ? v.AmountMinor : cardMinor, v.Rrn),
                { Ok: true, Value: { } v } => new CaptureHoldResult.Refused(v.Message),
                { NotSent: true } => null,
                _ => new CaptureHoldResult.Unknown(),
            };
            // A refusal, an unknown result and an unsent request all stop here with
            // CaptureRefused.
            if (capture is not CaptureHoldResult.Captured taken)
                return new(FolioSettleStatus.CaptureRefused, null, capture, null, null, false, null, null);
            // Saves the amount actually taken, which can differ from the hold's original amount.
            await deps.SaveHold(hold with { Status = "captured", AmountMinor = taken.AmountMinor, At = BarPreauth.IsoNow(deps.Now()) }, ct)
                .ConfigureAwait(false);
        }

        FolioReceiptOutcome? receipt = null;
        // A receipt is recorded only when a positive balance is due; otherwise the payments carry
        // a null receipt id.
        if (plan.BalanceMinor > 0)
        {
            receipt = await deps.RecordReceipt(plan, ct).ConfigureAwait(false);
            if (!receipt.Recorded) return new(FolioSettleStatus.ReceiptFailed, null, capture, null, receipt, false, null, null);
        }

        // One timestamp is shared by the update, each payment and a voided hold.
        var at = BarPreauth.IsoNow(deps.Now());
        // Payments skip zero-amount tenders. Each id joins the folio id, the current Unix
        // milliseconds and the tender's index.
        var payments = Payments(folio.Id, plan, receipt?.ReceiptId, deps, at);
        var update = new JsonObject
        {
            ["op"] = plan.Op, ["folioId"] = folio.Id, ["at"] = at, ["shiftId"] = deps.ShiftId, ["currency"] = deps.Currency,
            ["payments"] = new JsonArray([.. payments.Select(p => (JsonNode?)p.DeepClone())]),
        };
        // The send result does not stop the release below; it shows only in the result's flag.
        var sent = await deps.WriteUpdate(update, ct).ConfigureAwait(false);

        bool? released = null;
        string? releaseError = null;
        // Release happens only when no capture was made and the plan is not pay-only. Any failed
        // capture has already returned, so null here means no hold or no card part.
        if (hold is not null && capture is null && !plan.PayOnly)
        {
            (var ok, releaseError, _) = await BarPreauth.ReleaseHoldAsync(deps.Bridge, hold, null).ConfigureAwait(false);
            // When the release fails, the hold stays unsaved and its error text goes into the
            // result.
            released = ok;
            if (ok) await deps.SaveHold(hold with { Status = "voided", At = at }, ct).ConfigureAwait(false);
        }
        return new(FolioSettleStatus.Settled, null, capture, payments, receipt, sent is { Success: true },
            released, releaseError);
    }

    /// <summary>One folio payment per tender (an overpaid folio's refund is negative), with the settlement's receipt.</summary>
    private static IReadOnlyList<JsonObject> Payments(string folioId, FolioSettlePlan plan, string? receiptId, FolioSettleDeps deps, string at) =>
    [
        .. plan.Tenders.Where(t => t.AmountMinor != 0).Select((t, i) => new JsonObject
        {
            ["id"] = $"pay-{folioId}-{deps.Now().ToUnixTimeMilliseconds().ToString(CultureInfo.InvariantCulture)}-{i.ToString(CultureInfo.InvariantCulture)}",
            ["amount"] = t.AmountMinor / 100.0,
            ["method"] = t.Method,
            ["at"] = at,
            ["shiftId"] = deps.ShiftId,
            ["receiptId"] = receiptId,
        }),
    ];
}
