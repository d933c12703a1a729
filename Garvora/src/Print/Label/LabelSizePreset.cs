namespace Garvora.Print.Label;

/// <summary>A ready label size: on a sheet (with its columns and rows) or on a roll (one across).</summary>
public sealed record LabelSizePreset(string Id, string Label, double WidthMm, double HeightMm, int Cols, int Rows);
