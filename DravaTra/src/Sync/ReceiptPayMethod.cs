namespace DravaTra.Sync;

/// <summary>
/// How a receipt was paid, as refunds need it: cash (the drawer moves), card, gift card, paid
/// online, or an online payment already settled by the provider.
/// </summary>
public enum ReceiptPayMethod { Cash, Card, Giftcard, Online, OnlineSettled }
