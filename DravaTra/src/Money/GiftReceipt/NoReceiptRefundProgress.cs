using Garvora.Orders.Pay;

namespace DravaTra.Money.GiftReceipt;

/// <summary>
/// How far a refund without a receipt got: the refund receipt is recorded, then the money is paid out
/// (<see cref="CashDone"/>) and the fiscal refund printed (<see cref="FiscalDone"/>, with its outcome).
/// </summary>
public sealed record NoReceiptRefundProgress(Receipt Refund, bool CashDone, bool FiscalDone, FiscalOutcome? Fiscal = null);
