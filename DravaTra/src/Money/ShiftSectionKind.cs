namespace DravaTra.Money;

/// <summary>What the shift section of the payment sheet shows.</summary>
public enum ShiftSectionKind
{
    /// <summary>Nothing: the shift is open and needs no word.</summary>
    Hidden,
    Loading,
    /// <summary>No open shift: payment waits until one is opened.</summary>
    Gate,
    Warning,
    /// <summary>The only open shift was taken.</summary>
    AutoSelected,
}
