using Garvora.Auth.Session;
using Garvora.Core.Storage;
using Garvora.Sync;

namespace DravaTra.Sync;

/// <summary>
/// Canonical reads of the account's files into values: the cloud first, else the local copy
/// (<see cref="CopyState.Stale"/>); a file the cloud does not have gives the caller's "missing"
/// value; no cloud and no copy, or text that does not parse, is <see cref="CopyState.Failed"/>
/// with the error.
/// </summary>
public static class PosCanonRead
{
    public static async Task<CopyRead<T>> ReadAsync<T>(IS3Storing storage, string bucket, string key, T? missing,
        Func<string, T> parse, TimeSpan? timeout = null, CancellationToken ct = default)
    {
        var read = await CanonRead.ReadAsync(storage, bucket, key, timeout, ct).ConfigureAwait(false);
        switch (read.State)
        {
            case CopyState.Ok or CopyState.Stale:
                try { return new CopyRead<T>(read.State, parse(read.Text!), read.FetchedAtMs); }
                catch (Exception ex) when (ex is not OperationCanceledException)
                { return new CopyRead<T>(CopyState.Failed, default, read.FetchedAtMs, new InvalidDataException(key + ": " + ex.Message, ex)); }
            case CopyState.MissingBlob:
                return new CopyRead<T>(CopyState.MissingBlob, missing, null);
            default:
                return new CopyRead<T>(CopyState.Failed, default, null, new IOException(key + ": neither the cloud nor a local copy"));
        }
    }

    /// <summary>As <see cref="ReadAsync{T}"/> for <c>users/{owner}/{rest}</c> in the account's data bucket.</summary>
    public static async Task<CopyRead<T>> ReadOwnerFileAsync<T>(IS3Storing storage, SessionManager sessions, string rest, T? missing,
        Func<string, T> parse, TimeSpan? timeout = null, CancellationToken ct = default)
    {
        var owner = await sessions.CurrentOwnerIdAsync(ct).ConfigureAwait(false);
        return await ReadAsync(storage, sessions.Brand.DataBucket, "users/" + owner + "/" + rest, missing, parse, timeout, ct).ConfigureAwait(false);
    }
}
