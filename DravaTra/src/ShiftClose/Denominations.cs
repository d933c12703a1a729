namespace DravaTra.ShiftClose;

/// <summary>A currency's banknotes and coins, largest first (a value can be both).</summary>
public sealed record Denominations(IReadOnlyList<double> Bills, IReadOnlyList<double> Coins);
