using DravaTra.Catalog;

namespace DravaTra.App.Session;

/// <summary>Item edit form state: the open form, busy flag and last error.</summary>
public sealed record ItemEditUiState(
    string? ItemId = null,
    ItemEditForm? Form = null,
    string? Ticket = null,
    string? ByName = null,
    bool Busy = false,
    string? Error = null)
{
    /// <summary>
    /// The form counts as open exactly when a form is present; the item id alone does not open it.
    /// </summary>
    public bool Open => Form is not null;
}
