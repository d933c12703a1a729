using System.Text.Json.Nodes;

namespace DravaTra.Card;

/// <summary>The terminal's answer to a sale or a pre-authorisation: approved or not and the slip's details.</summary>
public sealed record TerminalChargeResult(
    bool Approved, string? TransactionId, string? Rrn, string? AuthCode, string? CardMask, string? Brand,
    long AmountMinor, long? TipMinor, string? DeviceId, string? Message)
{
    /// <summary>Reads <c>{approved, transactionId, rrn, authCode, cardMask, brand, amountMinor, tipMinor, deviceId, message}</c>.</summary>
    public static TerminalChargeResult From(JsonObject o) => new(
        CardJson.Bool(o["approved"]) ?? false, CardJson.Str(o["transactionId"]), CardJson.Str(o["rrn"]),
        CardJson.Str(o["authCode"]), CardJson.Str(o["cardMask"]), CardJson.Str(o["brand"]),
        CardJson.Long(o["amountMinor"]) ?? 0, CardJson.Long(o["tipMinor"]), CardJson.Str(o["deviceId"]),
        CardJson.Str(o["message"]) ?? CardJson.Str(o["error"]));
}
