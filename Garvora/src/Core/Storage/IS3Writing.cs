namespace Garvora.Core.Storage;

/// <summary>Object storage that also takes writes: the text replaces the file at <c>bucket/key</c>.</summary>
public interface IS3Writing : IS3Storing
{
    Task UploadTextAsync(string bucket, string key, string text, CancellationToken ct);
}
