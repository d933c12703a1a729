namespace Garvora.Core.Cache;

/// <summary>
/// Keeps the per-person and per-account cache folders within their bounds: a person's folder
/// lives under <c>people/</c>, an account's under <c>accounts/</c>. Sign-in refreshes the person
/// and evicts people over the limits; a narrowed location set drops those locations' caches; a
/// person who lost every location, was forgotten or whose session was revoked loses the folder.
/// </summary>
public sealed class CacheScopeGuard(CacheScopeRegistry registry, string root, Func<CacheScopeLimits> limits, Func<DateTimeOffset>? now = null)
{
    private readonly Func<DateTimeOffset> _now = now ?? (() => DateTimeOffset.UtcNow);
    private string? _current;

    /// <summary>A person's location set changed (person key, change).</summary>
    public event Action<string, CacheAccessChange>? PersonAccessChanged;

    public string PersonDir(string person) => Path.Combine(root, "people", CacheScopes.Hash(person));

    public string AccountDir(string account) => Path.Combine(root, "accounts", CacheScopes.Hash(account));

    /// <summary>The person signed in here: refresh their entry, then evict the oldest and the expired.</summary>
    public void OnSignedIn(string person)
    {
        _current = person;
        var old = registry.Get(person);
        registry.Put(person, new CacheScopeEntry(old?.Role, old?.Locations, _now()));
        Directory.CreateDirectory(PersonDir(person));
        var l = limits();
        var others = registry.All().Where(p => p.Key != person).OrderByDescending(p => p.Value.LastSeen).ToList();
        var cutoff = _now().AddDays(-l.MaxAgeDays);
        for (int i = 0; i < others.Count; i++)
        {
            // The signed-in person takes one place of MaxPeople.
            if (i + 1 >= l.MaxPeople || others[i].Value.LastSeen < cutoff) ForgetPerson(others[i].Key);
        }
    }

    /// <summary>
    /// The person's declared access. Null locations: not declared, nothing is hidden. An empty set
    /// wipes the person; a narrower set reports the dropped locations.
    /// </summary>
    public void OnAccessObserved(string person, string role, IReadOnlyList<string>? locations)
    {
        var old = registry.Get(person);
        registry.Put(person, new CacheScopeEntry(role, locations, old?.LastSeen ?? _now()));
        if (locations is null) return;
        var kept = new HashSet<string>(locations, StringComparer.Ordinal);
        if (old?.Locations is { } before && kept.SetEquals(before)) return;
        var change = new CacheAccessChange(kept, kept.Count == 0);
        if (change.WipePerson) DeleteDir(PersonDir(person));
        PersonAccessChanged?.Invoke(person, change);
    }

    /// <summary>Forget the person on this register: the folder goes from disk and the registry.</summary>
    public void ForgetPerson(string person)
    {
        DeleteDir(PersonDir(person));
        registry.Remove(person);
        if (_current == person) _current = null;
    }

    /// <summary>The session was revoked: whoever signed in last is forgotten.</summary>
    public void OnRevoked(object? sender, EventArgs e)
    {
        if (_current is { } person) ForgetPerson(person);
    }

    private static void DeleteDir(string dir)
    {
        try { if (Directory.Exists(dir)) Directory.Delete(dir, recursive: true); }
        catch (IOException) { /* a locked file keeps the folder until the next sign-in */ }
        catch (UnauthorizedAccessException) { }
    }
}
