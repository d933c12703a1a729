using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using Garvora.Orders.KitchenPaper;

namespace DravaTra.App.Session;

/// Pure half of kitchen print retry persistence: schema-v1 JSON codec for the
/// outbox and the pending store, the due rebuild, and the ledger-advance
/// projection. No file IO in the pure methods. IO is the thin Read/Write pair
/// below; a failed write is tolerated and reported as an error kind, never
/// thrown.
public static class PosKitchenPrintFiles
{
    public const string OutboxFile = "kitchen-print-outbox.json";
    public const string PendingFile = "kitchen-print-pending.json";
    /// <summary>
    /// 24 h in milliseconds: 24 × 60 × 60 × 1000 = 86,400,000.
    /// </summary>
    public const long PendingTtlMs = 24L * 60 * 60 * 1000;

    /// Schedule position → delay; past the last step → the last (cap).
    public static int RetryDelayMs(int attempts, IReadOnlyList<int> steps)
        => steps.Count == 0 ? 30000 : steps[Math.Clamp(attempts - 1, 0, steps.Count - 1)];

    /// JsMap-order entry lines → retry lines.
    public static List<PosKitchenRetryLine> LinesOf(JsMap<KitchenLedgerLine> m)
        => m.Select(kv => new PosKitchenRetryLine(kv.Key, kv.Value.Q, kv.Value.U)).ToList();

    /// The batch's base for an unacked send (pendingBase): next, minus the
    /// batch's printed lines, plus its voids, per line id; lines left at zero
    /// or below drop.
    public static List<PosKitchenRetryLine> BaseOf(KitchenPendingBatch b)
    {
        // Quantities are keyed by line id with ordinal comparison. The ids list keeps first-seen
        // order, so the result lists next's lines first, then any ids seen only in the printed
        // lines or the voids.
        var q = new Dictionary<string, (double Q, bool U)>(StringComparer.Ordinal);
        var ids = new List<string>();
        foreach (var (id, l) in b.Next) { q[id] = (l.Q, l.U); ids.Add(id); }
        foreach (var l in b.Lines)
            if (!string.IsNullOrEmpty(l.LineId))
            {
                // An id missing from next starts at (0, false). A printed line that is absent from
                // next therefore goes negative and drops at the end. Example: next 3, printed 2,
                // voided 1 gives 3 − 2 + 1 = 2.
                var prev = q.GetValueOrDefault(l.LineId);
                q[l.LineId] = (KitchenJs.Round3(prev.Q - l.Qty), prev.U || l.UnstableId);
                // This keeps an id listed once even when it appears in both the printed lines and
                // the voids.
                if (!ids.Contains(l.LineId)) ids.Add(l.LineId);
            }
        foreach (var l in b.Voids)
            if (!string.IsNullOrEmpty(l.LineId))
            {
                var prev = q.GetValueOrDefault(l.LineId);
                q[l.LineId] = (KitchenJs.Round3(prev.Q + l.Qty), prev.U || l.UnstableId);
                if (!ids.Contains(l.LineId)) ids.Add(l.LineId);
            }
        // Zero and negative totals are dropped here, so the base never carries a line with no
        // quantity.
        return ids.Where(id => q[id].Q > 0).Select(id => new PosKitchenRetryLine(id, q[id].Q, q[id].U)).ToList();
    }

    /// Rebuild a due entry's batch from its persisted terms (pendingBatch): the
    /// CURRENT ticket's station lines — newest text and course — carrying the
    /// persisted states per line id (cancelled when absent from next, as on a
    /// fresh build), plus next-only lines with the station's current name; the
    /// ledger holds base, its batch count one below the persisted batchNo.
    public static KitchenPendingBatch Rebuild(PosKitchenRetry e, IReadOnlyList<KitchenTicketLine> stationLines, IReadOnlyDictionary<string, string> names, long nowMs)
    {
        var next = new Dictionary<string, PosKitchenRetryLine>(StringComparer.Ordinal);
        foreach (var l in e.Next) next[l.Id] = l;
        // Only ids present in base or next survive. Other lines on the current ticket are left out
        // of the rebuilt batch.
        var keep = new HashSet<string>([.. e.Base.Select(l => l.Id), .. next.Keys]);
        var lines = new List<KitchenTicketLine>();
        // If the station has two lines with the same id, the first one wins. Ids already shown are
        // not appended again from next.
        var shown = new HashSet<string>(StringComparer.Ordinal);
        // A line in next takes the persisted quantity and is un-cancelled and printable. A line
        // only in base prints as cancelled.
        foreach (var l in stationLines)
            if (l.LineId != null && keep.Contains(l.LineId) && shown.Add(l.LineId))
                lines.Add(next.TryGetValue(l.LineId, out var n)
                    ? l with { Qty = n.Q, Cancelled = false, NoPrint = false }
                    : l with { Cancelled = true, NoPrint = false });
        // Ids in next that are missing from the current ticket are appended with the current name,
        // or an empty name when it is unknown.
        foreach (var l in e.Next)
            if (shown.Add(l.Id))
                lines.Add(new KitchenTicketLine { LineId = l.Id, Name = names.GetValueOrDefault(l.Id) ?? "", Qty = l.Q, UnstableId = l.U });
        var baseLedger = new JsMap<KitchenLedgerLine>();
        foreach (var l in e.Base) baseLedger[l.Id] = new KitchenLedgerLine(l.Q, names.GetValueOrDefault(l.Id) ?? "", l.U);
        var ledger = new KitchenPrintLedger();
        // The batch count is one below the persisted batchNo and never negative. Decoding already
        // rejects batchNo below 1.
        ledger.Set(e.OrderId, e.StationId, new KitchenLedgerEntry(nowMs, baseLedger, Math.Max(0, e.BatchNo - 1)));
        return KitchenLedger.Pending(e.OrderId, e.StationId, lines, ledger);
    }

    /// The station ledger lines as if the GIVEN resend had been acked
    /// (nextLedger): next's lines under the current names.
    public static JsMap<KitchenLedgerLine> NextLedger(PosKitchenRetry e, IReadOnlyDictionary<string, string> names)
    {
        var nl = new JsMap<KitchenLedgerLine>();
        foreach (var l in e.Next) nl[l.Id] = new KitchenLedgerLine(l.Q, names.GetValueOrDefault(l.Id) ?? "", l.U);
        return nl;
    }

    // MARK: JSON codec — stable key order, unknown keys ignored

    static JsonArray LinesJson(IEnumerable<PosKitchenRetryLine> lines) => new([
        .. lines.Select(l =>
        {
            // Quantities are stored rounded to three decimals. "u" is written only when true, and
            // an absent "u" reads back as false.
            var o = new JsonObject { ["id"] = l.Id, ["q"] = KitchenJs.Round3(l.Q) };
            if (l.U) o["u"] = 1;
            return (JsonNode)o;
        })]);

    /// <summary>
    /// Lines with a missing or empty id, or a q that is not positive, are dropped. Any nonzero "u"
    /// reads as true. A non-array gives an empty list.
    /// </summary>
    static List<PosKitchenRetryLine> LinesFrom(JsonNode? n)
        => n is JsonArray a ? [.. a.OfType<JsonObject>().Select(o => (Id: Str(o, "id"), Q: Num(o, "q"), U: Num(o, "u"))).Where(l => l.Id is { Length: > 0 } && l.Q is double q && q > 0).Select(l => new PosKitchenRetryLine(l.Id!, l.Q!.Value, l.U is double u && u != 0))] : [];

    /// The outbox store (outboxJson).
    public static string OutboxJson(IEnumerable<PosKitchenRetry> entries) => new JsonObject
    {
        ["v"] = 1,
        ["entries"] = new JsonArray([
            .. entries.Select(e =>
            {
                // Keys are written in a fixed order. locationId is omitted when null and decodes
                // back to null.
                var o = new JsonObject { ["orderId"] = e.OrderId, ["domain"] = e.Domain };
                if (e.LocationId is string loc) o["locationId"] = loc;
                o["stationId"] = e.StationId;
                o["opId"] = e.OpId;
                o["batchNo"] = e.BatchNo;
                o["base"] = LinesJson(e.Base);
                o["next"] = LinesJson(e.Next);
                o["attempts"] = e.Attempts;
                o["firstAt"] = e.FirstAt;
                o["nextAt"] = e.NextAt;
                return (JsonNode)o;
            })]),
    }.ToJsonString();

    /// outboxDecode — unknown keys ignored.
    public static List<PosKitchenRetry> FromOutboxJson(string json)
    {
        // Blank or unparsable text, or a missing entries array, yields an empty outbox. "v" is not
        // checked.
        if (Parse(json)?["entries"] is not JsonArray arr) return [];
        var result = new List<PosKitchenRetry>();
        foreach (var o in arr.OfType<JsonObject>())
        {
            var orderId = Str(o, "orderId"); var domain = Str(o, "domain");
            var opId = Str(o, "opId"); var stationId = Str(o, "stationId");
            // orderId, domain and opId must be non-empty strings. stationId only has to be a
            // string, and it may be empty.
            if (orderId is not { Length: > 0 } || domain is not { Length: > 0 } || opId is not { Length: > 0 } || stationId is null) continue;
            if (Num(o, "batchNo") is not double bn || bn < 1 || Num(o, "firstAt") is not double fa) continue;
            // attempts defaults to 0 and nextAt to firstAt. The casts truncate fractional values.
            result.Add(new PosKitchenRetry(orderId, domain, Str(o, "locationId"), stationId, opId, (int)bn,
                LinesFrom(o["base"]), LinesFrom(o["next"]), (int)(Num(o, "attempts") ?? 0), (long)fa, (long)(Num(o, "nextAt") ?? fa)));
        }
        return result;
    }

    /// The pending store (pendingJson).
    public static string PendingJson(IEnumerable<PosKitchenPendingOrder> orders) => new JsonObject
    {
        ["v"] = 1,
        ["orders"] = new JsonArray([
            .. orders.Select(p =>
            {
                var o = new JsonObject { ["orderId"] = p.OrderId, ["domain"] = p.Domain };
                if (p.LocationId is string loc) o["locationId"] = loc;
                o["at"] = p.At;
                return (JsonNode)o;
            })]),
    }.ToJsonString();

    /// pendingDecode — {orderId, domain, [locationId], at}; entries past the
    /// 24 h ttl drop on read.
    public static List<PosKitchenPendingOrder> FromPendingJson(string json, long nowMs)
    {
        if (Parse(json)?["orders"] is not JsonArray arr) return [];
        var result = new List<PosKitchenPendingOrder>();
        foreach (var o in arr.OfType<JsonObject>())
        {
            var orderId = Str(o, "orderId"); var domain = Str(o, "domain");
            if (orderId is not { Length: > 0 } || domain is not { Length: > 0 }) continue;
            // Age equal to the TTL is kept and one millisecond more drops. An "at" in the future
            // gives a negative age and is kept.
            if (Num(o, "at") is not double at || nowMs - (long)at > PendingTtlMs) continue;
            result.Add(new PosKitchenPendingOrder(orderId, domain, Str(o, "locationId"), (long)at));
        }
        return result;
    }

    static JsonNode? Parse(string json)
    {
        // A blank file reads as no store rather than as a parse error.
        if (string.IsNullOrWhiteSpace(json)) return null;
        try { return JsonNode.Parse(json); }
        catch (JsonException) { return null; }
    }

    /// <summary>
    /// A non-string value, such as a numeric id, reads as null.
    /// </summary>
    static string? Str(JsonObject o, string k) => o[k] is JsonValue v && v.GetValueKind() == JsonValueKind.String ? v.GetValue<string>() : null;

    /// <summary>
    /// The raw JSON number text is parsed with the invariant culture, so the machine locale cannot
    /// change the decimal separator.
    /// </summary>
    static double? Num(JsonObject o, string k) => o[k] is JsonValue v && v.GetValueKind() == JsonValueKind.Number && double.TryParse(v.ToJsonString(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var d) ? d : null;

    /// The store file's text; null when the path is null, the file is missing
    /// (the store is empty) or it can't be read.
    public static string? Read(string? path)
    {
        try { return path is not null && File.Exists(path) ? File.ReadAllText(path) : null; }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException) { return null; }
    }

    /// Write (atomic per file) or, when the store empties, delete; a null path
    /// is a silent no-op. Returns the failure's kind, null on success.
    public static string? Write(string? path, string json, bool empty)
    {
        if (path == null) return null;
        try
        {
            if (empty)
            {
                // Deleting a file that does not exist is not an error.
                if (File.Exists(path)) File.Delete(path);
                return null;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            var tmp = path + ".tmp";
            // The temp file is written first and then moved over the target. A reader sees either
            // the old file or the new file, never a partial write. A stale .tmp left behind is
            // overwritten on the next write.
            File.WriteAllText(tmp, json);
            File.Move(tmp, path, overwrite: true);
            return null;
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException) { return e.GetType().Name; }
    }
}
