using System.Globalization;

namespace DravaTra.Hall.Timeline;

/// <summary>Rules of the merge sheet's choices.</summary>
public static class BillMergePick
{
    /// <summary>Moving items between bills needs the server; moving a bill to a table goes through the journal.</summary>
    public static bool NeedsNetwork(BillMergeKind kind) => kind is BillMergeKind.MergeBill or BillMergeKind.TransferBill;

    /// <summary>The bill whose printed pre-check the choice makes stale: the one that receives the items; null for a table move.</summary>
    public static Garvora.Core.Models.OrderSummary? PrecheckTarget(BillMergeOptions o, BillMergeChoice? c) => c switch
    {
        { Kind: BillMergeKind.MergeBill } => o.Current,
        { Kind: BillMergeKind.TransferBill, Bill: { } b } => b.Order,
        _ => null,
    };

    /// <summary>Which bill's items move into which; null for a table move or a choice without a bill.</summary>
    public static BillMergePair? MergePair(BillMergeOptions o, BillMergeChoice? c)
    {
        if (c?.Bill is not { } b || !NeedsNetwork(c.Kind)) return null;
        var (source, target) = c.Kind == BillMergeKind.MergeBill ? (b.Order, o.Current) : (o.Current, b.Order);
        return new BillMergePair(source, target, "merge " + Number(source) + " → " + Number(target));
    }

    /// <summary>The sentence the cashier confirms.</summary>
    public static string ConfirmText(PosHallTimelineTexts t, BillMergeOptions o, BillMergeChoice c, Func<double, string> money) => c switch
    {
        { Kind: BillMergeKind.MergeBill, Bill: { } b } => t.MergeConfirmPull.Replace("{bill}", b.Label).Replace("{amount}", money(b.Amount)),
        { Kind: BillMergeKind.TransferBill, Bill: { } b } => t.MergeConfirmPush.Replace("{bill}", b.Label).Replace("{amount}", money(o.Current.TotalAmount)),
        { Table: { } table } => t.MergeConfirmTable.Replace("{table}", table.Name),
        _ => o.CurrentLabel,
    };

    private static string Number(Garvora.Core.Models.OrderSummary order) =>
        order.OrderNumber != 0 ? "#" + order.OrderNumber.ToString(CultureInfo.InvariantCulture) : order.OrderId;
}
