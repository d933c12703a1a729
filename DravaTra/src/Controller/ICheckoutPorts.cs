using DravaTra.Card;
using DravaTra.Money;
using Garvora.Core.Models;

namespace DravaTra.Controller;

/// <summary>
/// What the checkout asks of the register's shell: the order's detail pane, locations, flashes and the orders feed;
/// approvals and audits; who takes the payment; the guest's debt limit; the card terminal and its charge; the tip asked
/// after payment; and the customer display.
/// </summary>
public interface ICheckoutPorts
{
    void OpenDetail(OrderSummary order);

    void CloseDetail();

    LocationInfo? Location(string locationId);

    void Flash(string text);

    Task RefreshOrdersAsync();

    /// <summary>The audit record of an approval (who approved, when, under which ticket).</summary>
    ReceiptAudit Audit(ReceiptApproval approval);

    /// <summary>Asks a manager to approve; null when declined or cancelled.</summary>
    Task<ReceiptApproval?> RequestApprovalAsync(ApprovalKind kind, string detail);

    /// <summary>Whether the operator may approve themselves; null when not known.</summary>
    bool? CanApprove { get; }

    /// <summary>Who takes the payment; null before anyone signed in.</summary>
    CheckoutActor? Actor { get; }

    /// <summary>The guest-debt limit of a location in minor units; null when it has none.</summary>
    Task<long?> DebtLimitMinorAsync(string locationId, CancellationToken ct);

    /// <summary>The location's card terminal when it answers; null otherwise.</summary>
    Task<TerminalInfo?> ProbeTerminalAsync(string locationId, CancellationToken ct);

    /// <summary>A card charge is running.</summary>
    bool CardBusy { get; }

    /// <summary>Starts a card charge; false when it could not start.</summary>
    bool StartCardCharge(CardChargeRequest request);

    void OfferTipAfter(TipAfterTarget target);

    void ClearTipAfter();

    /// <summary>Shows the check's lines on the customer display.</summary>
    void ShowOnCustomerDisplay(IReadOnlyList<string> lines);
}
