using System.Text.Json;
using System.Text.Json.Nodes;

namespace Garvora.Orders.KitchenPaper;

/// <summary>
/// This register's record of what each station has printed per order, kept on disk so a restart neither
/// reprints nor forgets a batch. Entries untouched for two days are dropped when the file is read.
/// </summary>
public sealed class KitchenPrintLedger
{
    /// <summary>How long an entry is kept after its last write.</summary>
    public const long KeepMs = 48L * 3600 * 1000;

    private readonly Dictionary<string, KitchenLedgerEntry> _entries = new(StringComparer.Ordinal);

    public KitchenLedgerEntry? Get(string orderId, string stationId) =>
        _entries.GetValueOrDefault(Key(orderId, stationId));

    public void Set(string orderId, string stationId, KitchenLedgerEntry entry) => _entries[Key(orderId, stationId)] = entry;

    /// <summary>A copy whose entries can be replaced without touching this one (entries are immutable records; line maps are copied).</summary>
    public KitchenPrintLedger Clone()
    {
        var copy = new KitchenPrintLedger();
        foreach (var (k, e) in _entries) copy._entries[k] = e with { L = e.L.Clone() };
        return copy;
    }

    /// <summary><c>{"order|station": {"at": ms, "n": batches, "l": {"lineId": {"q", "nm", "u"}}}}</c>.</summary>
    public string ToJson()
    {
        var root = new JsonObject();
        foreach (var (k, e) in _entries)
        {
            var lines = new JsonObject();
            foreach (var (id, l) in e.L)
            {
                var o = new JsonObject { ["q"] = l.Q, ["nm"] = l.Nm };
                if (l.U) o["u"] = true;
                lines[id] = o;
            }
            root[k] = new JsonObject { ["at"] = e.AtMs, ["n"] = e.N, ["l"] = lines };
        }
        return root.ToJsonString();
    }

    /// <summary>Reads a saved ledger, dropping entries older than <see cref="KeepMs"/> and unreadable parts; bad JSON gives an empty ledger.</summary>
    public static KitchenPrintLedger FromJson(string json, long nowMs)
    {
        var ledger = new KitchenPrintLedger();
        JsonObject? root;
        try { root = JsonNode.Parse(json) as JsonObject; }
        catch (JsonException) { return ledger; }
        foreach (var (k, node) in root ?? [])
        {
            if (node is not JsonObject e || OrdersJson.Num(e["at"]) is not { } at || nowMs - at > KeepMs) continue;
            var lines = new JsMap<KitchenLedgerLine>();
            foreach (var (id, ln) in e["l"] as JsonObject ?? [])
                if (ln is JsonObject l && OrdersJson.Num(l["q"]) is { } q and > 0)
                    lines[id] = new KitchenLedgerLine(q, l["nm"] is JsonValue nm && nm.TryGetValue(out string? s) ? s : "",
                        l["u"] is JsonValue u && u.GetValueKind() == JsonValueKind.True);
            ledger._entries[k] = new KitchenLedgerEntry((long)at, lines, (int)(OrdersJson.Num(e["n"]) ?? 0));
        }
        return ledger;
    }

    private static string Key(string orderId, string stationId) => orderId + "|" + stationId;
}
