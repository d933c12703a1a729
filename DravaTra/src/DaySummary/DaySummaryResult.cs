namespace DravaTra.DaySummary;

/// <summary>A count of receipts and their sum (major units).</summary>
public sealed record DaySummaryTotal(int Count, double Total);

/// <summary>One hour of the day (venue time): its sales and receipts.</summary>
public sealed record DaySummaryHour(int Hour, double Total, int Count);

/// <summary>A best-selling item: its name, quantity and sum.</summary>
public sealed record DaySummaryTop(string Name, double Qty, double Total);

/// <summary>A staff member's share: services and goods they performed, the rest rung up at the till, and the sum.</summary>
public sealed record DaySummaryStaff(string Sub, string Name, double Services, double Goods, double Till, double Total);

/// <summary>
/// The counted day: sales, refunds, net, average receipt, tips, prepayments, sales by hour with the
/// peak hour, the best sellers, the staff shares (and whether lines name their staff), receipts
/// still waiting to sync, and the last receipt's ISO time.
/// </summary>
public sealed record DaySummaryResult(DaySummaryTotal Sales, DaySummaryTotal Refunds, double Net, double? AvgCheck, double Tips,
    DaySummaryTotal Prepayments, IReadOnlyList<DaySummaryHour> Hours, int? PeakHour, IReadOnlyList<DaySummaryTop> Top,
    IReadOnlyList<DaySummaryStaff> Staff, bool StaffLines, int Pending, string? LastAt)
{
    public bool HasSales => Sales.Count > 0 || Refunds.Count > 0 || Prepayments.Count > 0;

    /// <summary>The staff block: the location's shares, or one's own when the lines name their staff.</summary>
    public bool ShowStaff(DaySummaryScope scope) => Staff.Count > 0 && (scope == DaySummaryScope.Location || StaffLines);
}
