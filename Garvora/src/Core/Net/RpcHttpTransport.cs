/*
 * `SendAsync` maps the route to a URL, posts the command, and turns the HTTP result into a
 * `CommandSendOutcome`. Failures that leave it unclear whether the server applied the command go
 * through `AfterLostAnswerAsync`, which asks `receipts` about the operation. Every delivered
 * answer passes through `Delivered`, which stores it in `_responses` for `TakeResponse` to remove.
 * When no HttpClient is given, a shared static one with a 30-second timeout is used.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Garvora.Core.Support;
using Garvora.Sync;

namespace Garvora.Core.Net;

/// <summary>
/// Sends journaled <c>rpc:{name}</c> commands to the endpoint <c>urlOf(name)</c> gives (a
/// <c>POST</c> of <c>{opId, type, entity, actor, payload, envelope}</c> with the ID token and the
/// operation id as idempotency key). The server's answer to a delivered command is kept until
/// its journal takes it (<see cref="TakeResponse"/>). When a send ends without an answer, the
/// endpoint's receipt of the operation decides: applied (delivered), never arrived (send again),
/// or unknown (broken).
/// </summary>
public sealed class RpcHttpTransport(
    Func<string, string?> urlOf,
    Func<Task<string?>> idToken,
    OpsReceiptHttp receipts,
    Func<string>? requestIds,
    HttpClient? http,
    ICoreLog? log) : ICommandTransport
{
    /// <summary>
    /// For example, the route "rpc:x" is looked up as "x"; a route without the prefix is looked up
    /// unchanged.
    /// </summary>
    private const string Prefix = "rpc:";
    /// <summary>
    /// Answers older than this are neither returned by `TakeResponse` nor kept by `Delivered`'s
    /// pruning.
    /// </summary>
    private static readonly TimeSpan KeepFor = TimeSpan.FromMinutes(10);
    private static readonly HttpClient Shared = new() { Timeout = TimeSpan.FromSeconds(30) };
    private readonly HttpClient _http = http ?? Shared;
    /// <summary>
    /// Keyed by operation id; a second delivery of the same id overwrites the first answer.
    /// </summary>
    private readonly ConcurrentDictionary<string, (string Json, DateTimeOffset At)> _responses = new(StringComparer.Ordinal);

    /// <summary>The server's answer to a delivered operation, once; null when there is none (or it is older than 10 minutes).</summary>
    public string? TakeResponse(string operationId) =>
        _responses.TryRemove(operationId, out var r) && DateTimeOffset.UtcNow - r.At <= KeepFor ? r.Json : null;

    public async Task<CommandSendResult> SendAsync(CommandRecord command, CancellationToken ct)
    {
        var name = command.Route.StartsWith(Prefix, StringComparison.Ordinal) ? command.Route[Prefix.Length..] : command.Route;
        // A null or empty URL rejects the command without making any request.
        if (urlOf(name) is not { Length: > 0 } url) return new CommandSendResult(CommandSendOutcome.Rejected, "no-route");
        string? token;
        try { token = await idToken().ConfigureAwait(false); }
        catch (Exception ex) when (ex is HttpRequestException or IOException or InvalidOperationException)
        {
            // A token failure means nothing was sent, so the outcome is NotSent; a null or empty
            // token sends with no Authorization header.
            return new CommandSendResult(CommandSendOutcome.NotSent, "no-token");
        }
        using var req = new HttpRequestMessage(HttpMethod.Post, url) { Content = new StringContent(Body(command), Encoding.UTF8, "application/json") };
        if (token is { Length: > 0 }) req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        // The operation id is the key, so every resend of one operation carries the same key.
        req.Headers.Add("Idempotency-Key", command.OperationId);
        // Each attempt gets its own request id.
        req.Headers.Add("X-Request-Id", requestIds?.Invoke() ?? Guid.NewGuid().ToString("N"));
        HttpResponseMessage res;
        try { res = await _http.SendAsync(req, ct).ConfigureAwait(false); }
        catch (HttpRequestException ex) when (ex.HttpRequestError is HttpRequestError.ConnectionError or HttpRequestError.NameResolutionError)
        {
            // Connection and name-resolution errors mean the request never reached the server, so
            // it can be sent again without asking for a receipt.
            return new CommandSendResult(CommandSendOutcome.NotSent, ex.HttpRequestError.ToString());
        }
        catch (Exception ex) when (ex is HttpRequestException or IOException || ex is TaskCanceledException && !ct.IsCancellationRequested)
        {
            // Other I/O failures, or a timeout (cancellation while the caller's token is not
            // cancelled), may have reached the server; the receipt decides. Cancellation by the
            // caller propagates.
            log?.Warn("rpc", $"{command.Route} {command.OperationId}: ответ не получен", ex);
            return await AfterLostAnswerAsync(url, command, ct).ConfigureAwait(false);
        }
        using (res)
        {
            var body = await res.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
            var status = (int)res.StatusCode;
            if (res.IsSuccessStatusCode) return Delivered(command.OperationId, body);
            // Conflict, 408, 429 and 5xx leave the result in doubt; for example a 503 whose
            // receipt is Found still counts as delivered, with the stored reply.
            if (res.StatusCode == HttpStatusCode.Conflict || status is 408 or 429 || status >= 500)
                return await AfterLostAnswerAsync(url, command, ct).ConfigureAwait(false);
            // Any other status, for example 400, is final: the code comes from the body's `code`
            // or `error`, else "http-400", and a non-empty body is kept as detail.
            return new CommandSendResult(CommandSendOutcome.Rejected, CodeOf(body) ?? "http-" + status, body.Length > 0 ? body : null);
        }
    }

    private async Task<CommandSendResult> AfterLostAnswerAsync(string url, CommandRecord command, CancellationToken ct)
    {
        // The receipt is asked at the same URL the command was posted to, under
        // `/ops/{operationId}`.
        var receipt = await receipts.FindAsync(url, command.OperationId, ct).ConfigureAwait(false);
        // A Found receipt without a reply is stored as an empty answer; Unknown marks the command
        // Broken rather than resending it or dropping it.
        return receipt.State switch
        {
            OpsReceiptState.Found => Delivered(command.OperationId, receipt.ReplyJson ?? ""),
            OpsReceiptState.Missing => new CommandSendResult(CommandSendOutcome.NotSent, "not-applied"),
            _ => new CommandSendResult(CommandSendOutcome.Broken, "no-answer"),
        };
    }

    private CommandSendResult Delivered(string operationId, string body)
    {
        var now = DateTimeOffset.UtcNow;
        // Expired entries are pruned on each delivery, so answers nobody takes do not pile up.
        foreach (var (key, value) in _responses)
            if (now - value.At > KeepFor) _responses.TryRemove(key, out _);
        _responses[operationId] = (body, now);
        return new CommandSendResult(CommandSendOutcome.Delivered, null, body);
    }

    /// <summary>
    /// Payload and envelope go in as JSON values, not as quoted strings.
    /// </summary>
    private static string Body(CommandRecord c) => new JsonObject
    {
        ["opId"] = c.OperationId,
        ["type"] = c.Type,
        ["entity"] = c.Entity,
        ["actor"] = c.Actor,
        ["payload"] = Parse(c.PayloadJson),
        ["envelope"] = Parse(c.EnvelopeJson),
    }.ToJsonString();

    private static JsonNode? Parse(string json)
    {
        // Blank text becomes JSON null; text that fails to parse is sent as a string value.
        if (string.IsNullOrWhiteSpace(json)) return null;
        try { return JsonNode.Parse(json); }
        catch (JsonException) { return JsonValue.Create(json); }
    }

    private static string? CodeOf(string body)
    {
        try
        {
            // `code` is preferred over `error`; a non-JSON body or an empty code gives null.
            return JsonNode.Parse(body) is JsonObject o && (o["code"] ?? o["error"]) is JsonValue v
                && v.TryGetValue<string>(out var s) && s.Length > 0 ? s : null;
        }
        catch (JsonException) { return null; }
    }
}
