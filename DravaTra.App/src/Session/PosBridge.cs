/*
 * Sends point-of-sale device work (fiscal sales, fiscal documents, kitchen printing, drawer kicks,
 * diagnostics) to a bridge that runs either on this PC over loopback or on a paired LAN terminal.
 * The state cells hold the shared routing state: LocalPort is filled by probing and cleared when a
 * loopback send is not delivered, and Pair holds the LAN pairing. Pairing goes through
 * LanPairFlow, which calls PairAsync and, on success, writes the pairing to prefs and Pair. Each
 * send picks a link through BridgeRoutePolicy, then SendWithFallbackAsync retries on a re-probed
 * loopback port and then on LAN, reporting every attempt through RouteUsed. Write operations check
 * PosWriteGate before any network call.
 */
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json.Nodes;
using Garvora.Device;
using Garvora.Device.Bridge;
using Garvora.Orders.Bill;
using Garvora.Orders.Pay;
using DravaTra.App.Strings;
using DravaTra.Bridge;
using DravaTra.Card;
using DravaTra.Design.Session;
using DravaTra.Taking;
using Garvora.Print.Bridge;

namespace DravaTra.App.Session;

public sealed class PosBridge
{
    public const string StoreUri = "ms-windows-store://pdp/?productid=STORE_PRODUCT_ID";

    private readonly PosPrefs _prefs;
    private readonly string _deviceId;
    private readonly BridgePrintClient _fiscal;
    private readonly BridgePrintClient _print;

    public event Action<Route>? RouteMissing;
    public event Action<string>? RouteUsed;

    public enum Route { Print, Fiscal }

    private BridgeHttpReply Used(BridgeLink link, BridgeHttpReply reply)
    {
        var dest = link.Host == "127.0.0.1" ? $"pc:{link.Port}" : $"lan:{link.Host}:{link.Port}";
        var outcome = reply switch
        {
            BridgeHttpReply.Answered a => $"answered {a.Status}",
            BridgeHttpReply.Broken => "broken",
            BridgeHttpReply.NotDelivered => "not-delivered",
            _ => "?",
        };
        // The reply is returned unchanged so that each send can be wrapped inline as Used(link,
        // await send(link)).
        RouteUsed?.Invoke(dest + " " + outcome + PosPrintTouch.Suffix());
        return reply;
    }

    public PosBridge(PosPrefs prefs, string deviceId)
    {
        _prefs = prefs;
        _deviceId = deviceId;
        // Pair starts from the value stored in prefs, so an existing pairing is live as soon as
        // the bridge is built.
        Pair = new StateCell<LanTerminalPair?>(prefs.Bridge);
        // The apply callback writes prefs before the cell and clears TestResult, because a test
        // result belongs to the previous pairing. fingerprintOf dereferences with !, so it expects
        // a non-null candidate.
        Flow = new LanPairFlow<LanTerminalPair?>(
            current: () => Pair.Value,
            fingerprintOf: p => p!.Fingerprint,
            apply: p =>
            {
                _prefs.Bridge = p;
                Pair.Value = p;
                TestResult.Value = null;
            },
            pair: (host, port, pin, fp) => PairAsync(host, port, pin, fp, _deviceId, "DravaTra · " + Environment.MachineName));
        // The LAN client reads Pair through a delegate, so it follows later pair and unpair
        // changes without being rebuilt.
        Lan = new LanTerminalClient(() => Pair.Value);
        Loopback = new LoopbackTerminalClient();
        // The fiscal client gets a 45-second value in its second constructor setting, while the
        // print client leaves that setting null.
        System.TimeSpan? fiscalCall = System.TimeSpan.FromSeconds(45);
        _fiscal = new BridgePrintClient(callTimeout: null, fiscalCall);
        System.TimeSpan? printCall = null;
        _print = new BridgePrintClient(callTimeout: null, printCall);
    }

    public StateCell<LanTerminalPair?> Pair { get; }
    public StateCell<int?> LocalPort { get; } = new(null);
    public StateCell<bool> LocalChecked { get; } = new(false);

    public LanPairFlow<LanTerminalPair?> Flow { get; }

    public StateCell<BridgeTestOutcome?> TestResult { get; } = new(null);
    public StateCell<bool> Testing { get; } = new(false);

    public LanTerminalClient Lan { get; }
    public LoopbackTerminalClient Loopback { get; }

    /// <summary>
    /// A known local port takes precedence over a pairing. With neither, there is no terminal
    /// client.
    /// </summary>
    public BridgeTerminalClient? Terminal =>
        LocalPort.Value is not null ? Loopback : Pair.Value is not null ? Lan : null;

    public async Task<int?> ProbeLocalAsync(CancellationToken ct = default)
    {
        int? port;
        // The whole local search gets 600 ms. Network errors and timeouts count as "no local
        // bridge" rather than propagating.
        try { port = await BridgePrintClient.FindLocalBridgeAsync(totalMs: 600, ct).ConfigureAwait(false); }
        catch (Exception ex) when (ex is HttpRequestException or IOException or TaskCanceledException) { port = null; }
        LocalPort.Value = port;
        // LocalChecked is set even when no bridge was found, which lets DeviceLinkAsync with probe
        // false skip probing again.
        LocalChecked.Value = true;
        return port;
    }

    /// <summary>
    /// These scopes are requested in the pairing body. PairAsync reads the scopes actually granted
    /// back from the reply.
    /// </summary>
    public static readonly string[] PairScopes = { "terminal" };

    public Task StartPairAsync(string host, int port, string pin)
    {
        // A refused pairing completes immediately, without starting the flow.
        if (PosWriteGate.Current.Refuses(PosWritePoint.BridgePair, nameof(StartPairAsync))) return Task.CompletedTask;
        return Flow.Start(host, port, pin);
    }
    public Task ConfirmAsync(bool matches) => Flow.Confirm(matches);

    public void Unpair()
    {
        // The flow is reset before the stored pairing is cleared. The remaining steps mirror the
        // flow's apply callback with a null pairing.
        Flow.Reset();
        _prefs.Bridge = null;
        Pair.Value = null;
        TestResult.Value = null;
    }

    public async Task TestAsync()
    {
        var cfg = Pair.Value;
        // Does nothing when unpaired, and Testing blocks a second concurrent test. The old result
        // is cleared so the UI never shows a stale outcome while the test runs.
        if (cfg is null || Testing.Value) return;
        Testing.Value = true;
        TestResult.Value = null;
        try
        {
            // The client pins the pairing's fingerprint and times out after 10 seconds. This
            // method takes no cancellation token.
            using var http = LanHttp.Client(cfg.Fingerprint, System.TimeSpan.FromSeconds(10));
            using var req = new HttpRequestMessage(HttpMethod.Get, cfg.BaseUrl + "/fiscal/status");
            req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", cfg.Token);
            using var resp = await http.SendAsync(req).ConfigureAwait(false);
            TestResult.Value = ClassifyStatus((int)resp.StatusCode, await resp.Content.ReadAsStringAsync().ConfigureAwait(false));
        }
        catch (Exception ex) when (ex is HttpRequestException or IOException or TaskCanceledException)
        {
            var watched = Garvora.Device.Bridge.LanCertWatch.Default.Changed.Value;
            // The outcome is CertChanged when the exception carries a certificate change, or when
            // the certificate watcher's last recorded change pinned this pairing's fingerprint
            // (compared case-insensitively). Otherwise the outcome is Unreachable.
            TestResult.Value = LanTls.CertChangeIn(ex) is not null
                || watched is not null && string.Equals(watched.Pinned, cfg.Fingerprint, System.StringComparison.OrdinalIgnoreCase)
                ? BridgeTestOutcome.CertChanged : BridgeTestOutcome.Unreachable;
        }
        finally { Testing.Value = false; }
    }

    private BridgeLink? LanLink()
    {
        // Returns null when unpaired or when the pairing has no fingerprint, so every LAN link
        // carries a pinned fingerprint.
        if (Pair.Value is not { } p || p.Fingerprint is not { } fp) return null;
        return new BridgeLink(p.Host, p.Port, p.Token, fp);
    }

    public async Task<BridgeLink?> DeviceLinkAsync(CancellationToken ct, bool probe = true)
    {
        // Uses the cached port first. Without one, it probes when probe is true or when no probe
        // has run yet. Example: probe false, LocalChecked true and LocalPort null gives local =
        // null with no network call.
        var local = LocalPort.Value ?? (probe || !LocalChecked.Value ? await ProbeLocalAsync(ct).ConfigureAwait(false) : null);
        var lan = LanLink();
        // The location-match argument is fixed to true, so any local bridge qualifies for device
        // routes such as printing and the drawer.
        return BridgeRoutePolicy.Pick(local is not null, true, lan is not null) switch
        {
            BridgeRoute.Loopback => BridgeLink.Loopback(local!.Value),
            BridgeRoute.Lan => lan,
            _ => null,
        };
    }

    /// Synchronous, no probe.
    public BridgeLink? CurrentDeviceLink() => LocalPort.Value is { } p ? BridgeLink.Loopback(p) : LanLink();

    /// <summary>
    /// Fiscal routing also asks the local bridge which locations it serves, with a 1500 ms budget.
    /// A local bridge that lacks locationId passes matches = false, and the policy decides what
    /// that means.
    /// </summary>
    private async Task<BridgeLink?> LinkAsync(string locationId, CancellationToken ct)
    {
        var local = LocalPort.Value ?? await ProbeLocalAsync(ct).ConfigureAwait(false);
        var matches = local is not null
            && (await BridgePrintClient.LocalBridgeLocationsAsync(local.Value, 1500, ct).ConfigureAwait(false)).Contains(locationId);

        var lan = LanLink();
        return BridgeRoutePolicy.Pick(local is not null, matches, lan is not null) switch
        {
            BridgeRoute.Loopback => BridgeLink.Loopback(local!.Value),
            BridgeRoute.Lan => lan,
            _ => null,
        };
    }

    private async Task<BridgeHttpReply> SendWithFallbackAsync(BridgeLink link, Func<BridgeLink, Task<BridgeHttpReply>> send)
    {
        var first = await send(link).ConfigureAwait(false);
        var reply = Used(link, first);

        // Only a NotDelivered reply on a loopback link falls back. Answered and Broken replies,
        // and any LAN reply, are returned as they are.
        if (reply is not BridgeHttpReply.NotDelivered || link.Host != "127.0.0.1") return reply;

        // The stale port is dropped so that the probe writes a fresh one and later calls stop
        // reusing the failed port.
        LocalPort.Value = null;
        // The retry happens only if the probe finds a different port, because the same port would
        // just repeat the failure.
        if (await ProbeLocalAsync().ConfigureAwait(false) is { } port && port != link.Port)
        {
            var local = BridgeLink.Loopback(port);
            var localReply = await send(local).ConfigureAwait(false);
            reply = Used(local, localReply);
            if (reply is not BridgeHttpReply.NotDelivered) return reply;
            LocalPort.Value = null;
        }

        // As a last resort the same payload goes to the LAN link when paired, so one call can be
        // sent up to three times. Without a pairing, the latest loopback reply is returned.
        return LanLink() is { } lan ? Used(lan, await send(lan).ConfigureAwait(false)) : reply;
    }

    public async Task<BridgeRoster?> LocalRosterAsync(CancellationToken ct = default)
    {
        var port = LocalPort.Value ?? await ProbeLocalAsync(ct).ConfigureAwait(false);
        // Returns null when no local bridge exists. A non-success status becomes Unavailable
        // carrying the HTTP code.
        if (port is null) return null;
        try
        {
            using var http = LanHttp.Client(timeout: System.TimeSpan.FromSeconds(5));
            using var resp = await http.GetAsync($"http://127.0.0.1:{port}/devices", ct).ConfigureAwait(false);
            var raw = await resp.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
            return resp.IsSuccessStatusCode ? BridgeRoster.Parse(raw) : new BridgeRoster.Unavailable($"HTTP {(int)resp.StatusCode}");
        }
        catch (Exception ex) when (ex is HttpRequestException or IOException or TaskCanceledException)
        {
            // Cancellation by the caller is rethrown. Only timeouts and network errors become
            // Unavailable, with the exception message or "network error" when that message is
            // empty.
            ct.ThrowIfCancellationRequested();
            return new BridgeRoster.Unavailable(string.IsNullOrEmpty(ex.Message) ? "network error" : ex.Message);
        }
    }

    public async Task<LanSaleOutcome?> FiscalSaleAsync(string locationId, JsonObject payload, CancellationToken ct)
    {
        // Design mode returns a Failed outcome rather than null, because null is reserved for "no
        // route", which raises RouteMissing.
        if (PosWriteGate.Current.Refuses(PosWritePoint.FiscalPrint, nameof(FiscalSaleAsync)))
            return new LanSaleOutcome.Failed("design_mode");
        var link = await LinkAsync(locationId, ct).ConfigureAwait(false);
        if (link is null) { RouteMissing?.Invoke(Route.Fiscal); return null; }

        var reply = await SendWithFallbackAsync(link, l => _fiscal.PostJsonAsync(l, "/fiscal/sale", payload, ct)).ConfigureAwait(false);
        // Answered replies are interpreted by LanFiscal. Broken replies map to Failed and
        // undelivered ones to Unreachable, each carrying the reply's reason.
        return reply switch
        {
            BridgeHttpReply.Answered a => LanFiscal.FromHttp(a.Status, a.Body),
            BridgeHttpReply.Broken b => new LanSaleOutcome.Failed(b.Reason),
            BridgeHttpReply.NotDelivered n => new LanSaleOutcome.Unreachable(n.Reason),
            _ => null,
        };
    }

    public async Task<LanSaleOutcome?> FiscalPrintDocAsync(string locationId, JsonObject payload, CancellationToken ct)
    {
        if (PosWriteGate.Current.Refuses(PosWritePoint.FiscalPrint, nameof(FiscalPrintDocAsync)))
            return new LanSaleOutcome.Failed("design_mode");
        var link = await LinkAsync(locationId, ct).ConfigureAwait(false);
        // Returns null without raising RouteMissing when there is no route.
        if (link is null) return null;

        var reply = await SendWithFallbackAsync(link, l => _fiscal.PostJsonAsync(l, "/fiscal/print-doc", payload, ct)).ConfigureAwait(false);
        return reply switch
        {
            BridgeHttpReply.Answered a => LanFiscal.FromHttp(a.Status, a.Body),
            BridgeHttpReply.Broken b => new LanSaleOutcome.Failed(b.Reason),
            BridgeHttpReply.NotDelivered n => new LanSaleOutcome.Unreachable(n.Reason),
            _ => null,
        };
    }

    /// <summary>
    /// Targets only the local bridge, and only when that bridge lists locationId. There is no
    /// fallback.
    /// </summary>
    public async Task<BridgeHttpReply?> LocalOpAsync(string locationId, string method, string path, JsonObject? body, System.TimeSpan timeout, CancellationToken ct)
    {
        var port = LocalPort.Value ?? await ProbeLocalAsync(ct).ConfigureAwait(false);
        if (port is null) return null;
        var here = await BridgePrintClient.LocalBridgeLocationsAsync(port.Value, 1500, ct).ConfigureAwait(false);
        if (!here.Contains(locationId)) return null;
        return await OpAsync(BridgeLink.Loopback(port.Value), method, path, body, timeout, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Uses the paired LAN terminal directly, with no location check and no fallback.
    /// </summary>
    public async Task<BridgeHttpReply?> LanOpAsync(string locationId, string method, string path, JsonObject? body, System.TimeSpan timeout, CancellationToken ct)
    {
        if (Pair.Value is not { } p || p.Fingerprint is not { } fp) return null;
        return await OpAsync(new BridgeLink(p.Host, p.Port, p.Token, fp), method, path, body, timeout, ct).ConfigureAwait(false);
    }

    private static async Task<BridgeHttpReply> OpAsync(BridgeLink link, string method, string path, JsonObject? body, System.TimeSpan timeout, CancellationToken ct)
    {
        try
        {
            // Every method other than GET is sent as a JSON POST through a fresh client carrying
            // the given timeout, with an empty object when body is null.
            if (method != "GET")
                return await new BridgePrintClient(null, timeout).PostJsonAsync(link, path, body ?? new JsonObject(), ct).ConfigureAwait(false);
            using var http = LanHttp.Client(link.Fingerprint, timeout: timeout);
            using var req = new HttpRequestMessage(HttpMethod.Get, link.BaseUrl + path);
            // The bearer header is added only when the link has a non-empty token.
            if (link.Token.Length > 0) req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", link.Token);
            using var resp = await http.SendAsync(req, ct).ConfigureAwait(false);
            var text = await resp.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
            // Every status, including 4xx and 5xx, is wrapped as Answered. Only transport failures
            // become NotDelivered.
            return new BridgeHttpReply.Answered((int)resp.StatusCode, text);
        }
        catch (Exception ex) when (ex is HttpRequestException or IOException or TaskCanceledException)
        {
            ct.ThrowIfCancellationRequested();
            return new BridgeHttpReply.NotDelivered(string.IsNullOrEmpty(ex.Message) ? "network error" : ex.Message, null);
        }
    }
    public async Task<LanPrintOutcome?> PrintAsync(JsonObject body, CancellationToken ct)
    {
        if (PosWriteGate.Current.Refuses(PosWritePoint.PrintKitchen, nameof(PrintAsync)))
            return new LanPrintOutcome.Failed("design_mode");
        // Printing uses the device route, so a local bridge is used regardless of location.
        var link = await DeviceLinkAsync(ct).ConfigureAwait(false);
        if (link is null) { RouteMissing?.Invoke(Route.Print); return null; }

        var reply = await SendWithFallbackAsync(link, l => _print.PostPrintAsync(l, body, ct)).ConfigureAwait(false);
        return reply switch
        {
            BridgeHttpReply.Answered a => LanPrintOutcome.FromHttp(a.Status, a.Body),
            BridgeHttpReply.Broken b => new LanPrintOutcome.Failed(b.Reason),
            BridgeHttpReply.NotDelivered n => new LanPrintOutcome.Unreachable(n.Reason),
            _ => null,
        };
    }

    public async Task<PosPcCommands.DrawerKick?> OpenDrawerAsync(string locationId, CancellationToken ct)
    {
        if (PosWriteGate.Current.Refuses(PosWritePoint.OpenDrawer, nameof(OpenDrawerAsync))) return PosPcCommands.DrawerKick.DesignMode;
        var link = await DeviceLinkAsync(ct).ConfigureAwait(false);
        if (link is null) { RouteMissing?.Invoke(Route.Print); return null; }
        var reply = await SendWithFallbackAsync(link, l => _print.OpenDrawerAsync(l, locationId, ct)).ConfigureAwait(false);
        // PosPcCommands.DrawerFrom turns whatever reply the fallback chain produced into the
        // drawer result.
        return PosPcCommands.DrawerFrom(reply);
    }

    public async Task<BridgeHttpReply?> DiagUploadAsync(JsonObject body, CancellationToken ct)
    {
        // Diagnostics go through the fiscal client but pass no write gate and raise no
        // RouteMissing. With no route, the result is null.
        var link = await DeviceLinkAsync(ct).ConfigureAwait(false);
        return link is null ? null : await SendWithFallbackAsync(link, l => _fiscal.PostJsonAsync(l, "/diag/upload", body, ct)).ConfigureAwait(false);
    }

    public async Task<JsonNode?> FiscalStatusAsync(string locationId, CancellationToken ct)
    {
        // Uses fiscal routing with the location check, but sends once with no fallback. A missing
        // route, a non-success status, invalid JSON or a network failure all give null.
        var link = await LinkAsync(locationId, ct).ConfigureAwait(false);
        if (link is null) return null;
        try
        {
            using var http = LanHttp.Client(link.Fingerprint, timeout: System.TimeSpan.FromSeconds(10));
            using var req = new HttpRequestMessage(HttpMethod.Get, link.BaseUrl + "/fiscal/status");
            if (link.Token.Length > 0) req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", link.Token);
            using var resp = await http.SendAsync(req, ct).ConfigureAwait(false);
            if (!resp.IsSuccessStatusCode) return null;
            return JsonNode.Parse(await resp.Content.ReadAsStringAsync(ct).ConfigureAwait(false));
        }
        catch (Exception ex) when (ex is HttpRequestException or IOException or TaskCanceledException or System.Text.Json.JsonException)
        {
            // The caller's cancellation is rethrown rather than reported as null.
            ct.ThrowIfCancellationRequested();
            return null;
        }
    }

    public static BridgeTestOutcome ClassifyStatus(int code, string raw)
    {
        // A 2xx reply counts as HasDevice only when its body is a JSON object. Example: 404 with
        // {"error":"no_device"} gives NoDevice. A 404 whose body is not JSON, or a 500, gives
        // Error.
        if (code is >= 200 and < 300) return PosBridge.ParseObject(raw) is null ? BridgeTestOutcome.Error : BridgeTestOutcome.HasDevice;
        if (code == 404 && PosBridge.ParseObject(raw)?["error"] is JsonValue) return BridgeTestOutcome.NoDevice;
        return BridgeTestOutcome.Error;
    }

    public static string TestText(BridgeTestOutcome o) => o switch
    {
        BridgeTestOutcome.HasDevice => PosAppStrings.AppBridgeTestHasDevice,
        BridgeTestOutcome.NoDevice => PosAppStrings.AppBridgeTestNoDevice,
        BridgeTestOutcome.Unreachable => PosAppStrings.AppBridgeTestUnreachable,
        BridgeTestOutcome.CertChanged => PosAppStrings.AppBridgeCertChanged,
        _ => PosAppStrings.AppBridgeTestError,
    };

    /// <summary>
    /// Network and BadReply share one message, and any value not listed falls back to the network
    /// message. A null error gives no text.
    /// </summary>
    public static string? ErrorText(LanPairError? e) => e switch
    {
        null => null,
        LanPairError.Network or LanPairError.BadReply => PosAppStrings.AppBridgeErrorNetwork,
        LanPairError.IncompatibleVersion => PosAppStrings.AppBridgeErrorOldBridge,
        LanPairError.NoSecureLink => PosAppStrings.AppBridgeErrorNoSecure,
        LanPairError.InvalidPin => PosAppStrings.AppBridgeErrorInvalidPin,
        LanPairError.RateLimited => PosAppStrings.AppBridgeErrorRateLimited,
        LanPairError.FingerprintRejected => PosAppStrings.AppBridgeFpRejected,
        LanPairError.FingerprintChanged => PosAppStrings.AppBridgeFpChangedDuringPair,
        LanPairError.EchoAbandoned => PosAppStrings.AppBridgeFpEchoAbandoned,
        LanPairError.EchoDepartedFromDevice => PosAppStrings.AppBridgeFpEchoLeft,
        _ => PosAppStrings.AppBridgeErrorNetwork,
    };

    public static async Task<LanPairOutcome<LanTerminalPair>> PairAsync(
        string host, int port, string pin, string fingerprint,
        string deviceId, string deviceName, CancellationToken ct = default)
    {
        // The expected fingerprint is upper-cased so that the exact comparison with the presented
        // one further down is case-insensitive.
        var fp = fingerprint.ToUpperInvariant();
        // The PIN is trimmed, and a blank device id or name is left out of the body.
        var body = new JsonObject { ["pin"] = pin.Trim() };
        if (!string.IsNullOrWhiteSpace(deviceId)) body["deviceId"] = deviceId;
        if (!string.IsNullOrWhiteSpace(deviceName)) body["deviceName"] = deviceName;
        var scopes = new JsonArray();
        foreach (var s in PairScopes) scopes.Add(s);
        body["scopes"] = scopes;

        var baseUrl = LanHttp.BaseUrl(host, port, fp);
        // Both the base URL and the client are built around the expected fingerprint, so the
        // connection is pinned from the first request.
        using var http = LanHttp.Client(fp);
        try
        {
            using var content = new StringContent(body.ToJsonString(), Encoding.UTF8, "application/json");
            using var resp = await http.PostAsync(baseUrl + "/pair", content, ct).ConfigureAwait(false);
            // A 403 maps to InvalidPin and a 429 to RateLimited. Both are checked before the
            // generic non-success failure.
            switch ((int)resp.StatusCode)
            {
                case 403: return new LanPairOutcome<LanTerminalPair>.InvalidPin();
                case 429: return new LanPairOutcome<LanTerminalPair>.RateLimited();
            }
            if (!resp.IsSuccessStatusCode)
                return new LanPairOutcome<LanTerminalPair>.Failed($"HTTP {(int)resp.StatusCode}");

            var obj = ParseObject(await resp.Content.ReadAsStringAsync(ct).ConfigureAwait(false));
            var token = Str(obj, "token");
            var presented = Str(obj, "fingerprint")?.ToUpperInvariant();

            // A presented fingerprint that differs from the expected one is checked before the
            // token, so such a reply is abandoned even if it carries a token.
            if (presented is not null && presented != fp)
                return await LanPairAbandon.MismatchAsync<LanTerminalPair>(http, baseUrl, presented, token, ct).ConfigureAwait(false);

            if (string.IsNullOrWhiteSpace(token))
                return new LanPairOutcome<LanTerminalPair>.Failed("no token in response");

            var scopesNode = obj?["scopes"] as JsonArray;
            // Only string entries of "scopes" are kept. A missing or non-array "scopes" gives an
            // empty set.
            var granted = scopesNode?.Select(n => n is JsonValue v && v.TryGetValue<string>(out var s) ? s : null)
                .OfType<string>().ToHashSet() ?? [];
            return new LanPairOutcome<LanTerminalPair>.Success(new LanTerminalPair(host, port, token, fp, granted));
        }
        catch (Exception ex) when (ex is HttpRequestException or IOException or TaskCanceledException)
        {
            ct.ThrowIfCancellationRequested();
            // A TLS-level certificate change becomes FingerprintChanged with the presented
            // fingerprint. Other failures become Failed with the exception message.
            var abandoned = LanTls.CertChangeIn(ex);
            return abandoned is not null
                ? new LanPairOutcome<LanTerminalPair>.FingerprintChanged(abandoned.Presented)
                : new LanPairOutcome<LanTerminalPair>.Failed(string.IsNullOrEmpty(ex.Message) ? "network error" : ex.Message);
        }
    }

    /// <summary>
    /// Returns null for invalid JSON and for valid JSON that is not an object, such as an array, a
    /// scalar or the literal null.
    /// </summary>
    private static JsonObject? ParseObject(string raw)
    {
        try { return JsonNode.Parse(raw) as JsonObject; }
        catch (System.Text.Json.JsonException) { return null; }
    }

    /// <summary>
    /// Returns null when the key is missing, is not a JSON string, or holds only whitespace.
    /// </summary>
    private static string? Str(JsonObject? o, string key) =>
        o?[key] is JsonValue v && v.TryGetValue<string>(out var s) && !string.IsNullOrWhiteSpace(s) ? s : null;
}
