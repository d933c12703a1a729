using System.Text.Json.Nodes;

namespace DravaTra.Data.Transfer;

/// <summary>
/// Screen design drafts not yet written to the cloud, one file per location in a folder
/// (<c>design-drafts/{location}.json</c>), written atomically so a crash leaves the old or the new
/// draft, never half of one.
/// </summary>
public sealed class PosDesignDraftStore(string folder)
{
    private string PathOf(string locationId) =>
        Path.Combine(folder, string.Concat(locationId.Where(c => char.IsLetterOrDigit(c) || c is '-' or '_')) + ".json");

    /// <summary>The location's draft; null when there is none or it cannot be read.</summary>
    public JsonObject? Read(string locationId)
    {
        try { return File.Exists(PathOf(locationId)) ? JsonNode.Parse(File.ReadAllText(PathOf(locationId))) as JsonObject : null; }
        catch (Exception ex) when (ex is IOException or System.Text.Json.JsonException or UnauthorizedAccessException) { return null; }
    }

    public void Write(string locationId, JsonObject draft)
    {
        Directory.CreateDirectory(folder);
        var tmp = PathOf(locationId) + ".tmp";
        File.WriteAllText(tmp, draft.ToJsonString());
        File.Move(tmp, PathOf(locationId), overwrite: true);
    }

    /// <summary>Drops the location's draft once the cloud has it.</summary>
    public void Remove(string locationId)
    {
        if (File.Exists(PathOf(locationId))) File.Delete(PathOf(locationId));
    }

    /// <summary>Locations with a draft waiting.</summary>
    public IReadOnlyList<string> Locations() =>
        Directory.Exists(folder) ? Directory.EnumerateFiles(folder, "*.json").Select(f => Path.GetFileNameWithoutExtension(f)!).ToList() : [];
}
