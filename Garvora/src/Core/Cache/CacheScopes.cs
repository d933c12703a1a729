using System.Security.Cryptography;
using System.Text;

namespace Garvora.Core.Cache;

/// <summary>
/// Keys of the online-cache scopes. An account name never lands on disk as is: it is keyed by a
/// short hash, and a person is the pair account + sub.
/// </summary>
public static class CacheScopes
{
    /// <summary>Stable 16-hex key of a name; case and outer spaces do not change it.</summary>
    public static string Hash(string name)
    {
        var bytes = SHA256.HashData(Encoding.UTF8.GetBytes(name.Trim().ToLowerInvariant()));
        return Convert.ToHexStringLower(bytes, 0, 8);
    }

    /// <summary>Person scope inside an account: the account key and the person's sub (owner when null).</summary>
    public static string Person(string account, string? sub) =>
        account + "/" + (string.IsNullOrWhiteSpace(sub) ? "owner" : sub.Trim());
}
