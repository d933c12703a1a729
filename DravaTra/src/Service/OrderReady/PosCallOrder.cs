using DravaTra.Money.PayLink;
using Garvora.Core.Models;

namespace DravaTra.Service.OrderReady;

/// <summary>An order the cashier can call: the number the guest hears, the order, and whether it is ready or still being prepared.</summary>
public sealed record PosCallOrder(string Number, OrderSummary Order, PosCallState State);
