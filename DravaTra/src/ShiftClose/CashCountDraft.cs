using System.Collections.Immutable;

namespace DravaTra.ShiftClose;

/// <summary>
/// The counting grid as typed: the text of each denomination's count (by <see cref="CashCounting.Key"/>)
/// and the rest typed as one sum. Kept as text so half-typed input survives until it is valid.
/// </summary>
public sealed record CashCountDraft(ImmutableDictionary<string, string> Counts, string Rest)
{
    public static CashCountDraft Empty { get; } = new(ImmutableDictionary<string, string>.Empty, "");

    /// <summary>The typed count of a denomination ("" when none).</summary>
    public string CountOf(double value) => Counts.GetValueOrDefault(CashCounting.Key(value), "");

    public bool HasInput => Rest.Trim().Length > 0 || Counts.Values.Any(v => v.Trim().Length > 0);
}
