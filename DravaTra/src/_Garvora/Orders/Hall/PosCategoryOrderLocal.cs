using System.Text.Json;
using DravaTra.Service.Arrange;

namespace Garvora.Orders.Hall;

/// <summary>
/// This register's share of the category order, per location, in one JSON file
/// (<c>category-order-local.json</c>): the edits waiting to be published to the location's settings, and the
/// register's own order (device mode, never published). Unreadable files count as empty.
/// </summary>
public sealed class PosCategoryOrderLocal(string path)
{
    private sealed class Entry
    {
        public List<CategoryOrderChange> Pending { get; set; } = [];
        public Dictionary<string, IReadOnlyList<string>> Own { get; set; } = new(StringComparer.Ordinal);
    }

    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);
    private readonly object _gate = new();

    /// <summary>Queues an edit to publish for the location.</summary>
    public void Add(string locationId, CategoryOrderChange change) => Change(locationId, e => e.Pending.Add(change));

    /// <summary>The location's edits waiting to be published, oldest first.</summary>
    public IReadOnlyList<CategoryOrderChange> Edits(string locationId)
    {
        lock (_gate) return Read().GetValueOrDefault(locationId)?.Pending ?? [];
    }

    /// <summary>The register's own category order at the location (parent id → child ids).</summary>
    public IReadOnlyDictionary<string, IReadOnlyList<string>> Own(string locationId)
    {
        lock (_gate) return Read().GetValueOrDefault(locationId)?.Own ?? new Dictionary<string, IReadOnlyList<string>>();
    }

    /// <summary>Applies an edit to the register's own order at the location.</summary>
    public void SetOwn(string locationId, CategoryOrderChange change) =>
        Change(locationId, e => e.Own = new(change.ApplyTo(e.Own), StringComparer.Ordinal));

    /// <summary>Drops the first <paramref name="count"/> queued edits (they were published); later ones stay.</summary>
    public void Drop(string locationId, int count) =>
        Change(locationId, e => e.Pending.RemoveRange(0, Math.Min(count, e.Pending.Count)));

    private void Change(string locationId, Action<Entry> edit)
    {
        lock (_gate)
        {
            var all = Read();
            if (!all.TryGetValue(locationId, out var entry)) all[locationId] = entry = new Entry();
            edit(entry);
            if (entry.Pending.Count == 0 && entry.Own.Count == 0) all.Remove(locationId);
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
            var tmp = path + ".tmp";
            File.WriteAllText(tmp, JsonSerializer.Serialize(all, Json));
            File.Move(tmp, path, overwrite: true);
        }
    }

    private Dictionary<string, Entry> Read()
    {
        try
        {
            return File.Exists(path)
                ? JsonSerializer.Deserialize<Dictionary<string, Entry>>(File.ReadAllText(path), Json) ?? new()
                : new();
        }
        catch (Exception ex) when (ex is JsonException or IOException or UnauthorizedAccessException) { return new(); }
    }
}
