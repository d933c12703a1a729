namespace Garvora.Core.Models;

/// <summary>The card terminal's answer to capturing a pre-authorized hold: approved or not, the amount taken, the bank reference, the terminal's message.</summary>
public sealed record TerminalCaptureResult(bool Approved, long AmountMinor, string? Rrn, string? Message);
