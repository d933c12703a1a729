using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace DravaTra.App.Session;

/// <summary>
/// The small client the UI uses to talk to its own station bridge on 127.0.0.1.
/// Deliberately dumb: it frames and sends, it never decides. It only carries the
/// request and reports what came back.
/// </summary>
public sealed class PosStationApi : IDisposable
{
    /// <summary>Header carrying a claim's proof of possession. Always a header, never a
    /// query string, so it does not end up in URL logs (AU-7).</summary>
    public const string ProofHeader = "X-Station-Proof";

    /// <summary>
    /// Web defaults make property names camelCase and case-insensitive when the lists are
    /// deserialized.
    /// </summary>
    internal static readonly JsonSerializerOptions Json =
        new(JsonSerializerDefaults.Web);

    private readonly Func<CancellationToken, Task<int?>> _port;
    private readonly HttpClient _http;
    private readonly bool _ownsHttp;

    /// <param name="port">Resolves the bridge port at call time, not construction time,
    /// because a restarted bridge may pick a new port and the UI must follow it.</param>
    public PosStationApi(Func<CancellationToken, Task<int?>> port, HttpClient? http = null)
    {
        _port = port;
        // A client passed in stays the caller's to dispose. Only the one created here is disposed.
        _ownsHttp = http is null;
        // Connect gets 3 s within an 8 s overall limit, and the default send buffers the whole
        // response inside that limit.
        _http = http ?? new HttpClient(new SocketsHttpHandler
        {
            UseProxy = false,                    // loopback only, no proxy
            ConnectTimeout = TimeSpan.FromSeconds(3),
        }) { Timeout = TimeSpan.FromSeconds(8) };
    }

    /// <summary>Ask the station to open a pairing window and return the QR to show.</summary>
    public async Task<(StationReply Reply, StationQr? Qr)> IssueAsync(
        string app, string? workplace = null, int? ttlSec = null,
        CancellationToken ct = default)
    {
        var body = new System.Text.Json.Nodes.JsonObject { ["app"] = app };
        // An empty workplace is omitted, but a ttl of 0 is still sent because only null is
        // skipped.
        if (!string.IsNullOrEmpty(workplace)) body["wp"] = workplace;
        if (ttlSec is { } ttl) body["ttl"] = ttl;

        var reply = await SendAsync(HttpMethod.Post, "/station/v1/pair",
            body.ToJsonString(), proof: null, ct).ConfigureAwait(false);
        if (!reply.Ok || reply.Body is null) return (reply, null);

        var pairId = Str(reply.Body, "pairId");
        var qr = Str(reply.Body, "qr");
        // An empty or missing pairId or qr downgrades the reply to rejected/bad_reply. The HTTP
        // code is kept.
        if (pairId is null || qr is null)
            return (reply with { Status = "rejected", Code = "bad_reply" }, null);

        var wire = reply.Body["wire"] as System.Text.Json.Nodes.JsonObject;
        // A missing expiresAt becomes 0.
        return (reply, new StationQr(pairId, qr,
            Long(reply.Body, "expiresAt") ?? 0,
            Str(reply.Body, "installUrl"), app, wire));
    }

    /// <summary>Pairs awaiting confirmation for this station.</summary>
    public async Task<(StationReply Reply, IReadOnlyList<StationPair> Pairs)> PairsAsync(
        CancellationToken ct = default)
    {
        var reply = await SendAsync(HttpMethod.Get, "/station/v1/pairs",
            null, null, ct).ConfigureAwait(false);
        return (reply, reply.Ok ? List<StationPair>(reply.Body, "pairs")
                                : Array.Empty<StationPair>());
    }

    /// <summary>Devices that have paired with this station.</summary>
    public async Task<(StationReply Reply, IReadOnlyList<StationDevice> Devices)> DevicesAsync(
        CancellationToken ct = default)
    {
        var reply = await SendAsync(HttpMethod.Get, "/station/v1/devices",
            null, null, ct).ConfigureAwait(false);
        return (reply, reply.Ok ? List<StationDevice>(reply.Body, "devices")
                                : Array.Empty<StationDevice>());
    }

    /// <summary>Confirm the pair and bring the device into the store.</summary>
    public Task<StationReply> ConfirmAsync(string pairId, string? code = null,
        string? name = null, CancellationToken ct = default)
    {
        var body = new System.Text.Json.Nodes.JsonObject();
        // With neither code nor name, the body is "{}".
        if (!string.IsNullOrEmpty(code)) body["code"] = code;
        if (!string.IsNullOrEmpty(name)) body["name"] = name;
        return SendAsync(HttpMethod.Post,
            $"/station/v1/pair/{Uri.EscapeDataString(pairId)}/confirm",
            body.ToJsonString(), proof: null, ct);
    }

    /// <summary>Confirm with an already signed request. The station takes these exact
    /// bytes as the request, so the UI must not re-serialize a different body (AU-2).</summary>
    public Task<StationReply> ConfirmSignedAsync(string pairId, byte[] request,
        CancellationToken ct = default) =>
        SendAsync(HttpMethod.Post,
            $"/station/v1/pair/{Uri.EscapeDataString(pairId)}/confirm",
            System.Text.Encoding.UTF8.GetString(request), proof: null, ct);

    public Task<StationReply> DeclineAsync(string pairId, CancellationToken ct = default) =>
        SendAsync(HttpMethod.Post,
            $"/station/v1/pair/{Uri.EscapeDataString(pairId)}/decline", "{}",
            proof: null, ct);

    public Task<StationReply> RevokeAsync(string deviceId, string? reason = null,
        CancellationToken ct = default)
    {
        var body = new System.Text.Json.Nodes.JsonObject();
        if (!string.IsNullOrEmpty(reason)) body["reason"] = reason;
        return SendAsync(HttpMethod.Post,
            $"/station/v1/devices/{Uri.EscapeDataString(deviceId)}/revoke",
            body.ToJsonString(), proof: null, ct);
    }

    public async Task<(StationReply Reply, StationOutcome? Outcome)> OutcomeAsync(
        string opId, CancellationToken ct = default)
    {
        var reply = await SendAsync(HttpMethod.Get,
            $"/station/v1/outcomes/{Uri.EscapeDataString(opId)}", null, null, ct)
            .ConfigureAwait(false);
        // An Ok reply without an "ack" object still yields no outcome.
        if (!reply.Ok || reply.Body is not { } b || b["ack"] is not System.Text.Json.Nodes.JsonObject ack)
            return (reply, null);
        var code = Str(ack, "code");
        return (reply, new StationOutcome(opId,
            Str(ack, "status") ?? "", code, Long(ack, "revision"),
            Long(b, "at") ?? 0, b["money"]?.GetValueKind() == System.Text.Json.JsonValueKind.True, ack));
    }

    /// <summary>Publish the device's public key (uc1). The proof MUST cover these exact bytes,
    /// which is why the UI builds this request and the station takes it as received.</summary>
    public Task<StationReply> ClaimAsync(byte[] proof, CancellationToken ct = default) =>
        SendAsync(HttpMethod.Post, "/station/v1/pair/claim",
            System.Text.Encoding.UTF8.GetString(proof), proof: null, ct);

    /// <summary>The device polls for the confirmed grant (uc2), authenticated by possession of
    /// the pair's own key. Head: <c>GET /pair/:pairId</c> bearing <c>X-Station-Proof</c>.</summary>
    public Task<StationReply> PairStatusAsync(string pairId, byte[] proof,
        CancellationToken ct = default) =>
        SendAsync(HttpMethod.Get, $"/station/v1/pair/{Uri.EscapeDataString(pairId)}",
            null, Convert.ToBase64String(proof).TrimEnd('=').Replace('+', '-').Replace('/', '_'), ct);

    /// <summary>The device asks the station for a challenge to prove possession of its grant
    /// key (uc2).</summary>
    public async Task<(StationReply Reply, string? Challenge)> ChallengeAsync(
        string deviceId, CancellationToken ct = default)
    {
        var reply = await SendAsync(HttpMethod.Post, "/station/v1/session/challenge",
            new System.Text.Json.Nodes.JsonObject { ["deviceId"] = deviceId }.ToJsonString(),
            proof: null, ct).ConfigureAwait(false);
        // The challenge is null on any failure and when the field is missing or empty.
        return (reply, reply.Ok && reply.Body is { } b ? Str(b, "challenge") : null);
    }

    /// <summary>Open the station session with a Grant Proof. Head: <c>POST /session</c> with
    /// <c>{proof, pin}</c> (uc2).</summary>
    public Task<StationReply> OpenSessionAsync(byte[] proof, string pin,
        CancellationToken ct = default)
    {
        // The proof bytes must be valid JSON or Parse throws before anything is sent. They are
        // embedded and re-serialized, not sent as their own bytes.
        var body = new System.Text.Json.Nodes.JsonObject
        {
            ["proof"] = System.Text.Json.Nodes.JsonNode.Parse(proof),
            ["pin"] = pin,
        };
        return SendAsync(HttpMethod.Post, "/station/v1/session", body.ToJsonString(),
            proof: null, ct);
    }

    public Task<StationReply> CloseSessionAsync(byte[] proof, CancellationToken ct = default)
    {
        var body = new System.Text.Json.Nodes.JsonObject
        {
            ["proof"] = System.Text.Json.Nodes.JsonNode.Parse(proof),
        };
        return SendAsync(HttpMethod.Delete, "/station/v1/session", body.ToJsonString(),
            proof: null, ct);
    }

    /// <summary>Send a SIGNED command envelope. The envelope is sent as its own bytes — the
    /// signature covers those bytes, so they must not be re-serialized or pretty-printed.</summary>
    public Task<StationReply> CommandAsync(byte[] envelope,
        CancellationToken ct = default) =>
        SendAsync(HttpMethod.Post, "/station/v1/commands",
            System.Text.Encoding.UTF8.GetString(envelope), proof: null, ct);

    /// <summary>Single send path. Transport failures are folded into a status reply
    /// ('no_bridge', 'unreachable'); the caller must ask again rather than render
    /// anything as committed.</summary>
    public async Task<StationReply> SendAsync(HttpMethod method, string path,
        string? json = null, string? proof = null, CancellationToken ct = default)
    {
        int? port;
        // A failing port resolver counts as no bridge, but a cancellation the caller asked for
        // still propagates.
        try { port = await _port(ct).ConfigureAwait(false); }
        catch (Exception e) when (e is not OperationCanceledException || !ct.IsCancellationRequested)
        { port = null; }
        // With no port, no request is attempted at all.
        if (port is not { } p) return StationReply.TransportFailure("no_bridge");

        using var req = new HttpRequestMessage(method,
            $"http://127.0.0.1:{p}{path}");
        try
        {
            // GET calls pass null, so they carry no content.
            if (json is not null)
                req.Content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
            if (proof is not null) req.Headers.TryAddWithoutValidation(ProofHeader, proof);

            using var resp = await _http.SendAsync(req, ct).ConfigureAwait(false);
            var text = await resp.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
            return Parse((int)resp.StatusCode, text);
        }
        catch (Exception e) when ((e is HttpRequestException or IOException or TaskCanceledException)
                                  && !ct.IsCancellationRequested)
        {
            // HttpClient.Timeout surfaces as TaskCanceledException while ct is not cancelled, so a
            // timeout lands here as "unreachable". Caller cancellation and other exception types
            // propagate.
            return StationReply.TransportFailure("unreachable");
        }
    }

    internal static StationReply Parse(int http, string text)
    {
        System.Text.Json.Nodes.JsonObject? body = null;
        // Empty text, malformed JSON, or JSON that is not an object leaves body null instead of
        // throwing.
        try { body = System.Text.Json.Nodes.JsonNode.Parse(text) as System.Text.Json.Nodes.JsonObject; }
        catch (System.Text.Json.JsonException) { }

        var status = body is null ? null : Str(body, "status");
        var code = body is null ? null : Str(body, "code");
        // A fractional retryAfterSec is truncated through Long.
        var retry = body is not null && Long(body, "retryAfterSec") is { } r ? (int)r : (int?)null;

        // A status field in the body always wins over the HTTP code, so a 500 carrying
        // {"status":"committed"} reads as committed. Without one, 204 is committed, other 2xx are
        // committed only with an object body (200 with empty text gives "retry"), 409 is conflict,
        // 503 is retry, and everything else is rejected.
        if (status is null)
        {
            // No status field: derive one from the HTTP code.
            status = http switch
            {
                >= 200 and < 300 => http == 204 ? "committed"
                                    : body is null ? "retry" : "committed",
                409 => "conflict",
                503 => "retry",
                _ => "rejected",
            };
        }
        return new StationReply(http, status, code, retry, body);
    }

    /// <summary>
    /// Empty strings and non-string values both count as absent, so callers treat "" like a missing
    /// field.
    /// </summary>
    internal static string? Str(System.Text.Json.Nodes.JsonObject o, string key) =>
        o[key] is System.Text.Json.Nodes.JsonValue v && v.TryGetValue(out string? s)
        && s.Length > 0 ? s : null;

    /// <summary>
    /// Prefers an exact long and falls back to a truncated double, so 2.9 gives 2. A string such as
    /// "5" gives null.
    /// </summary>
    internal static long? Long(System.Text.Json.Nodes.JsonObject o, string key) =>
        o[key] is System.Text.Json.Nodes.JsonValue v && v.TryGetValue(out long l) ? l
        : o[key] is System.Text.Json.Nodes.JsonValue w && w.TryGetValue(out double d) ? (long)d
        : null;

    /// <summary>
    /// If any element fails to deserialize, the whole list comes back empty, not a partial list. A
    /// missing key or a non-array also gives an empty list.
    /// </summary>
    private static IReadOnlyList<T> List<T>(System.Text.Json.Nodes.JsonObject? body, string key)
    {
        if (body?[key] is not System.Text.Json.Nodes.JsonArray arr) return Array.Empty<T>();
        try
        { return arr.Deserialize<List<T>>(Json) ?? new List<T>(); }
        catch (System.Text.Json.JsonException) { return Array.Empty<T>(); }
    }

    public void Dispose()
    {
        if (_ownsHttp) _http.Dispose();
    }
}
