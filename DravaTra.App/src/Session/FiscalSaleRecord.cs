using System.Text.Json.Nodes;

namespace DravaTra.App.Session;

/// <summary>
/// One journal row for a printed sale or iade.
/// <see cref="LocationId"/> is the tab's writer identity, <see cref="OpId"/> the per-receipt
/// unit key, <see cref="Payload"/> the JSON snapshot of the receipt items (a non-empty `kind`
/// marks the refund shape), <see cref="At"/> the record time.
/// </summary>
public sealed record FiscalSaleRecord(string LocationId, string OpId, JsonObject Payload, DateTimeOffset At) {
  /// <summary>True when the payload carries a non-empty `kind` (the refund shape), false for a plain sale.</summary>
  public bool IsRefund => Payload["kind"] is JsonValue jv && jv.TryGetValue<string>(out var kind) && kind.Length > 0;
}
