namespace DravaTra.Hotel;

/// <summary>A hold on a card (<c>POST /terminal/preauth</c>): the amount is reserved, not taken, keyed by <paramref name="OpId"/>.</summary>
public sealed record TerminalPreauthRequest(string OpId, long AmountMinor, string Currency, string? DeviceId, string? Reference);
