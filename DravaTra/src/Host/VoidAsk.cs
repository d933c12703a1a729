namespace DravaTra.Host;

/// <summary>A void waiting for the cashier's answer: the names of the lines voided and the location's void policy.</summary>
public sealed record VoidAsk(IReadOnlyList<string> Names, VoidPolicy Policy);

/// <summary>A location's void policy: a reason is required, made food can be written off or returned, a manager approves.</summary>
public sealed record VoidPolicy(bool RequireReason, bool WasteChoice, bool NeedsApproval)
{
    /// <summary>No rule set: a void asks nothing.</summary>
    public static VoidPolicy None { get; } = new(false, false, false);
}

/// <summary>The cashier's answer on the void sheet: the reason (null when none asked) and, where offered, waste or return.</summary>
public sealed record VoidAnswer(string? Reason, VoidDisposition? Disposition);

/// <summary>What a gated void goes ahead with: the answer and the manager's approval when the policy needs one.</summary>
public sealed record VoidVerdict(string? Reason, VoidDisposition? Disposition, Money.ReceiptApproval? Approval);
