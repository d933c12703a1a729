namespace DravaTra.Money.FreePrice;

/// <summary>
/// A ticket line as a price change sees it: its unit price now, the menu (base) price, quantity, whether it
/// is locked (sent and cooking, paid), a companion line, its workflow status and whether it is repriced already.
/// </summary>
public sealed record PriceLineState(string LineId, string Name, double Price, double BasePrice, double Quantity,
    bool Locked = false, bool Companion = false, string? Status = null, bool Overridden = false);
