using DravaTra.Controller;
using DravaTra.Taking;

namespace DravaTra.Host;

/// <summary>Builds what a remote approval request carries: the scope of a check discount and the order context.</summary>
public static class RemoteApprovalTicket
{
    /// <summary>A check discount's scope: its percent of the base (whole percent) and the money it takes off.</summary>
    public static RemoteApprovalScope CheckDiscount(PosCheckDiscountRule rule, double baseSum)
    {
        var amount = rule.AmountOf(baseSum);
        var pct = rule.Type == PosCheckDiscountRule.Percent ? rule.Value : baseSum > 0 ? amount / baseSum * 100 : 0;
        return new RemoteApprovalScope(RemoteApprovalFingerprint.ApprovalPct(pct, 0), amount);
    }

    /// <summary>The ticket on screen: its stored order (if any) at <paramref name="revision"/>, total, lines and unsaved lines.</summary>
    public static RemoteApprovalContext Context(TakingUi taking, long revision, string? folder, RemoteApprovalScope scope) =>
        new(taking.TargetOrder?.OrderId, revision, folder, taking.Total, taking.AllLines.Count(), taking.UnsentCount > 0, scope);

    /// <summary>Another order named by the action (not the one on screen), at the revision of its file; 0 when the file could not be read.</summary>
    public static RemoteApprovalContext OrderContext(string orderId, Garvora.Core.Models.OrderFile? anchor, string? folder, RemoteApprovalScope scope) =>
        new(orderId, anchor?.OrderRevision ?? 0, folder, null, anchor?.Items.Count ?? 0, false, scope);
}
