namespace Garvora.Scan;

/// <summary>Where a scanned code came from.</summary>
public enum ScanSource
{
    /// <summary>A keyboard-like burst from a HID device not known to be a scanner.</summary>
    UnknownHid,
    /// <summary>A HID barcode scanner (burst ended by the scanner's Enter).</summary>
    Scanner,
    /// <summary>The camera.</summary>
    Camera,
}

/// <summary>Timing of a HID burst: keys, its length and the longest pause between two keys.</summary>
public sealed record HidTiming(int Keys, double TotalMs, double MaxGapMs);

/// <summary>One scanned code.</summary>
public sealed record ScanEvent
{
    /// <summary>The code as received, control characters removed.</summary>
    public required string Raw { get; init; }
    /// <summary>The code trimmed of spaces; null when nothing is left.</summary>
    public string? Text => Raw.Trim() is { Length: > 0 } t ? t : null;
    public required ScanSource Source { get; init; }
    /// <summary>The channel: "hid" or "camera".</summary>
    public required string Via { get; init; }
    /// <summary>Key timing for HID scans; null for the camera.</summary>
    public HidTiming? HidTiming { get; init; }
    /// <summary>The element that had keyboard focus when the scan arrived (a text box it typed into), if any.</summary>
    public object? Target { get; init; }
}
