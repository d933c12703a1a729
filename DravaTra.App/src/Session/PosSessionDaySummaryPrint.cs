using DravaTra.DaySummary;

namespace DravaTra.App.Session;

/// <summary>
/// Everything a day-summary print needs, composed at the print/email
/// moment: the summary, its scope, the time it stands for, the stale flag,
/// the cashier-PIN hide-money flag and the this-PC staff names.
/// </summary>
internal sealed record PosDaySummaryPrintView(
    DaySummaryResult Summary, DaySummaryScope Scope,
    DateTimeOffset At, bool Stale, bool HideMoney,
    IReadOnlyDictionary<string, string> StaffNames);

/// <summary>
/// The composed day-summary print route, built once at the call site.
/// <see cref="Label"/> names the print action per scope; <see cref="Print"/>
/// prints one <see cref="PosDaySummaryPrintView"/>.
/// </summary>
internal sealed record PosDaySummaryPrint(
    Func<DaySummaryScope, string> Label,
    Func<PosDaySummaryPrintView, Task> Print);
