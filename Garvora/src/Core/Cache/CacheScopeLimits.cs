namespace Garvora.Core.Cache;

/// <summary>How many people keep their cache folders on this register, and for how many days unused.</summary>
public sealed record CacheScopeLimits(int MaxPeople, int MaxAgeDays)
{
    /// <summary>Limits used when the register prefs set none.</summary>
    public static CacheScopeLimits Default { get; } = new(8, 30);
}
