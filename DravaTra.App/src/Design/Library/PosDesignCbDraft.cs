namespace DravaTra.App.Design.Library;

/// <summary>One tile's editor draft — pure of WPF: the kind, data ref + its
/// display name, label/icon/zone inputs, the index, and — in edit mode —
/// the edited tile's ORIGINAL key.</summary>
public sealed record PosDesignCbDraft(
    string? Kind = null,
    string? Ref = null,
    string? RefName = null,
    string? Label = null,
    string? Icon = null,
    string? Zone = null,
    int? Index = null,
    string? EditId = null)
{
    /// <summary>True when the draft edits an existing tile.</summary>
    public bool Editing => EditId is not null;
}
