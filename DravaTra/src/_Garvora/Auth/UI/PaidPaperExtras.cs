using DravaTra.Money;

namespace Garvora.Auth.UI;

/// <summary>What the paid receipt's paper carried besides the registry's receipt: the cash rounding and the round-up donation.</summary>
public sealed record PaidPaper(double? Rounding, double? Donation);

/// <summary>A copy of a paid receipt printed as its paper was.</summary>
public static class PaidPaperExtras
{
    /// <summary>
    /// The receipt with the payment's paper extras (a zero rounding or donation is none); without a
    /// paper the receipt stays as the registry has it.
    /// </summary>
    public static Receipt OnPaper(Receipt rc, PaidPaper? paper) => paper is null ? rc : rc with
    {
        PaperRounding = paper.Rounding is { } r && r != 0 ? r : null,
        PaperDonation = paper.Donation is > 0 ? paper.Donation : null,
    };
}
