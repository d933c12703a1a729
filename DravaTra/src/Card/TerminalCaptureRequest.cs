namespace DravaTra.Card;

/// <summary>Taking money from a card hold: <c>POST /terminal/capture</c> for at most the held amount.</summary>
public sealed record TerminalCaptureRequest(string DeviceId, string OpId, string TransactionId, long AmountMinor, string Currency);
