using System.Text.Json;
using System.Text.Json.Nodes;
using Garvora.Core.Support;

namespace DravaTra.Money;

/// <summary>
/// The till's own journal of the cash day: every payment signal is appended (one JSON line each)
/// to <c>shift-ledger.jsonl</c> under the app-data root, so the shifts this till took money in are
/// known even offline and after a restart.
/// </summary>
public sealed class ShiftLedger : IDisposable
{
    private readonly object _gate = new();
    private readonly List<Entry> _entries = [];
    private FileStream? _file;

    private ShiftLedger(FileStream file) => _file = file;

    private sealed record Entry(string OrderId, string? ShiftId, string? LocationId, JsonObject Payload);

    /// <summary>Opens (or creates) the ledger in <paramref name="root"/> and reads what it holds.</summary>
    public static ShiftLedger CreateDefault(string root) => Open(Path.Combine(root, "shift-ledger.jsonl"));

    public static ShiftLedger Open(string path)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
        var file = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);
        var ledger = new ShiftLedger(file);
        using (var reader = new StreamReader(file, leaveOpen: true))
            while (reader.ReadLine() is { } line)
            {
                if (line.Length == 0) continue;
                try
                {
                    if (JsonNode.Parse(line) is JsonObject o && o["orderId"]?.GetValue<string>() is { } id)
                        ledger._entries.Add(Of(id, o["payload"] as JsonObject ?? []));
                }
                catch (JsonException) { /* a torn last line from a crash is skipped */ }
            }
        file.Seek(0, SeekOrigin.End);
        return ledger;
    }

    /// <summary>Appends a payment of <paramref name="orderId"/>; a write failure throws <see cref="ShiftLedgerException"/>.</summary>
    public void RecordPayment(string orderId, JsonObject payload)
    {
        var copy = (JsonObject)payload.DeepClone();
        var line = new JsonObject { ["at"] = DateTimeOffset.UtcNow.ToString("O"), ["orderId"] = orderId, ["payload"] = copy.DeepClone() }
            .ToJsonString() + "\n";
        lock (_gate)
        {
            var file = _file ?? throw new ShiftLedgerException("журнал смен закрыт");
            try
            {
                var bytes = System.Text.Encoding.UTF8.GetBytes(line);
                file.Write(bytes);
                file.Flush(true);
            }
            catch (IOException e) { throw new ShiftLedgerException("запись в журнал смен", e); }
            _entries.Add(Of(orderId, copy));
        }
    }

    /// <summary>The shifts of a location that took payments on this till, in the order first seen.</summary>
    public IReadOnlyList<string> OpenShifts(string locationId)
    {
        lock (_gate)
            return _entries.Where(e => e.ShiftId is not null && (e.LocationId is null || e.LocationId == locationId))
                .Select(e => e.ShiftId!).Distinct(StringComparer.Ordinal).ToList();
    }

    public void Dispose()
    {
        lock (_gate)
        {
            _file?.Dispose();
            _file = null;
        }
    }

    private static Entry Of(string orderId, JsonObject payload) =>
        new(orderId, Str(payload, "shiftId"), Str(payload, "locationId"), payload);

    private static string? Str(JsonObject o, string key) =>
        o[key] is JsonValue v && v.TryGetValue<string>(out var s) && s.Length > 0 ? s : null;
}
