namespace Garvora.Auth;

/// <summary>
/// A person's declared access: role and the locations they work at (null: not declared, nothing is
/// hidden). An owner sees every location.
/// </summary>
public sealed record StaffAccess(string? Sub, string Role, IReadOnlyList<string>? Locations)
{
    public bool Permits(string locationId) =>
        Locations is null || string.Equals(Role, "owner", StringComparison.OrdinalIgnoreCase)
        || Locations.Contains(locationId, StringComparer.Ordinal);
}

/// <summary>The access of the person on this register, as last declared; <see cref="Observed"/> tells the caches.</summary>
public sealed class StaffScope
{
    /// <summary>The last declared access; null before any.</summary>
    public StaffAccess? Last { get; private set; }

    /// <summary>Raised with (sub, role, locations) whenever access is declared.</summary>
    public event Action<string?, string, IReadOnlyList<string>?>? Observed;

    public void Observe(string? sub, string role, IReadOnlyList<string>? locations)
    {
        Last = new StaffAccess(sub, role, locations);
        Observed?.Invoke(sub, role, locations);
    }
}
