/*
 * Maps each card charge state to the data of the sheet the cashier sees: its title, lines,
 * buttons, spinner, lock and what closing does. Idle and any other unmatched state give null.
 * Wording comes from CardChargeTexts, which falls back to English and fills placeholders. The
 * narrower Recovery { Live: true } and JournalFault { Problem: "write" } cases must stay above
 * their general cases, or those would catch them.
 */
using Garvora.Core.Support;
using static DravaTra.Card.CardChargeSheetView;

namespace DravaTra.Card;

/// <summary>Draws the card charge sheet from the charge state; null when there is nothing for the cashier to see.</summary>
public static class CardChargeSheetState
{
    public static CardChargeSheetView? View(CardChargeState state, PosText t)
    {
        var title = CardChargeTexts.Get(t, "Title", "Card payment");
        // The shared buttons are built once so every case reuses the same labels and test ids;
        // Retry is always primary.
        var retry = new Button(CardChargeTexts.Get(t, "Retry", "Try again"), "card-charge-retry", CardChargeAction.Retry, true);
        var other = new Button(CardChargeTexts.Get(t, "OtherMethod", "Another method"), "card-charge-other", CardChargeAction.OtherMethod);
        var later = new Button(CardChargeTexts.Get(t, "Later", "Later"), "card-recovery-dismiss", CardChargeAction.Dismiss);
        switch (state)
        {
            // While charging, the sheet is locked with no buttons and no dismiss action; Checking
            // swaps the amount and hint lines for one reconciling line.
            case CardChargeState.Charging c:
                // Money divides minor units by 100, so 1250 in EUR shows as "12.50 EUR".
                var amount = CardChargeTexts.Money(c.Request.AmountMinor, c.Request.Currency);
                return new(title, c.Checking
                        ? [new(CardChargeTexts.Get(t, "Reconciling", "Asking {name} what became of the payment…", ("name", c.Request.TerminalName)))]
                        : [new(CardChargeTexts.Get(t, "Charging", "{amount} on {name}", ("name", c.Request.TerminalName), ("amount", amount))),
                           new(CardChargeTexts.Get(t, "ChargingHint", "Ask the guest to tap, insert or swipe the card"), true)],
                    [], true, "card-charge-progress", true, null);
            case CardChargeState.Declined d:
                // Refused picks the declined title, otherwise unavailable, and the reason becomes
                // a small caption. Retry is offered only when CanRetry is set, and closing leads
                // to OtherMethod.
                return new(d.Refused ? CardChargeTexts.Get(t, "Declined", "Card declined") : CardChargeTexts.Get(t, "Unavailable", "The terminal is unavailable"),
                    [new(CardChargeTexts.ReasonPrefix(t) + d.Reason, true)],
                    d.CanRetry ? [retry, other] : [other], false, null, false, CardChargeAction.OtherMethod);
            // The live charge's owner is waiting, so the sheet stays locked. The spinner shows
            // only in the Checking stage and the answer buttons only at OperatorResolution.
            case CardChargeState.Recovery { Live: true } r:
                var due = CardChargeTexts.Money(r.Entry.AmountMinor, r.Entry.Currency);
                return new(CardChargeTexts.Get(t, "UnknownTitle", "Did the payment go through?"),
                    [new(CardChargeTexts.Get(t, "UnknownBody", "The terminal did not say whether {amount} was paid. Check its slip.", ("amount", due))),
                     new(CardChargeTexts.Get(t, "ManualHint", "Your answer is recorded with your name"), true)],
                    r.Stage == RecoveryStage.OperatorResolution
                        ? [Paid(t, CardChargeAction.OperatorResolvesTerminal), NotPaid(t, CardChargeAction.OperatorDeclared), retry]
                        : [], r.Stage == RecoveryStage.Checking, null, true, null);
            case CardChargeState.Recovery r:
                var values = new[] { ("amount", CardChargeTexts.Money(r.Entry.AmountMinor, r.Entry.Currency)), ("order", OrderOf(r.Entry)) };
                // A journal entry still being checked shows a spinner but, unlike a live charge,
                // may be closed.
                if (r.Approved is null)
                    return new(title, [new(CardChargeTexts.Get(t, "RecoveryChecking", "Checking an earlier card payment of {amount} (order {order})…", values))],
                        [], true, "card-charge-progress", false, CardChargeAction.Dismiss);
                if (r.Approved == true)
                {
                    List<Line> lines = [new(CardChargeTexts.Get(t, "RecoveryApproved", "The terminal took {amount} for order {order}, but no sale recorded it", values))];
                    // A positive tip shows its amount, so 200 in EUR gives "2.00 EUR". A null tip
                    // with a tip mode other than Off is called unknown. Zero, or null with Off,
                    // adds no line.
                    if (r.Entry.TipMinor is > 0 and var tip)
                        lines.Add(new(CardChargeTexts.Get(t, "RecoveryTipIncluded", "Including a tip of {amount}", ("amount", CardChargeTexts.Money(tip, r.Entry.Currency))), true, "card-recovery-tip"));
                    else if (r.Entry.TipMinor is null && r.Entry.TipMode != ReaderTipRequest.Off)
                        lines.Add(new(CardChargeTexts.Get(t, "RecoveryTipUnknown", "Whether a tip was added is not known"), true, "card-recovery-tip-unknown"));
                    lines.Add(new(CardChargeTexts.Get(t, "RecoveryDismissHint", "Record the sale by hand or refund the card"), true));
                    return new(title, lines,
                        [new(CardChargeTexts.Get(t, "RecoveryDismiss", "Understood"), "card-recovery-ok", CardChargeAction.RecoveryAcknowledged, true), later],
                        false, null, false, CardChargeAction.Dismiss);
                }
                // Approved false: the terminal cannot tell, so the cashier answers with
                // OperatorResolvedTerminal or OperatorDidNotResolve rather than the live actions.
                return new(title,
                    [new(CardChargeTexts.Get(t, "RecoveryUnknown", "An earlier card payment of {amount} (order {order}) has no answer from the terminal", values)),
                     new(CardChargeTexts.Get(t, "ManualHint", "Your answer is recorded with your name"), true)],
                    [Paid(t, CardChargeAction.OperatorResolvedTerminal), NotPaid(t, CardChargeAction.OperatorDidNotResolve), later],
                    false, null, false, CardChargeAction.Dismiss);
            // A failed write means nothing was charged, so Retry and Another method are offered,
            // and closing leads to OtherMethod.
            case CardChargeState.JournalFault { Problem: "write" }:
                return new(CardChargeTexts.Get(t, "Unavailable", "The terminal is unavailable"),
                    [new(CardChargeTexts.Get(t, "JournalWriteFailed", "The payment could not be saved on this register, so the card was not charged"))],
                    [retry, other], false, null, false, CardChargeAction.OtherMethod);
            case CardChargeState.JournalFault f:
                var close = new Button(CardChargeTexts.Get(t, "Close", "Close"), "card-recovery-dismiss", CardChargeAction.Dismiss);
                // Corrupt offers setting the journal aside; any other problem, read included,
                // offers Retry. Close shares Later's test id and Dismiss action.
                return f.Problem == "corrupt"
                    ? new(title, [new(CardChargeTexts.Get(t, "JournalCorrupt", "The card payment journal of this register is damaged"))],
                        [new(CardChargeTexts.Get(t, "JournalDiscard", "Set it aside"), "card-journal-discard", CardChargeAction.SetAsideCorruptJournal, true), close],
                        false, null, false, CardChargeAction.Dismiss)
                    : new(title, [new(CardChargeTexts.Get(t, "JournalReadFailed", "The card payment journal could not be read"))],
                        [retry, close], false, null, false, CardChargeAction.Dismiss);
            default:
                return null;
        }
    }

    /// <summary>
    /// Paid and NotPaid keep fixed test ids; only the action differs between live and journal
    /// recovery.
    /// </summary>
    private static Button Paid(PosText t, CardChargeAction a) => new(CardChargeTexts.Get(t, "Paid", "Paid"), "card-operator-paid", a);

    private static Button NotPaid(PosText t, CardChargeAction a) => new(CardChargeTexts.Get(t, "NotPaid", "Not paid"), "card-operator-not-paid", a);

    /// <summary>
    /// Prefers "#" plus the order number, then the first eight characters of the order id, else a
    /// dash. For example, id "a1b2c3d4e5f6" with no number gives "a1b2c3d4".
    /// </summary>
    private static string OrderOf(PosChargeJournalEntry e) =>
        e.OrderNumber is { Length: > 0 } n ? "#" + n : e.OrderId is { Length: > 0 } id ? id[..Math.Min(8, id.Length)] : "—";
}
