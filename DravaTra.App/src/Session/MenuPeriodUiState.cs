/*
 * Holds immutable dialog state: the dialog counts as open exactly while Form is non-null.
 */
namespace DravaTra.App.Session;

using DravaTra.Catalog;

public sealed record MenuPeriodUiState(MenuPeriodForm? Form = null, string? Ticket = null,
    string? ByName = null, bool Busy = false, string? Error = null)
{
    public bool Open => Form is not null;
}
