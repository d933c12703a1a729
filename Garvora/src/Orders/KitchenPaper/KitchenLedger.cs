using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace Garvora.Orders.KitchenPaper;

/// <summary>
/// The kitchen print ledger rules shared with the web register: what a station has already printed for an order
/// (this register's ledger merged with the order's cloud record <c>kitchenPrints</c>), the next batch to print and
/// its op id, and whose claim on a batch the cloud holds. A cloud entry reads
/// <c>{"n": batches, "op": last op id, "by": device, "at": iso time, "l": [{id, q, nm, u}]}</c>.
/// </summary>
public static class KitchenLedger
{
    /// <summary>The station's key in <c>kitchenPrints</c>: characters a field path cannot hold become <c>_</c>.</summary>
    public static string StationKey(string stationId) =>
        string.Concat(stationId.Select(c => char.IsAsciiLetterOrDigit(c) || c is '_' or '-' ? c : '_'));

    /// <summary>The op id of a batch: the same order, station and batch give the same id on every register.</summary>
    public static string OpId(string orderId, string batchId, string stationId) =>
        "k:" + orderId + ":" + stationId + ":" + batchId;

    /// <summary>The station's entry in the order's cloud record; null when the station has none.</summary>
    public static KitchenCanonEntry? CanonEntry(JsonNode? prints, string stationId) =>
        Entry(prints, stationId) is { } e
            ? new KitchenCanonEntry(OrdersJson.Num(e["n"]) ?? 0, (e["l"] as JsonArray)?.OfType<JsonObject>().ToList() ?? [])
            : null;

    /// <summary>
    /// Whose the batch <paramref name="opId"/> is in the cloud: <c>mine</c> when the entry's last op is it and this
    /// device wrote it, <c>theirs</c> when another device wrote it or the entry moved past <paramref name="expected"/>
    /// batches with another op, else <c>unknown</c> (not claimed yet).
    /// </summary>
    public static string ClaimVerdict(JsonNode? prints, string stationId, string opId, double expected, string? deviceId)
    {
        if (Entry(prints, stationId) is not { } e) return "unknown";
        if (Str(e, "op") == opId)
            return !string.IsNullOrEmpty(deviceId) && Str(e, "by") == deviceId ? "mine" : "theirs";
        return (OrdersJson.Num(e["n"]) ?? 0) > expected ? "theirs" : "unknown";
    }

    /// <summary>Takes the cloud's entry into <paramref name="ledger"/> unless the ledger is already further on.</summary>
    public static void AdoptCanon(KitchenPrintLedger ledger, string orderId, string stationId, JsonNode? prints, long nowMs)
    {
        if (CanonEntry(prints, stationId) is not { } canon || (ledger.Get(orderId, stationId)?.N ?? 0) > canon.N) return;
        var lines = new JsMap<KitchenLedgerLine>();
        foreach (var l in canon.L)
            if (Str(l, "id") is { } id && OrdersJson.Num(l["q"]) is { } q and > 0)
                lines[id] = new KitchenLedgerLine(q, Str(l, "nm") ?? "", l["u"] is JsonValue u && u.TryGetValue(out bool b) && b);
        ledger.Set(orderId, stationId, new KitchenLedgerEntry(nowMs, lines, (int)canon.N));
    }

    /// <summary>A copy of <paramref name="ledger"/> with the station's entry taken from the cloud where the cloud is as far on or further.</summary>
    public static KitchenPrintLedger Effective(string orderId, string stationId, JsonNode? prints, KitchenPrintLedger ledger, long nowMs)
    {
        var copy = ledger.Clone();
        AdoptCanon(copy, orderId, stationId, prints, nowMs);
        return copy;
    }

    /// <summary>How many batches the station has printed for the order and the lines it has printed (the effective ledger).</summary>
    public static (int Batches, JsMap<KitchenLedgerLine> Lines) StationSent(string orderId, string stationId, JsonNode? prints,
        KitchenPrintLedger ledger, long nowMs)
    {
        var e = Effective(orderId, stationId, prints, ledger, nowMs).Get(orderId, stationId);
        return (e?.N ?? 0, e?.L.Clone() ?? new JsMap<KitchenLedgerLine>());
    }

    /// <summary>The line record a claim carries: <c>[{id, q, nm, u}]</c>, <c>u</c> only when the id is unstable.</summary>
    public static JsonArray ClaimLinesOf(JsMap<KitchenLedgerLine> lines)
    {
        var a = new JsonArray();
        foreach (var (id, l) in lines)
        {
            var o = new JsonObject { ["id"] = id, ["q"] = KitchenJs.Round3(l.Q), ["nm"] = l.Nm };
            if (l.U) o["u"] = true;
            a.Add(o);
        }
        return a;
    }

    /// <summary>
    /// The next batch of a station: the station's current lines against what its ledger says was printed. A line
    /// that grew prints the difference, one that shrank, was cancelled or is gone prints as a void; held lines keep
    /// their printed state. Null when nothing changed.
    /// </summary>
    public static KitchenPendingBatch? Pending(string orderId, string stationId, IReadOnlyList<KitchenTicketLine> lines,
        KitchenPrintLedger ledger)
    {
        var prev = ledger.Get(orderId, stationId);
        var seen = prev?.L ?? new JsMap<KitchenLedgerLine>();
        var now = new Dictionary<string, (double Q, KitchenTicketLine Line, bool Held)>(StringComparer.Ordinal);
        var order = new List<string>();
        foreach (var l in lines.Where(l => !string.IsNullOrEmpty(l.LineId)))
        {
            var q = l.NoPrint || l.Cancelled || l.Qty <= 0 ? 0 : l.Qty;
            if (now.TryGetValue(l.LineId, out var c)) now[l.LineId] = (KitchenJs.Round3(c.Q + q), c.Line, c.Held && l.NoPrint);
            else { now[l.LineId] = (q, l, l.NoPrint); order.Add(l.LineId); }
        }
        List<KitchenTicketLine> print = [], voids = [];
        var next = new JsMap<KitchenLedgerLine>();
        foreach (var id in order)
        {
            var (q, l, held) = now[id];
            seen.TryGetValue(id, out var s);
            if (held)
            {
                if (s is not null) next[id] = s;
                continue;
            }
            var was = s?.Q ?? 0;
            var name = l.Name.Length > 0 ? l.Name : s?.Nm ?? "";
            if (q > was) print.Add(l with { Qty = KitchenJs.Round3(q - was), Name = name, Cancelled = false, NoPrint = false });
            else if (q < was) voids.Add(l with { Qty = KitchenJs.Round3(was - q), Name = name, Cancelled = false, NoPrint = false });
            if (q > 0) next[id] = new KitchenLedgerLine(q, name, l.UnstableId || s?.U == true);
        }
        foreach (var (id, s) in seen)
            if (!now.ContainsKey(id)) voids.Add(new KitchenTicketLine { LineId = id, Name = s.Nm, Qty = s.Q, UnstableId = s.U });
        if (print.Count == 0 && voids.Count == 0) return null;
        var n = (prev?.N ?? 0) + 1;
        return new KitchenPendingBatch(BatchId(n, print, voids), n, print, voids, next);
    }

    // The batch number and a hash of what it prints, so the same change gives the same id on every register.
    private static string BatchId(int n, List<KitchenTicketLine> print, List<KitchenTicketLine> voids)
    {
        var text = new StringBuilder();
        foreach (var (mark, l) in print.Select(l => ('p', l)).Concat(voids.Select(l => ('v', l))))
            text.Append(mark).Append('|').Append(l.LineId).Append('|')
                .Append(l.Qty.ToString("0.###", CultureInfo.InvariantCulture)).Append('|').Append(l.Name).Append('\n');
        var hash = Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(text.ToString())));
        return n.ToString(CultureInfo.InvariantCulture) + "-" + hash[..12];
    }

    private static JsonObject? Entry(JsonNode? prints, string stationId) =>
        (prints as JsonObject)?[StationKey(stationId)] as JsonObject;

    private static string? Str(JsonObject o, string key) =>
        o[key] is JsonValue v && v.TryGetValue(out string? s) && s.Length > 0 ? s : null;
}
