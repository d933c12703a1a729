using Garvora.Core.Storage;

namespace Garvora.Platform.Paths;

/// <summary>Object storage that also hands back the file's ETag, so a later write can be made conditional on it.</summary>
public interface IS3ConditionalStoring : IS3Storing
{
    /// <summary>The file's text and its ETag (null when the store gave none); throws as <see cref="IS3Storing.DownloadTextAsync"/>.</summary>
    Task<(string Text, string? ETag)> DownloadTextWithEtagAsync(string bucket, string key, CancellationToken ct);
}
