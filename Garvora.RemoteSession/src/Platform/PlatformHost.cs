/*
 * Runs one remote session over a native window by wiring a relay channel to a NativeHostCore in
 * both directions: channel callbacks reach the core through Listener, and the core's outgoing
 * envelopes and backlog queries reach the channel through Out. Start begins watching the window,
 * opens the channel and starts a timer that ticks the core. Frame requests collect the UI tree and
 * capture pixels synchronously, encode on a background task under a lock, and post the result back
 * through the dispatcher. Snapshot, Execute and RequestFrame share _lastTree and _epochGeo, so
 * commands are resolved and rescaled against the most recent collection. When the core reports
 * Ended, Cleanup releases all of this state.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Garvora.RemoteSession.Contract;
using Garvora.RemoteSession.Coordinator;
using Garvora.RemoteSession.Frames;
using Garvora.RemoteSession.Host;
using Garvora.RemoteSession.Platform;
using Garvora.RemoteSession.Transport;

namespace Garvora.RemoteSession.Platform;

// Captured window pixels (BGRA) with their size, device pixel ratio and optional insets.
public sealed record WindowCapture(int Width, int Height, byte[] Bgra, double Dpr, Insets? Insets = null);

// Single-window host: scale, masks, node conversion, epoch lifecycle and frame
// requests over a native window. UI work goes through the dispatcher port;
// frame encoding runs on a background task.
public sealed class PlatformHost : IHostPlatform, IRemoteHostHandle, IHostSignals
{
    /// <summary>
    /// Timer period; with DirtyEveryTicks the core also gets a periodic OnDirty every 4 × 250 =
    /// 1000 ms, whether or not a Dirty signal arrived.
    /// </summary>
    public const long TickMs = 250;
    public const int DirtyEveryTicks = 4;   // periodic dirty ≤ ~1 s

    readonly RemoteHostPorts _ports;
    readonly Action<HostEvent> _onEvent;
    readonly Func<long> _now, _wallNow;
    readonly Func<Action, Task> _background;
    readonly RsChannel _channel;
    readonly NativeHostCore _core;

    public NativeHostCore Core => _core;
    public RsChannel Channel => _channel;

    /// <summary>
    /// Set only after a key frame captures successfully; delta frames, Snapshot and Execute all
    /// depend on it, and Cleanup clears it.
    /// </summary>
    FrameGeometry? _epochGeo;
    readonly FrameEncoder _encoder = new();
    readonly object _encodeLock = new();
    /// <summary>
    /// Tree from the latest RequestFrame or Snapshot; Execute maps a target's index in Nodes to the
    /// same index in Raw, so both lists must stay aligned.
    /// </summary>
    MarkedTree _lastTree;
    IDisposable? _timer;
    IDisposable? _watch;
    /// <summary>
    /// Counts every live tick and is never reset, so the dirty cadence is a simple modulo.
    /// </summary>
    int _ticks;
    /// <summary>
    /// Makes Start idempotent; a second call returns before opening anything again.
    /// </summary>
    bool _started;

    public PlatformHost(RemoteSessionInfo session, string handle, RemoteHostPorts ports,
        Action<HostEvent> onEvent)
    {
        _ports = ports;
        _onEvent = onEvent;
        // Default monotonic clock measured from construction, used when the ports supply no Now.
        var sw = System.Diagnostics.Stopwatch.StartNew();
        _now = ports.Now ?? (() => sw.ElapsedMilliseconds);
        _wallNow = ports.WallNow ?? (() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
        _background = ports.Background ?? (a => Task.Run(a));
        // Channel callbacks are marshalled through the dispatcher delegate, and Listener forwards
        // them into the core.
        _channel = new RsChannel(handle, ports.Endpoints, new Listener(this),
            a => ports.Dispatcher.Post(a), _now, ports.Sockets, null, "host");
        // The session expiry is converted to the monotonic clock before the core sees it; core
        // events go through HandleEvent so Cleanup runs before the caller's handler sees Ended.
        _core = new NativeHostCore(
            new HostConfig(session.Id, session.Scope, ports.Marks.App, MonoDeadline(session.ExpiresAt),
                DenyScreens: ports.Marks.DenyScreens),
            new Out(this), this, _now, e => HandleEvent(e), _wallNow);
    }

    public void Start()
    {
        if (_started) return;
        _started = true;
        _watch = _ports.Frames.Watch(this);
        // A missing window size at start is reported as hidden.
        Core.OnHidden(_ports.Frames.WindowSize() is null);
        _channel.Open();
        _timer = _ports.Dispatcher.StartTimer(TimeSpan.FromMilliseconds(TickMs), Tick);
    }

    void Tick()
    {
        // After the session ends, ticks stop touching the core until Cleanup disposes the timer.
        if (Core.IsEnded) return;
        Core.Tick();
        // For example, ticks 4, 8 and 12 mark the core dirty.
        if (++_ticks % DirtyEveryTicks == 0) Core.OnDirty();
    }

    public void Stop(string reason) => _ports.Dispatcher.Post(() => Core.Stop(reason));
    public void OnExpiresAt(long expiresAt) => _ports.Dispatcher.Post(() => Core.OnDeadline(MonoDeadline(expiresAt)));

    /// <summary>
    /// Adds the remaining wall-clock time to the monotonic now: if wallNow is 10,000, now is 5,000
    /// and wall is 70,000, the deadline is 65,000. A non-positive wall value yields 0.
    /// </summary>
    long MonoDeadline(long wall) =>
        wall <= 0 ? 0 : _now() + (wall - _wallNow());

    // ----- IHostSignals: any thread → UI thread -----
    void IHostSignals.Dirty() => _ports.Dispatcher.Post(() => { if (!Core.IsEnded) Core.OnDirty(); });
    void IHostSignals.Hidden(bool hidden) => _ports.Dispatcher.Post(() => { if (!Core.IsEnded) Core.OnHidden(hidden); });
    void IHostSignals.ClientInput() => _ports.Dispatcher.Post(() => { if (!Core.IsEnded) Core.OnClientInput(); });

    void HandleEvent(HostEvent e)
    {
        // Cleanup runs before the outer handler, so resources are released by the time it observes
        // the end.
        if (e is HostEvent.Ended) Cleanup();
        _onEvent(e);
    }

    // Runs once the session has ended: stops the timer and window watch,
    // closes the channel and drops every frame/tree reference.
    void Cleanup()
    {
        _timer?.Dispose();
        _timer = null;
        _watch?.Dispose();
        _watch = null;
        _channel.Close();
        _encoder.Release();
        _lastTree = null;
        _epochGeo = null;
    }

    // Captures the window on the UI thread and encodes the epoch frame on a
    // background task; failures and size changes are reported to the core.
    public void RequestFrame(int epoch, bool key, int quality)
    {
        WindowCapture? cap;
        FrameGeometry? g;
        // Without a window size, no frame can be produced, so the epoch fails.
        if (_ports.Frames.WindowSize() is not (var winW, var winH)) { _ports.Dispatcher.Post(() => Core.OnFrameFailed(epoch)); return; }
        if (key)
        {
            // A key frame derives fresh geometry from the current window size and quality; null
            // means no usable geometry, and the epoch fails.
            var fresh = FrameGeometry.Of(winW, winH, quality);
            if (fresh is null) { _ports.Dispatcher.Post(() => Core.OnFrameFailed(epoch)); return; }
            g = fresh!.Value;
        }
        else
        {
            // A delta frame needs the key frame's geometry at the same window size; otherwise a
            // geometry change is reported instead of a failure.
            if (_epochGeo is not { } eg || eg.WinW != winW || eg.WinH != winH)
            { _ports.Dispatcher.Post(() => Core.OnGeometryChanged()); return; }
            // Uses the encoder's last output size when it has one, so deltas match the key frame's
            // dimensions.
            g = eg with { W = _encoder.FrameW > 0 ? _encoder.FrameW : eg.W,
                          H = _encoder.FrameH > 0 ? _encoder.FrameH : eg.H };
        }

        // tree + masks collected on the UI thread, coherent with the capture.
        var tree = Collect(g!.Value);
        // Any capture exception except out-of-memory counts as no capture.
        try { cap = _ports.Frames.Capture(); }
        catch (Exception ex) when (ex is not OutOfMemoryException) { cap = null; }
        // The buffer must hold width × height × 4 BGRA bytes; for example, 800 × 600 needs
        // 1,920,000.
        if (cap is null || cap.Width != g!.Value.WinW || cap.Height != g!.Value.WinH
            || cap.Bgra.Length < cap.Width * cap.Height * 4)
        {
            // A size mismatch on a delta becomes a geometry change; a mismatch on a key frame, or
            // a short buffer, is a plain failure.
            if (cap is not null && !key && (cap.Width != g.Value.WinW || cap.Height != g.Value.WinH))
            { _ports.Dispatcher.Post(() => Core.OnGeometryChanged()); return; }
            _ports.Dispatcher.Post(() => Core.OnFrameFailed(epoch));
            return;
        }
        // Epoch geometry changes only after a key capture passes every check.
        if (key) _epochGeo = g;
        _lastTree = tree;
        // This generation is compared again inside the lock and again when the result returns; any
        // difference discards the work.
        int gen = _encoder.Generation;
        _background(() =>
        {
            EncodedFrame? f = null;
            try
            {
                // The encode lock serializes encoding jobs; the generation
                // re-check skips work for a session released in the meantime.
                lock (_encodeLock)
                    if (gen == _encoder.Generation)
                        f = _encoder.Encode(cap!, g!.Value, epoch, key, quality, tree.Masks, tree.Secure, gen);
            }
            catch (Exception ex) when (ex is not OutOfMemoryException) { f = null; }
            // The core only sees the result on the dispatcher, and it is dropped if the session
            // ended or the generation moved on.
            _ports.Dispatcher.Post(() =>
            {
                if (Core.IsEnded || gen != _encoder.Generation) return;   // expired/removed: ignore
                if (f is null) { Core.OnFrameFailed(epoch); return; }
                Core.OnFrame(f);
            });
        });
    }

    // Synchronous accessibility read; the frame size is reported only while
    // the window size still matches the epoch geometry.
    public HostSnapshot Snapshot()
    {
        // With no window or no key frame yet, an empty snapshot with -1 sizes is returned, and
        // _lastTree is cleared so Execute rejects targets.
        if (_ports.Frames.WindowSize() is not (var winW, var winH) || _epochGeo is not { } geo)
        { _lastTree = null; return new HostSnapshot(Array.Empty<UiNode>(), "app", null, true, -1, -1, false); }
        var tree = Collect(geo);
        _lastTree = tree;
        // Frame size is trustworthy only while the window still matches the epoch geometry.
        bool sizeOk = winW == geo.WinW && winH == geo.WinH;
        return new HostSnapshot(tree.Nodes, tree.Screen, tree.Focus, tree.AtRoot,
            sizeOk ? _encoder.FrameW : -1, sizeOk ? _encoder.FrameH : -1, tree.Secure);
    }

    // Command target coords are FRAME pixels; native bounds are device pixels.
    // Convert: /scale. The verdict is delivered on the UI thread.
    // Identity is checked against the exact snapshot tree.
    public void Execute(NativeCmd cmd, UiNode target, Action<Verdict> done)
    {
        // Local copy, so the tree cannot change between the identity lookup and the Raw lookup.
        var last = _lastTree;
        // The negated comparison also rejects a NaN scale, which would otherwise produce NaN
        // coordinates.
        if (last is not null && _epochGeo is { } g0 && !(g0.Scale <= 0))
        {
            double s = g0.Scale;
            UiNode? raw = null;
            if (target is not null)
            {
                // The target must be a node from the last collected tree; its index selects the
                // native node passed to the command port.
                int i = IndexOf(last.Nodes, target);
                if (i < 0) { done(new Verdict("stale_node", Reason: "node_detached")); return; }
                raw = last.Raw[i];
            }
            // With a scale of 0.5, the frame point (300, 100) becomes device point (600, 200), and
            // scroll deltas are scaled the same way.
            var f = cmd with
            {
                Pt = cmd.Pt is { } p ? new FramePoint(p.X / s, p.Y / s) : null,
                To = cmd.To is { } t ? new FramePoint(t.X / s, t.Y / s) : null,
                Dx = cmd.Dx / s, Dy = cmd.Dy / s,
            };
            // Asynchronous verdicts are posted to the dispatcher; a synchronous throw is answered
            // immediately as unsupported.
            try { _ports.Commands.Execute(f, raw, v => _ports.Dispatcher.Post(() => done(v))); }
            catch (Exception ex) when (ex is not OutOfMemoryException) { done(new Verdict("unsupported", Reason: "element")); }
        }
        else done(new Verdict("stale_node", Reason: "node_detached"));
    }

    // Releases the encoder's current session.
    public void StopCapture()
    {
        // Only the encoder is released; epoch geometry and the last tree stay as they are.
        _encoder.Release();
    }

    /// <summary>
    /// Reference identity is tried first, then == equality; the first match wins, and -1 means not
    /// found.
    /// </summary>
    static int IndexOf(System.Collections.Generic.IReadOnlyList<UiNode> nodes, UiNode n)
    {
        for (int i = 0; i < nodes.Count; i++) if (ReferenceEquals(nodes[i], n)) return i;
        for (int i = 0; i < nodes.Count; i++) if (nodes[i] == n) return i;
        return -1;
    }

    // ----- collection (UI thread): scale + masks + cap + sanitize + deny mark -----
    internal MarkedTree Collect(FrameGeometry g)
    {
        UiTreeSnapshot snap;
        // If tree collection fails, an empty snapshot is substituted so frames and snapshots still
        // proceed.
        try { snap = _ports.Tree.Collect(); }
        catch (Exception ex) when (ex is not OutOfMemoryException) { snap = new UiTreeSnapshot([], [], null, null, true, false); }
        return Mark(snap, g.Scale, _ports.Marks);
    }

    // Pure mapping from a collected tree to marked frame-space nodes.
    internal static MarkedTree Mark(UiTreeSnapshot snap, double scale, IRemoteMarks marks)
    {
        // For a secure window, no nodes, labels or masks are emitted, only the secure flag and a
        // fixed screen id.
        if (snap.Secure)
            return new MarkedTree([], [], [], "secure-window", null, snap.AtRoot, Secure: true);

        var nodes = new List<UiNode>();
        var raw = new List<UiNode>();
        var masks = new List<Box>();
        string? screen = null;
        int maxDepth = -1;

        foreach (var n in snap.Nodes)
        {
            // Output is capped at 2000 nodes.
            if (nodes.Count >= 2000) break;
            string? id = Sanitize(n.Id);
            // Skipped nodes are left out of both nodes and raw, which keeps the index mapping
            // aligned.
            if (id is null) continue;                 // only controls with a safe id
            // Depth can rise by at most one over the previous kept node and never above 64: after
            // depths 0 and 1, a claimed depth of 5 becomes 2. The first node is forced to 0.
            int depth = Math.Clamp(n.Depth, 0, Math.Min(64, maxDepth + 1));
            maxDepth = depth;
            bool deny = n.Deny || marks.DenyReason(id) is not null || RemoteTags.IsOwnUi(id);
            // A private node loses its label and its box is added to the masks.
            bool priv = n.Private || marks.IsPrivate(id) || id == "remote-support-code";
            string? label = priv ? null : n.Label?.Trim();
            // Labels are trimmed and cut to 128 characters, and a blank label becomes null.
            if (label is not null && label.Length > 128) label = label[..128];
            if (label is not null && label.Length == 0) label = null;

            var box = Scale(n.Bounds, scale);
            if (priv) masks.Add(box);                 // watermark covers private values
            // The first node with a deny screen sets the screen id.
            screen ??= marks.DenyScreenOf(id);
            // Roles outside the allowed set become "other", and unknown scroll values become null.
            nodes.Add(new UiNode(id, Rs.In(Rs.UiRoles, n.Role) ? n.Role : "other", depth,
                box, label, deny, priv, Rs.In(Rs.UiScroll, n.Scroll) ? n.Scroll : null));
            raw.Add(n);
        }
        foreach (var b in snap.Masks) masks.Add(Scale(b, scale));     // explicit masks→watermark too
        // Screen falls back from the deny screen, to the sanitized snapshot screen, to "app".
        string screenId = screen ?? Sanitize(snap.Screen) ?? "app";
        return new MarkedTree(nodes, raw, masks, screenId, Sanitize(snap.Focus), snap.AtRoot, Secure: false);
    }

    static Box Scale(Box b, double s)
    {
        const int lim = 100000;   // bounded finite int, never emitted raw
        // For example, X = 1000.4 with s = 1.5 gives 1500.6, which rounds to 1501; a negative
        // width or height clamps to 0.
        int x = Math.Clamp((int)Math.Round(b.X * s), -lim, lim);
        int y = Math.Clamp((int)Math.Round(b.Y * s), -lim, lim);
        int w = Math.Clamp((int)Math.Round(b.W * s), 0, lim);
        int h = Math.Clamp((int)Math.Round(b.H * s), 0, lim);
        return new Box(x, y, w, h);
    }

    static readonly Regex Junk = new(@"[^A-Za-z0-9_.:-]", RegexOptions.CultureInvariant);
    public static string? Sanitize(string? s)
    {
        if (string.IsNullOrEmpty(s)) return null;
        // Each disallowed character becomes '-', so "save button" becomes "save-button"; the
        // result is cut to 128 characters and kept only if it matches Rs.Tag.
        string c = Junk.Replace(s, "-");
        if (c.Length > 128) c = c[..128];
        return Rs.Tag.IsMatch(c) ? c : null;
    }

    sealed class Out(PlatformHost h) : IHostOut
    {
        /// <summary>
        /// Adapts the core's output port to the channel and its send queue, reading backlog age
        /// against the same monotonic clock.
        /// </summary>
        public void Send(JsonObject env, bool priority) => h._channel.Send(env, priority);
        public int BacklogBytes() => h._channel.Queue.BacklogBytes();
        public long BacklogAgeMs() => h._channel.Queue.BacklogAgeMs(h._now());
        public void DropBefore(int epoch) => h._channel.Queue.DropBefore(epoch);
    }

    sealed class Listener(PlatformHost h) : IRsChannelListener
    {
        public void OnJoined(bool peer) => h.Core.OnJoined(peer);
        public void OnDisconnected() => h.Core.OnDisconnected();
        public void OnLease(long ttlMs) => h.Core.OnLease(ttlMs);
        public void OnPeer(bool present) => h.Core.OnPeer(present);
        public void OnEnvelope(JsonElement env) => h.Core.OnEnvelope(env);
        public void OnRelayError(string code, string? kind, int? seq) => h.Core.OnRelayError(code);
        public void OnClosed(string? reason, string? fatalCode)
        {
            // A close with a reason ends the core with that reason; a close without one stops it
            // as "error".
            if (reason is not null) h.Core.OnEnded(reason);
            else h.Core.Stop("error");
        }
    }
}
