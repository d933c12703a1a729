using Garvora.Orders.Bill;

namespace DravaTra.Money;

/// <summary>Splitting what is left of a bill into equal parts, paid one at a time.</summary>
public static class EqualSplit
{
    public const int MinParts = 2;
    public const int MaxParts = 30;

    /// <summary>
    /// One part of a split: part <see cref="Index"/> of <see cref="Parts"/>, its amount and what is
    /// left of the bill before it is paid (minor units). The last part takes the remainder.
    /// </summary>
    public sealed record Share(int Parts, int Index, long ShareMinor, long RemainingMinor, string Currency)
    {
        /// <summary>True when this part settles everything left.</summary>
        public bool Covers => ShareMinor >= RemainingMinor;
    }

    /// <summary>
    /// The next part of <paramref name="remainingMinor"/> split in <paramref name="parts"/> when
    /// <paramref name="alreadyPaid"/> parts are settled: the remainder over the parts left, rounded
    /// half up to the currency's smallest unit; the last part takes exactly what is left.
    /// </summary>
    public static Share Compute(long remainingMinor, int parts, int alreadyPaid, string currency)
    {
        parts = Math.Clamp(parts, MinParts, MaxParts);
        alreadyPaid = Math.Clamp(alreadyPaid, 0, parts - 1);
        var left = parts - alreadyPaid;
        var remaining = Math.Max(0, remainingMinor);
        var share = left <= 1 ? remaining : (long)Math.Round((double)remaining / left, MidpointRounding.AwayFromZero);
        return new Share(parts, alreadyPaid + 1, Math.Min(share, remaining), remaining, currency.ToUpperInvariant());
    }

    /// <summary>The parts to start with: one per guest of the order (2 to 30), else 2; never fewer than already paid plus one.</summary>
    public static int DefaultParts(int alreadyPaid, int? guests) =>
        Math.Clamp(Math.Max(guests is > 1 ? guests.Value : MinParts, alreadyPaid + 1), MinParts, MaxParts);

    /// <summary>A part's amount in major units.</summary>
    public static double Major(Share s) => BillMoney.FromMinor(s.ShareMinor, s.Currency);
}
