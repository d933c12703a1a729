using System.Globalization;
using System.Net.Http;
using System.Text.Json.Nodes;
using DravaTra.App.Session;

namespace DravaTra.App.Companions;

/// <summary>
/// The station's own status (`station/v1/health` and `station/v1/health/adopt`).
/// Parses the service's health body, fetches it, asks the service to adopt
/// (restart) itself, and paints the status as display lines.
/// </summary>
public sealed record StationServiceStatus
{
    public const string Off = "off";
    public const string Ok = "ok";
    public const string Degraded = "degraded";
    public const string Unsafe = "unsafe";
    public const string Unknown = "unknown";

    /// The station's own judgement (Unknown when absent or not one of the known
    /// states).
    public string State { get; init; } = Unknown;
    public bool Accepting { get; init; }
    public bool Money { get; init; }
    /// Machine coded reasons, in the service's own plain words.
    public IReadOnlyList<string> Reasons { get; init; } = Array.Empty<string>();

    public bool Fenced { get; init; }
    public string? FenceReason { get; init; }
    public long DiskFreeBytes { get; init; }
    public string? WifiSsid { get; init; }
    public int WifiSignalPct { get; init; }
    public IReadOnlyList<string> LanAddrs { get; init; } = Array.Empty<string>();
    public int LanPort { get; init; }
    public IReadOnlyList<string> FirewallPlan { get; init; } = Array.Empty<string>();
    public bool KeepAwake { get; init; }
    public bool SleepBlocked { get; init; }
    public string Supervisor { get; init; } = "";

    /// <summary>
    /// Off and Unknown do not count as needing attention.
    /// </summary>
    public bool NeedsAttention => State is Degraded or Unsafe;

    // — The station's /health bodies ride camelCase ("state","accepting","money",
    // "reasons":[{"code"}],"fence":{"state","reason"},"disk":{"freeBytes"},
    // "network":{"wifi":{"ssid","signalPct"},"lan":[{"addrs"}],"port"},
    // "firewall":{"plan"},"power":{"keepAwake","inhibited"},"service":{"supervisor"}),
    // so mapping is by KEY NAME, tolerant of absence.
    public static StationServiceStatus Parse(JsonObject? o)
    {
        // A null body yields all defaults, with State Unknown.
        if (o is null) return new StationServiceStatus();
        var state = Str(o, "state") ?? Unknown;
        if (state is not Off and not Ok and not Degraded and not Unsafe) state = Unknown;
        var reasons = new List<string>();
        if (o["reasons"] is JsonArray ra)
            foreach (var n in ra)
                if (n is JsonObject ro && Str(ro, "code") is { } code) reasons.Add(code);
        var fence = o["fence"] as JsonObject;
        var network = o["network"] as JsonObject;
        var wifi = network?["wifi"] as JsonObject;
        var lanAddrs = new List<string>();
        if (network?["lan"] is JsonArray la)
            foreach (var n in la)
                if (n is JsonObject lo && lo["addrs"] is JsonArray aa)
                    foreach (var v in aa)
                        if (v is JsonValue jv && jv.TryGetValue<string>(out var a)) lanAddrs.Add(a);
        var fw = new List<string>();
        if ((o["firewall"] as JsonObject)?["plan"] is JsonArray pa)
            foreach (var v in pa)
                if (v is JsonValue jv && jv.TryGetValue<string>(out var s)) fw.Add(s);
        var power = o["power"] as JsonObject;
        return new StationServiceStatus
        {
            State = state,
            Accepting = Bool(o, "accepting"),
            Money = Bool(o, "money"),
            Reasons = reasons,
            Fenced = fence is not null && Str(fence, "state") == "fenced",
            FenceReason = fence is null ? null : Str(fence, "reason"),
            DiskFreeBytes = Long(o["disk"] as JsonObject, "freeBytes"),
            WifiSsid = wifi is null ? null : Str(wifi, "ssid"),
            WifiSignalPct = (int)Long(wifi, "signalPct"),
            LanAddrs = lanAddrs,
            LanPort = (int)Long(network, "port"),
            FirewallPlan = fw,
            KeepAwake = power is not null && Bool(power, "keepAwake"),
            SleepBlocked = power is not null && Bool(power, "inhibited"),
            Supervisor = (o["service"] as JsonObject)is { } svc ? Str(svc, "supervisor") ?? "" : "",
        };
    }

    /// Fetch the station's status. A TRANSPORT failure (station not reachable) is
    /// [Unknown]; a 404 (reachable but without the health endpoint) is [Off].
    /// Any other reply is parsed.
    public static async Task<StationServiceStatus> FetchAsync(
        PosStationApi api, CancellationToken ct = default)
    {
        var reply = await api.SendAsync(HttpMethod.Get, "/station/v1/health", null, null, ct)
            .ConfigureAwait(false);
        // Transport is checked first, so an unreachable station is always Unknown, never Off.
        if (reply.Transport || reply.Http == 404)
            return new StationServiceStatus { State = reply.Transport ? Unknown : Off };
        return Parse(reply.Body);
    }

    /// Ask the station to restart its own process (POST `/station/v1/health/adopt`).
    /// RETURNS the station's readback on success, or the station's coded error
    /// (falling back to the reply's code) otherwise.
    public static async Task<(StationServiceStatus? Status, string? ErrorCode)> AdoptAsync(
        PosStationApi api, CancellationToken ct = default)
    {
        var reply = await api
            .SendAsync(HttpMethod.Post, "/station/v1/health/adopt",
                "{\"confirm\":\"adopt\"}", null, ct)
            .ConfigureAwait(false);
        // A 2xx reply without a body takes the error path and returns the reply's code.
        if (reply.Http is >= 200 and < 300 && reply.Body is { } b)
            return (Parse(b), null);
        return (null, (reply.Body is { } e ? Str(e, "error") : null) ?? reply.Code);
    }

    // — The paint: the headline, one line per reason, the LAN address and the
    // service note. [t] carries the words.
    public IReadOnlyList<string> Lines(ServiceStatusTexts t)
    {
        var lines = new List<string> { Headline(t) };
        foreach (var reason in Reasons)
        {
            var line = t.Reason(reason);
            if (reason is "disk_low" or "disk_full")
                line = line.Replace("{mb}", (DiskFreeBytes / (1024 * 1024))
                    .ToString(CultureInfo.InvariantCulture));
            if (reason == "wifi_weak")
                line = line.Replace("{ssid}", WifiSsid ?? "Wi-Fi")
                           .Replace("{pct}", WifiSignalPct.ToString(CultureInfo.InvariantCulture));
            lines.Add(line);
        }
        // The address line appears only when the station reported a live state and both an address
        // and a port are known.
        if (State != Off && State != Unknown && LanAddrs.Count > 0 && LanPort > 0)
            lines.Add(t.Address.Replace("{addr}", string.Join(", "
                            , LanAddrs.Select(a => a.Split('/')[0] + ":" + LanPort))));
        if (State != Off && State != Unknown)
            lines.Add(t.ServiceNote);
        return lines;
    }

    /// The headline — the service's own state words.
    public string Headline(ServiceStatusTexts t) => State switch
    {
        Off => t.Off,
        Ok => t.Ok,
        Degraded => t.Degraded,
        Unsafe => Fenced ? t.Fenced : (Accepting ? t.MoneyStopped : t.Stopped),
        _ => t.NoBridge,
    };

    /// <summary>
    /// An empty string counts as absent, so "state":"" parses as Unknown and an empty "error" falls
    /// back to the reply's code.
    /// </summary>
    private static string? Str(JsonObject? o, string key) =>
        o?[key] is JsonValue jv && jv.TryGetValue<string>(out var s) && s.Length > 0 ? s : null;
    /// <summary>
    /// Any value that is not a JSON boolean reads as false.
    /// </summary>
    private static bool Bool(JsonObject? o, string key) =>
        o?[key] is JsonValue jv && jv.TryGetValue<bool>(out var v) && v;
    private static long Long(JsonObject? o, string key)
    {
        if (o is null || o[key] is not JsonValue jv) return 0;
        // A fractional number is truncated toward zero, so 42.9 reads as 42; a string or any other
        // non-number reads as 0.
        return jv.TryGetValue<long>(out var l) ? l
            : jv.TryGetValue<double>(out var d) ? (long)d : 0;
    }
}
