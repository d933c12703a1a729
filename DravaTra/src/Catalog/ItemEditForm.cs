namespace DravaTra.Catalog;

/// <summary>
/// The item-edit form as the server previews it: the name and price shown now, the brand's base price and, when the
/// edit is scoped to this location, whether the location already has its own price.
/// </summary>
/// <param name="Name">The name as shown in the cashier's language.</param>
/// <param name="NameIsTranslation">The name is a translation: editing it changes this language only.</param>
/// <param name="Price">The price in force at this location.</param>
/// <param name="BasePrice">The brand-wide price.</param>
/// <param name="OverridePrice">The brand-wide override that replaces the base price, if any.</param>
/// <param name="HasOwnPrice">The location has its own price over the brand's.</param>
/// <param name="LocationScope">The edit applies to this location only.</param>
public sealed record ItemEditForm(string Name, bool NameIsTranslation, double Price, double BasePrice,
    double? OverridePrice, bool HasOwnPrice, bool LocationScope);
