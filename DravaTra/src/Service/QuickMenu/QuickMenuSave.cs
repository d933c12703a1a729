namespace DravaTra.Service.QuickMenu;

/// <summary>
/// How a quick-menu write ended: its kind, the settings file's text as written (to apply at once), the appearance
/// sections it changed, the refusal and placement of the edit, and the new revision.
/// </summary>
public sealed record QuickMenuSave(QuickMenuSaveKind Kind, string? Text, IReadOnlyList<string>? Sections,
    PosQuickTileSaveResult? Refused, PosQuickTilePlaced? Placed, int? Rev);
