namespace Garvora.Core.Cache;

/// <summary>
/// A person's set of locations changed. <see cref="WipePerson"/>: the person lost every location and
/// the whole folder goes; otherwise <see cref="Drops"/> tells which location caches go.
/// </summary>
public sealed class CacheAccessChange(IReadOnlySet<string> kept, bool wipePerson)
{
    public bool WipePerson { get; } = wipePerson;

    /// <summary>True when the location is no longer in the person's set.</summary>
    public bool Drops(string locationId) => !kept.Contains(locationId);
}
