using Garvora.Auth;
using Garvora.Core.Support;

namespace Garvora.Platform.Update;

/// <summary>Which rung of the ladder gave the update source.</summary>
public enum UpdateRung
{
    /// <summary>The signed-in brand's own CDN.</summary>
    Brand,
    /// <summary>The brand domain this computer last worked with.</summary>
    Remembered,
    /// <summary>The brand domain currently chosen, never confirmed by a sign-in here.</summary>
    Current,
}

/// <summary>Where to fetch releases from: the CDN base, the rung it came from and, on the last rung, the country.</summary>
public sealed record UpdateSource(string CdnBase, UpdateRung Rung, string? Country);

/// <summary>
/// Finds the CDN that releases come from, first rung that answers wins: the signed-in brand's
/// CDN (its domain is then remembered for later runs), else the remembered or sticky brand
/// domain, else the current brand domain together with the country (so the CDN can hand out
/// the regional build). A domain's CDN is <c>https://cdn.{domain}</c>.
/// </summary>
public sealed class UpdateSourceLadder(
    Func<BrandInfo?> signedInBrand,
    Func<string?> rememberedDomain,
    Func<string?> currentDomain,
    Func<CancellationToken, Task<string?>> country,
    Action<string> rememberDomain,
    ICoreLog log)
{
    /// <summary>The source to use now; null when no rung knows a brand.</summary>
    public async Task<UpdateSource?> ResolveAsync(CancellationToken ct)
    {
        if (signedInBrand() is { } brand)
        {
            if (!string.IsNullOrWhiteSpace(brand.Domain) && !string.Equals(rememberedDomain(), brand.Domain, StringComparison.OrdinalIgnoreCase))
            {
                try { rememberDomain(brand.Domain); }
                catch (Exception e) when (e is IOException or UnauthorizedAccessException) { log.Warn("update", "домен бренда не запомнен", e); }
            }
            var cdn = !string.IsNullOrWhiteSpace(brand.CdnBase) ? brand.CdnBase : CdnOf(brand.Domain);
            if (cdn is not null) return new UpdateSource(cdn.TrimEnd('/'), UpdateRung.Brand, null);
        }
        if (CdnOf(rememberedDomain()) is { } remembered) return new UpdateSource(remembered, UpdateRung.Remembered, null);
        if (CdnOf(currentDomain()) is not { } current) return null;
        string? cc = null;
        try { cc = await country(ct).ConfigureAwait(false); }
        catch (Exception e) when (e is HttpRequestException or TaskCanceledException && !ct.IsCancellationRequested)
        {
            log.Warn("update", "страна не определена", e);
        }
        return new UpdateSource(current, UpdateRung.Current, cc);
    }

    /// <summary><c>https://cdn.{domain}</c> for a bare domain; null for none.</summary>
    public static string? CdnOf(string? domain)
    {
        var d = domain?.Trim().TrimEnd('/');
        if (string.IsNullOrEmpty(d)) return null;
        if (Uri.TryCreate(d, UriKind.Absolute, out var u) && u.Scheme is "http" or "https") d = u.Host;
        return "https://cdn." + d;
    }
}
