namespace Garvora.UI;

/// <summary>
/// The price a shelf label shows for a product: <see cref="Price"/> (null: none known), whether it is the product's own
/// shelf price set by hand (<see cref="IsOverride"/>), and whether it may be out of date because the item is not on the
/// menu to confirm it (<see cref="IsStale"/>).
/// </summary>
public sealed record ShelfPrice(double? Price, bool IsOverride, bool IsStale);
