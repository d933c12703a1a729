namespace DravaTra.Money;

/// <summary>How a receipt copy is sent: by e-mail, by SMS, or as a link (QR) the guest opens.</summary>
public enum ReceiptSendChannel
{
    Email,
    Sms,
    Link,
}
