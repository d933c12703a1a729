namespace DravaTra.Design.Look;

/// <summary>What a command button shows under a design: its label, icon (null: none), metrics, the name a screen reader says and a tooltip (null: none).</summary>
public sealed record PosCommandFace(string Label, string? Icon, PosCommandMetrics Metrics, string AccessibleName, string? Tooltip);
