namespace DravaTra.Money.NetworkReturn;

/// <summary>A sale found at another location, with the refunds already made against it there.</summary>
public sealed record NetworkMatch(string LocationId, Receipt Receipt, IReadOnlyList<Receipt> Refunds)
{
    /// <summary>What the refunds have paid back so far, positive.</summary>
    public double Refunded => Math.Round(Refunds.Sum(r => Math.Abs(r.Total)), 2, MidpointRounding.AwayFromZero);
}
