namespace DravaTra.Design.Look;

/// <summary>The look of one function-pad key: its own label and icon; null parts keep the command's.</summary>
public sealed record PosPadKeyLook(string? Label, string? Icon);
