using System.Globalization;
using DravaTra.Icons;
using Garvora.Orders.Pay;

namespace DravaTra.Taking;

/// <summary>
/// The cash + card split of one payment. The card takes the rest of the due until the cashier types it; the split is
/// confirmed only when both parts are positive and together make the due (to half a cent).
/// </summary>
public static class PosMixed
{
    private const double Tolerance = 0.005;

    private static double? Parse(string? text)
    {
        var t = (text ?? "").Trim().Replace(" ", "").Replace(',', '.');
        if (t.Length == 0) return 0;
        return double.TryParse(t, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var v) && v >= 0 ? Math.Round(v, 2) : null;
    }

    /// <summary>The card's automatic part: the due less the cash, while the cashier has not typed the card; null otherwise or when nothing is left.</summary>
    public static double? CardRemainder(double due, double cash, bool cardTouched) =>
        cardTouched || cash <= 0 || due - cash <= Tolerance ? null : Math.Round(due - cash, 2);

    /// <summary>The split as typed; the card follows the remainder until touched. Null when a field does not read as money.</summary>
    public static PosMixedTender? Tender(double due, string? cashText, string? cardText, bool cardTouched)
    {
        if (Parse(cashText) is not { } cash) return null;
        if (!cardTouched) return new PosMixedTender(cash, CardRemainder(due, cash, false));
        return Parse(cardText) is { } card ? new PosMixedTender(cash, string.IsNullOrWhiteSpace(cardText) ? null : card) : null;
    }

    /// <summary>The card field's text after "fill the rest": the due less the cash (never negative).</summary>
    public static string FillRemaining(double due, PosMixedTender? tender, double? card) =>
        Math.Max(0, Math.Round(due - (tender?.Cash ?? 0), 2)).ToString("0.00", CultureInfo.InvariantCulture);

    /// <summary>"due − cash = card" with the caller's money format.</summary>
    public static string Formula(double due, double cash, Func<double, string> money) =>
        $"{money(due)} − {money(cash)} = {money(Math.Max(0, Math.Round(due - cash, 2)))}";

    /// <summary>Where the split stands against the due: balanced, over, or remaining; null when it does not read.</summary>
    public static PosMixedStatus? Status(double due, PosMixedTender? tender)
    {
        if (tender is null) return null;
        var gap = Math.Round(due - tender.Cash - (tender.Card ?? 0), 2);
        return Math.Abs(gap) <= Tolerance ? new PosMixedStatus.Balanced()
            : gap < 0 ? new PosMixedStatus.Over(-gap) : new PosMixedStatus.Remaining(gap);
    }

    /// <summary>Both parts are positive and the split is balanced.</summary>
    public static bool CanConfirm(double due, PosMixedTender? tender) =>
        tender is { Cash: > 0, Card: > 0 } && Status(due, tender) is PosMixedStatus.Balanced;
}
