namespace Garvora.UI.Dialogs;

/// <summary>Where a header row item goes: its line (from 0), its left edge and its width.</summary>
public sealed record PosFlowPlace(int Line, double X, double Width);
