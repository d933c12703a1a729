using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Garvora.Auth.Session;
using Garvora.Core.Json;
using Garvora.Core.Platform;
using Garvora.Sync;
using Garvora.Sync.Autonomy;

namespace DravaTra.Sync;

/// <summary>A register or bridge of the location on the LAN: its origin id, base URL (<c>http://host:port</c>) and kind (<c>bridge</c>, <c>pos</c>, <c>kds</c>).</summary>
public sealed record LanPeer(string Origin, string Url, string Kind);

/// <summary>What the register reports about its LAN link: who, where, which peers answered, how many of its commands the bridge holds.</summary>
public sealed record LanStatus(string Surface, string InstallationId, string? LocationId, string AppVersion, IReadOnlyList<string> Reachable, int Held);

/// <summary>
/// This register on the location's LAN: finds the location's peers (from the cloud, else the last
/// list kept in the replica folder), pushes its journal to the location's bridge (with the offline
/// grant, signed by the station key when there is one), reads the bridge's feeds, order documents
/// and LAN journal back (the journal overlay), relays to the cloud what the bridge could not send,
/// and sends the live KDS draft to every peer. Polls every 15 s, sooner when asked.
/// </summary>
public sealed class LanRuntime : IDisposable
{
    public const int PollMs = 15_000;

    private readonly string _surface, _installationId, _replicaDir, _appVersion;
    private readonly CommandJournal? _journal;
    private readonly ICommandTransport? _transport;
    private readonly OfflineGrantClient _grants;
    private readonly Func<string, CancellationToken, Task<IReadOnlyList<LanPeer>>> _registry;
    private readonly Func<ILanStation>? _station;
    private readonly Action? _onJournalChanged;
    private readonly Func<LanStatus, CancellationToken, Task>? _status;
    private readonly HttpClient _http;
    private readonly CancellationTokenSource _stop = new();
    private readonly SemaphoreSlim _wake = new(0, 1);
    private readonly Dictionary<string, LanFeedSnapshot> _feeds = new(StringComparer.Ordinal);
    private readonly object _gate = new();
    private IReadOnlyList<LanPeer> _peers = [];
    private IReadOnlyList<string> _reachable = [];
    private IReadOnlyList<LanEntry> _entries = [];
    private IReadOnlySet<string> _held = new HashSet<string>();
    private string? _locationId;
    private Task? _loop;
    private long _reportedAt;

    public LanRuntime(string surface, string installationId, CommandJournal? journal, ICommandTransport? transport, SessionManager sessions,
        OfflineGrantClient client, string replicaDir, Func<string, CancellationToken, Task<IReadOnlyList<LanPeer>>> registry,
        Func<ILanStation>? station = null, Action? onJournalChanged = null, Func<LanStatus, CancellationToken, Task>? statusReporter = null,
        string appVersion = "")
    {
        _surface = surface;
        _installationId = installationId;
        _journal = journal;
        _transport = transport;
        _grants = client;
        // One replica per account: another account signed in on this computer never sees this one's LAN data.
        _replicaDir = Path.Combine(replicaDir, string.Concat((sessions.CacheAccountKey ?? "signed-out").Where(char.IsLetterOrDigit)));
        _registry = registry;
        _station = station;
        _onJournalChanged = onJournalChanged;
        _status = statusReporter;
        _appVersion = appVersion;
        _http = new HttpClient { Timeout = TimeSpan.FromSeconds(3) };
        Directory.CreateDirectory(_replicaDir);
        _entries = ReadReplica<List<LanEntry>>("lan-entries.json") ?? [];
    }

    /// <summary>Raised when peers, feeds, the LAN journal or what the bridge holds changed.</summary>
    public event Action? Changed;

    /// <summary>This register as an origin of the LAN journal: <c>{surface}:{installation}</c>.</summary>
    public string SelfOrigin => _surface + ":" + _installationId;

    /// <summary>Whether some peer answered on the last round.</summary>
    public bool HasPeers { get { lock (_gate) return _reachable.Count > 0; } }

    /// <summary>The location's LAN journal as the bridge last served it.</summary>
    public IReadOnlyList<LanEntry> OverlayEntries() { lock (_gate) return _entries; }

    /// <summary>Operation ids of this register's commands the bridge already holds.</summary>
    public IReadOnlySet<string> BridgeHeld() { lock (_gate) return _held; }

    public static string ReplicaDirOf(AppDataLayout layout) => Path.Combine(layout.Root, "lan-replica");

    /// <summary>The location's peers from <c>GET {ApiBase}/lan/peers?locationId=…</c>.</summary>
    public static Func<string, CancellationToken, Task<IReadOnlyList<LanPeer>>> RegistryFor(SessionManager sessions) => async (loc, ct) =>
    {
        using var req = new HttpRequestMessage(HttpMethod.Get, sessions.Brand.ApiBase.TrimEnd('/') + "/lan/peers?locationId=" + Uri.EscapeDataString(loc));
        req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", await sessions.CurrentIdTokenAsync(ct).ConfigureAwait(false));
        using var res = await Shared.SendAsync(req, ct).ConfigureAwait(false);
        res.EnsureSuccessStatusCode();
        var json = JsonNode.Parse(await res.Content.ReadAsStringAsync(ct).ConfigureAwait(false));
        return (json as JsonArray ?? json?["peers"] as JsonArray)?.Deserialize<List<LanPeer>>(GarvoraJson.Options) ?? [];
    };

    /// <summary>Reports the link at <c>POST {ApiBase}/lan/status</c>.</summary>
    public static Func<LanStatus, CancellationToken, Task> StatusReporterFor(SessionManager sessions) => async (status, ct) =>
    {
        using var req = new HttpRequestMessage(HttpMethod.Post, sessions.Brand.ApiBase.TrimEnd('/') + "/lan/status")
        {
            Content = new StringContent(JsonSerializer.Serialize(status, GarvoraJson.Options), Encoding.UTF8, "application/json"),
        };
        req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", await sessions.CurrentIdTokenAsync(ct).ConfigureAwait(false));
        using var res = await Shared.SendAsync(req, ct).ConfigureAwait(false);
    };

    private static readonly HttpClient Shared = new() { Timeout = TimeSpan.FromSeconds(10) };

    /// <summary>Binds to the location: its peers are found and the rounds start.</summary>
    public async Task BindAsync(string locationId)
    {
        lock (_gate) _locationId = locationId;
        IReadOnlyList<LanPeer> peers;
        try
        {
            peers = await _registry(locationId, _stop.Token).ConfigureAwait(false);
            WriteReplica("peers-" + locationId + ".json", peers);
        }
        catch (Exception ex) when (ex is not OperationCanceledException || !_stop.IsCancellationRequested)
        {
            peers = ReadReplica<List<LanPeer>>("peers-" + locationId + ".json") ?? [];
        }
        lock (_gate) _peers = peers.Where(p => p.Origin != SelfOrigin).ToList();
        _loop ??= Task.Run(LoopAsync);
        Wake();
    }

    /// <summary>The network came back: the next round runs within <paramref name="withinMs"/>.</summary>
    public void OnNetworkAvailable(int withinMs) => _ = Task.Delay(Math.Max(0, Math.Min(withinMs, PollMs) / 20)).ContinueWith(_ => Wake(), TaskScheduler.Default);

    /// <summary>The journal changed: it goes to the bridge now.</summary>
    public Task OnJournalChangedAsync() => RoundAsync(_stop.Token);

    public ILanFeed? Feed(string name) => Bridge() is { } url ? new FeedView(this, url, name) : null;

    public ILanOrderDocs? OrderDocs() => Bridge() is { } url ? new DocsView(this, url) : null;

    /// <summary>Sends the live KDS draft to every peer that answered (not awaited; a peer that fails misses this draft).</summary>
    public void PublishKdsDraft(JsonObject draft)
    {
        List<LanPeer> peers;
        lock (_gate) peers = _peers.Where(p => _reachable.Contains(p.Origin)).ToList();
        foreach (var p in peers) _ = SendAsync(HttpMethod.Post, p.Url + "/lan/kds-draft", draft, _stop.Token);
    }

    /// <summary>The cloud revoked the offline grant: the LAN link ends and its replica is dropped.</summary>
    public Task RevokedAsync()
    {
        lock (_gate) { _peers = []; _reachable = []; _entries = []; _held = new HashSet<string>(); _feeds.Clear(); }
        foreach (var f in Directory.EnumerateFiles(_replicaDir)) File.Delete(f);
        Changed?.Invoke();
        return Task.CompletedTask;
    }

    /// <summary>Stops the rounds; <paramref name="flush"/> pushes the journal once more first.</summary>
    public async Task StopAsync(bool flush)
    {
        if (flush) await RoundAsync(CancellationToken.None).ConfigureAwait(false);
        _stop.Cancel();
        if (_loop is { } loop) await loop.ConfigureAwait(false);
    }

    public void Dispose()
    {
        _stop.Cancel();
        _http.Dispose();
    }

    private void Wake()
    {
        if (_wake.CurrentCount == 0) try { _wake.Release(); } catch (SemaphoreFullException) { }
    }

    private string? Bridge()
    {
        lock (_gate) return _peers.FirstOrDefault(p => p.Kind == "bridge" && _reachable.Contains(p.Origin))?.Url.TrimEnd('/');
    }

    private async Task LoopAsync()
    {
        while (!_stop.IsCancellationRequested)
        {
            await RoundAsync(_stop.Token).ConfigureAwait(false);
            try { await _wake.WaitAsync(PollMs, _stop.Token).ConfigureAwait(false); }
            catch (OperationCanceledException) { return; }
        }
    }

    /// <summary>One round: which peers answer, the journal to the bridge, the bridge's journal and relay back.</summary>
    private async Task RoundAsync(CancellationToken ct)
    {
        List<LanPeer> peers;
        lock (_gate) peers = [.. _peers];
        var reachable = new List<string>();
        foreach (var p in peers)
            if (await SendAsync(HttpMethod.Get, p.Url.TrimEnd('/') + "/health", null, ct).ConfigureAwait(false) is not null) reachable.Add(p.Origin);
        bool changed;
        lock (_gate) { changed = !_reachable.SequenceEqual(reachable); _reachable = reachable; }
        if (Bridge() is { } bridge)
        {
            if (_journal is not null)
            {
                var mine = await _journal.SnapshotAsync(ct).ConfigureAwait(false);
                var body = new JsonObject
                {
                    ["origin"] = SelfOrigin,
                    ["entries"] = new JsonArray(mine.Select(r => (JsonNode)new JsonObject
                    {
                        ["op"] = r.OperationId, ["type"] = r.Type, ["route"] = r.Route, ["entity"] = r.Entity,
                        ["envelope"] = r.EnvelopeJson, ["payload"] = r.PayloadJson, ["at"] = r.CreatedAtMs,
                    }).ToArray()),
                };
                if (await SendAsync(HttpMethod.Post, bridge + "/lan/journal", body, ct).ConfigureAwait(false) is { } ack)
                {
                    var held = (ack["held"] as JsonArray)?.Select(n => (string?)n).OfType<string>().ToHashSet() ?? [];
                    bool grew;
                    lock (_gate) { grew = !held.SetEquals(_held); _held = held; }
                    if (grew) { changed = true; _onJournalChanged?.Invoke(); }
                }
            }
            if (await SendAsync(HttpMethod.Get, bridge + "/lan/journal", null, ct).ConfigureAwait(false) is { } lan
                && (lan as JsonArray ?? lan["entries"] as JsonArray)?.Deserialize<List<LanEntry>>(GarvoraJson.Options) is { } entries)
            {
                lock (_gate) { changed |= !_entries.SequenceEqual(entries); _entries = entries; }
                WriteReplica("lan-entries.json", entries);
            }
            if (_transport is not null) await RelayAsync(bridge, ct).ConfigureAwait(false);
        }
        if (changed) Changed?.Invoke();
        await ReportAsync(reachable, ct).ConfigureAwait(false);
    }

    /// <summary>Commands of other registers the bridge could not send: this register sends them to the cloud and tells the bridge which went.</summary>
    private async Task RelayAsync(string bridge, CancellationToken ct)
    {
        if (await SendAsync(HttpMethod.Get, bridge + "/lan/relay", null, ct).ConfigureAwait(false) is not JsonArray waiting) return;
        var done = new JsonArray();
        foreach (var n in waiting.OfType<JsonObject>())
        {
            var rec = new CommandRecord
            {
                OperationId = (string?)n["op"] ?? "", Type = (string?)n["type"] ?? "", Route = (string?)n["route"] ?? "",
                Entity = (string?)n["entity"], EnvelopeJson = (string?)n["envelope"] ?? "", PayloadJson = (string?)n["payload"] ?? "",
                CreatedAtMs = (long?)n["at"] ?? 0,
            };
            if (rec.OperationId.Length == 0) continue;
            var sent = await _transport!.SendAsync(rec, ct).ConfigureAwait(false);
            if (sent.Outcome is CommandSendOutcome.Delivered or CommandSendOutcome.Rejected)
                done.Add(new JsonObject { ["op"] = rec.OperationId, ["outcome"] = sent.Outcome.ToString().ToLowerInvariant(), ["code"] = sent.Code });
        }
        if (done.Count > 0) await SendAsync(HttpMethod.Post, bridge + "/lan/relay/ack", new JsonObject { ["done"] = done }, ct).ConfigureAwait(false);
    }

    private async Task ReportAsync(IReadOnlyList<string> reachable, CancellationToken ct)
    {
        var now = Environment.TickCount64;
        if (_status is null || now - _reportedAt < 5 * 60_000 && _reportedAt != 0) return;
        _reportedAt = now;
        string? loc;
        int held;
        lock (_gate) { loc = _locationId; held = _held.Count; }
        try { await _status(new LanStatus(_surface, _installationId, loc, _appVersion, reachable, held), ct).ConfigureAwait(false); }
        catch (Exception ex) when (ex is not OperationCanceledException || !ct.IsCancellationRequested) { }
    }

    /// <summary>One request to a peer with the offline grant (and the station's signature); null when it did not answer or answered an error.</summary>
    private async Task<JsonNode?> SendAsync(HttpMethod method, string url, JsonNode? body, CancellationToken ct)
    {
        try
        {
            var grant = await _grants.CurrentAsync(ct).ConfigureAwait(false);
            using var req = new HttpRequestMessage(method, url);
            if (grant is not null) req.Headers.Authorization = new AuthenticationHeaderValue("Grant", grant.Token);
            req.Headers.Add("X-Lan-Origin", SelfOrigin);
            if (body is not null)
            {
                var bytes = Encoding.UTF8.GetBytes(body.ToJsonString());
                req.Content = new ByteArrayContent(bytes);
                req.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                if (_station?.Invoke() is { Provisioned: true } st && st.DeviceKey() is { } key)
                    req.Headers.Add("X-Station-Signature", B64u.Encode(key.SignEs256(bytes)));
            }
            using var res = await _http.SendAsync(req, ct).ConfigureAwait(false);
            if (res.StatusCode == HttpStatusCode.NotFound || !res.IsSuccessStatusCode) return null;
            var text = await res.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
            return string.IsNullOrWhiteSpace(text) ? new JsonObject() : JsonNode.Parse(text);
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or JsonException or IOException && !ct.IsCancellationRequested)
        {
            return null;
        }
    }

    private T? ReadReplica<T>(string name) where T : class
    {
        try { return File.Exists(Path.Combine(_replicaDir, name)) ? JsonSerializer.Deserialize<T>(File.ReadAllText(Path.Combine(_replicaDir, name)), GarvoraJson.Options) : null; }
        catch (Exception ex) when (ex is IOException or JsonException or UnauthorizedAccessException) { return null; }
    }

    private void WriteReplica<T>(string name, T value)
    {
        try { File.WriteAllText(Path.Combine(_replicaDir, name), JsonSerializer.Serialize(value, GarvoraJson.Options)); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
    }

    /// <summary>
    /// A feed of the bridge: <c>GET {bridge}/lan/feeds/{name}</c> → <c>{text, version, included, bridgeName, asOfMs,
    /// cloudReachable}</c>; without <c>asOfMs</c> the snapshot counts from when it arrived.
    /// </summary>
    private sealed class FeedView(LanRuntime owner, string bridge, string name) : ILanFeed
    {
        public LanFeedSnapshot? Latest { get { lock (owner._gate) return owner._feeds.GetValueOrDefault(name); } }

        public async Task<LanFeedSnapshot?> ReadAsync(CancellationToken ct)
        {
            if (await owner.SendAsync(HttpMethod.Get, bridge + "/lan/feeds/" + Uri.EscapeDataString(name), null, ct).ConfigureAwait(false) is not JsonObject o
                || (string?)o["text"] is not { } text) return null;
            var snap = new LanFeedSnapshot(text, (long?)o["version"] ?? 0,
                (o["included"] as JsonArray)?.Select(n => (string?)n).OfType<string>().ToHashSet() ?? [],
                (string?)o["bridgeName"], (long?)o["asOfMs"] ?? DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                (bool?)o["cloudReachable"] ?? false);
            lock (owner._gate) owner._feeds[name] = snap;
            return snap;
        }
    }

    /// <summary>Order documents of the bridge: <c>GET {bridge}/lan/orders/{id}</c>.</summary>
    private sealed class DocsView(LanRuntime owner, string bridge) : ILanOrderDocs
    {
        public async Task<string?> ReadAsync(string orderId, CancellationToken ct) =>
            (await owner.SendAsync(HttpMethod.Get, bridge + "/lan/orders/" + Uri.EscapeDataString(orderId), null, ct).ConfigureAwait(false))?.ToJsonString();
    }
}
