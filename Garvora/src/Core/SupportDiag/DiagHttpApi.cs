/*
 * Calls the support diagnostics server over HTTP: reads the current request, declines it, creates
 * a self-report, uploads the POS bundle and reports the bridge status. Each call goes through
 * SendAsync, which fetches a fresh API base and token from the auth delegate, sends JSON, and
 * either returns the parsed object or throws DiagHttpException with the status, the server's error
 * code and the Retry-After delay. Request and Str turn the loosely typed JSON into DiagRequest
 * fields, treating wrong types as absent.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json.Nodes;

namespace Garvora.Core.SupportDiag;

/// <summary>Отказ сервера диагностики: HTTP-статус, код из тела и пауза до повтора.</summary>
public sealed class DiagHttpException(int status, string code, int? retryAfterSec)
    : Exception($"diag http {status}: {code}")
{
    public int Status { get; } = status;
    public string Code { get; } = code;
    /// <summary>
    /// Whole seconds from a delta-form Retry-After header, rounded up; null when the header is
    /// missing or gives a date.
    /// </summary>
    public int? RetryAfterSec { get; } = retryAfterSec;
}

/// <summary>Ответ сервера на загрузку части кассы: номер обращения и, если нужен мост, куда ему выгружать.</summary>
public sealed record DiagUploadReply(string? Ref, string? BridgeUploadUrl, string? BridgeTicket);

/// <summary>
/// HTTP-клиент диагностики поддержки: текущий запрос, отказ, загрузка пакета кассы, самоотчёт и статус
/// моста. Адрес и токен берутся заново на каждый вызов.
/// </summary>
public sealed class DiagHttpApi(Func<CancellationToken, Task<DiagAuth>> auth, HttpClient? http = null)
{
    /// <summary>
    /// Used when no client is passed in; it is shared by all instances and times out after 60
    /// seconds.
    /// </summary>
    private static readonly HttpClient Shared = new() { Timeout = TimeSpan.FromSeconds(60) };
    private readonly HttpClient _http = http ?? Shared;

    /// <summary>Текущий запрос поддержки этому устройству; null — запроса нет.</summary>
    public async Task<DiagRequest?> CurrentAsync(string device, CancellationToken ct)
    {
        // The device name is escaped into the query string. The result is null on 204 or when the
        // body has no "request" object.
        var o = await SendAsync(HttpMethod.Get, "/remote/diag/current?device=" + Uri.EscapeDataString(device), null, ct)
            .ConfigureAwait(false);
        return o?["request"] is JsonObject r ? Request(r) : null;
    }

    /// <summary>Кассир отказал.</summary>
    public Task DeclineAsync(string requestId, CancellationToken ct) =>
        SendAsync(HttpMethod.Post, $"/remote/diag/{Uri.EscapeDataString(requestId)}/decline", new JsonObject(), ct);

    /// <summary>Самоотчёт: заводит обращение от имени кассы и возвращает его как запрос.</summary>
    public async Task<DiagRequest> CreateSelfAsync(string? note, string device, bool wantsBridge, CancellationToken ct)
    {
        // A null note is sent as JSON null.
        var o = await SendAsync(HttpMethod.Post, "/remote/diag/self",
            new JsonObject { ["note"] = note, ["device"] = device, ["bridge"] = wantsBridge }, ct).ConfigureAwait(false);
        // A success reply without a request object is turned into a server_reply error with status
        // 200.
        return o?["request"] is JsonObject r ? Request(r) : throw new DiagHttpException(200, "server_reply", null);
    }

    /// <summary>Загружает пакет кассы (строку JSON) по запросу.</summary>
    public async Task<DiagUploadReply> UploadAsync(string requestId, string bundle, CancellationToken ct)
    {
        // The bundle string is parsed back into a node, so text that is not valid JSON fails here,
        // before any request is sent.
        var o = await SendAsync(HttpMethod.Post, $"/remote/diag/{Uri.EscapeDataString(requestId)}/upload",
            JsonNode.Parse(bundle), ct).ConfigureAwait(false);
        var bridge = o?["bridge"] as JsonObject;
        // Missing bridge fields become null, which BridgeAsync treats as "unavailable:no_bridge".
        return new DiagUploadReply(Str(o?["ref"]), Str(bridge?["uploadUrl"]), Str(bridge?["ticket"]));
    }

    /// <summary>Сообщает серверу, чем кончилась выгрузка моста.</summary>
    public Task ReportBridgeAsync(string requestId, string status, CancellationToken ct) =>
        SendAsync(HttpMethod.Post, $"/remote/diag/{Uri.EscapeDataString(requestId)}/bridge",
            new JsonObject { ["status"] = status }, ct);

    /// <summary>Адрес API, куда уходят вызовы.</summary>
    public async Task<string> ApiBaseAsync(CancellationToken ct) => (await auth(ct).ConfigureAwait(false)).ApiBase;

    private async Task<JsonObject?> SendAsync(HttpMethod method, string path, JsonNode? body, CancellationToken ct)
    {
        // Auth is fetched on every call, so a renewed token or a changed base address applies from
        // the next request.
        var a = await auth(ct).ConfigureAwait(false);
        using var req = new HttpRequestMessage(method, a.ApiBase.TrimEnd('/') + path);
        if (a.IdToken is { Length: > 0 } token) req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        if (a.AdminWebBase is { Length: > 0 } origin) req.Headers.TryAddWithoutValidation("Origin", origin.TrimEnd('/'));
        if (body is not null) req.Content = new StringContent(body.ToJsonString(), Encoding.UTF8, "application/json");
        using var res = await _http.SendAsync(req, ct).ConfigureAwait(false);
        var text = await res.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
        JsonObject? parsed = null;
        // The body is parsed before the status is checked, so an error reply's "error" field can
        // be read; an empty body, invalid JSON or a non-object gives null.
        try { parsed = text.Length == 0 ? null : JsonNode.Parse(text) as JsonObject; }
        catch (System.Text.Json.JsonException) { }
        // 204 returns null before the success check, whatever the body contains.
        if (res.StatusCode == HttpStatusCode.NoContent) return null;
        if (res.IsSuccessStatusCode) return parsed;
        // A Retry-After of 1.2 seconds becomes 2.
        int? retry = res.Headers.RetryAfter?.Delta is { } d ? (int)Math.Ceiling(d.TotalSeconds) : null;
        // Without a string "error" field the code is derived from the status, for example
        // "http_503".
        throw new DiagHttpException((int)res.StatusCode, Str(parsed?["error"]) ?? "http_" + (int)res.StatusCode, retry);
    }

    /// <summary>
    /// The id is required. wantsBridge is true only for a JSON boolean true, and an unparseable
    /// expiresAt means the request has no expiry.
    /// </summary>
    private static DiagRequest Request(JsonObject r) => new(
        Str(r["id"]) ?? throw new DiagHttpException(200, "server_reply", null),
        Str(r["operatorName"]),
        r["wantsBridge"] is JsonValue b && b.TryGetValue<bool>(out var wants) && wants,
        Str(r["note"]),
        Str(r["expiresAt"]) is { } at && DateTimeOffset.TryParse(at, System.Globalization.CultureInfo.InvariantCulture,
            System.Globalization.DateTimeStyles.None, out var exp) ? exp : null);

    /// <summary>
    /// Only JSON strings count; numbers, booleans and objects give null.
    /// </summary>
    private static string? Str(JsonNode? n) => n is JsonValue v && v.TryGetValue<string>(out var s) ? s : null;
}
