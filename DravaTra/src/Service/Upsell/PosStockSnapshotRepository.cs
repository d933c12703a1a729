using System.Text.Json.Nodes;
using DravaTra.Sync;
using Garvora.Auth.Session;
using Garvora.Core.Storage;
using Garvora.Core.Support;
using Garvora.Sync;

namespace DravaTra.Service.Upsell;

/// <summary>
/// The stock left at a location, as the back office publishes it to <c>users/{owner}/locations/{location}/stock.json</c>
/// (<c>{takenAt, items: {inventoryId: {qty, low}}}</c>). A read within <see cref="FreshFor"/> of the last one is served
/// from memory unless forced; an unchanged file gives back the very same snapshot, so callers can compare results.
/// </summary>
public sealed class PosStockSnapshotRepository(IS3Storing storage, SessionManager sessions, ICoreLog? log = null)
{
    public static readonly TimeSpan FreshFor = TimeSpan.FromSeconds(60);

    private readonly Dictionary<string, (string? Text, Result Result, DateTime At)> _last = new(StringComparer.Ordinal);

    /// <summary>A read: the snapshot (the last good one when this read failed; null when there never was one) and
    /// whether the numbers are not current (no cloud, only an older copy, or an unreadable file).</summary>
    public sealed record Result(PosStockSnapshot? Snapshot, bool Failed);

    public static string Rest(string locationId) => $"locations/{locationId}/stock.json";

    public async Task<Result> LoadAsync(string locationId, bool force, CancellationToken ct = default)
    {
        (string? Text, Result Result, DateTime At) last;
        bool had;
        lock (_last) had = _last.TryGetValue(locationId, out last);
        if (had && !force && DateTime.UtcNow - last.At < FreshFor) return last.Result;
        var read = await PosCanonRead.ReadOwnerFileAsync<string>(storage, sessions, Rest(locationId), null, t => t, null, ct).ConfigureAwait(false);
        Result result;
        string? text = read.Value;
        if (read.State == CopyState.MissingBlob) result = new Result(null, false);
        else if (text is not null && had && text == last.Text) result = last.Result with { Failed = read.State != CopyState.Ok };
        else if (text is not null && PosStockSnapshot.Parse(text) is { } parsed) result = new Result(parsed, read.State != CopyState.Ok);
        else
        {
            log?.Write(CoreLogLevel.Warn, "stock", $"snapshot {locationId}: {read.State} {read.Error?.Message}");
            result = new Result(had ? last.Result.Snapshot : null, true);
            text = had ? last.Text : null;
        }
        lock (_last) _last[locationId] = (text, result, DateTime.UtcNow);
        return result;
    }
}

/// <summary>Stock counts by inventory id at the moment the back office took them.</summary>
public sealed record PosStockSnapshot(long TakenAtMs, IReadOnlyDictionary<string, PosStockCount> Items)
{
    /// <summary>Out at zero or below, low at or below the item's low mark; null for an id the snapshot does not count.</summary>
    public PosStockLevel? Level(string inventoryId) => Items.GetValueOrDefault(inventoryId) is not { } c ? null
        : c.Qty <= 0 ? PosStockLevel.Out
        : c.Low is { } low && c.Qty <= low ? PosStockLevel.Low
        : PosStockLevel.Ok;

    /// <summary>The snapshot in the file's text; null when the text is no snapshot.</summary>
    public static PosStockSnapshot? Parse(string text)
    {
        JsonObject? o;
        try { o = JsonNode.Parse(text) as JsonObject; }
        catch (System.Text.Json.JsonException) { return null; }
        if (o?["items"] is not JsonObject items) return null;
        var counts = new Dictionary<string, PosStockCount>(StringComparer.Ordinal);
        foreach (var (id, node) in items)
            if (node is JsonObject c && Num(c["qty"]) is { } qty) counts[id] = new PosStockCount(qty, Num(c["low"]));
        return new PosStockSnapshot(o["takenAt"] is JsonValue v && v.TryGetValue(out long at) ? at : 0, counts);
    }

    private static double? Num(JsonNode? n) => n is JsonValue v && v.TryGetValue(out double d) ? d : null;
}

/// <summary>How many are left, and the count at which the item runs low (null: no mark set).</summary>
public sealed record PosStockCount(double Qty, double? Low);
