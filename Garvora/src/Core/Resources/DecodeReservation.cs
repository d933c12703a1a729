namespace Garvora.Core.Resources;

/// <summary>
/// Bytes held in a <see cref="DecodedBudgetLedger"/> for one decode in flight, until it is
/// committed or cancelled. A required reservation is for an image that is on screen.
/// </summary>
public sealed class DecodeReservation
{
    internal DecodeReservation(long estimateBytes, bool required)
    {
        EstimateBytes = estimateBytes;
        Required = required;
    }

    public long EstimateBytes { get; }
    public bool Required { get; }
    internal bool Open { get; set; } = true;
}
