namespace Garvora.UI.Automation;

/// <summary>A sticker document in the print-docs list: its kind and title.</summary>
public sealed record LabelDoc(string Kind, string Title);
