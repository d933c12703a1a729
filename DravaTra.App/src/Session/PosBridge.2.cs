using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Garvora.Device;
using Garvora.Device.Bridge;
using Garvora.Orders.Pay;
using Garvora.Orders.Bill;
using DravaTra.App.Strings;
using DravaTra.Card;
using Garvora.Print.Bridge;

namespace DravaTra.App.Session;

using Pos = DravaTra.App.Strings.PosAppStrings;

/// <summary>
/// The POS bridge surface, backed by POS-owned storage (PosPrefs.Bridge). The target is either the remembered LAN bridge
/// endpoint or a bridge found on this machine's own <c>127.0.0.1</c>. Every request builds its own client from the live
/// pair, so a repair takes effect on the next call.
/// </summary>
public sealed class PosBridge
{
    /// <summary>Where the bridge is obtained from (the store listing) — shown in the unpaired panel.</summary>
    public const string StoreUri = "ms-windows-store://pdp/?productid=9NHRHF9M6S3G";
    /// <summary>Scopes requested when pairing a POS terminal.</summary>
    public static readonly string[] PairScopes = ["terminal"];

    private readonly PosPrefs _prefs;
    private readonly string _deviceId;
    /// <summary>
    /// Fiscal posts get a 45-second timeout; printing keeps the client's own default.
    /// </summary>
    private readonly BridgePrintClient _fiscal = new(timeout: TimeSpan.FromSeconds(45));
    private readonly BridgePrintClient _print = new();

    public PosBridge(PosPrefs prefs, string deviceId)
    {
        _prefs = prefs;
        _deviceId = deviceId;
        Pair = new(prefs.Bridge);
        Flow = new LanPairFlow<LanTerminalPair>(
            () => Pair.Value,
            p => p.Fingerprint,
            p => { _prefs.Bridge = p; Pair.Value = p; TestResult.Value = null; },
            (host, port, pin, fp) => PairAsync(host, port, pin, fp, _deviceId, "DravaTra · " + Environment.MachineName));
        Lan = new LanTerminalClient(() => Pair.Value);
        Loopback = new LoopbackTerminalClient();
    }

    /// <summary>The remembered LAN bridge endpoint; null when not paired.</summary>
    public StateCell<LanTerminalPair?> Pair { get; }

    /// <summary>Port of a bridge listener found on <c>127.0.0.1</c> by the probe; null when none was found or not checked yet.</summary>
    public StateCell<int?> LocalPort { get; } = new(null);

    /// <summary>Whether the loopback probe has run yet.</summary>
    public StateCell<bool> LocalChecked { get; } = new(false);

    /// <summary>Drives the pair (claim) flow against the remembered <see cref="Pair"/>.</summary>
    public LanPairFlow<LanTerminalPair> Flow { get; }

    /// <summary>The test card's outcome; null until run. Re-running always clears it first.</summary>
    public StateCell<BridgeTestOutcome?> TestResult { get; } = new(null);

    /// <summary>Disables the test action while a probe is in flight.</summary>
    public StateCell<bool> Testing { get; } = new(false);

    public LanTerminalClient Lan { get; }
    public LoopbackTerminalClient Loopback { get; }

    /// <summary>
    /// The terminal client: loopback when a local bridge was found, else the paired remote bridge.
    /// <c>null</c> when neither is available.
    /// </summary>
    public BridgeTerminalClient? Terminal => LocalPort.Value is not null ? Loopback : (Pair.Value is null ? null : Lan);

    /// <summary>
    /// Probes for a bridge on this machine. Network errors and cancellation mean "not on this machine";
    /// the result is stored in <see cref="LocalPort"/> and returned.
    /// </summary>
    /// <param name="ct">Passed through to the probe.</param>
    public async Task<int?> ProbeLocalAsync(CancellationToken ct = default)
    {
        int? port;
        // The probe waits 600 for the local listener; a cancelled probe is stored as "not on this
        // machine" and is not rethrown.
        try { port = await BridgePrintClient.FindLocalBridgeAsync(600, ct).ConfigureAwait(false); }
        catch (Exception e) when (e is HttpRequestException or IOException or TaskCanceledException)
        {
            port = null;
        }
        LocalPort.Value = port;
        // This is set after the port, so a reader that sees the flag also sees the probe's result.
        LocalChecked.Value = true;
        return port;
    }

    /// <summary>Step 1 of Pair: start the flow with the entered host, port and PIN.</summary>
    public Task StartPairAsync(string host, int port, string pin) => Flow.Start(host, port, pin);

    /// <summary>Step 2 of Pair: the operator's answer whether the shown fingerprint matches.</summary>
    public Task ConfirmAsync(bool matches) => Flow.Confirm(matches);

    /// <summary>
    /// Unpair: reset the flow and clear the remembered endpoint and the test outcome.
    /// </summary>
    public void Unpair() { Flow.Reset(); _prefs.Bridge = null; Pair.Value = null; TestResult.Value = null; }

    /// <summary>
    /// Tests the remembered endpoint with an authenticated fiscal status request and classifies the answer;
    /// a transport failure reads as a certificate change when the certificate was changed, else as unreachable.
    /// </summary>
    public async Task TestAsync()
    {
        var cfg = Pair.Value;
        // A second test while one is running is ignored instead of queued.
        if (cfg is null || Testing.Value) return;
        // Clearing the outcome first means a stale result is never shown next to the running
        // probe.
        Testing.Value = true; TestResult.Value = null;
        try
        {
            using var http = LanHttp.Client(cfg.Fingerprint, TimeSpan.FromSeconds(10));
            using var req = new HttpRequestMessage(HttpMethod.Get, cfg.BaseUrl + "/fiscal/status");
            req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", cfg.Token);
            using var resp = await http.SendAsync(req).ConfigureAwait(false);
            TestResult.Value = ClassifyStatus((int)resp.StatusCode, await resp.Content.ReadAsStringAsync().ConfigureAwait(false));
        }
        catch (Exception e) when (e is HttpRequestException or IOException or TaskCanceledException)
        {
            // A change seen by the certificate watcher for this same pinned fingerprint also
            // counts, so a failure that does not carry the certificate itself still reads as a
            // certificate change.
            var watched = LanCertWatch.Default.Changed.Value;
            TestResult.Value = LanTls.CertChangeIn(e) is not null
                || (watched is not null && string.Equals(watched.Pinned, cfg.Fingerprint, StringComparison.OrdinalIgnoreCase))
                ? BridgeTestOutcome.CertChanged : BridgeTestOutcome.Unreachable;
        }
        finally { Testing.Value = false; }
    }

    private async Task<BridgeLink?> LinkAsync(string locationId, CancellationToken ct)
    {
        // A pair with a fingerprint wins over any local bridge, so the location check below
        // applies only to loopback.
        if (Pair.Value is { Fingerprint: { } fp } p) return new BridgeLink(p.Host, p.Port, p.Token, fp);
        // The probe runs at most once per call when no earlier result is cached; a null result is
        // not cached, so every later call probes again.
        var port = LocalPort.Value ?? await ProbeLocalAsync(ct).ConfigureAwait(false);
        if (port is null) return null;
        var locations = await BridgePrintClient.LocalBridgeLocationsAsync(port.Value, 1500, ct).ConfigureAwait(false);
        // A local bridge is used only when it lists this location; otherwise the sale is not sent
        // at all and the caller sees null.
        return locations.Contains(locationId) ? BridgeLink.Loopback(port.Value) : null;
    }

    /// <summary>
    /// Post a fiscal sale to the bridge. <c>null</c> = no bridge reachable, no credentials, or no local bridge
    /// knows this location; a post that did happen resolves explicitly.
    /// </summary>
    public async Task<LanSaleOutcome?> FiscalSaleAsync(string locationId, JsonObject payload, CancellationToken ct)
    {
        if (await LinkAsync(locationId, ct).ConfigureAwait(false) is not { } l) return null;
        // A reply kind not handled here gives null, the same as having no link.
        return await _fiscal.PostJsonAsync(l, "/fiscal/sale", payload, ct).ConfigureAwait(false) switch
        {
            BridgeHttpReply.Answered a => LanFiscal.FromHttp(a.Status, a.Body),
            BridgeHttpReply.Broken b => new LanSaleOutcome.Failed(b.Reason),
            BridgeHttpReply.NotDelivered d => new LanSaleOutcome.Unreachable(d.Reason),
            _ => null,
        };
    }

    /// <summary>
    /// Print a fiscal document through the bridge device.
    /// <c>null</c> = no bridge reachable, no credentials, or no local bridge knows this location.
    /// </summary>
    public async Task<LanSaleOutcome?> FiscalPrintDocAsync(string locationId, JsonObject payload, CancellationToken ct)
    {
        if (await LinkAsync(locationId, ct).ConfigureAwait(false) is not { } l) return null;
        return await _fiscal.PostJsonAsync(l, "/fiscal/print-doc", payload, ct).ConfigureAwait(false) switch
        {
            BridgeHttpReply.Answered a => LanFiscal.FromHttp(a.Status, a.Body),
            BridgeHttpReply.Broken b => new LanSaleOutcome.Failed(b.Reason),
            BridgeHttpReply.NotDelivered d => new LanSaleOutcome.Unreachable(d.Reason),
            _ => null,
        };
    }

    /// <summary>
    /// Print a document through the paired bridge, else through a bridge found on this machine.
    /// <c>null</c> = no bridge reachable.
    /// </summary>
    public async Task<LanPrintOutcome?> PrintAsync(JsonObject body, CancellationToken ct)
    {
        var cfg = Pair.Value;
        // Unlike the fiscal calls, printing does not ask the local bridge whether it serves a
        // location.
        var link = cfg is { Fingerprint: { } fp }
            ? new BridgeLink(cfg.Host, cfg.Port, cfg.Token, fp)
            : (LocalPort.Value ?? await ProbeLocalAsync(ct).ConfigureAwait(false)) is { } port
                ? BridgeLink.Loopback(port) : null;
        if (link is null) return null;
        return await _print.PostPrintAsync(link, body, ct).ConfigureAwait(false) switch
        {
            BridgeHttpReply.Answered a => LanPrintOutcome.FromHttp(a.Status, a.Body),
            BridgeHttpReply.Broken b => new LanPrintOutcome.Failed(b.Reason),
            BridgeHttpReply.NotDelivered d => new LanPrintOutcome.Unreachable(d.Reason),
            _ => null,
        };
    }

    /// <summary>GET the bridge's fiscal status for the location, bearer-authenticated when a token is known.
    /// null when no bridge is reachable or the request fails.</summary>
    public async Task<JsonNode?> FiscalStatusAsync(string locationId, CancellationToken ct)
    {
        if (await LinkAsync(locationId, ct).ConfigureAwait(false) is not { } l) return null;
        try
        {
            using var http = LanHttp.Client(l.Fingerprint, TimeSpan.FromSeconds(10));
            using var req = new HttpRequestMessage(HttpMethod.Get, l.BaseUrl + "/fiscal/status");
            // A loopback link has an empty token, so the header is only sent for a paired remote
            // bridge.
            if (l.Token.Length > 0) req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", l.Token);
            using var resp = await http.SendAsync(req, ct).ConfigureAwait(false);
            if (!resp.IsSuccessStatusCode) return null;
            return JsonNode.Parse(await resp.Content.ReadAsStringAsync(ct).ConfigureAwait(false));
        }
        catch (Exception e) when (e is HttpRequestException or IOException or TaskCanceledException or JsonException)
        {
            // Caller cancellation propagates; a timeout or transport error with a live token is
            // turned into null like any other failure.
            ct.ThrowIfCancellationRequested();
            return null;
        }
    }

    /// <summary>Classify the bridge's device-status answer: 2xx with a JSON object = device present,
    /// 404 with an error value = no device, anything else = error.</summary>
    public static BridgeTestOutcome ClassifyStatus(int code, string raw)
    {
        // A 2xx reply whose body is not a JSON object counts as an error, not as a device.
        if (code is >= 200 and < 300)
            return ParseObject(raw) is null ? BridgeTestOutcome.Error : BridgeTestOutcome.HasDevice;
        // A 404 counts as "no device" only when the body is an object with an error value; a bare
        // 404 is an error.
        return code == 404 && ParseObject(raw)?["error"] is JsonValue ? BridgeTestOutcome.NoDevice : BridgeTestOutcome.Error;
    }

    /// <summary>
    /// Operator line for a test outcome.
    /// </summary>
    public static string TestText(BridgeTestOutcome o) => o switch
    {
        BridgeTestOutcome.HasDevice => Pos.AppBridgeTestHasDevice,
        BridgeTestOutcome.NoDevice => Pos.AppBridgeTestNoDevice,
        BridgeTestOutcome.Unreachable => Pos.AppBridgeTestUnreachable,
        BridgeTestOutcome.CertChanged => Pos.AppBridgeCertChanged,
        _ => Pos.AppBridgeTestError,
    };

    /// <summary>Operator lines for the pairing outcomes; null for success.</summary>
    public static string? ErrorText(LanPairError? e) => e switch
    {
        null => null,
        LanPairError.Network => Pos.AppBridgeErrorNetwork,
        LanPairError.OldBridge => Pos.AppBridgeErrorOldBridge,
        LanPairError.NoSecure => Pos.AppBridgeErrorNoSecure,
        LanPairError.InvalidPin => Pos.AppBridgeErrorInvalidPin,
        LanPairError.RateLimited => Pos.AppBridgeErrorRateLimited,
        LanPairError.FingerprintRejected => Pos.AppBridgeFpRejected,
        LanPairError.FingerprintChangedDuringPair => Pos.AppBridgeFpChangedDuringPair,
        LanPairError.FingerprintEchoAbandoned => Pos.AppBridgeFpEchoAbandoned,
        LanPairError.FingerprintEchoLeft => Pos.AppBridgeFpEchoLeft,
        _ => Pos.AppBridgeErrorNetwork,
    };

    /// <summary>POST LAN /pair on the bridge at host:port, pinned to the introduced fingerprint. When the bridge reports a
    /// different fingerprint the pairing is abandoned; a certificate change during the request is reported with the
    /// presented fingerprint.</summary>
    public static async Task<LanPairOutcome<LanTerminalPair>> PairAsync(string host, int port, string pin, string fingerprint, string deviceId, string deviceName, CancellationToken ct = default)
    {
        // Fingerprints are upper-cased here and again for the bridge's echo, so the mismatch check
        // compares case-insensitively; the same upper-cased value is the one stored in the pair.
        var fp = fingerprint.ToUpperInvariant();
        var body = new JsonObject { ["pin"] = pin.Trim() };
        if (!string.IsNullOrWhiteSpace(deviceId)) body["deviceId"] = deviceId;
        if (!string.IsNullOrWhiteSpace(deviceName)) body["deviceName"] = deviceName;
        var scopes = new JsonArray();
        foreach (var s in PairScopes) scopes.Add(s);
        body["scopes"] = scopes;

        var baseUrl = LanHttp.BaseUrl(host, port, fp);
        using var http = LanHttp.Client(fp);
        try
        {
            using var content = new StringContent(body.ToJsonString(), Encoding.UTF8, "application/json");
            using var resp = await http.PostAsync(baseUrl + "/pair", content, ct).ConfigureAwait(false);
            var code = (int)resp.StatusCode;
            // 403 and 429 are checked before the generic success test so a wrong PIN and
            // throttling get their own operator messages instead of a bare HTTP code.
            if (code == (int)HttpStatusCode.Forbidden) return new LanPairOutcome<LanTerminalPair>.InvalidPin();
            if (code == (int)HttpStatusCode.TooManyRequests) return new LanPairOutcome<LanTerminalPair>.RateLimited();
            if (!resp.IsSuccessStatusCode) return new LanPairOutcome<LanTerminalPair>.Failed($"HTTP {code}");
            var json = ParseObject(await resp.Content.ReadAsStringAsync(ct).ConfigureAwait(false));
            var token = Str(json, "token");
            var bridgeFp = Str(json, "fingerprint")?.ToUpperInvariant();
            // A missing echo is accepted and the introduced fingerprint kept; only an echo that
            // differs abandons the pairing, and that path runs before the token check so a
            // mismatch is reported even when a token came back.
            if (bridgeFp is not null && bridgeFp != fp)
                return await LanPairAbandon.MismatchAsync<LanTerminalPair>(http, baseUrl, bridgeFp, token, ct).ConfigureAwait(false);
            if (string.IsNullOrWhiteSpace(token))
                return new LanPairOutcome<LanTerminalPair>.Failed("no token in response");
            // Non-string or blank scope entries are dropped; a response without a scopes array
            // yields an empty set rather than failing the pairing.
            return new LanPairOutcome<LanTerminalPair>.Success(new LanTerminalPair(host, port, token!, fp,
                json?["scopes"] is JsonArray arr ? arr.Select(n => n is JsonValue v && v.TryGetValue<string>(out var s) ? s : null).OfType<string>().ToHashSet() : []));
        }
        catch (Exception e) when (e is HttpRequestException or IOException or TaskCanceledException)
        {
            // A cancelled token is rethrown rather than reported as a network failure, so callers
            // that cancel never see a Failed outcome.
            ct.ThrowIfCancellationRequested();
            if (LanTls.CertChangeIn(e) is { } cert)
                return new LanPairOutcome<LanTerminalPair>.FingerprintChanged(cert.Presented);
            return new LanPairOutcome<LanTerminalPair>.Failed(string.IsNullOrEmpty(e.Message) ? "network error" : e.Message);
        }
    }

    private static JsonObject? ParseObject(string raw)
    {
        // Valid JSON that is not an object, such as an array or a number, also yields null.
        try { return JsonNode.Parse(raw) as JsonObject; }
        catch (JsonException) { return null; }
    }

    /// <summary>
    /// Blank strings count as absent, so a whitespace token is treated like a missing one.
    /// </summary>
    private static string? Str(JsonObject? o, string key) => o?[key] is JsonValue v && v.TryGetValue<string>(out var s) && !string.IsNullOrWhiteSpace(s) ? s : null;
}
