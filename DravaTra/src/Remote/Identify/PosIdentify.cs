using System.Diagnostics;
using System.Text.Json.Nodes;

namespace DravaTra.Remote.Identify;

/// <summary>
/// The "identify this device" badge without its view. The admin side sends <c>pos.identify</c>
/// (<c>{requestId, deviceId, n, name, ttl}</c>) over the cloud socket; a request for this device waits until the
/// gate lets it show (<see cref="Tick"/>), then stays up for its time-to-live counted from when it first showed,
/// or until tapped (<see cref="Dismiss"/>). <c>pos.identify.cancel</c> takes it down. The register announces
/// itself (<c>pos.identify.presence</c>) when the socket opens and whenever its presence changes, and reports
/// <c>shown</c> and <c>dismissed</c> back (<c>pos.identify.ack</c>).
/// </summary>
public sealed class PosIdentify(PosIdentifyOptions options, Func<long>? clockMs = null)
{
    private static readonly TimeSpan DefaultTtl = TimeSpan.FromSeconds(30);
    private readonly Func<long> _clock = clockMs ?? (() => Stopwatch.GetTimestamp() * 1000 / Stopwatch.Frequency);
    private readonly Lock _gate = new();
    private PosIdentifyRequest? _pending;
    private long? _shownAt;
    private string? _presence;

    /// <summary>Something arrived that the gate should look at now rather than at the next tick.</summary>
    public event Action? Wake;

    /// <summary><see cref="Visible"/> changed.</summary>
    public event Action? Changed;

    /// <summary>The request on screen; null when the badge is down.</summary>
    public PosIdentifyRequest? Visible { get; private set; }

    public void OnMessage(string type, JsonNode? data)
    {
        if (type == "pos.identify")
        {
            if (data is not JsonObject o || Str(o["deviceId"]) is { } target && target != options.DeviceId) return;
            if (o["n"] is not JsonValue nv || !nv.TryGetValue<int>(out var n) || n < 0) return;
            var ttl = o["ttl"] is JsonValue tv && tv.TryGetValue<double>(out var s) && s is > 0 and <= 600 ? TimeSpan.FromSeconds(s) : DefaultTtl;
            lock (_gate) { _pending = new PosIdentifyRequest(Str(o["requestId"]) ?? "", n, Str(o["name"]) ?? "", ttl); _shownAt = null; }
            options.Log($"request n={n}");
            Wake?.Invoke();
        }
        else if (type == "pos.identify.cancel")
        {
            lock (_gate)
            {
                if (_pending is null || Str((data as JsonObject)?["requestId"]) is { } id && id != _pending.Id) return;
                _pending = null;
            }
            Show(null);
        }
    }

    /// <summary>One gate beat: <paramref name="reason"/> null lets a waiting request show; the presence is announced when it changed.</summary>
    public void Tick(string? reason, string presence)
    {
        if (presence != _presence) { _presence = presence; Announce(); }
        PosIdentifyRequest? show;
        lock (_gate)
        {
            if (_pending is { } p && _shownAt is { } at && _clock() - at >= (long)p.Ttl.TotalMilliseconds) _pending = null;
            if (_pending is not null && reason is null) _shownAt ??= _clock();
            show = reason is null ? _pending : null;
        }
        if (show is not null && Visible is null) Ack(show, "shown");
        Show(show);
    }

    /// <summary>The socket (re)opened: the cloud learns this register is here.</summary>
    public void OnSocketOpened() => Announce();

    /// <summary>The badge was tapped away.</summary>
    public void Dismiss()
    {
        PosIdentifyRequest? was;
        lock (_gate) { was = _pending; _pending = null; }
        if (was is not null) Ack(was, "dismissed");
        Show(null);
    }

    private void Show(PosIdentifyRequest? r)
    {
        if (Equals(Visible, r)) return;
        Visible = r;
        Changed?.Invoke();
    }

    private void Announce() => Send(new JsonObject
    {
        ["type"] = "pos.identify.presence",
        ["deviceId"] = options.DeviceId,
        ["platform"] = options.Platform,
        ["appVersion"] = options.AppVersion,
        ["locationId"] = options.LocationId(),
        ["form"] = options.Form(),
        ["name"] = options.Name(),
        ["presence"] = _presence ?? "ready",
    });

    private void Ack(PosIdentifyRequest r, string what) => Send(new JsonObject
    {
        ["type"] = "pos.identify.ack", ["deviceId"] = options.DeviceId, ["requestId"] = r.Id, ["state"] = what,
    });

    private void Send(JsonObject frame)
    {
        if (options.Send is not { } send || !options.Connected()) return;
        _ = SendAsync(send, frame);
    }

    private async Task SendAsync(Func<string, CancellationToken, Task<bool>> send, JsonObject frame)
    {
        try
        {
            if (!await send(frame.ToJsonString(), CancellationToken.None).ConfigureAwait(false))
                options.Log($"{frame["type"]} not sent");
        }
        catch (Exception e) when (e is not OutOfMemoryException) { options.Log($"{frame["type"]} error={e.GetType().Name}"); }
    }

    private static string? Str(JsonNode? n) => n is JsonValue v && v.TryGetValue<string>(out var s) && s.Length > 0 ? s : null;
}
