namespace Garvora.Orders.Pay;

/// <summary>The cashier's picks on the payment sheet for this bill: a tender shortcut, a foreign currency, the donation round-up.</summary>
public sealed record PaySheetOptions(string? TenderId, string? FxCode, bool DonateOn)
{
    public static PaySheetOptions None { get; } = new(null, null, false);
}
