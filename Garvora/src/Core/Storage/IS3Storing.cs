namespace Garvora.Core.Storage;

/// <summary>
/// Object storage (cloud buckets). <see cref="DownloadTextAsync"/> throws
/// <see cref="FileNotFoundException"/> when the key does not exist and another exception when the
/// cloud cannot be reached.
/// </summary>
public interface IS3Storing
{
    Task<string> DownloadTextAsync(string bucket, string key, CancellationToken ct);

    /// <summary>The last copy of the file this storage keeps locally, with its fetch time; null when it keeps none.</summary>
    Garvora.Core.Platform.LocalCopyFile? CachedCopy(string bucket, string key) => null;

    /// <summary>The text of the locally kept copy of the file, without the network; null when none is kept.</summary>
    string? PeekText(string bucket, string key) => CachedCopy(bucket, key)?.Body;
}
