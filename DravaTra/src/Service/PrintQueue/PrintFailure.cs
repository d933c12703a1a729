using Garvora.Orders.Bill;

namespace DravaTra.Service.PrintQueue;

/// <summary>
/// A paper that did not print: its op id, kind and caption, when and why it last failed, how many tries were made,
/// and whether a retry is safe (false when the paper may already have come out).
/// </summary>
public sealed record PrintFailure(string OpId, PrintPaperKind Kind, string? Caption, DateTimeOffset At, string Reason,
    int Attempts, bool RetrySafe)
{
    /// <summary>Prints the same paper again under the same op id (the bridge prints an op id once).</summary>
    internal Func<PrecheckText, CancellationToken, Task<PrecheckOutcome>>? Replay { get; init; }

    /// <summary>The kind of a paper from its print intent or, failing that, its op id's prefix.</summary>
    public static PrintPaperKind KindOf(string opId, string? intent) => (intent, opId) switch
    {
        ("precheck", _) => PrintPaperKind.Precheck,
        ("writeoff" or "money.writeoff", _) => PrintPaperKind.Writeoff,
        (_, var id) when id.StartsWith("pc_", StringComparison.Ordinal) => PrintPaperKind.Precheck,
        (_, var id) when id.StartsWith("slip-", StringComparison.Ordinal) => PrintPaperKind.ShiftSlip,
        (_, var id) when id.StartsWith("copy-", StringComparison.Ordinal) => PrintPaperKind.ReceiptCopy,
        (_, var id) when id.Contains("writeoff", StringComparison.OrdinalIgnoreCase) || id.StartsWith("wo-", StringComparison.Ordinal) => PrintPaperKind.Writeoff,
        _ => PrintPaperKind.Other,
    };

    /// <summary>The first text line of the document (its title), trimmed; null when it has none.</summary>
    public static string? CaptionOf(PrintDocument doc) =>
        doc.Lines.Select(l => l.Type == "cols" ? l.Left : l.Text).FirstOrDefault(t => !string.IsNullOrWhiteSpace(t))?.Trim();
}
