using System.Globalization;

namespace DravaTra.Money.PaymentAdjust;

/// <summary>
/// An adjust with fiscal documents, saved before it runs so an interrupted one can be resumed from
/// the receipts journal: the receipt, the verdict, the pair, the approval and how far it got.
/// </summary>
public sealed record PaymentAdjustDebt
{
    public string OpId { get; init; } = "";
    public string LocationId { get; init; } = "";
    public string OrderId { get; init; } = "";
    public string ReceiptId { get; init; } = "";
    public int ReceiptNumber { get; init; }
    public string? OrderNumber { get; init; }
    /// <summary>ISO UTC time the adjust was started.</summary>
    public string CreatedAt { get; init; } = "";
    public AdjustVerdict Verdict { get; init; } = new("", "", 0, null);
    public string Reason { get; init; } = "";
    public string CountIn { get; init; } = "original";
    public bool TerminalVoided { get; init; }
    public AdjustPair? Pair { get; init; }
    public ReceiptApproval? Approval { get; init; }
    public IReadOnlyList<int> DocsDone { get; init; } = [];
    public PaymentAdjustStage Stage { get; init; } = PaymentAdjustStage.Pending;
    public string? Error { get; init; }
    public string? LastTriedAt { get; init; }
    public int Tries { get; init; }

    /// <summary>The attempt to resume, with the documents already printed.</summary>
    public PaymentAdjustAttempt ToAttempt()
    {
        var a = new PaymentAdjustAttempt(OpId, OrderId, Verdict, Reason, CountIn, TerminalVoided, Pair)
        {
            Stage = Stage,
            Error = Error,
        };
        a.DocsDone.AddRange(DocsDone);
        return a;
    }

    /// <summary>The debt after <paramref name="attempt"/> ran (<paramref name="tried"/>) or while it runs.</summary>
    public PaymentAdjustDebt With(PaymentAdjustAttempt attempt, DateTimeOffset at, bool tried) => this with
    {
        DocsDone = [.. attempt.DocsDone],
        Stage = attempt.Stage,
        Error = attempt.Error,
        LastTriedAt = at.UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture),
        Tries = tried ? Tries + 1 : Tries,
    };
}
