namespace DravaTra.Print;

/// <summary>A code printed on a document: <c>qr</c> or <c>barcode</c>, its text (placeholders in braces), top or bottom, an optional caption, size and alignment.</summary>
public sealed record PrintCode(string Kind, string Value, string Place, string? Caption = null, string? Size = null, string? Align = null);
