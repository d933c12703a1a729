namespace Garvora.UI.Dialogs;

/// <summary>An item of a wrapping header row: its natural width, its minimum width and whether it takes a share of the spare width.</summary>
public sealed record PosFlowItem(double Width, double MinWidth, bool Grow);
