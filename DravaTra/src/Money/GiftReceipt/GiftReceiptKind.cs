namespace DravaTra.Money.GiftReceipt;

/// <summary>What a gift receipt is for: a present (no prices) or an exchange slip valid for some days.</summary>
public enum GiftReceiptKind
{
    Gift,
    Exchange,
}
