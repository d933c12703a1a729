using System.Globalization;

namespace DravaTra.Display;

/// <summary>Which monitor the customer screen takes, how monitors are numbered for people, and the test receipt.</summary>
public static class CustomerScreen
{
    /// <summary>The monitors in the order people number them: left to right, then top to bottom.</summary>
    public static IReadOnlyList<PosMonitor> Ordered(IReadOnlyList<PosMonitor> all) => [.. all.OrderBy(m => m.X).ThenBy(m => m.Y)];

    /// <summary>The monitor's number (1 = leftmost); 0 when it is not among <paramref name="all"/>.</summary>
    public static int Number(IReadOnlyList<PosMonitor> all, PosMonitor monitor)
    {
        var ordered = Ordered(all);
        for (var i = 0; i < ordered.Count; i++)
            if (Same(ordered[i].Id, monitor.Id)) return i + 1;
        return 0;
    }

    /// <summary>Every monitor with its number, to show the numbers on the screens.</summary>
    public static IEnumerable<(PosMonitor Monitor, int Number)> Identify(IReadOnlyList<PosMonitor> all) =>
        Ordered(all).Select((m, i) => (m, i + 1));

    /// <summary>The monitors the customer screen may take: all but the till's own.</summary>
    public static IReadOnlyList<PosMonitor> Candidates(IReadOnlyList<PosMonitor> all, string? posMonitor) =>
        [.. all.Where(m => !Same(m.Id, posMonitor))];

    /// <summary>
    /// Where the customer screen goes: nowhere when it is off, when the separate display program runs, or with one
    /// screen (or mirrored screens); else the chosen monitor when it is there and not the till's
    /// (<see cref="CustomerScreenState.Shown"/>), else the first other monitor, a screen without touch first
    /// (<see cref="CustomerScreenState.ShowHere"/>).
    /// </summary>
    public static (PosMonitor? Monitor, CustomerScreenState State) Pick(IReadOnlyList<PosMonitor> all, string? posMonitor, bool enabled,
        string? chosen, bool standalone, bool cloned)
    {
        if (!enabled) return (null, CustomerScreenState.Off);
        if (standalone) return (null, CustomerScreenState.Standalone);
        var others = Candidates(all, posMonitor);
        if (cloned || all.Count < 2 || others.Count == 0) return (null, CustomerScreenState.SingleScreen);
        if (others.FirstOrDefault(m => Same(m.Id, chosen)) is { } picked) return (picked, CustomerScreenState.Shown);
        return (Ordered(others).OrderBy(m => m.Touch).First(), CustomerScreenState.ShowHere);
    }

    /// <summary>
    /// The monitor the till window belongs on: the one chosen for it when present; with two or more monitors and no
    /// choice, a touch monitor (the cashier's), else the primary; null with a single monitor.
    /// </summary>
    public static PosMonitor? PosHome(IReadOnlyList<PosMonitor> all, string? posMonitor)
    {
        if (all.FirstOrDefault(m => Same(m.Id, posMonitor)) is { } chosen) return chosen;
        if (all.Count < 2) return null;
        return all.FirstOrDefault(m => m.Touch) ?? all.FirstOrDefault(m => m.Primary) ?? Ordered(all)[0];
    }

    /// <summary>The till and customer monitors swapped: (the till's new monitor, the screen's new monitor); null when either is missing or they are one.</summary>
    public static (PosMonitor Pos, PosMonitor Screen)? Swap(IReadOnlyList<PosMonitor> all, string? posMonitor, string? screenMonitor)
    {
        var pos = all.FirstOrDefault(m => Same(m.Id, posMonitor));
        var screen = all.FirstOrDefault(m => Same(m.Id, screenMonitor));
        return pos is null || screen is null || Same(pos.Id, screen.Id) ? null : (screen, pos);
    }

    /// <summary>Whether to tell the cashier the screen appeared by itself: the first time it does.</summary>
    public static bool ShouldHint(CustomerScreenState state, bool hintShown) => state == CustomerScreenState.ShowHere && !hintShown;

    /// <summary>Whether to offer extending the desktop: the screens mirror (or there is one) and the offer was not put aside.</summary>
    public static bool ShouldOfferExtend(CustomerScreenState state, bool dismissed) => state == CustomerScreenState.SingleScreen && !dismissed;

    /// <summary>How much the board's type is scaled for a screen this many pixels high: 1 at 1080, kept within 0.5–2.</summary>
    public static double Scale(double height) => height > 0 ? Math.Clamp(height / 1080, 0.5, 2) : 1;

    /// <summary>
    /// The lines of a test receipt in <paramref name="currency"/>: two items named by <paramref name="itemTemplate"/>
    /// (<c>{n}</c>: the number), a discount, a service fee, a tip and the total, each as the till sends them.
    /// </summary>
    public static IReadOnlyList<string> TestReceipt(string itemTemplate, string? currency, CustomerDisplay.Labels labels)
    {
        string Money(double v) => Garvora.Orders.Bill.BillMoney.Format(v, currency);
        string Item(int n) => itemTemplate.Replace("{n}", n.ToString(CultureInfo.InvariantCulture), StringComparison.Ordinal);
        var discount = labels.DiscountTemplate.Replace("{label}", Item(1), StringComparison.Ordinal).Replace("{percent}", "10", StringComparison.Ordinal);
        return
        [
            $"{Item(1)} × 2  {Money(9)}", $"{Item(2)} × 1  {Money(3.5)}", $"{discount}  −{Money(0.9)}",
            $"{labels.Service}  {Money(1.16)}", $"{labels.Tip}  {Money(1)}", $"{labels.Total}  {Money(13.76)}",
        ];
    }

    private static bool Same(string? a, string? b) => a is not null && string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
}
