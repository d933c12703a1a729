using System.Text.Json;
using Garvora.Core.Cache;

namespace Garvora.Auth.Storage;

/// <summary>A cached text and when it was saved (Unix ms).</summary>
public sealed record CachedText(string Text, long SavedAtMs);

/// <summary>
/// Texts the signed-in account keeps on disk between runs (last menu, last orders list), one file
/// per key under the account's hashed folder, so one account never reads another's. Without an
/// account nothing is read or kept.
/// </summary>
public sealed class SessionCache(string root, Func<string?> account, Func<long>? clock = null)
{
    private readonly Func<long> _now = clock ?? (() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());

    public CachedText? Read(string key)
    {
        if (PathOf(key) is not { } path || !File.Exists(path)) return null;
        try { return JsonSerializer.Deserialize<CachedText>(File.ReadAllText(path)); }
        catch (Exception ex) when (ex is IOException or JsonException or UnauthorizedAccessException) { return null; }
    }

    /// <summary>Keeps <paramref name="text"/> under <paramref name="key"/>; written whole or not at all.</summary>
    public void Write(string key, string text)
    {
        if (PathOf(key) is not { } path) return;
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        var tmp = path + ".tmp";
        File.WriteAllText(tmp, JsonSerializer.Serialize(new CachedText(text, _now())));
        File.Move(tmp, path, true);
    }

    private string? PathOf(string key) =>
        account() is { Length: > 0 } a ? Path.Combine(root, CacheScopes.Hash(a), CacheScopes.Hash(key) + ".json") : null;
}
