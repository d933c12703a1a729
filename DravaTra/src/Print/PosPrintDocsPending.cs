using System.Text.Json;
using System.Text.Json.Nodes;

namespace DravaTra.Print;

/// <summary>
/// Document-setting edits kept on this register until the cloud has them, per location, in one JSON file
/// (<c>{loc: {edits: [{set, base}], last: "Saved"|"Conflict"|…}}</c>), with the last save's answer. An unreadable
/// file reads as empty.
/// </summary>
public sealed class PosPrintDocsPending(string path)
{
    private readonly Lock _gate = new();

    public string Path { get; } = path;

    public void Add(string loc, PrintDocsEdit edit) => Change(loc, o =>
    {
        if (o["edits"] is not JsonArray a) o["edits"] = a = new JsonArray();
        a.Add(new JsonObject { ["set"] = edit.Set.DeepClone(), ["base"] = edit.Base.DeepClone() });
    });

    public IReadOnlyList<PrintDocsEdit> Get(string loc)
    {
        lock (_gate)
            return (Read()[loc]?["edits"] as JsonArray)?.OfType<JsonObject>()
                .Select(e => new PrintDocsEdit(e["set"]?.DeepClone() as JsonObject ?? [], e["base"]?.DeepClone() as JsonObject ?? []))
                .ToList() ?? [];
    }

    public PrintDocsSaveKind? Last(string loc)
    {
        lock (_gate)
            return Read()[loc]?["last"] is JsonValue v && Enum.TryParse<PrintDocsSaveKind>(v.ToString(), out var k) ? k : null;
    }

    public void SetLast(string loc, PrintDocsSaveKind kind) => Change(loc, o => o["last"] = kind.ToString());

    /// <summary>The locations with edits waiting.</summary>
    public IReadOnlyList<string> Locations()
    {
        lock (_gate) return Read().Where(p => (p.Value?["edits"] as JsonArray)?.Count > 0).Select(p => p.Key).ToList();
    }

    /// <summary><paramref name="file"/> with the location's edits laid over it, oldest first.</summary>
    public JsonObject Overlay(string loc, JsonObject file)
    {
        foreach (var e in Get(loc)) e.ApplyTo(file);
        return file;
    }

    public PrintDocsCloudStatus Status(string loc) =>
        Get(loc).Count == 0 ? PrintDocsCloudStatus.Clean
        : Last(loc) == PrintDocsSaveKind.Conflict ? PrintDocsCloudStatus.Conflict : PrintDocsCloudStatus.Pending;

    /// <summary>Drops the location's oldest <paramref name="count"/> edits (those a save carried); the answer goes with the last one.</summary>
    public void Drop(string loc, int count) => Change(loc, o =>
    {
        if (o["edits"] is JsonArray a)
            for (var i = 0; i < count && a.Count > 0; i++) a.RemoveAt(0);
        if ((o["edits"] as JsonArray)?.Count is null or 0) o.Remove("last");
    });

    private void Change(string loc, Action<JsonObject> change)
    {
        lock (_gate)
        {
            var all = Read();
            if (all[loc] is not JsonObject o) all[loc] = o = new JsonObject();
            change(o);
            if ((o["edits"] as JsonArray)?.Count is null or 0 && o["last"] is null) all.Remove(loc);
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(Path))!);
            var tmp = Path + ".tmp";
            File.WriteAllText(tmp, all.ToJsonString());
            File.Move(tmp, Path, true);
        }
    }

    private JsonObject Read()
    {
        try { return File.Exists(Path) ? JsonNode.Parse(File.ReadAllText(Path)) as JsonObject ?? [] : []; }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or JsonException) { return []; }
    }
}
