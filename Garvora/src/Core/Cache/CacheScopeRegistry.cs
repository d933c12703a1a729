using System.Text.Json;

namespace Garvora.Core.Cache;

/// <summary>One known person on this register: role, declared locations (null: not declared) and last sign-in.</summary>
public sealed record CacheScopeEntry(string? Role, IReadOnlyList<string>? Locations, DateTimeOffset LastSeen);

/// <summary>
/// Registry of online-cache scopes (<c>cache-scopes.json</c>): who has a folder here, with what
/// access, and when they last signed in. Every change is written at once (temp file, then move).
/// </summary>
public sealed class CacheScopeRegistry
{
    private readonly string _path;
    private readonly object _lock = new();
    private readonly Dictionary<string, CacheScopeEntry> _people;

    public CacheScopeRegistry(string path)
    {
        _path = path;
        _people = Load(path);
    }

    public CacheScopeEntry? Get(string person)
    {
        lock (_lock) return _people.GetValueOrDefault(person);
    }

    public IReadOnlyList<KeyValuePair<string, CacheScopeEntry>> All()
    {
        lock (_lock) return _people.ToList();
    }

    public void Put(string person, CacheScopeEntry entry)
    {
        lock (_lock) { _people[person] = entry; Save(); }
    }

    public bool Remove(string person)
    {
        lock (_lock)
        {
            if (!_people.Remove(person)) return false;
            Save();
            return true;
        }
    }

    private static Dictionary<string, CacheScopeEntry> Load(string path)
    {
        try
        {
            if (File.Exists(path)
                && JsonSerializer.Deserialize<Dictionary<string, CacheScopeEntry>>(File.ReadAllText(path)) is { } d)
                return new Dictionary<string, CacheScopeEntry>(d, StringComparer.Ordinal);
        }
        catch (JsonException) { /* a broken registry starts empty; folders are re-registered at sign-in */ }
        return new Dictionary<string, CacheScopeEntry>(StringComparer.Ordinal);
    }

    private void Save()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path))!);
        var tmp = _path + ".tmp";
        File.WriteAllText(tmp, JsonSerializer.Serialize(_people));
        File.Move(tmp, _path, overwrite: true);
    }
}
