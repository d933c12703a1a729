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
}

/// <summary>A location's working rules; <see cref="Timezone"/> is its IANA time zone.</summary>
public sealed class LocationPointRules : WireModel
{
    public string? Timezone { get; init; }
}
