namespace DravaTra.Catalog;

/// <summary>Where a location's coupon codes are cached.</summary>
public static class PosCouponCode
{
    /// <summary>The cache key of the coupon codes of <paramref name="locationId"/>.</summary>
    public static string KeyFor(string locationId) => "coupon-codes/" + locationId.Trim();
}
