using System.Text.Json;

namespace DravaTra.OrderKitchen;

/// <summary>
/// Tile orders arranged on this register and not yet in the location's settings, one per location, in one JSON file
/// (<c>tile-order-pending.json</c>). Each remembers whether it should be sent again once the register is online;
/// an unreadable file counts as empty.
/// </summary>
public sealed class PosTileOrderPending(string path)
{
    private sealed record Entry(IReadOnlyList<string> Order, bool Retry);

    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);
    private readonly object _gate = new();

    /// <summary>The location's pending order; null when none waits.</summary>
    public IReadOnlyList<string>? Get(string locationId)
    {
        lock (_gate) return Read().GetValueOrDefault(locationId)?.Order;
    }

    /// <summary>Keeps the location's order; <paramref name="retry"/> false keeps it on this register without resending it.</summary>
    public void Put(string locationId, IReadOnlyList<string> order, bool retry = true) =>
        Change(all => all[locationId] = new Entry([.. order], retry));

    /// <summary>Drops the location's pending order (it was saved or reset).</summary>
    public void Clear(string locationId) => Change(all => all.Remove(locationId));

    /// <summary>Whether the location's pending order should be sent again.</summary>
    public bool Retry(string locationId)
    {
        lock (_gate) return Read().GetValueOrDefault(locationId)?.Retry == true;
    }

    private void Change(Action<Dictionary<string, Entry>> edit)
    {
        lock (_gate)
        {
            var all = Read();
            edit(all);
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
