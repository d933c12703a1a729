using Garvora.Core.Support;

namespace Garvora.Sync;

/// <summary>What the attention bar shows: summary lines and the commands that wait for a decision.</summary>
public sealed record SyncAttentionView(IReadOnlyList<string> Lines, IReadOnlyList<SyncAttentionItem> Items);

/// <summary>
/// The sync attention bar's model. A money command of unknown outcome and refused commands give
/// summary lines; each command that needs the cashier gets one action: a refusal is
/// acknowledged, a conflict is sent again over the newer data, a set-aside command is discarded
/// (after a confirmation) — except a money one, which is only ever retried, so no payment is lost.
/// </summary>
public static class SyncAttention
{
    /// <summary>The bar's texts shared with other surfaces.</summary>
    public static class Strings
    {
        public static string Retry(PosText t) => t["SyncRetry", "Retry"];
    }

    /// <summary>Null when nothing needs the cashier.</summary>
    public static SyncAttentionView? From(SyncStatus status, IReadOnlyList<SyncQueueItem>? items, PosText t)
    {
        var lines = new List<string>();
        if (status.UncertainFinancial > 0)
            lines.Add(t["SyncPaymentUncertain", "A payment's outcome is not known yet: check it before charging again."]);
        if (status.Failed > 0)
            lines.Add(Fill(t["SyncFailed", "Not sent: {n}"], "n", status.Failed.ToString(System.Globalization.CultureInfo.CurrentCulture)));
        var rows = (items ?? []).Select(i => Row(i, t)).ToList();
        return lines.Count == 0 && rows.Count == 0 ? null : new SyncAttentionView(lines, rows);
    }

    public static string KeepButton(PosText t) => t["SyncKeep", "Keep"];

    public static string DiscardConfirmButton(PosText t) => t["SyncDiscard", "Discard"];

    /// <summary>What discarding costs: the change to the order (or the command) is lost for good.</summary>
    public static string DiscardConfirm(SyncQueueItem item, PosText t) =>
        Fill(t["SyncDiscardConfirm", "The change to {order} will be lost for good. Discard it?"], "order", Subject(item));

    private static SyncAttentionItem Row(SyncQueueItem i, PosText t)
    {
        var (action, label, id) = i.Kind switch
        {
            SyncQueueKind.Rejected => (SyncAttentionAction.Acknowledge, t["SyncAcknowledge", "OK"], "pos-sync-ack"),
            SyncQueueKind.Quarantined when !i.Financial => (SyncAttentionAction.Discard, t["SyncDiscard", "Discard"], "pos-sync-discard"),
            _ => (SyncAttentionAction.Retry, Strings.Retry(t), "pos-sync-retry"),
        };
        var text = i.Kind switch
        {
            SyncQueueKind.Rejected => t["SyncItemRejected", "{what}: refused by the server"],
            SyncQueueKind.Conflict => t["SyncItemConflict", "{what}: changed elsewhere meanwhile"],
            _ => t["SyncItemQuarantined", "{what}: set aside, not sent"],
        };
        text = Fill(text, "what", Subject(i));
        if (!string.IsNullOrEmpty(i.Code)) text += " (" + i.Code + ")";
        return new SyncAttentionItem(i, text, action, label, id);
    }

    private static string Subject(SyncQueueItem i) => string.IsNullOrEmpty(i.Entity) ? i.Type : i.Type + " " + i.Entity;

    private static string Fill(string text, string name, string value) => text.Replace("{" + name + "}", value, StringComparison.Ordinal);
}
