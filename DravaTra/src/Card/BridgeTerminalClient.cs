/*
 * Every terminal call goes through SendAsync: it asks the subclass for the current link with
 * LinkAsync, sends the request with a client built from the link's fingerprint and the call's
 * timeout, and sorts what happened into Answered, NotDelivered or Broken. CallAsync turns that
 * reply into a TerminalOutcome whose arguments are Ok, NotSent, Value and Error, so the 4xx/5xx
 * split decides whether a caller may safely treat a failed charge as never made. StatusAsync and
 * PreauthSupportedAsync read their replies themselves. Subclasses supply LinkAsync and may
 * override Lost to forget a link that stopped answering.
 */
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json.Nodes;
using DravaTra.Hotel;
using Garvora.Core.Models;
using Garvora.Device.Bridge;
using Garvora.Print.Bridge;

namespace DravaTra.Card;

/// <summary>
/// The card terminal behind a bridge's HTTP API: <c>GET /terminal/status</c>, <c>POST /terminal/charge</c>,
/// <c>/terminal/reconcile</c>, <c>/terminal/preauth</c>, <c>/terminal/capture</c>, <c>/terminal/void</c> and
/// <c>GET /terminal/capabilities</c>. A call that waits on a person at the terminal gets 130 s, the others 35 s.
/// A request the bridge never received, or refused with a 4xx before the device, is marked not sent; a broken
/// exchange or a 5xx leaves the outcome unknown.
/// </summary>
public abstract class BridgeTerminalClient : ITerminalTransport
{
    /// <summary>
    /// Short is used by status, reconcile and capabilities; Long by charge, preauth, capture and
    /// void.
    /// </summary>
    private static readonly TimeSpan Short = TimeSpan.FromSeconds(35);
    private static readonly TimeSpan Long = TimeSpan.FromSeconds(130);

    /// <summary>The bridge to call now, or null with the reason there is none.</summary>
    protected abstract Task<(BridgeLink? Link, string? Why)> LinkAsync(CancellationToken ct);

    /// <summary>A request to the link never arrived (the bridge is gone or moved).</summary>
    protected virtual void Lost(BridgeLink link) { }

    public async Task<TerminalAvailability> StatusAsync(CancellationToken ct = default)
    {
        var (reply, why) = await SendAsync(HttpMethod.Get, "/terminal/status", null, Short, ct).ConfigureAwait(false);
        // With no link, why holds LinkAsync's reason; otherwise Reason gives the NotDelivered or
        // Broken text.
        if (reply is not BridgeHttpReply.Answered a)
            return new TerminalAvailability.Unknown(why ?? Reason(reply));
        var o = CardJson.Parse(a.Body);
        // Tested before the 2xx check, so a no_terminal error body means no terminal whatever the
        // status.
        if (a.Status == 404 || CardJson.Str(o?["error"]) == "no_terminal") return new TerminalAvailability.NoTerminal();
        if (a.Status is < 200 or > 299 || o is null) return new TerminalAvailability.Unknown($"HTTP {a.Status}");
        // The first device whose online flag is not false is taken, so a device without the flag
        // counts; e.g. [{online:false,id:"a"},{id:"b"}] picks "b". Without a devices array, the
        // reply object itself is the device.
        var device = o["devices"] is JsonArray list
            ? list.OfType<JsonObject>().FirstOrDefault(d => CardJson.Bool(d["online"]) != false)
            : o;
        // deviceId wins over id; a device with neither reads as no terminal.
        var id = device is null ? null : CardJson.Str(device["deviceId"]) ?? CardJson.Str(device["id"]);
        return device is null || id is null
            ? new TerminalAvailability.NoTerminal()
            : new TerminalAvailability.Available(new TerminalInfo(id, CardJson.Str(device["vendor"]), CardJson.Str(device["model"])));
    }

    /// <summary>
    /// Blank turns an empty device id into JSON null.
    /// </summary>
    public Task<TerminalOutcome<TerminalChargeResult>> ChargeAsync(TerminalChargeRequest req, CancellationToken ct = default) =>
        CallAsync("/terminal/charge", new JsonObject
        {
            ["opId"] = req.OpId, ["locationId"] = req.LocationId, ["amountMinor"] = req.AmountMinor, ["currency"] = req.Currency,
            ["orderId"] = req.OrderId, ["orderNumber"] = req.OrderNumber, ["deviceId"] = Blank(req.DeviceId), ["tip"] = req.TipMode,
        }, Long, TerminalChargeResult.From, ct);

    /// <summary>
    /// A missing status reads as "unknown"; the transaction is read only when it is an object.
    /// </summary>
    public Task<TerminalOutcome<TerminalTransactionStatus>> ReconcileAsync(string opId, string deviceId, CancellationToken ct = default) =>
        CallAsync("/terminal/reconcile", new JsonObject { ["opId"] = opId, ["deviceId"] = Blank(deviceId) }, Short,
            o => new TerminalTransactionStatus(CardJson.Str(o["status"]) ?? "unknown",
                o["transaction"] is JsonObject t ? TerminalChargeResult.From(t) : null), ct);

    public Task<TerminalOutcome<TerminalChargeResult>> PreauthAsync(TerminalPreauthRequest req, CancellationToken ct = default) =>
        CallAsync("/terminal/preauth", new JsonObject
        {
            ["opId"] = req.OpId, ["amountMinor"] = req.AmountMinor, ["currency"] = req.Currency,
            ["deviceId"] = Blank(req.DeviceId), ["reference"] = req.Reference,
        }, Long, TerminalChargeResult.From, ct);

    public Task<TerminalOutcome<TerminalCaptureResult>> CaptureAsync(TerminalCaptureRequest req, CancellationToken ct = default) =>
        CallAsync("/terminal/capture", new JsonObject
        {
            ["deviceId"] = Blank(req.DeviceId), ["opId"] = req.OpId, ["transactionId"] = req.TransactionId,
            ["amountMinor"] = req.AmountMinor, ["currency"] = req.Currency,
        }, Long, o => new TerminalCaptureResult(CardJson.Bool(o["approved"]) ?? false, CardJson.Long(o["amountMinor"]) ?? 0,
            CardJson.Str(o["rrn"]), CardJson.Str(o["message"])), ct);

    public Task<TerminalOutcome<TerminalVoidResult>> VoidAsync(string deviceId, string opId, string transactionId, CancellationToken ct = default) =>
        CallAsync("/terminal/void", new JsonObject { ["deviceId"] = Blank(deviceId), ["opId"] = opId, ["transactionId"] = transactionId },
            Long, o => new TerminalVoidResult(CardJson.Bool(o["approved"]) ?? false, CardJson.Str(o["message"])), ct);

    /// <summary>Whether the terminal can hold an amount on a card; null when the bridge cannot be asked. A bridge that does not know the question (404) cannot.</summary>
    public async Task<bool?> PreauthSupportedAsync(string? deviceId, CancellationToken ct = default)
    {
        // The device id is escaped and added only when it is not empty.
        var path = "/terminal/capabilities" + (string.IsNullOrEmpty(deviceId) ? "" : "?deviceId=" + Uri.EscapeDataString(deviceId));
        var (reply, _) = await SendAsync(HttpMethod.Get, path, null, Short, ct).ConfigureAwait(false);
        if (reply is not BridgeHttpReply.Answered a) return null;
        if (a.Status == 404) return false;
        // A 2xx reply without a boolean preauth field means false; any other non-404 status means
        // the answer is unknown.
        return a.Status is >= 200 and < 300 ? CardJson.Bool(CardJson.Parse(a.Body)?["preauth"]) ?? false : null;
    }

    private async Task<TerminalOutcome<T>> CallAsync<T>(string path, JsonObject body, TimeSpan timeout, Func<JsonObject, T> read, CancellationToken ct)
    {
        var (reply, why) = await SendAsync(HttpMethod.Post, path, body, timeout, ct).ConfigureAwait(false);
        switch (reply)
        {
            // No link and an undelivered request both mark the outcome as not sent; a broken
            // exchange leaves it unknown.
            case null: return new(false, true, default, why);
            case BridgeHttpReply.NotDelivered n: return new(false, true, default, n.Reason);
            case BridgeHttpReply.Broken b: return new(false, false, default, b.Reason);
        }
        // Only an Answered reply gets this far.
        var a = (BridgeHttpReply.Answered)reply;
        var o = CardJson.Parse(a.Body);
        if (a.Status is >= 200 and < 300)
            return o is null ? new(false, false, default, "bad reply") : new(true, false, read(o), null);
        var error = CardJson.Str(o?["message"]) ?? CardJson.Str(o?["error"]) ?? $"HTTP {a.Status}";
        // Under 500 counts as refused before the device; e.g. 409 is not sent, 502 is unknown. The
        // error text falls back from message to error to "HTTP 409".
        return new(false, a.Status < 500, default, error);
    }

    private async Task<(BridgeHttpReply? Reply, string? Why)> SendAsync(HttpMethod method, string path, JsonObject? body, TimeSpan timeout, CancellationToken ct)
    {
        var (link, why) = await LinkAsync(ct).ConfigureAwait(false);
        if (link is null) return (null, why ?? "no bridge");
        try
        {
            // A new client per call carries this call's timeout.
            using var http = LanHttp.Client(link.Fingerprint, timeout);
            using var req = new HttpRequestMessage(method, link.BaseUrl + path);
            if (body is not null) req.Content = new StringContent(body.ToJsonString(), Encoding.UTF8, "application/json");
            // An empty token sends no Authorization header.
            if (link.Token.Length > 0) req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", link.Token);
            using var resp = await http.SendAsync(req, ct).ConfigureAwait(false);
            return (new BridgeHttpReply.Answered((int)resp.StatusCode, await resp.Content.ReadAsStringAsync(ct).ConfigureAwait(false)), null);
        }
        catch (HttpRequestException ex) when (ex.HttpRequestError is HttpRequestError.ConnectionError or HttpRequestError.NameResolutionError
                                                  or HttpRequestError.SecureConnectionError)
        {
            // Connection, name resolution and TLS failures mean the request never arrived, so the
            // link is reported lost.
            Lost(link);
            return (new BridgeHttpReply.NotDelivered(Message(ex), ex), null);
        }
        catch (Exception ex) when (ex is HttpRequestException or IOException or OperationCanceledException)
        {
            // The caller's own cancellation is rethrown; any other cancellation here is the
            // client's timeout.
            ct.ThrowIfCancellationRequested();
            return (new BridgeHttpReply.Broken(ex is OperationCanceledException ? "timeout" : Message(ex)), null);
        }
    }

    private static string? Blank(string? s) => string.IsNullOrEmpty(s) ? null : s;

    /// <summary>
    /// Keeps the reason readable when the exception has no message.
    /// </summary>
    private static string Message(Exception ex) => string.IsNullOrEmpty(ex.Message) ? "network error" : ex.Message;

    /// <summary>
    /// A null reply (no link) reads as "no bridge".
    /// </summary>
    private static string Reason(BridgeHttpReply? r) => r switch
    {
        BridgeHttpReply.NotDelivered n => n.Reason,
        BridgeHttpReply.Broken b => b.Reason,
        _ => "no bridge",
    };
}
