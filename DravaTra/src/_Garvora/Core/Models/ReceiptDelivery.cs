using DravaTra.Money;

namespace Garvora.Core.Models;

/// <summary>
/// How the guest's copy of a sale receipt went out: through the fiscal data operator
/// (<see cref="Ofd"/>), as our own copy (<see cref="Sent"/>), or not at all (<see cref="Failed"/>).
/// </summary>
public abstract record ReceiptDelivery
{
    private ReceiptDelivery() { }

    /// <summary>The fiscal data operator sends the receipt to <paramref name="To"/>.</summary>
    public sealed record Ofd(string To) : ReceiptDelivery;

    /// <summary>A copy of the receipt was sent to <paramref name="To"/>.</summary>
    public sealed record Sent(string To) : ReceiptDelivery;

    public sealed record Failed(ReceiptSendError Error) : ReceiptDelivery;
}
