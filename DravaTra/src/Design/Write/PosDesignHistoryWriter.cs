using System.Net;
using System.Text.Json;
using System.Text.Json.Nodes;
using Garvora.Core.Storage;

namespace DravaTra.Design.Write;

/// <summary>
/// Keeps the history of design writes beside the location's settings file (<c>design-history.json</c> in the same
/// folder of the data bucket): the latest <see cref="Keep"/> entries, newest last. History is a courtesy: a failure to
/// keep it never fails the write it describes.
/// </summary>
public sealed class PosDesignHistoryWriter(IS3Storing storage, Func<string> bucket)
{
    public const int Keep = 100;

    /// <summary>The history file's key for a settings file's key.</summary>
    public static string PathFor(string settingsKey)
    {
        var slash = settingsKey.LastIndexOf('/');
        return (slash < 0 ? "" : settingsKey[..(slash + 1)]) + "design-history.json";
    }

    /// <summary>Appends <paramref name="entry"/>; false when the storage takes no writes or the cloud cannot be reached.</summary>
    public async Task<bool> RecordAsync(string settingsKey, JsonObject entry, CancellationToken ct)
    {
        if (storage is not IS3Writing writer) return false;
        var key = PathFor(settingsKey);
        try
        {
            JsonArray entries;
            try { entries = JsonNode.Parse(await storage.DownloadTextAsync(bucket(), key, ct).ConfigureAwait(false))?["entries"]?.DeepClone() as JsonArray ?? []; }
            catch (FileNotFoundException) { entries = []; }
            catch (HttpRequestException e) when (e.StatusCode == HttpStatusCode.NotFound) { entries = []; }
            entries.Add(entry.DeepClone());
            while (entries.Count > Keep) entries.RemoveAt(0);
            await writer.UploadTextAsync(bucket(), key, new JsonObject { ["entries"] = entries }.ToJsonString(), ct).ConfigureAwait(false);
            return true;
        }
        catch (Exception e) when (e is HttpRequestException or IOException or JsonException or UnauthorizedAccessException)
        {
            return false;
        }
    }
}
