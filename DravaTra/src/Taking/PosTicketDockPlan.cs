namespace DravaTra.Taking;

/// <summary>
/// How the ticket's dock is laid: the money keys (pay cash, pay by card, bill QR …) in one strip with the ▾ key, whether
/// the dock has any, whether they stand in for the pay button (compact pay), and whether they replace the send key.
/// </summary>
public sealed record PosTicketDockPlan(IReadOnlyList<string> MoneyGroup, bool HasMoney, bool CompactPay, bool SendReplaced)
{
    /// <summary>No screen layout: the dock as it always was.</summary>
    public static PosTicketDockPlan Legacy { get; } = new([], false, false, false);
}
