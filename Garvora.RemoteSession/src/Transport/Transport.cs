/*
 * Keeps one relayed WebSocket session to a daemon alive. Each connection attempt fetches a fresh
 * URL, token and origin from RemoteEndpoints, sends the join, then runs a receive loop and a
 * heartbeat tick once per second. State changes are serialized through one unbounded work channel
 * drained by RunAsync; the receive loop, timers and public methods post work items to it. A
 * generation counter ties each timer and receive loop to one connection, so callbacks from a
 * replaced connection do nothing. Outgoing envelopes wait in OutQueue until the relay confirms the
 * join, and incoming frames are validated before they reach the listener through the delivery
 * callback.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Net.WebSockets;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Garvora.RemoteSession.Contract;

namespace Garvora.RemoteSession.Transport;

/// <summary>Where the client finds refreshable daemon coordinates for each
/// connection attempt. Application code supplies these providers.</summary>
public sealed record RemoteEndpoints(
    Func<CancellationToken, Task<string>> ApiBase,
    Func<CancellationToken, Task<string>> WsUrl,
    Func<CancellationToken, Task<string>> Token,
    /// <summary>Returns the allowed web app origin used as the Origin header,
    /// or null/blank for native clients.</summary>
    Func<CancellationToken, Task<string>> Origin,
    /// <summary>True when the connection should be rotated sooner.</summary>
    Func<bool> Yc);

/// <summary>
/// One client's ws connection to the daemon relay (ds-72 §4.3): reconnect
/// (backoff, attempt reset after 30 s stable, a token refresh per reconnect),
/// heartbeat (app-level ping every 20 s, dead after pong timeout 5 s),
/// scheduled rotation (110 min, 55 min when
/// <see cref="RemoteEndpoints.Yc"/> reports true, ±30 s jitter) and a priority-
/// aware send queue. Single consumer loop.
/// </summary>
public sealed class RsChannel
{
    /// <summary>
    /// Delay before retrying the pump when the queue still holds items that Peek did not release.
    /// </summary>
    public const long PumpMs = 50;
    private readonly string _handle;
    private readonly RemoteEndpoints _endpoints;
    private readonly IRsChannelListener _listener;
    private readonly Action<Action> _deliver;   // → UI-thread delivery
    private readonly Func<long> _now;           // ms
    private readonly Func<IRsSocket> _sockets;  // provides socket per generation
    private readonly Random _random;
    /// <summary>
    /// Work items run one at a time in RunAsync, so most state changes happen on that loop;
    /// completing the writer ends the loop for good.
    /// </summary>
    private readonly Channel<Func<Task>> _work = Channel.CreateUnbounded<Func<Task>>(
        new UnboundedChannelOptions { SingleReader = true });

    public OutQueue Queue { get; } = new(20, 40, 30, 60);
    public int InvalidFrames { get; private set; }
    public int Reconnects { get; private set; }

    private readonly string _role;
    private readonly string _peerRole;
    private IRsSocket? _ws;
    private volatile bool _joined;
    private volatile bool _closed;
    /// <summary>
    /// Incremented on each connect and each loss; timers and the receive loop capture it and
    /// compare against it to drop work from older connections.
    /// </summary>
    private int _gen;
    /// <summary>
    /// Backoff attempt index passed to Rs.ReconnectDelayMs; it is reset only after a connection
    /// stayed up for 30 s.
    /// </summary>
    private int _attempt;
    private long _openedAt;
    /// <summary>
    /// Time by which the pending pong must arrive, or 0 when no ping is outstanding.
    /// </summary>
    private long _pongDue;
    private long _nextPingAt;
    private long _rotateAt;
    /// <summary>
    /// Keeps more than one delayed pump from being scheduled at a time.
    /// </summary>
    private bool _pumpScheduled;
    /// <summary>
    /// Cancels the receive loop and handshake of the current connection; a new source is created
    /// for each attempt.
    /// </summary>
    private CancellationTokenSource? _connCts;

    public RsChannel(string handle, RemoteEndpoints endpoints, IRsChannelListener listener,
        Action<Action> deliver, Func<long> now, Func<IRsSocket>? sockets = null, Random? random = null,
        string role = "host")
    {
        _handle = handle;
        _endpoints = endpoints;
        _listener = listener;
        _deliver = deliver;
        _now = now;
        _sockets = sockets ?? (static () => new WebSocketRsSocket());
        _random = random ?? Random.Shared;
        _role = role;
        // Any role other than host expects host as its peer; this value is passed to frame
        // validation.
        _peerRole = role == "host" ? "operator" : "host";
        // The consumer loop starts here, but nothing connects until Open posts ConnectAsync.
        _ = Task.Run(RunAsync);
    }

    public bool IsClosed => _closed;

    // ── public API (any thread) ───────────────────────────────────────

    public void Open() => Exec(ConnectAsync);

    public void Send(JsonObject env, bool priority)
    {
        if (_closed) return;
        // The epoch comes from the envelope, or 0 when absent; the frame is queued even before the
        // join and sent once the pump finds a joined socket.
        Queue.Push(RsWire.Send(env), (int?)env["epoch"] ?? 0, priority, _now());
        Exec(PumpAsync);
    }

    /// <summary>Graceful end: send rs.leave best-effort, close the ws, stop
    /// all reconnect (ds-72 §4.3.2).</summary>
    public void Close()
    {
        if (_closed) return;
        // Set before queuing so that Send and reconnect scheduling stop at once, while the writer,
        // still open, accepts this final item.
        _closed = true;
        Exec(async () =>
        {
            // force stops the flush from scheduling a follow-up pump on a channel that is about to
            // complete.
            await PumpCoreAsync(force: true).ConfigureAwait(false);
            var s = _ws;
            if (s != null)
            {
                if (_joined) await TrySendAsync(s, RsWire.Leave()).ConfigureAwait(false);
                await s.CloseAsync("end").ConfigureAwait(false);
                s.Dispose();
            }
            _ws = null;
            _joined = false;
            _connCts?.Cancel();
            // Completing the writer lets RunAsync finish after this item; later Exec calls are
            // dropped.
            _work.Writer.TryComplete();
        });
    }

    // ── single consumer loop ──────────────────────────────────────────

    private void Exec(Func<Task> work) => _work.Writer.TryWrite(work);

    private async Task RunAsync()
    {
        await foreach (var work in _work.Reader.ReadAllAsync().ConfigureAwait(false))
        {
            try { await work().ConfigureAwait(false); }
            // The loop must be crash-proof: one throwing work item must not
            // kill the channel.
            catch (Exception ex) when (ex is not OutOfMemoryException) { }
        }
    }

    private void Later(long ms, Func<Task> work)
    {
        // Negative delays clamp to 0; the work goes back through Exec, so it still runs on the
        // single loop and is dropped if the channel has completed.
        _ = Task.Delay(TimeSpan.FromMilliseconds(Math.Max(0, ms)))
            .ContinueWith(_ => Exec(work), TaskScheduler.Default);
    }

    // ── negotiation ───────────────────────────────────────────────────

    private async Task ConnectAsync()
    {
        if (_closed) return;
        // Claims a new generation so that any earlier attempt or loop becomes stale.
        int myGen = ++_gen;
        string? urlText = null, token = null, origin = null;
        bool yc = false;
        try
        {
            // All three providers share one 30 s budget; any failure leaves the values null and
            // falls into the retry below.
            using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(30));
            yc = SafeYc();
            urlText = await _endpoints.WsUrl(timeout.Token).ConfigureAwait(false);
            token = await _endpoints.Token(timeout.Token).ConfigureAwait(false);
            origin = await _endpoints.Origin(timeout.Token).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is not OutOfMemoryException) { }
        // A missing URL or token counts as a failed attempt; a blank Origin is allowed.
        if (string.IsNullOrWhiteSpace(urlText) || string.IsNullOrWhiteSpace(token))
        {
            ScheduleReconnect();
            return;
        }
        // A URL that already has a query gets '&', otherwise '?', before type and token are
        // appended.
        char separator = urlText!.Contains('?') ? '&' : '?';
        string? normalizedOrigin = origin?.Trim().TrimEnd('/');
        if (normalizedOrigin != null &&
            !normalizedOrigin.StartsWith("https://", StringComparison.Ordinal) &&
            !normalizedOrigin.StartsWith("http://", StringComparison.Ordinal))
            normalizedOrigin = null;
        var socket = _sockets();
        // Cancels the previous connection's receive loop before the new token source is installed.
        _connCts?.Cancel();
        var cts = _connCts = new CancellationTokenSource();
        try
        {
            using var timeout = CancellationTokenSource.CreateLinkedTokenSource(cts.Token);
            // The handshake is limited to 15 s and is also cancelled if a newer connect cancels
            // cts.
            timeout.CancelAfter(TimeSpan.FromSeconds(15));
            var url = new Uri($"{urlText}{separator}type=remote&token={Uri.EscapeDataString(token!)}");
            await socket.ConnectAsync(url, normalizedOrigin, timeout.Token).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            socket.Dispose();
            // The failure goes through the loss path; with no socket stored, the attempt counter
            // is not reset before reconnecting.
            await LostAsync(myGen).ConfigureAwait(false);
            return;
        }
        // A Close or a newer attempt during the handshake wins, and this socket is dropped without
        // being stored.
        if (myGen != _gen || _closed) { socket.Abort(); socket.Dispose(); return; }
        _ws = socket;
        _openedAt = _now();
        _pongDue = 0;
        _nextPingAt = _openedAt + 20000;
        // Rotation comes after 110 min (6,600,000 ms), or 55 min when Yc returned true, plus
        // jitter in [-30 s, 30 s); for example, NextDouble 0.75 adds 15,000 ms.
        long rotateBase = yc ? 3300000 : 6600000;
        _rotateAt = _openedAt + rotateBase +
            (long)((_random.NextDouble() * 2 - 1) * 30000);
        // The join is sent directly, not queued; queued frames wait for rs.joined.
        bool join = await TrySendAsync(socket, RsWire.Join(_handle)).ConfigureAwait(false);
        if (!join) { await LostAsync(myGen).ConfigureAwait(false); return; }
        // Not awaited: the receive loop runs beside the work loop and posts each frame back into
        // it.
        _ = ReceiveLoopAsync(socket, myGen, cts.Token);
        // The first heartbeat tick comes after 1 s; the first ping goes out once 20 s have passed
        // since open.
        Later(1000, () => PingTickAsync(myGen));
    }

    private bool SafeYc()
    {
        try { return _endpoints.Yc(); } catch (Exception ex) when (ex is not OutOfMemoryException) { return false; }
    }

    private async Task ReceiveLoopAsync(IRsSocket ws, int myGen, CancellationToken ct)
    {
        try
        {
            while (!ct.IsCancellationRequested)
            {
                var text = await ws.ReceiveAsync(ct).ConfigureAwait(false);
                if (text == null) break;
                var captured = text;
                Exec(() => { OnText(myGen, captured); return Task.CompletedTask; });
            }
        }
        catch (Exception ex) when (ex is not OutOfMemoryException) { }
        // Whether the socket ended normally, failed or was cancelled, the loss is reported through
        // the loop; a stale generation makes it a no-op.
        Exec(() => LostAsync(myGen));
    }

    private void ScheduleReconnect()
    {
        if (_closed) return;
        // Each scheduled retry raises the attempt index; Reconnects counts scheduled retries, not
        // successful ones.
        long delay = Rs.ReconnectDelayMs(_attempt++, _random.NextDouble());
        Reconnects++;
        Later(delay, ConnectAsync);
    }

    /// <summary>Connection lost. <c>OnDisconnected</c> is delivered only when the
    /// session was joined (silent while still connecting — ds-72 §4.3.1).</summary>
    private Task LostAsync(int myGen)
    {
        // A stale generation means this loss was already handled, and after Close no reconnect may
        // start.
        if (myGen != _gen || _closed) return Task.CompletedTask;
        bool wasJoined = _joined;
        _joined = false;
        var ws = _ws;
        if (ws != null) { ws.Abort(); ws.Dispose(); }
        _ws = null;
        _gen++; // cancels the heartbeat loop of this connection
        // Pending frames are discarded, not resent on the next connection.
        Queue.Clear();
        // For example, a connection opened at 0 and lost at 31,000 resets the attempt to 0, so the
        // next delay uses index 0.
        if (ws != null && _now() - _openedAt >= 30000) _attempt = 0;
        // The listener hears of the disconnect only if the join had completed.
        if (wasJoined) _deliver(_listener.OnDisconnected);
        ScheduleReconnect();
        return Task.CompletedTask;
    }

    private async Task PingTickAsync(int myGen)
    {
        if (myGen != _gen || _closed || _ws is not { } ws) return;
        long now = _now();
        // For example, a ping at 40,000 sets the due time to 45,000; a tick at 46,000 with no
        // rs.pong treats the link as dead.
        if (_pongDue > 0 && _pongDue < now)
        {
            await LostAsync(myGen).ConfigureAwait(false);
            return;
        }
        if (now >= _rotateAt)
        {
            // Scheduled rotation (ds-72 §4.3.2): close the ws, then reconnect.
            await ws.CloseAsync("rotate").ConfigureAwait(false);
            // Rotation reuses the loss path, so the reconnect fetches a fresh token and backoff
            // applies as for any loss.
            await LostAsync(myGen).ConfigureAwait(false);
            return;
        }
        // Only one ping is outstanding at a time; the next one is set 20 s after this one.
        if (_pongDue == 0 && now >= _nextPingAt)
        {
            _pongDue = now + 5000;
            _nextPingAt = now + 20000;
            await TrySendAsync(ws, RsWire.Ping(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds())).ConfigureAwait(false);
        }
        // Reschedules itself each second until the generation changes or the channel closes.
        Later(1000, () => PingTickAsync(myGen));
    }

    // ── send pump ─────────────────────────────────────────────────────

    private Task PumpAsync() => PumpCoreAsync(false);

    private async Task PumpCoreAsync(bool force)
    {
        // Cleared first so that, after this run, exactly one new delayed pump can be scheduled.
        _pumpScheduled = false;
        // Nothing is sent before rs.joined; items stay in the queue.
        if (_ws is not { } ws || !_joined) return;
        while (true)
        {
            // Peek is given the current time and may return null while items remain, leaving them
            // for the delayed pump.
            var next = Queue.Peek(_now());
            if (next == null) break;
            // A failed send returns without Commit, so the item stays queued and no delayed pump
            // is scheduled.
            if (!await TrySendAsync(ws, next.Value.Text).ConfigureAwait(false)) return;
            Queue.Commit(next.Value.Text, next.Value.Control);
        }
        if (!force && !Queue.IsEmpty && !_pumpScheduled)
        {
            _pumpScheduled = true;
            Later(PumpMs, PumpAsync);
        }
    }

    private static async Task<bool> TrySendAsync(IRsSocket ws, string text)
    {
        try
        {
            // Each send is limited to 10 s; any failure, including a timeout, is returned as false
            // instead of thrown.
            using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(10));
            await ws.SendAsync(text, timeout.Token).ConfigureAwait(false);
            return true;
        }
        catch (Exception ex) when (ex is not OutOfMemoryException) { return false; }
    }

    // ── incoming ──────────────────────────────────────────────────────

    private void OnText(int myGen, string text)
    {
        // Frames from a replaced connection, or any that arrive after close, are ignored.
        if (myGen != _gen || _closed) return;
        // Frames longer than 65,536 chars are counted as invalid without being parsed.
        if (text.Length > 65536) { InvalidFrames++; return; }
        var root = RsJson.Parse(text);
        if (root == null || root.Value.ValueKind != System.Text.Json.JsonValueKind.Object)
        {
            InvalidFrames++;
            return;
        }
        string? type = J.Str(J.Get(root, "type"));
        // Types outside the server set are dropped silently and not counted.
        if (!Rs.In(Rs.ServerFrameTypes, type)) return;
        if (RsValidate.ServerFrame(root, _peerRole, [2]) != null)
        {
            InvalidFrames++;  // contract violation (§4.2)
            return;
        }
        switch (type)
        {
            case "rs.joined":
                // A join that confirms a different role ends the session as fatal join_denied.
                if (J.Str(J.Get(root, "role")) != _role) { CloseFatal("join_denied"); return; }
                _joined = true;
                bool peer = J.Bool(J.Get(root, "peer")) ?? false;
                _deliver(() => _listener.OnJoined(peer));
                // Frames queued before the join are flushed now.
                Exec(PumpAsync);
                break;
            case "rs.lease":
                long ttl = J.Long(J.Get(root, "ttlMs"));
                _deliver(() => _listener.OnLease(ttl));
                break;
            case "rs.peer":
                bool p = J.Bool(J.Get(root, "present")) ?? false;
                _deliver(() => _listener.OnPeer(p));
                break;
            case "rs.env":
                var env = J.Get(root, "env")!.Value;
                _deliver(() => _listener.OnEnvelope(env));
                break;
            case "rs.pong":
                // Clears the outstanding ping so the next tick does not declare the link dead.
                _pongDue = 0;
                break;
            case "rs.ended":
                string? end = J.Str(J.Get(root, "reason"));
                // Shuts down locally with no reconnect; the listener gets the reason and no error
                // code.
                Shutdown("ended");
                _deliver(() => _listener.OnClosed(end, null));
                break;
            case "rs.error":
                string code = J.Str(J.Get(root, "code")) ?? "";
                // Codes in Rs.WsFatalErrors end the session; other codes reach the listener as
                // relay errors, with seq null when absent.
                if (Rs.WsFatalErrors.Contains(code)) { CloseFatal(code); break; }
                string? kind = J.Str(J.Get(root, "kind"));
                int? seq = J.Get(root, "seq") is { } s ? J.Int(s) : null;
                _deliver(() => _listener.OnRelayError(code, kind, seq));
                break;
        }
    }

    private void CloseFatal(string code)
    {
        // Uses the same shutdown path as rs.ended but reports a code instead of a reason.
        Shutdown("fatal");
        _deliver(() => _listener.OnClosed(null, code));
    }

    private void Shutdown(string why)
    {
        // Runs on the loop, so state is cleared at once; the socket close is queued as the final
        // item, and then the writer completes.
        _closed = true;
        var ws = _ws;
        _ws = null;
        _joined = false;
        _connCts?.Cancel();
        Exec(async () =>
        {
            if (ws != null) { await ws.CloseAsync(why).ConfigureAwait(false); ws.Dispose(); }
            _work.Writer.TryComplete();
        });
    }
}
