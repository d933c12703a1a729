using System.Globalization;

namespace DravaTra.Money.Advance;

/// <summary>
/// The advance (a prepayment on a saved order, recorded with its own prepayment receipt): where it is
/// offered, what blocks it before the server is asked, and the amount rule.
/// </summary>
public static class PosAdvances
{
    /// <summary>Advances are a Russian fiscal practice: the command shows for locations in Russia only.</summary>
    public static bool Visible(string? country) => string.Equals(country?.Trim(), "RU", StringComparison.OrdinalIgnoreCase);

    /// <summary>What blocks an advance on this screen, in the order the cashier can fix it.</summary>
    public static AdvanceBlock PreBlock(bool hasLines, bool hasTarget, bool online, bool hasOpenShift) =>
        !online ? AdvanceBlock.Offline
        : hasLines ? AdvanceBlock.Unsent
        : !hasTarget ? AdvanceBlock.NoOrder
        : !hasOpenShift ? AdvanceBlock.Shift
        : AdvanceBlock.None;

    /// <summary>The amount as typed (comma or point), rounded to cents; NaN when it is not a number.</summary>
    public static double ParseAmount(string? text) => FreePrice.PosFreePrice.ParseMoney(text);

    /// <summary>An advance is more than zero and at most what the order still owes.</summary>
    public static AdvanceAmountCheck Check(double amount, double remaining) =>
        !(amount > 0) ? AdvanceAmountCheck.Invalid
        : amount > Math.Round(remaining, 2, MidpointRounding.AwayFromZero) + 0.004 ? AdvanceAmountCheck.TooMuch
        : AdvanceAmountCheck.Ok;

    /// <summary>The key of one advance attempt; a retry of the same attempt sends it again so the server takes it once.</summary>
    public static string NewDraftKey(TimeProvider clock) =>
        "adv-" + clock.GetUtcNow().ToUnixTimeMilliseconds().ToString(CultureInfo.InvariantCulture) + "-" + Guid.NewGuid().ToString("N")[..10];
}
