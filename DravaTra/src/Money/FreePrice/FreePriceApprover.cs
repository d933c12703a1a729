namespace DravaTra.Money.FreePrice;

/// <summary>The manager who let a free price through with a PIN; <see cref="Approved"/> when the PIN check passed.</summary>
public sealed record FreePriceApprover(string Sub, bool Approved);
