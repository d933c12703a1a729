using System.Net;
using Garvora.Sync;

namespace Garvora.Core.Storage;

/// <summary>The outcome of a canonical read: its state, the text (Ok and Stale) and when the text was fetched (Unix ms).</summary>
public sealed record CanonReadResult(CopyState State, string? Text, long? FetchedAtMs);

/// <summary>
/// Reads a canonical settings file: the cloud first; when the cloud cannot be reached, the local
/// copy the storage keeps (Stale). A file the cloud does not have is MissingBlob, not a failure.
/// </summary>
public static class CanonRead
{
    /// <param name="timeout">How long the cloud may take before the local copy is used; null: no limit of its own.</param>
    public static async Task<CanonReadResult> ReadAsync(IS3Storing storage, string bucket, string key,
        TimeSpan? timeout = null, CancellationToken ct = default)
    {
        using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
        if (timeout is { } t) cts.CancelAfter(t);
        try
        {
            var text = await storage.DownloadTextAsync(bucket, key, cts.Token).ConfigureAwait(false);
            return new CanonReadResult(CopyState.Ok, text, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
        }
        catch (Exception ex) when (IsMissing(ex))
        {
            return new CanonReadResult(CopyState.MissingBlob, null, null);
        }
        catch (Exception ex) when (!ct.IsCancellationRequested && ex is HttpRequestException or IOException or OperationCanceledException or TimeoutException)
        {
            return storage.CachedCopy(bucket, key) is { } copy
                ? new CanonReadResult(CopyState.Stale, copy.Body, copy.FetchedAtMs)
                : new CanonReadResult(CopyState.Missing, null, null);
        }
    }

    private static bool IsMissing(Exception ex) =>
        ex is FileNotFoundException or KeyNotFoundException
        || ex is HttpRequestException { StatusCode: HttpStatusCode.NotFound };
}
