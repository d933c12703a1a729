namespace DravaTra.Money.GiftReceipt;

/// <summary>The refund without a receipt on the receipts screen: the open form (null when closed) and the last refund's result.</summary>
public sealed record RefundNoReceiptUi(NoReceiptRefundForm? Form, string? Done = null, string? Warning = null);
