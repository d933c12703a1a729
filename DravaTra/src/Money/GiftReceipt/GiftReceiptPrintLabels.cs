namespace DravaTra.Money.GiftReceipt;

/// <summary>The words printed on a gift receipt, in the guest's language.</summary>
public sealed record GiftReceiptPrintLabels(string TitleGift, string TitleExchange, string Receipt, string Date,
    string ExchangeUntil, string Code, string Notice, string Hint);
