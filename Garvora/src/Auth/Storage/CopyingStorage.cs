using Garvora.Core.Platform;
using Garvora.Core.Storage;
using Garvora.Platform.Paths;

namespace Garvora.Auth.Storage;

/// <summary>
/// Cloud storage that keeps a local copy of every file it reads: each successful download is
/// written to the copy (<c>bucket/key</c>), and <see cref="CachedCopy"/> / <see cref="PeekText"/>
/// answer from it without the network. A missing file throws <see cref="FileNotFoundException"/>
/// whatever error the cloud gave for it; a copy that cannot be written never fails the read.
/// </summary>
public sealed class CopyingStorage(IS3Storing cloud, ILocalCopyPort copy, Func<long>? clock = null) : IS3ConditionalStoring
{
    private readonly Func<long> _now = clock ?? (() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());

    public async Task<string> DownloadTextAsync(string bucket, string key, CancellationToken ct) =>
        Keep(bucket, key, await ReadAsync(() => cloud.DownloadTextAsync(bucket, key, ct), bucket, key).ConfigureAwait(false));

    /// <summary>With the ETag when the cloud storage gives one; otherwise the plain read and a null ETag.</summary>
    public async Task<(string Text, string? ETag)> DownloadTextWithEtagAsync(string bucket, string key, CancellationToken ct)
    {
        var (text, etag) = cloud is IS3ConditionalStoring c
            ? await ReadAsync(() => c.DownloadTextWithEtagAsync(bucket, key, ct), bucket, key).ConfigureAwait(false)
            : (await ReadAsync(() => cloud.DownloadTextAsync(bucket, key, ct), bucket, key).ConfigureAwait(false), null);
        return (Keep(bucket, key, text), etag);
    }

    public LocalCopyFile? CachedCopy(string bucket, string key) => copy.Read(bucket + "/" + key);

    /// <summary>The local copy's text of the file; null when none is kept.</summary>
    public string? PeekText(string bucket, string key) => CachedCopy(bucket, key)?.Body;

    private static async Task<T> ReadAsync<T>(Func<Task<T>> read, string bucket, string key)
    {
        try { return await read().ConfigureAwait(false); }
        catch (Exception ex) when (ex is not FileNotFoundException && StorageErrors.IsNotFound(ex))
        {
            throw new FileNotFoundException("not in " + bucket, key, ex);
        }
    }

    private string Keep(string bucket, string key, string text)
    {
        try { copy.Write(bucket + "/" + key, text, _now()); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidOperationException
                                       or Microsoft.Data.Sqlite.SqliteException) { }
        return text;
    }
}
