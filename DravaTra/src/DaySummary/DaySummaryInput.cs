using DravaTra.Money;

namespace DravaTra.DaySummary;

/// <summary>What the day is counted from: the receipts, the venue's time zone, the moment (its venue day is counted), the scope, the viewer and signed-in person, and how many best sellers.</summary>
public sealed record DaySummaryInput(IReadOnlyList<Receipt> Receipts, string? TimeZone, DateTimeOffset At, DaySummaryScope Scope,
    string? ViewerSub, string? SessionSub, int TopCount);

/// <summary>A load of the day's receipts: when, the receipts (null when none could be read), failed, and stale (from the local copy).</summary>
public sealed record DaySummaryLoad(DateTimeOffset At, IReadOnlyList<Receipt>? Receipts, bool Failed, bool Stale);
