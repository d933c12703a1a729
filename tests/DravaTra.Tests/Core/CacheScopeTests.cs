/*
 * Tests of the cache scope guard over a temporary directory: how keys are hashed, eviction at
 * sign-in by person count and idle days, access changes and wipes, and revocation. Guard builds a
 * guard on a registry file in that root, with the given limits and a clock that reads _now, so
 * tests move time by changing the field. Dispose deletes the directory and everything in it.
 */
using Garvora.Core.Cache;

namespace DravaTra.Tests.Core;

public sealed class CacheScopeTests : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory("scopes").FullName;
    private DateTimeOffset _now = new(2025, 3, 1, 12, 0, 0, TimeSpan.Zero);

    public void Dispose() => Directory.Delete(_root, true);

    private CacheScopeGuard Guard(int people = 2, int days = 30) =>
        new(new CacheScopeRegistry(Path.Combine(_root, "cache-scopes.json")), _root, () => new CacheScopeLimits(people, days), () => _now);

    [Fact]
    public void Keys_ignore_case_and_spaces_and_persons_differ_by_sub()
    {
        // Hashing trims and ignores case, and yields 16 characters.
        Assert.Equal(CacheScopes.Hash("Cafe@Example.com"), CacheScopes.Hash(" cafe@example.com "));
        Assert.Equal(16, CacheScopes.Hash("a").Length);
        var acc = CacheScopes.Hash("cafe");
        Assert.NotEqual(CacheScopes.Person(acc, "s1"), CacheScopes.Person(acc, "s2"));
        // A null sub and a blank sub give the same person key.
        Assert.Equal(CacheScopes.Person(acc, null), CacheScopes.Person(acc, " "));
    }

    [Fact]
    public void Sign_in_evicts_people_over_the_limit_and_the_expired()
    {
        var g = Guard(people: 2, days: 30);
        // Three sign-ins a day apart with a limit of 2 people: the oldest, "old", is evicted.
        g.OnSignedIn("old");
        _now = _now.AddDays(1); g.OnSignedIn("mid");
        _now = _now.AddDays(1); g.OnSignedIn("me");
        Assert.False(Directory.Exists(g.PersonDir("old")));   // third person over MaxPeople=2
        Assert.True(Directory.Exists(g.PersonDir("mid")));
        _now = _now.AddDays(40);
        // A new guard reads the registry back from the file. Forty days on, "mid" was last used 41
        // days ago, past the 30-day limit, while "me" is refreshed by this sign-in.
        Guard(people: 5, days: 30).OnSignedIn("me");           // registry read back from disk
        Assert.False(Directory.Exists(g.PersonDir("mid")));   // unused for 41 days
        Assert.True(Directory.Exists(g.PersonDir("me")));
    }

    [Fact]
    public void Narrowed_access_reports_dropped_locations_and_empty_access_wipes_the_person()
    {
        var g = Guard();
        g.OnSignedIn("p");
        var changes = new List<CacheAccessChange>();
        g.PersonAccessChanged += (_, c) => changes.Add(c);
        // The first declared set counts as a change.
        g.OnAccessObserved("p", "cashier", ["l1", "l2"]);
        g.OnAccessObserved("p", "cashier", ["l2", "l1"]);     // same set: no change
        g.OnAccessObserved("p", "cashier", null);             // not declared: nothing hidden
        // The same set in another order, or an undeclared (null) set, raises nothing; narrowing to
        // "l2" is the second change and drops "l1".
        g.OnAccessObserved("p", "cashier", ["l2"]);
        Assert.Equal(2, changes.Count);
        Assert.True(changes[1].Drops("l1"));
        Assert.False(changes[1].Drops("l2"));
        // An empty set is the third change: it wipes the person and deletes their directory.
        g.OnAccessObserved("p", "cashier", []);
        Assert.True(changes[2].WipePerson);
        Assert.False(Directory.Exists(g.PersonDir("p")));
    }

    [Fact]
    public void Revoked_session_forgets_the_last_signed_in_person()
    {
        var g = Guard();
        g.OnSignedIn("p");
        // Revocation deletes the last signed-in person's directory, and a new registry on the same
        // file no longer has their entry.
        g.OnRevoked(null, EventArgs.Empty);
        Assert.False(Directory.Exists(g.PersonDir("p")));
        Assert.Null(new CacheScopeRegistry(Path.Combine(_root, "cache-scopes.json")).Get("p"));
    }
}
