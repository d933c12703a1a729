namespace Garvora.Core.Models;

/// <summary>Outcome of capturing a card hold: captured (with the amount and reference), refused (with the reason), or unknown.</summary>
public abstract record CaptureHoldResult
{
    private CaptureHoldResult() { }

    public sealed record Captured(long AmountMinor, string? Rrn) : CaptureHoldResult;
    public sealed record Refused(string? Reason) : CaptureHoldResult;
    public sealed record Unknown : CaptureHoldResult;
}
