namespace DravaTra.Host;

/// <summary>Why a gift card or membership refund cannot start: the receipt is a card load, the cloud is unreachable, or it is an exchange.</summary>
public enum StoredValueRefundBlock
{
    Load,
    Offline,
    Exchange,
}
