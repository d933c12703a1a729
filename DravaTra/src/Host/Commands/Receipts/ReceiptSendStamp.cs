using System.Collections.Concurrent;
using DravaTra.Money;

namespace DravaTra.Host.Commands.Receipts;

/// <summary>
/// The guest's contact armed for an order's receipt while it is paid. In Russia the contact goes on the fiscal receipt
/// itself and the fiscal data operator sends it (the receipt is "stamped"); elsewhere the register sends it after the
/// sale. One entry per order, dropped once the receipt is delivered or the sheet closes unpaid.
/// </summary>
public sealed class ReceiptSendStamp
{
    private sealed record Armed(ReceiptContact? Contact, bool Ru, bool Paperless);

    private readonly ConcurrentDictionary<string, Armed> _armed = new(StringComparer.Ordinal);

    /// <summary>Arms (or re-arms) the contact for the order; paperless: no paper receipt is printed.</summary>
    public void Arm(string orderId, ReceiptContact? contact, bool ru, bool paperless) => _armed[orderId] = new Armed(contact, ru, paperless);

    /// <summary>Drops what was armed for the order.</summary>
    public void Disarm(string orderId) => _armed.TryRemove(orderId, out _);

    /// <summary>The order's contact travels on its fiscal receipt (armed with a contact at a Russian location).</summary>
    public bool Stamped(string orderId) => _armed.TryGetValue(orderId, out var a) && a.Ru && a.Contact is not null;
}
