using DravaTra.Money;

namespace Garvora.Orders.Bill;

/// <summary>
/// The cash drawer's amount on the open-shift chip. The base is the last X summary seen for the shift (a shown X report,
/// the summary read before closing); without one, the opening float with the cash put in and taken out.
/// </summary>
public sealed class ShiftDrawerChip
{
    private readonly Dictionary<string, CashReport> _bases = new(StringComparer.Ordinal);

    /// <summary>Keeps <paramref name="report"/> as the shift's base; a later one replaces it, null keeps the one kept.</summary>
    public void RememberBase(CashShiftRecord shift, CashReport? report)
    {
        if (report is not null && (report.ShiftId.Length == 0 || report.ShiftId == shift.Id)) _bases[shift.Id] = report;
    }

    /// <summary>The shift's kept base; null when no summary of it was seen.</summary>
    public CashReport? BaseFor(CashShiftRecord shift) => _bases.GetValueOrDefault(shift.Id);

    /// <summary>
    /// The amount as the chip shows it: empty on a blind close (the cashier counts without knowing it) or when the base
    /// is a blind summary; otherwise the base's expected cash, else the float and the movements.
    /// </summary>
    public static string AmountText(CashShiftRecord shift, CashReport? @base, bool blind, Func<double, string> price)
    {
        if (blind || @base is { Blind: true }) return "";
        return price(@base?.ExpectedCash ?? CashShiftMath.Round2(shift.OpeningFloat + shift.Movements.Sum(m => m.Type switch
        {
            "pay_in" => m.Amount,
            "pay_out" or "drop" => -m.Amount,
            _ => 0,
        })));
    }
}
