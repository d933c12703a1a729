namespace DravaTra.Money;

/// <summary>The operator who worked the till when the receipt was made (PIN-pad session).</summary>
public sealed class ReceiptOperator
{
    public string Sub { get; init; } = "";
    public string? Name { get; init; }
    public string? Role { get; init; }
    /// <summary>The operator session's ticket, as the PIN check issued it.</summary>
    public string? Ticket { get; init; }
}
