namespace Garvora.UI.Theme;

/// <summary>A named zone of a multi-area hall, in scheme cells; outdoor zones are drawn as terraces.</summary>
public sealed record FloorArea(string Id, string? Name, double X, double Y, double W, double H, bool IsOutdoor);
