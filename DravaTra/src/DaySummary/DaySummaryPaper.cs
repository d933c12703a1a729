/*
 * Lays a computed day out as a printed paper in English or Russian. Section headers and rows come
 * first for hours, best sellers and staff, then the totals, then a subtitle of location, time,
 * reporter, stale and pending marks. The result goes through PaperInput's Build.
 */
using System.Globalization;
using DravaTra.Money;
using DravaTra.Money.Paper;
using Garvora.Orders.Bill;

namespace DravaTra.DaySummary;

/// <summary>
/// How a day paper is printed: its kind (<c>money.day-summary</c> or <c>money.waiter-report</c>), the
/// day and time written out, currency, language, location name, stale and hidden-amount marks, who
/// reports (waiter report), and the staff names of this register.
/// </summary>
public sealed record DaySummaryPaperData(string Kind, string Day, string Time, string? Currency, string? Locale, string? LocationName,
    bool Stale, bool HideMoney, string? Reporter, IReadOnlyDictionary<string, string>? StaffNames);

/// <summary>The day summary or waiter report paper: totals, sales by hour, best sellers and staff shares.</summary>
public static class DaySummaryPaper
{
    public static PrintDocument Build(DaySummaryResult s, DaySummaryPaperData d, PrintDocApplied? ap)
    {
        var ru = MoneyTexts.IsRu(d.Locale);
        // The locale picks English or Russian text.
        string W(string en, string r) => ru ? r : en;
        // Amounts use invariant N2 with a no-break space before the currency, so 1234.5 in EUR
        // prints "1,234.50 EUR"; hidden amounts print as dots.
        string M(double v) => d.HideMoney ? "•••" : v.ToString("N2", CultureInfo.InvariantCulture) + (d.Currency is null ? "" : "\u00A0" + d.Currency);
        string N(double v) => v.ToString("0.##", CultureInfo.InvariantCulture);
        var waiter = d.Kind == "money.waiter-report";
        var items = new List<PaperItem>();
        if (s.Hours.Count > 0) items.Add(new(W("By hour", "По часам")));
        // Hours without receipts are the zero bars Compute fills in; they are left off the paper,
        // while the header still prints.
        items.AddRange(s.Hours.Where(h => h.Count > 0).Select(h => new PaperItem(DaySummaryCalc.HourLabel(h.Hour) + "  ×" + h.Count, M(h.Total))));
        if (s.Top.Count > 0) items.Add(new(W("Best sellers", "Хиты продаж")));
        items.AddRange(s.Top.Select(t => new PaperItem(t.Name, M(t.Total), t.Qty)));
        if (s.Staff.Count > 0) items.Add(new(W("By staff", "По сотрудникам")));
        // A name from this register's staff names wins, then the name on the receipts, else a
        // dash.
        items.AddRange(s.Staff.Select(m => new PaperItem(
            d.StaffNames?.GetValueOrDefault(m.Sub) is { Length: > 0 } known ? known : m.Name.Length > 0 ? m.Name : "—", M(m.Total))));
        var totals = new List<PaperTotal>
        {
            new(W("Sales", "Продажи") + " (" + s.Sales.Count.ToString(CultureInfo.InvariantCulture) + ")", M(s.Sales.Total), Bold: true),
        };
        if (s.AvgCheck is { } avg) totals.Add(new(W("Average receipt", "Средний чек"), M(avg)));
        if (s.Refunds.Count > 0)
        {
            // Refunds print as a negative amount. Net is added only with refunds, since without
            // them it equals Sales.
            totals.Add(new(W("Refunds", "Возвраты") + " (" + s.Refunds.Count.ToString(CultureInfo.InvariantCulture) + ")", M(-s.Refunds.Total)));
            totals.Add(new(W("Net", "Итого"), M(s.Net), Bold: true));
        }
        totals.Add(new(W("Tips", "Чаевые"), M(s.Tips)));
        if (s.Prepayments.Count > 0) totals.Add(new(W("Prepayments", "Предоплаты") + " (" + N(s.Prepayments.Count) + ")", M(s.Prepayments.Total)));
        // Empty or blank parts are dropped when the subtitle is joined into lines.
        var subtitle = new List<string?> { d.LocationName, d.Day + " · " + d.Time, d.Reporter };
        if (d.Stale) subtitle.Add(W("From the copy on this device", "По копии на этом устройстве"));
        if (s.Pending > 0) subtitle.Add(W("Not yet sent: ", "Ещё не отправлено: ") + s.Pending.ToString(CultureInfo.InvariantCulture));
        return new PaperInput
        {
            Title = waiter ? W("Waiter report", "Отчёт официанта") : W("Day summary", "Итоги дня"),
            Subtitle = string.Join("\n", subtitle.Where(x => !string.IsNullOrWhiteSpace(x))),
            Items = items,
            Totals = totals,
            Footer = W("Not a fiscal report", "Не является фискальным отчётом"),
        }.Build(ap, nothingOpen: true);
    }
}
