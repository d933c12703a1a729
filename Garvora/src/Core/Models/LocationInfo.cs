namespace Garvora.Core.Models;

/// <summary>A location of the brand as the register sees it (from the locations file).</summary>
public sealed class LocationInfo : WireModel
{
    public string Id { get; init; } = "";
    public string? DisplayName { get; init; }
    /// <summary>Business kind (<c>restaurant</c>, <c>retail</c>, ...).</summary>
    public string? BusinessType { get; init; }
    /// <summary>ISO country code.</summary>
    public string? Country { get; init; }
    public string? Currency { get; init; }
    /// <summary>Receipt and guest-paper language.</summary>
    public string? Language { get; init; }
    public bool OnlinePaymentEnabled { get; init; }
    /// <summary>Prefix of the location's files (menu photos, folios) in storage.</summary>
    public string? S3Prefix { get; init; }
    /// <summary>Tip percentages offered to the guest; null: the defaults.</summary>
    public IReadOnlyList<double>? TipPresets { get; init; }
    public LocationPointRules? PointRules { get; init; }
    /// <summary>The location's logo for guest papers and the customer screen.</summary>
    public string? LogoUrl { get; init; }
    /// <summary>The discount, in percent, for paying in cash; null: none.</summary>
    public double? CashDiscountPercent { get; init; }
    /// <summary>The coupon provider the location works with; null: none.</summary>
    public string? Provider { get; init; }
    public LocationDeliveryConfig? DeliveryConfig { get; init; }
    public LocationMenuDisplay? MenuDisplay { get; init; }
}

/// <summary>The location's delivery set-up.</summary>
public sealed class LocationDeliveryConfig : WireModel
{
    public LocationDelivery? Delivery { get; init; }
}

/// <summary>Whether the location delivers.</summary>
public sealed class LocationDelivery : WireModel
{
    public bool Enabled { get; init; }
}

/// <summary>How the location's menu is shown: the allergen disclaimer by language.</summary>
public sealed class LocationMenuDisplay : WireModel
{
    public IReadOnlyDictionary<string, string>? AllergenDisclaimer { get; init; }

    /// <summary>The disclaimer in <paramref name="locale"/> (its language part when not listed), else in English; null when none.</summary>
    public string? AllergenDisclaimerFor(string locale)
    {
        if (AllergenDisclaimer is not { Count: > 0 } all) return null;
        return all.TryGetValue(locale, out var exact) ? exact
            : all.TryGetValue(locale.Split('-')[0], out var lang) ? lang
            : all.TryGetValue("en", out var en) ? en : null;
    }
}

/// <summary>A location's working rules; <see cref="Timezone"/> is its IANA time zone.</summary>
public sealed class LocationPointRules : WireModel
{
    public string? Timezone { get; init; }
}
