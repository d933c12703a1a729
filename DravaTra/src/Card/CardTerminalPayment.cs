using System.Text.Json.Nodes;

namespace DravaTra.Card;

/// <summary>
/// An approved card payment as the receipt and the order record keep it: the terminal, the transaction and slip
/// details. <see cref="Manual"/> marks a payment the cashier confirmed from the terminal's slip when the register
/// could not learn the outcome.
/// </summary>
public sealed record CardTerminalPayment(
    string OpId, string TerminalName, string Vendor, string? DeviceId, long AmountMinor, string Currency,
    string? TransactionId, string? Rrn, string? AuthCode, string? CardMask, string? Brand, bool Manual)
{
    public static CardTerminalPayment From(PosChargeJournalEntry e, TerminalChargeResult? r, bool manual) => new(
        e.OpId, e.TerminalName, e.Vendor, r?.DeviceId ?? (e.DeviceId.Length > 0 ? e.DeviceId : null),
        r is { AmountMinor: > 0 } ? r.AmountMinor : e.AmountMinor, e.Currency,
        r?.TransactionId ?? e.TransactionId, r?.Rrn, r?.AuthCode, r?.CardMask, r?.Brand, manual);

    public JsonObject ToJson() => new()
    {
        ["opId"] = OpId,
        ["terminal"] = TerminalName,
        ["vendor"] = Vendor,
        ["deviceId"] = DeviceId,
        ["amountMinor"] = AmountMinor,
        ["currency"] = Currency,
        ["transactionId"] = TransactionId,
        ["rrn"] = Rrn,
        ["authCode"] = AuthCode,
        ["cardMask"] = CardMask,
        ["brand"] = Brand,
        ["manual"] = Manual,
    };
}
