namespace Garvora.UI.Automation;

/// <summary>A ready set of document settings: id, title and the fields it sets.</summary>
public sealed record Preset(string Id, string Title, IReadOnlyList<string> Fields);
