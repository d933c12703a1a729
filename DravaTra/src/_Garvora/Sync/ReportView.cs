using DravaTra.Money;

namespace Garvora.Sync;

/// <summary>
/// A cash report open on the shift screen: the report, whether it is an X (interim) or Z
/// (closing) one, and whether it is provisional (built locally while the shift's last change
/// still waits in the sync journal).
/// </summary>
public sealed record ReportView(CashReport Report, ReportKind Kind, bool Provisional);
