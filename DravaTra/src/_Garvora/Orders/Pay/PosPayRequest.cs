using System.Text.Json.Nodes;
using DravaTra.Money;
using Garvora.Core.Models;

namespace Garvora.Orders.Pay;

/// <summary>
/// A payment of a bill for the money API (<c>orders/pay</c>): the order, the amount taken now and its method, the shift
/// and cashier, the audit; then what a tender may add — tip, cash received, the card terminal's record, a split, the
/// pay-option extras, gift cards and a corporate account (null: none).
/// </summary>
public sealed record PosPayRequest(OrderSummary Order, double Amount, string Method, string? ShiftId, string? CashierSub,
    ReceiptAudit? Audit, double? Tip, double? CashReceived, JsonObject? Card, JsonArray? Split, PosPayExtras? Extras,
    JsonArray? GiftCards, JsonObject? Corporate);
