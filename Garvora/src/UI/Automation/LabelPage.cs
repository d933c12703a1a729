namespace Garvora.UI.Automation;

/// <summary>The preview of a sticker: page size in millimetres, its text lines, the code (null when it has none) and the printer it goes to.</summary>
public sealed record LabelPage(double WidthMm, double HeightMm, IReadOnlyList<string> Lines, string? Code, string Output);
