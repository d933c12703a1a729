namespace DravaTra.Money;

/// <summary>A tip chosen on the ticket before payment: a preset percent, or a custom amount as typed.</summary>
public sealed record PosTicketTip(double? Percent, bool Custom = false, string CustomText = "")
{
    /// <summary>True when the ticket chose any tip.</summary>
    public bool Any => Percent is not null || Custom;
}
