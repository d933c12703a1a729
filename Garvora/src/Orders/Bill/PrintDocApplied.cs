namespace Garvora.Orders.Bill;

/// <summary>
/// A location's settings for one document kind as they apply to a print: whether it prints, how
/// many copies, the font, its block switches and footer code. <see cref="None(string)"/> is paper
/// without document settings: every block takes its own default.
/// </summary>
public sealed record PrintDocApplied(string Kind)
{
    /// <summary>True when the location has settings for this document.</summary>
    public bool Resolved { get; init; }
    public bool Enabled { get; init; } = true;
    public int Copies { get; init; } = 1;
    /// <summary>"normal" or "small".</summary>
    public string FontSize { get; init; } = "normal";
    /// <summary>Printer font, "a" or "b".</summary>
    public string FontFace { get; init; } = "a";
    /// <summary>Block switches by key; a block not listed takes the caller's default.</summary>
    public IReadOnlyDictionary<string, bool> Blocks { get; init; } = new Dictionary<string, bool>();
    /// <summary>The document's own footer code text (placeholders in braces); null keeps the branding's.</summary>
    public string? FooterCodeText { get; init; }
    /// <summary>The document's own printer; null prints where the caller routes it (by role or the register's choice).</summary>
    public PrinterTarget? Printer { get; init; }
    /// <summary>The fiscal register the document prints on as non-fiscal text; null when it does not print there.</summary>
    public DravaTra.Print.FiscalPrintTarget? Fiscal { get; init; }
    /// <summary>The paper's first language: <c>location</c> (the location's paper language) or <c>ui</c>; null leaves the bill's.</summary>
    public string? LangPrimary { get; init; }
    /// <summary>The paper's second language: <c>guest</c> or <c>none</c>; null leaves the bill's.</summary>
    public string? LangSecond { get; init; }

    public static PrintDocApplied None(string kind) => new(kind);

    /// <summary>Whether block <paramref name="key"/> prints; <paramref name="fallback"/> when the settings do not say.</summary>
    public bool Block(string key, bool fallback) => Blocks.TryGetValue(key, out var on) ? on : fallback;

    /// <summary>The settings within what the printer can do: the small size and font B only where it has them.</summary>
    public PrintDocApplied WithCaps(Garvora.Print.Bridge.PrintDocPrinterCaps caps) => this with
    {
        FontSize = FontSize == "small" && !caps.SmallFont ? "normal" : FontSize,
        FontFace = FontFace == "b" && !caps.FontB ? "a" : FontFace,
    };

    /// <summary>The footer code to print: the document's own, else <paramref name="fallback"/>.</summary>
    public string? FooterCode(string? fallback) =>
        string.IsNullOrWhiteSpace(FooterCodeText) ? fallback : FooterCodeText;
}
