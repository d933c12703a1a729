namespace DravaTra.Service.School;

/// <summary>
/// A family's school account as the register sees it: balance (positive is credit, negative is debt, minor units),
/// whether the debt is past the school's limit, the open invoices, the refundable payments (null when this register may
/// not refund), and the invoice the searched number matched with its status (<c>open</c>, <c>paid</c>, <c>void</c>).
/// </summary>
public sealed record SchoolPosAccount(string Id, string Label, long BalanceMinor, bool DebtOverLimit,
    IReadOnlyList<SchoolPosInvoice> Invoices, IReadOnlyList<SchoolPosPayment>? Payments,
    string? MatchedInvoiceId = null, string? MatchedStatus = null);
