namespace Garvora.Core.Models;

/// <summary>The packaging fee of a takeaway order: its label and amount in minor units.</summary>
public sealed record OrderPackagingFee(string? Name, long? AmountMinor)
{
    /// <summary>The amount, or 0 when none is set.</summary>
    public long AmountMinorOrZero() => AmountMinor is > 0 ? AmountMinor.Value : 0;

    /// <summary>The bill line (label, minor amount); null when there is nothing to charge.</summary>
    public (string? Name, long AmountMinor)? Line() => AmountMinorOrZero() > 0 ? (Name, AmountMinorOrZero()) : null;

    /// <summary>The fee's own label, or the fallback when it has none.</summary>
    public static string NameOf(OrderPackagingFee? fee, string fallback) =>
        string.IsNullOrWhiteSpace(fee?.Name) ? fallback : fee.Name.Trim();
}
