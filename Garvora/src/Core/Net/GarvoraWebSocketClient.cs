/*
 * Runs one background loop, started by the constructor, that opens a fresh socket, fetches a new
 * ID token each time, receives until the socket closes, then waits and retries. Only the loop sets
 * `_socket`, and `SendTextAsync` reads it, so sends go to whichever connection is current. Whole
 * text messages go to `Dispatch`, which raises the raw event first and then the typed one.
 * `Dispose` cancels `_life`, which ends the loop, and aborts the open socket.
 */
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Garvora.Auth.Session;
using Garvora.Core.Support;

namespace Garvora.Core.Net;

/// <summary>A typed message of the cloud socket: <c>{"type": ..., "data": ...}</c>.</summary>
public sealed record WsMessage(string Type, JsonNode? Data);

/// <summary>
/// The cloud WebSocket (<c>{WsUrl}?token={id token}</c>). It connects on creation and reconnects
/// with a growing pause (1 s doubling to 30 s) until disposed. Every text frame is raised raw;
/// frames that are JSON objects with a <c>type</c> are also raised as <see cref="WsMessage"/>.
/// </summary>
public sealed class GarvoraWebSocketClient : IDisposable
{
    private readonly SessionManager _sessions;
    private readonly Func<string> _url;
    private readonly TimeSpan _keepAlive;
    private readonly TimeSpan _maxPause;
    private readonly ICoreLog? _log;
    private readonly CancellationTokenSource _life = new();
    /// <summary>
    /// A ClientWebSocket allows only one send in flight, so concurrent `SendTextAsync` callers
    /// queue here.
    /// </summary>
    private readonly SemaphoreSlim _sendLock = new(1, 1);
    private ClientWebSocket? _socket;
    private WsState _state;

    public GarvoraWebSocketClient(SessionManager sessions, Func<string> url, TimeSpan? keepAlive, TimeSpan? maxPause, ICoreLog? log)
    {
        _sessions = sessions;
        _url = url;
        _keepAlive = keepAlive ?? TimeSpan.FromSeconds(20);
        _maxPause = maxPause ?? TimeSpan.FromSeconds(30);
        _log = log;
        // Fire-and-forget: `RunAsync` catches its own connection failures, so the task is not
        // awaited.
        _ = Task.Run(RunAsync);
    }

    public WsState State => _state;

    public event Action<WsState>? StateChanged;
    public event Action<string>? RawMessageReceived;
    public event Action<WsMessage>? MessageReceived;

    /// <summary>Sends one text frame; false when the socket is not open or the send failed.</summary>
    public async Task<bool> SendTextAsync(string text, CancellationToken ct = default)
    {
        // Take a local copy so a reconnect that replaces `_socket` mid-call cannot switch the
        // socket this send uses.
        var ws = _socket;
        if (ws is null || _state != WsState.Open) return false;
        await _sendLock.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            await ws.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, ct).ConfigureAwait(false);
            return true;
        }
        catch (Exception ex) when (ex is WebSocketException or ObjectDisposedException or InvalidOperationException)
        {
            // The socket can close or be disposed by the loop after the state check; such failures
            // report false instead of throwing.
            return false;
        }
        finally { _sendLock.Release(); }
    }

    private async Task RunAsync()
    {
        var pause = TimeSpan.FromSeconds(1);
        var ct = _life.Token;
        while (!ct.IsCancellationRequested)
        {
            SetState(WsState.Connecting);
            // Declared inside the loop, so each attempt gets a new socket, disposed when the pass
            // ends; a ClientWebSocket cannot be reconnected.
            using var ws = new ClientWebSocket();
            ws.Options.KeepAliveInterval = _keepAlive;
            try
            {
                var token = await _sessions.CurrentIdTokenAsync(ct).ConfigureAwait(false);
                var url = _url();
                // A URL without a query gets `?token=`, one that already has a query gets
                // `&token=`; the token is escaped.
                var uri = new Uri(url + (url.Contains('?') ? "&" : "?") + "token=" + Uri.EscapeDataString(token));
                await ws.ConnectAsync(uri, ct).ConfigureAwait(false);
                _socket = ws;
                SetState(WsState.Open);
                // The backoff restarts only after a successful connect.
                pause = TimeSpan.FromSeconds(1);
                await ReceiveAsync(ws, ct).ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is not OperationCanceledException || !ct.IsCancellationRequested)
            {
                // Cancellation from `_life` goes to the break below; every other failure is logged
                // and retried.
                _log?.Warn("ws", "облачный сокет: " + ex.Message);
            }
            catch (OperationCanceledException) { break; }
            // Cleared before the Closed state is raised, so senders stop using the dead socket.
            _socket = null;
            SetState(WsState.Closed);
            try { await Task.Delay(pause, ct).ConfigureAwait(false); } catch (OperationCanceledException) { break; }
            // With the defaults the pauses run 1, 2, 4, 8, 16, 30, 30 seconds.
            pause = TimeSpan.FromTicks(Math.Min(pause.Ticks * 2, _maxPause.Ticks));
        }
        SetState(WsState.Closed);
    }

    private async Task ReceiveAsync(ClientWebSocket ws, CancellationToken ct)
    {
        // A message larger than 16 KB arrives in pieces, which `frame` gathers.
        var buffer = new byte[16 * 1024];
        using var frame = new MemoryStream();
        while (ws.State == WebSocketState.Open)
        {
            var r = await ws.ReceiveAsync(buffer, ct).ConfigureAwait(false);
            // A close returns to `RunAsync`, which treats it like a drop and reconnects.
            if (r.MessageType == WebSocketMessageType.Close) return;
            frame.Write(buffer, 0, r.Count);
            if (!r.EndOfMessage) continue;
            // Decoding only once the message is complete keeps multi-byte characters that span
            // pieces intact; `GetBuffer` avoids a copy, and `Length` bounds the valid bytes.
            var text = Encoding.UTF8.GetString(frame.GetBuffer(), 0, (int)frame.Length);
            frame.SetLength(0);
            // Binary messages are assembled but not raised.
            if (r.MessageType == WebSocketMessageType.Text) Dispatch(text);
        }
    }

    /// <summary>Raises a received text frame to the listeners; a listener's failure is logged, not thrown.</summary>
    internal void Dispatch(string text)
    {
        // Raw listeners run before parsing, and their failure does not stop the typed event.
        try { RawMessageReceived?.Invoke(text); }
        catch (Exception ex) { _log?.Warn("ws", "обработчик кадра", ex); }
        WsMessage? message = null;
        try
        {
            if (JsonNode.Parse(text) is JsonObject o && o["type"] is JsonValue t && t.TryGetValue<string>(out var type))
                message = new WsMessage(type, o["data"]?.DeepClone());
        }
        catch (JsonException) { }
        // Text that is not JSON, not an object, or has no string `type` goes only to raw
        // listeners.
        if (message is null) return;
        try { MessageReceived?.Invoke(message); }
        catch (Exception ex) { _log?.Warn("ws", "обработчик сообщения " + message.Type, ex); }
    }

    private void SetState(WsState s)
    {
        // Events fire on the loop's thread, and only when the state actually changes.
        if (_state == s) return;
        _state = s;
        StateChanged?.Invoke(s);
    }

    public void Dispose()
    {
        _life.Cancel();
        // Abort ends a pending receive at once rather than waiting for cancellation to reach it.
        _socket?.Abort();
    }
}
