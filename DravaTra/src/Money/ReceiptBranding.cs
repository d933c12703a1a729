namespace DravaTra.Money;

/// <summary>
/// How a location brands its guest paper: a logo, extra lines per order channel, a big total, a
/// footer code (QR text with "{placeholders}") and a pay-by-QR block on the pre-check.
/// </summary>
public sealed record ReceiptBranding
{
    public static ReceiptBranding None { get; } = new();

    /// <summary>Base64 PNG printed at the top; null for none.</summary>
    public string? LogoPng { get; init; }
    public string? FooterCode { get; init; }
    public bool BigTotal { get; init; }
    public bool QrOnPrecheck { get; init; }
    /// <summary>Lines printed at the bottom for any channel.</summary>
    public IReadOnlyList<string> Lines { get; init; } = [];
    /// <summary>Lines by channel ("dine-in", "pickup", "delivery", "aggregator"), replacing <see cref="Lines"/>.</summary>
    public IReadOnlyDictionary<string, IReadOnlyList<string>> ChannelLines { get; init; } = new Dictionary<string, IReadOnlyList<string>>();

    /// <summary>The lines for a channel: its own set when it has one, else the common lines.</summary>
    public IReadOnlyList<string> LinesFor(string? channel) =>
        channel is not null && ChannelLines.TryGetValue(channel, out var own) ? own : Lines;
}

/// <summary>A document's print settings laid over the location's branding.</summary>
public static class PrintDocBranding
{
    /// <summary>
    /// The branding as this document prints it: its own footer code over the location's, and the logo, the branding
    /// lines, the big total and the pay-by-QR block only where the document's blocks keep them.
    /// </summary>
    public static ReceiptBranding Branding(this Garvora.Orders.Bill.PrintDocApplied ap, ReceiptBranding location) => location with
    {
        LogoPng = ap.Block("logo", true) ? location.LogoPng : null,
        FooterCode = ap.FooterCode(location.FooterCode),
        BigTotal = ap.Block("bigTotal", location.BigTotal),
        QrOnPrecheck = ap.Block("payQr", location.QrOnPrecheck),
        Lines = ap.Block("brandingLines", true) ? location.Lines : [],
        ChannelLines = ap.Block("brandingLines", true) ? location.ChannelLines : new Dictionary<string, IReadOnlyList<string>>(),
    };
}
