using Garvora.Core.Models;

namespace DravaTra.Money.GiftReceipt;

/// <summary>Sends the guest's copy of a just-paid receipt to the contact the cashier armed.</summary>
public static class ReceiptSendDelivery
{
    /// <summary>
    /// When the fiscal data operator sends the receipt (<paramref name="ofd"/>), nothing more is sent. Otherwise
    /// the recorded receipt is found and sent by e-mail, or by SMS where SMS is available.
    /// </summary>
    public static async Task<ReceiptDelivery> AfterSaleAsync(ReceiptContact contact, bool ofd, bool smsAvailable,
        Func<CancellationToken, Task<Receipt?>> find, ReceiptSendClient client, string locale, string? opId, CancellationToken ct)
    {
        if (ofd) return new ReceiptDelivery.Ofd(contact.Value);
        var sms = contact.Kind == ReceiptContactKind.Phone;
        if (sms && !smsAvailable) return new ReceiptDelivery.Failed(ReceiptSendError.InvalidContact);
        var receipt = await find(ct).ConfigureAwait(false);
        if (receipt is null) return new ReceiptDelivery.Failed(ReceiptSendError.NotFound);
        try
        {
            var sent = await client.SendAsync(receipt.LocationId, receipt.Id, sms ? ReceiptSendChannel.Sms : ReceiptSendChannel.Email,
                contact.Value, locale, opId ?? "rcpt-" + receipt.Id + "-" + contact.Kind.ToString().ToLowerInvariant(), smsAvailable, ct)
                .ConfigureAwait(false);
            return new ReceiptDelivery.Sent(sent.ToMasked ?? contact.Value);
        }
        catch (ReceiptSendFailure e)
        {
            return new ReceiptDelivery.Failed(e.Reason);
        }
    }
}
