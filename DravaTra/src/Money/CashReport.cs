using Garvora.Core.Models;

namespace DravaTra.Money;

/// <summary>
/// The X/Z summary of a cash shift. Amounts are major units. A <see cref="Blind"/> report hides the
/// cash the drawer should hold: the cashier counts without knowing it.
/// </summary>
public sealed record CashReport
{
    public string ShiftId { get; init; } = "";
    public string? LocationId { get; init; }
    public StaffIdentity Cashier { get; init; } = new("", null, null);
    public string OpenedAt { get; init; } = "";
    public string? ClosedAt { get; init; }
    public double OpeningFloat { get; init; }
    public CashReportLine Cash { get; init; } = new(0, 0);
    public CashReportLine Card { get; init; } = new(0, 0);
    public CashReportLine Other { get; init; } = new(0, 0);
    public int OrdersCount { get; init; }
    public double GrossSales { get; init; }
    public CashReportLine? Tips { get; init; }
    /// <summary>Add-on tax charged on top of prices; null where prices include tax.</summary>
    public CashReportLine? Tax { get; init; }
    public CashReportLine? ServiceCharge { get; init; }
    /// <summary>Fees of companion (delivery partner) orders.</summary>
    public CashReportLine? Companion { get; init; }
    public double PayIn { get; init; }
    public double PayOut { get; init; }
    public double Drops { get; init; }
    public double ExpectedCash { get; init; }
    public double? CountedCash { get; init; }
    /// <summary>Counted minus expected: negative is a shortage.</summary>
    public double? Discrepancy { get; init; }
    public bool Blind { get; init; }
    /// <summary>Cash rounding applied at the till, by direction ("up"/"down").</summary>
    public IReadOnlyList<CashReportEntry> CashRounding { get; init; } = [];
    /// <summary>Round-up donations, by fund.</summary>
    public IReadOnlyList<CashReportEntry> Donations { get; init; } = [];
}

/// <summary>A count of operations and their sum.</summary>
public sealed record CashReportLine(int Count, double Total);

/// <summary>A keyed report line: a rounding direction or a donation fund, with its count and sum.</summary>
public sealed record CashReportEntry(string? Key, int Count, double Total);
