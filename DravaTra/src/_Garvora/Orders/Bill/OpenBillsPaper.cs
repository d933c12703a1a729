using System.Globalization;
using DravaTra.Money.Paper;

namespace Garvora.Orders.Bill;

/// <summary>The hall's open bills on paper: one row per bill, then how many are open and their sum.</summary>
public static class OpenBillsPaper
{
    /// <summary>
    /// The paper's layout: title, place and the moment, a row per bill ("#12 · Table 4 · Anna · 18:05" and its
    /// amount, in the given order), the count and the total.
    /// </summary>
    public static PaperInput ToInput(IReadOnlyList<OpenBillPaperRow> rows, string day, string time, string? currency,
        string? locale, string? placeName)
    {
        var items = rows.Select(r => new PaperItem(
            string.Join(" · ", new[] { r.Label, r.HallMarker, r.Noted, r.WaiterName, r.OpenedText }.Where(s => !string.IsNullOrWhiteSpace(s))),
            BillMoney.Format(r.Amount, currency))).ToList();
        return new PaperInput
        {
            Title = PaperWords.Pick(locale, "Open bills", "Открытые счета", "ღია ანგარიშები"),
            Subtitle = string.Join("\n", new[] { placeName, day + " " + time }.Where(s => !string.IsNullOrWhiteSpace(s))),
            Items = items,
            Totals =
            [
                new PaperTotal(PaperWords.Pick(locale, "Bills", "Счетов", "ანგარიშები"), rows.Count.ToString(CultureInfo.InvariantCulture)),
                new PaperTotal(PaperWords.Pick(locale, "Total", "Итого", "სულ"), BillMoney.Format(rows.Sum(r => r.Amount), currency), Bold: true),
            ],
        };
    }
}
