using System.Text.Json;

namespace DravaTra.Bridge;

/// <summary>
/// «Not now» on the bridge offer, per location, kept in a small JSON file (location → until, Unix
/// ms) so it holds across restarts for <see cref="Span"/>. Expired entries are dropped on write.
/// </summary>
public sealed class BridgeOfferSnooze(string path)
{
    public static readonly TimeSpan Span = TimeSpan.FromDays(7);

    public bool IsSnoozed(string? locationId, DateTimeOffset now) =>
        Read().TryGetValue(locationId ?? "", out var until) && until > now.ToUnixTimeMilliseconds();

    public void Snooze(string? locationId, DateTimeOffset now) =>
        Write(now, map => map[locationId ?? ""] = (now + Span).ToUnixTimeMilliseconds());

    public void Clear(string? locationId, DateTimeOffset now) => Write(now, map => map.Remove(locationId ?? ""));

    private Dictionary<string, long> Read()
    {
        try { return File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, long>>(File.ReadAllText(path)) ?? [] : []; }
        catch (Exception ex) when (ex is IOException or JsonException or UnauthorizedAccessException) { return []; }
    }

    private void Write(DateTimeOffset now, Action<Dictionary<string, long>> change)
    {
        var map = Read().Where(e => e.Value > now.ToUnixTimeMilliseconds()).ToDictionary();
        change(map);
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
            File.WriteAllText(path, JsonSerializer.Serialize(map));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
    }
}
