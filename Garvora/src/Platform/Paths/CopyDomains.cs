namespace Garvora.Platform.Paths;

/// <summary>Where a cloud file of the local copy belongs: its domain, the owner account and, for a location's file, the location.</summary>
public sealed record CopyDomainMatch(string Domain, string OwnerId, string? LocationId);

/// <summary>
/// Sorts the names of the local copy (<c>bucket/users/{owner}/...</c>) into domains: the first
/// folder or file name after the owner without its extensions (<c>staff</c>, <c>codes</c>,
/// <c>orders</c>, <c>kds-settings</c>, ...), and for <c>locations/{loc}/...</c> the domain
/// <c>locations</c> with the location.
/// </summary>
public static class CopyDomains
{
    /// <summary>The match for <paramref name="key"/>; null for a name outside any owner's files.</summary>
    public static CopyDomainMatch? Classify(string? key)
    {
        if (string.IsNullOrEmpty(key)) return null;
        var parts = key.Split('/', StringSplitOptions.RemoveEmptyEntries);
        var users = Array.IndexOf(parts, "users");
        if (users < 0 || parts.Length < users + 3) return null;
        var owner = parts[users + 1];
        var rest = parts[(users + 2)..];
        if (rest[0] == "locations")
            return rest.Length >= 3 ? new CopyDomainMatch("locations", owner, rest[1]) : null;
        var first = rest[0];
        var dot = first.IndexOf('.');
        var domain = dot > 0 ? first[..dot] : first;
        return domain.Length == 0 ? null : new CopyDomainMatch(domain, owner, null);
    }
}
