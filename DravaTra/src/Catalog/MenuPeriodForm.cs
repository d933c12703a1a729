using Garvora.Core.Models;

namespace DravaTra.Catalog;

/// <summary>The menu-period form as the server previews it: the period set by hand now (if any) and the periods one can switch to.</summary>
public sealed record MenuPeriodForm(MenuPeriodOverride? Active, IReadOnlyList<MenuPeriodChoice> Choices);
