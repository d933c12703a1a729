namespace Garvora.Orders.Bill;

/// <summary>
/// One line of a printed document as the bridge prints it. <see cref="Type"/> picks the kind:
/// "text", "cols" (Left and Right), "rule", "feed" (Count lines), "image" (base64 PNG),
/// "barcode" (Code, Symbology) or "qr" (Code).
/// </summary>
public sealed record PrintLine
{
    public required string Type { get; init; }
    public string? Text { get; init; }
    /// <summary>"left", "center" or "right"; null is left.</summary>
    public string? Align { get; init; }
    public bool Bold { get; init; }
    /// <summary>Character size multiplier; null is normal (1).</summary>
    public int? Size { get; init; }
    public string? Left { get; init; }
    public string? Right { get; init; }
    public int? Count { get; init; }
    public string? Image { get; init; }
    public string? Code { get; init; }
    public string? Symbology { get; init; }
}
