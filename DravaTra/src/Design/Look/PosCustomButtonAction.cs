using Garvora.UI.Services;

namespace DravaTra.Design.Look;

/// <summary>
/// What a custom button does and shows: its id, kind and reference, its label (own, else the target's live title), icon,
/// the name a screen reader says (the target's title) and whether it can be used now.
/// </summary>
public sealed record PosCustomButtonAction(string Id, PosButtonActionKind Kind, string Ref, string Label, string? Icon, string AccessibleName, bool Enabled);
