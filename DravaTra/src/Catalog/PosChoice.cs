using Garvora.Core.Cache;

namespace DravaTra.Catalog;

/// <summary>
/// A setting with a site default and an own choice of this register: the value in force, the site's value, whether the
/// register follows the site, and where the site's value came from.
/// </summary>
public sealed record PosChoice<T>(T Value, T Site, bool FollowsSite, PosValueOrigin Origin) where T : struct
{
    /// <summary>The register's own choice over <paramref name="site"/>; no choice follows the site.</summary>
    public static PosChoice<T> Of(T site, T? own, PosValueOrigin origin = PosValueOrigin.None) =>
        own is { } v ? new PosChoice<T>(v, site, false, origin) : new PosChoice<T>(site, site, true, origin);
}
