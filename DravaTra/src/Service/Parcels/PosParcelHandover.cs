namespace DravaTra.Service.Parcels;

/// <summary>Parcel handover at pickup points: which locations are pickup points, and the admin page that hands parcels out.</summary>
public static class PosParcelHandover
{
    private static readonly HashSet<string> Kinds = new(StringComparer.OrdinalIgnoreCase) { "pickuppoint", "parcel", "parcels", "parcellocker" };

    /// <summary>Whether the location's business type is a pickup point ("pickup_point", "parcel", "parcel-locker"…).</summary>
    public static bool IsPickupPoint(string? businessType) =>
        !string.IsNullOrWhiteSpace(businessType) && Kinds.Contains(businessType.Trim().Replace("-", "").Replace("_", ""));

    /// <summary>The admin page of parcel handover, in the UI language.</summary>
    public static string HandoverUrl(string adminWebBase, string locale) =>
        $"{adminWebBase.TrimEnd('/')}/{(string.IsNullOrWhiteSpace(locale) ? "en" : locale.Split('-', '_')[0].ToLowerInvariant())}/parcels/handover";
}
