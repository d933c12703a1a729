using System.Collections.Concurrent;
using System.Text.Json;
using System.Text.Json.Nodes;
using Garvora.Orders.Pay;

namespace Garvora.Core.Net;

/// <summary>
/// Hardware commands through the cloud socket, when neither the local nor a LAN bridge answers:
/// sends <c>{"type":"hardware","id","locationId","command","payload"}</c> and waits for the frame
/// <c>{"type":"hardware.result","id","data"}</c> with the same id (or <c>error</c>). No socket, a timeout or an
/// <c>error</c> throw <see cref="HardwareCommandException"/>, which the callers read.
/// </summary>
public sealed class WsHardwareRelay(Func<string, CancellationToken, Task<bool>> send, Func<string>? newId) : IHardwareCommands
{
    private readonly ConcurrentDictionary<string, TaskCompletionSource<JsonNode>> _waiting = new(StringComparer.Ordinal);
    private readonly Func<string> _newId = newId ?? (() => Guid.NewGuid().ToString("N"));

    public Task<JsonNode> SendAsync(string locationId, string command, JsonObject payload, TimeSpan timeout, CancellationToken ct = default) =>
        SendAsync(locationId, null, command, payload, timeout, ct);

    /// <summary>The frame carries <c>bridgeId</c>, so the cloud hands it to that bridge of the location.</summary>
    public Task<JsonNode> SendToBridgeAsync(string locationId, string bridgeId, string command, JsonObject payload, TimeSpan timeout,
        CancellationToken ct = default) => SendAsync(locationId, bridgeId, command, payload, timeout, ct);

    private async Task<JsonNode> SendAsync(string locationId, string? bridgeId, string command, JsonObject payload, TimeSpan timeout, CancellationToken ct)
    {
        var id = _newId();
        var tcs = new TaskCompletionSource<JsonNode>(TaskCreationOptions.RunContinuationsAsynchronously);
        _waiting[id] = tcs;
        try
        {
            var frame = new JsonObject
            {
                ["type"] = "hardware", ["id"] = id, ["locationId"] = locationId, ["command"] = command, ["payload"] = payload,
            };
            if (bridgeId is not null) frame["bridgeId"] = bridgeId;
            if (!await send(frame.ToJsonString(), ct).ConfigureAwait(false))
                throw new HardwareCommandException("cloud socket is not connected");
            return await tcs.Task.WaitAsync(timeout, ct).ConfigureAwait(false);
        }
        catch (TimeoutException e) { throw new HardwareCommandException("timeout", e); }
        finally { _waiting.TryRemove(id, out _); }
    }

    /// <summary>A raw frame of the cloud socket; only hardware results waited for are taken.</summary>
    public void OnFrame(string text)
    {
        JsonObject? o;
        try { o = JsonNode.Parse(text) as JsonObject; }
        catch (JsonException) { return; }
        if (o is null || o["type"] is not JsonValue tv || !tv.TryGetValue<string>(out var type) || type != "hardware.result" || o["id"] is not JsonValue idv
            || !idv.TryGetValue<string>(out var id) || !_waiting.TryRemove(id, out var tcs)) return;
        if (o["error"] is JsonValue err && err.TryGetValue<string>(out var message))
            tcs.TrySetException(new HardwareCommandException(message));
        else
            tcs.TrySetResult(o["data"]?.DeepClone() ?? new JsonObject());
    }
}
