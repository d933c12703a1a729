using Garvora.Auth.Session;
using Garvora.Core.Storage;
using Garvora.Sync;

namespace Garvora.Auth.Storage;

/// <summary>
/// Reads of the account owner's files (<c>users/{owner}/…</c> in the data bucket) through the
/// storage: the cloud first, the local copy when the cloud cannot be reached. A file the cloud does
/// not have reads as <c>missing</c>; with neither cloud nor copy the read throws <see cref="IOException"/>.
/// </summary>
internal static class OwnerFiles
{
    public static string Key(string owner, string rest) => "users/" + owner + "/" + rest;

    public static async Task<T> ReadAsync<T>(IS3Storing storage, SessionManager sessions, string rest, Func<string, T> parse, T missing,
        CancellationToken ct)
    {
        var key = Key(await sessions.CurrentOwnerIdAsync(ct).ConfigureAwait(false), rest);
        var read = await CanonRead.ReadAsync(storage, sessions.Brand.DataBucket, key, null, ct).ConfigureAwait(false);
        return read.State switch
        {
            CopyState.Ok or CopyState.Stale => parse(read.Text!),
            CopyState.MissingBlob => missing,
            _ => throw new IOException(key + ": neither the cloud nor a local copy"),
        };
    }

    /// <summary>The local copy of the owner's file, without the network; null when none is kept or nobody is known.</summary>
    public static T? Peek<T>(IS3Storing storage, SessionManager sessions, string rest, Func<string, T> parse) where T : class
    {
        var token = sessions.LastKnownIdToken;
        var owner = Garvora.Core.Session.SessionClaims.OwnerId(token) ?? Garvora.Core.Net.Jwt.Claim(token, "sub");
        return owner is { Length: > 0 } && storage.CachedCopy(sessions.Brand.DataBucket, Key(owner, rest)) is { } copy
            ? parse(copy.Body) : null;
    }
}
