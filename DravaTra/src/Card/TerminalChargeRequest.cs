namespace DravaTra.Card;

/// <summary>A sale on the card terminal: <c>POST /terminal/charge</c>, keyed by <paramref name="OpId"/> so the bridge answers a repeat with the first result.</summary>
public sealed record TerminalChargeRequest(
    string OpId, string LocationId, long AmountMinor, string Currency, string? OrderId, string? OrderNumber,
    string? DeviceId, string TipMode);
