using System.Collections.Generic;
using DravaTra.Money;

namespace DravaTra.App.Session;

/// <summary>
/// State of the cash‑register debt repayment panel: the open balances that can
/// be collected, the loading and in‑flight flags, and any error.
/// </summary>
public sealed record DebtRepayUi(
    string        LocationId,
    string        Currency,
    bool          Loading = true,
    IReadOnlyList<DebtBalance>? Debtors = null,
    bool          Busy = false,
    string?       Error = null);
