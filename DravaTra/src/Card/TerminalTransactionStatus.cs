namespace DravaTra.Card;

/// <summary>
/// What the terminal knows about an operation id (<c>POST /terminal/reconcile</c>): <c>approved</c> with the
/// transaction, <c>declined</c>, <c>not_found</c> (it never started) or <c>unknown</c>.
/// </summary>
public sealed record TerminalTransactionStatus(string Status, TerminalChargeResult? Transaction)
{
    public bool Approved => Status == "approved";

    /// <summary>The terminal is sure no money was taken.</summary>
    public bool NotCharged => Status is "declined" or "not_found";
}
