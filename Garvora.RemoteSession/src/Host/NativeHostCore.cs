/*
 * Channel events (join, peer, relay error, envelopes) and platform events (hidden, dirty, frames,
 * geometry) change flags and then call UpdateState or NewEpoch. Tick is the periodic driver: it
 * checks the end conditions, sends heartbeats, drops an undrainable backlog, requests at most one
 * frame at a time and flushes the log. NewEpoch resets the sequence, the mirror and acked cursors
 * and the result cache, and forces a key frame. The state becomes active only once an ack covers
 * the current key snapshot. Commands are gated, executed through the platform and answered once;
 * the answer is cached by epoch and seq so a repeated command gets the same reply.
 */
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Garvora.RemoteSession.Contract;

namespace Garvora.RemoteSession.Host;

/// <summary>
/// The native host's protocol engine for one session, driven on the UI thread: epochs and key
/// frames, px.meta / px.frame / ui.tree sequencing, the channel state (syncing, active, paused),
/// heartbeats, the ack-based mirror cursor, the command gate and its cmd.result, the run log and
/// the end of the session (deadline, setup budget, long pause, operator end, local stop).
/// </summary>
public sealed class NativeHostCore
{
    /// <summary>Starting (and best) frame quality; failures and backlog step it down.</summary>
    public const int TopQuality = 70;
    /// <summary>
    /// Pending log entries are emitted at least this often (ms), or sooner when a full batch builds
    /// up.
    /// </summary>
    private const long LogFlushMs = 5000;

    private readonly HostConfig _cfg;
    private readonly IHostOut _out;
    private readonly IHostPlatform _platform;
    private readonly Func<long> _now, _wallNow;
    private readonly Action<HostEvent> _emit;
    private readonly long _startedAt;
    /// <summary>
    /// Sent cmd.result bodies keyed by epoch and seq; _resultOrder keeps their insertion order so
    /// the oldest one is evicted past CmdResultCacheMax.
    /// </summary>
    private readonly List<LogEntry> _log = [];
    private readonly Dictionary<(int Epoch, int Seq), JsonObject> _results = [];
    private readonly Queue<(int, int)> _resultOrder = new();

    /// <summary>
    /// _needKey means the next frame must be a key frame, _inFlight means a frame request is
    /// outstanding, and _dirty means the screen changed since the last request.
    /// </summary>
    private bool _ended, _joined, _joinedOnce, _peer, _hidden, _activeOnce, _needKey, _inFlight, _dirty;
    /// <summary>
    /// _seq numbers envelopes within an epoch and restarts at 0 in NewEpoch; _fid keeps counting
    /// across epochs.
    /// </summary>
    private int _epoch, _seq, _fid, _stateRev, _treeRev, _quality = TopQuality;
    /// <summary>
    /// _pausedSince is -1 while not paused, else the time the current pause began.
    /// </summary>
    private long _deadline, _leaseUntil, _graceUntil, _holdUntil, _pausedSince = -1, _nextHb, _nextFrameAt, _nextTreeAt, _nextLogAt;
    /// <summary>
    /// _unackedSince marks when sent data began waiting for an ack (null when the viewer is caught
    /// up); _echo holds the operator's last heartbeat ts, returned in the next hb.
    /// </summary>
    private long? _unackedSince, _echo;
    private string? _snap, _lastTree, _state, _pauseReason;
    /// <summary>
    /// Snap stays null until a key frame is sent in the epoch, so Synced is false until then.
    /// </summary>
    private MirrorCursor _mirror = new(0, null!, 0, 0);
    private AppliedCursor? _applied;

    public NativeHostCore(HostConfig config, IHostOut output, IHostPlatform platform, Func<long> now,
        Action<HostEvent> onEvent, Func<long> wallNow)
    {
        _cfg = config; _out = output; _platform = platform; _now = now; _emit = onEvent; _wallNow = wallNow;
        _deadline = config.Deadline;
        // The setup budget in Tick counts from this moment.
        _startedAt = now();
        _nextLogAt = _startedAt + LogFlushMs;
    }

    public bool IsEnded => _ended;

    /// <summary>The epoch frames are currently sent in; 0 before the operator first joined.</summary>
    public int Epoch => _epoch;

    // ---- channel events ----

    public void OnJoined(bool peer)
    {
        if (_ended) return;
        _joined = _joinedOnce = true;
        _peer = peer;
        _state = null; // the relay may have missed the last state: send it again
        // With a viewer present, a new epoch starts with a fresh key frame; without one, only the
        // state is recomputed.
        if (peer) NewEpoch(); else UpdateState();
    }

    public void OnDisconnected() { if (_ended) return; _joined = false; UpdateState(); }

    public void OnPeer(bool present)
    {
        if (_ended) return;
        _peer = present;
        // A (re)joining viewer starts from a fresh key frame.
        if (present) NewEpoch(); else UpdateState();
    }

    /// <summary>
    /// The lease runs ttlMs from now; valid envelopes also extend it, but only forward.
    /// </summary>
    public void OnLease(long ttlMs) => _leaseUntil = _now() + ttlMs;

    public void OnRelayError(string code)
    {
        if (_ended) return;
        if (code == "peer_absent") OnPeer(false);
        else if (code == "rate_limited") LowerQuality();
        // Frames the relay could not deliver leave the viewer with a gap: resync.
        else if (code is "undelivered" or "delivery_unknown" && _peer) NewEpoch();
    }

    /// <summary>
    /// A remote end sends no "end" back; only a local Stop does.
    /// </summary>
    public void OnEnded(string reason) => Finish(reason, local: false);

    public void OnEnvelope(JsonElement env)
    {
        if (_ended) return;
        var kind = J.Str(J.Get(env, "kind"));
        var epoch = J.Int(J.Get(env, "epoch"));
        var seq = J.Int(J.Get(env, "seq"));
        var body = J.Get(env, "body");
        // An invalid envelope is dropped, except that a cmd with seq 1 or more still gets an
        // "invalid" result. kind, epoch and seq were read before validation, so they may not be
        // meaningful.
        if (RsValidate.Envelope(env, "operator", [Rs.ProtocolV2]) is not null)
        {
            if (kind == "cmd" && seq >= 1) Result(epoch, seq, new Verdict("invalid"), null, null);
            return;
        }
        // Any valid envelope shows the operator alive for the lease span.
        _leaseUntil = Math.Max(_leaseUntil, _now() + Rs.LeaseMs);
        switch (kind)
        {
            case "hb":
                // Kept so the next heartbeat in Tick can echo it back as "echo".
                _echo = J.Long(J.Get(body, "ts"));
                break;
            case "ack":
                OnAck(epoch, new AckBody(J.Str(J.Get(body, "snap"))!, J.Int(J.Get(body, "lastSeq")), J.Str(J.Get(body, "err"))!));
                break;
            case "resync.req":
                // The viewer asked for a resync, so a new epoch and key frame follow.
                NewEpoch();
                break;
            case "cmd":
                OnCommand(epoch, seq, body!.Value);
                break;
            case "end":
                Finish(J.Str(J.Get(body, "reason"))!, local: false);
                break;
        }
    }

    // ---- platform events ----

    public void OnHidden(bool hidden)
    {
        if (_ended) return;
        _hidden = hidden;
        // Returning from hidden marks the screen dirty, since nothing was streamed while hidden.
        if (!hidden) _dirty = true;
        UpdateState();
    }

    public void OnDirty() => _dirty = true;

    /// <summary>The local user touched the window: operator input is held for a moment.</summary>
    public void OnClientInput()
    {
        if (_ended) return;
        // The operator's input is held for ClientInputHoldMs from the local touch.
        _holdUntil = _now() + Rs.ClientInputHoldMs;
        // Only an active channel announces the hold at once; other states carry holdMs in their
        // next state frame.
        if (_state == "active") SendState();
    }

    /// <summary>
    /// A deadline of 0 or less turns off the expiry check in Tick.
    /// </summary>
    public void OnDeadline(long deadline) => _deadline = deadline;

    public void OnGeometryChanged()
    {
        if (_ended) return;
        // A frame captured at the old geometry carries the old epoch and is dropped in OnFrame, so
        // the outstanding request is cleared here.
        _inFlight = false;
        NewEpoch();
    }

    public void OnFrameFailed(int epoch)
    {
        _inFlight = false;
        // The outstanding request is always cleared, but a failure from an older epoch or after
        // the end changes nothing else.
        if (_ended || epoch != _epoch) return;
        LowerQuality();
        _dirty = true;
    }

    public void OnFrame(EncodedFrame f)
    {
        _inFlight = false;
        // A frame is dropped when it belongs to an older epoch or its key flag is not what is
        // needed, such as a delta frame arriving while a key frame is due.
        if (_ended || f.Epoch != _epoch || f.Key != _needKey) return;
        var batches = FramePlanner.Pack(f.Tiles);
        // A key frame goes out in at most three parts; a larger one is retried at lower quality.
        if (batches is null || (f.Key && batches.Count > 3)) { OnFrameFailed(f.Epoch); return; }
        // An empty frame sends nothing and leaves the pacing untouched.
        if (batches.Count == 0) return;
        var now = _now();
        if (f.Key)
        {
            // The snap id is "px", the epoch and a dash, followed by 16 hex digits of a new GUID,
            // for example "px3-" plus the digits.
            _snap = "px" + _epoch + "-" + Guid.NewGuid().ToString("N")[..16];
            var meta = new JsonObject
            {
                ["snap"] = _snap, ["w"] = f.W, ["h"] = f.H, ["dpr"] = Math.Clamp(f.Dpr, Rs.PxDprMin, Rs.PxDprMax),
                ["orientation"] = f.Orientation, ["addr"] = new JsonArray([.. _cfg.AddrOrDefault.Select(a => (JsonNode)a)]),
            };
            if (f.Insets is { } i) meta["insets"] = new JsonObject
            {
                ["top"] = Inset(i.Top), ["right"] = Inset(i.Right), ["bottom"] = Inset(i.Bottom), ["left"] = Inset(i.Left),
            };
            // px.meta takes the next seq ahead of the frame parts, so it comes first in the
            // snapshot.
            Send("px.meta", meta, ++_seq);
        }
        // Every part of this frame shares one fid.
        _fid++;
        for (var p = 0; p < batches.Count; p++)
        {
            var b = batches[p];
            var body = new JsonObject
            {
                ["fid"] = _fid, ["key"] = f.Key, ["w"] = f.W, ["h"] = f.H,
                ["tiles"] = new JsonArray([.. b.Select(t => (JsonNode)new JsonObject
                {
                    ["x"] = t.X, ["y"] = t.Y, ["w"] = t.W, ["h"] = t.H, ["type"] = t.Type, ["len"] = t.Bytes.Length,
                })]),
            };
            // Only a multi-part key frame carries its part index and count.
            if (f.Key && batches.Count > 1) body["part"] = new JsonObject { ["i"] = p, ["n"] = batches.Count };
            // Tile bytes are concatenated in tile order; each tile's "len" lets the receiver split
            // them apart again.
            SendBinary("px.frame", [.. b.SelectMany(t => t.Bytes)], null, body);
        }
        // The mirror now records the key snapshot and the seq it ended at, which Synced compares
        // acks against.
        if (f.Key) { _needKey = false; _mirror = new MirrorCursor(_epoch, _snap!, _seq, _seq); }
        // The operator may click what it sees: the tree follows every key frame, else at most 2/s.
        if (f.Key || now >= _nextTreeAt) SendTree(force: f.Key);
        // Pacing: at most PxFpsMax frames a second and PxBytesPerSec bytes a second.
        _nextFrameAt = now + Math.Max(1000 / Rs.PxFpsMax, f.Bytes * 1000L / Rs.PxBytesPerSec);
        // While the backlog stays under four chunks, quality recovers by 5 per frame up to
        // TopQuality, for example from 30 to 35.
        if (_out.BacklogBytes() < Rs.ChunkMaxBytes * 4) _quality = Math.Min(TopQuality, _quality + 5);
    }

    // ---- timer ----

    public void Tick()
    {
        if (_ended) return;
        var now = _now();
        // A deadline of 0 or less never expires.
        if (_deadline > 0 && now >= _deadline) { Stop("expired"); return; }
        // The session ends if it has not been active once within SetupBudgetMs of the start.
        if (!_activeOnce && now - _startedAt > Rs.SetupBudgetMs) { Stop("setup_timeout"); return; }
        if (_pausedSince >= 0 && now - _pausedSince > Rs.PauseEndMs)
        {
            // A pause longer than PauseEndMs ends the run as operator_gone when the operator went
            // offline, and as host_gone for the host_offline and host_hidden pauses.
            Stop(_pauseReason == "operator_offline" ? "operator_gone" : "host_gone");
            return;
        }
        if (_joined && now >= _nextHb)
        {
            // Heartbeats go out every HeartbeatMs, and only while joined.
            _nextHb = now + Rs.HeartbeatMs;
            var hb = new JsonObject { ["ts"] = _wallNow(), ["visible"] = !_hidden };
            if (_echo is { } e) hb["echo"] = e;
            Send("hb", hb, null);
        }
        // A backlog the link cannot drain is dropped: the viewer resyncs at lower quality.
        if (_epoch > 0 && (_out.BacklogAgeMs() > Rs.SendQueueMaxAgeMs || _out.BacklogBytes() > Rs.SendQueueMaxBytes))
        {
            // Dropping the old epoch discards the queued output through DropBefore and restarts
            // the stream at a lower quality.
            LowerQuality();
            NewEpoch();
        }
        // A frame is requested only while streaming, with none outstanding, once the pacing time
        // has passed, and when a key frame is due or the screen changed.
        if (Streaming && !_inFlight && now >= _nextFrameAt && (_needKey || _dirty))
        {
            _inFlight = true;
            // _dirty is cleared before the request, so a change during capture sets it again and
            // triggers another frame.
            _dirty = false;
            _platform.RequestFrame(_epoch, _needKey, _quality);
        }
        if (_log.Count >= Rs.LogBatchMax || (_log.Count > 0 && now >= _nextLogAt)) FlushLog();
    }

    /// <summary>Local end: tells the operator why, then ends the run.</summary>
    public void Stop(string reason)
    {
        if (_ended) return;
        // An unknown reason is sent and reported as "error".
        var r = Rs.In(Rs.EndReasons, reason) ? reason : "error";
        // The operator is told only if it ever joined.
        if (_joinedOnce) Send("end", new JsonObject { ["reason"] = r }, null);
        Finish(r, local: true);
    }

    // ---- internals ----

    private bool Streaming => _joined && _peer && !_hidden && _epoch > 0;

    /// <summary>
    /// Synced needs an ack in the same epoch and snap that reaches the key snapshot's end. For
    /// example, if the key frame ended at seq 3, an ack with lastSeq 2 is not synced but lastSeq 3
    /// is.
    /// </summary>
    private bool Synced => _applied is { } a && _mirror.Snap is not null && _mirror.SnapEndSeq >= 1
        && a.Epoch == _mirror.Epoch && a.Snap == _mirror.Snap && a.Seq >= _mirror.SnapEndSeq;

    /// <summary>
    /// Gives the command verdict a snapshot of the pause, lease, deadline, grace, hold and cursor
    /// state.
    /// </summary>
    private HostGateState Gate() => new(_now(), _state == "paused", _leaseUntil, _deadline, _activeOnce,
        _graceUntil, _holdUntil, _mirror, _applied!, _unackedSince);

    private void NewEpoch()
    {
        _epoch++;
        _seq = 0;
        _needKey = true;
        _snap = _lastTree = null;
        _mirror = new MirrorCursor(_epoch, null!, 0, 0);
        _applied = null;
        _unackedSince = null;
        // Cached results are cleared so an answer never carries over into a new epoch.
        _results.Clear();
        _resultOrder.Clear();
        // Queued output from earlier epochs is discarded.
        _out.DropBefore(_epoch);
        UpdateState();
    }

    private void OnAck(int epoch, AckBody ack)
    {
        // The viewer could not use what it got: start over from a key frame.
        if (ack.Err is not null) { NewEpoch(); return; }
        // An ack that AppliedCursorOf cannot match to the mirror is ignored.
        if (Barriers.AppliedCursorOf(_mirror, Rs.ProtocolV2, epoch, ack) is not { } applied) return;
        // An ack that is older than or equal to the known one on the same snapshot is ignored, so
        // the cursor never moves back.
        if (_applied is { } old && old.Epoch == applied.Epoch && old.Snap == applied.Snap && old.Seq >= applied.Seq) return;
        _applied = applied;
        // The unacked timer clears once the viewer has applied everything sent, and otherwise
        // restarts at now.
        _unackedSince = applied.Seq >= _mirror.SentSeq ? null : _now();
        UpdateState();
    }

    private void OnCommand(int epoch, int seq, JsonElement body)
    {
        // A repeated command is answered from the cache and not executed again; the clone leaves
        // the cached body untouched.
        if (_results.TryGetValue((epoch, seq), out var cached)) { Send("cmd.result", (JsonObject)cached.DeepClone(), null); return; }
        var snap = _platform.Snapshot();
        var view = new NativeHostView(Gate(), _cfg.Scope, snap.W, snap.H, _cfg.AddrOrDefault, snap.Screen,
            _cfg.DenyScreensOrEmpty, snap.AtRoot, snap.Focus, snap.Nodes);
        // The verdict weighs the gate, the scope, the denied screens and the current node tree
        // together.
        var verdict = Barriers.NativeCommandVerdict(view, epoch, body)!;
        var op = J.Str(J.Get(body, "op"));
        // A refused command is answered at once, and its op and screen go into the log entry.
        if (verdict.Outcome != "ok") { Result(epoch, seq, verdict, op, snap.Screen); return; }
        var cmd = NativeCmd.From(body);
        // The target is resolved from the snapshot the verdict was made on.
        var target = Resolve(snap.Nodes, verdict.Target, cmd.Pt);
        // The result is sent when the platform reports back; a non-ok outcome from the platform
        // replaces the verdict, and a report after the end is ignored.
        _platform.Execute(cmd, target!, v =>
        {
            if (_ended) return;
            _dirty = true;
            Result(epoch, seq, v.Outcome == "ok" ? verdict : v, op, snap.Screen);
        });
    }

    // The node a verdict names: with a point, the one with that tag on the hit chain.
    private static UiNode? Resolve(IReadOnlyList<UiNode> nodes, string? tag, FramePoint? pt)
    {
        // Without a tag, the node hit at the point is used, if any is hit.
        if (tag is null) return pt is { } p && Barriers.UiHitTest(nodes, p) is >= 0 and var hit ? nodes[hit] : null;
        // With a tag, the first node with that id is used, and when a point is given it must also
        // be on the hit chain.
        var chain = pt is { } q ? Barriers.HitChain(nodes, q) : null;
        for (var i = 0; i < nodes.Count; i++)
            if (nodes[i].Id == tag && (chain is null || chain.Contains(i))) return nodes[i];
        return null;
    }

    private void Result(int epoch, int seq, Verdict v, string? op, string? screen)
    {
        // An unknown outcome is reported as "unsupported". A reason is kept only if it is listed
        // for that outcome, else the first listed reason is used; an outcome with no list carries
        // no reason.
        var outcome = Rs.In(Rs.CmdOutcomes, v.Outcome) ? v.Outcome : "unsupported";
        string? reason = Rs.CmdReasons.TryGetValue(outcome, out var reasons)
            ? (Rs.In(reasons, v.Reason) ? v.Reason : reasons[0]) : null;
        var body = new JsonObject { ["ref"] = seq, ["outcome"] = outcome };
        if (reason is not null) body["reason"] = reason;
        Send("cmd.result", body, null);
        _results[(epoch, seq)] = (JsonObject)body.DeepClone();
        _resultOrder.Enqueue((epoch, seq));
        // Once the cache exceeds CmdResultCacheMax, the oldest result is evicted.
        if (_resultOrder.Count > Rs.CmdResultCacheMax) _results.Remove(_resultOrder.Dequeue());
        // Only known command ops are logged.
        if (Rs.In(Rs.CommandOps, op))
            _log.Add(new LogEntry(_wallNow(), op!, outcome, reason, v.Target, screen is null ? null : "/" + screen));
    }

    private void SendTree(bool force)
    {
        var snap = _platform.Snapshot();
        var json = RsJson.Text(RsWire.TreeJson(snap.Nodes));
        // The next tree is due after 1000 / UiTreePerSec ms, whether or not this one is sent.
        _nextTreeAt = _now() + 1000 / Rs.UiTreePerSec;
        // An unchanged tree is skipped unless a key frame forces it.
        if (!force && json == _lastTree) return;
        var raw = Encoding.UTF8.GetBytes(json);
        var packed = RsBytes.DeflateRaw(raw);
        // A tree that is too large once compressed, or whose expansion ratio is too high, is not
        // sent; _lastTree stays as it was, so the next call tries again.
        if (packed.Length > Rs.WsMessageMaxBytes || raw.Length > packed.Length * (long)Rs.InflateRatioMax) return;
        _lastTree = json;
        var body = new JsonObject { ["rev"] = ++_treeRev, ["n"] = snap.Nodes.Count };
        // The screen name is sent only when it matches the Rs.Tag pattern; a null screen is tested
        // as an empty string.
        if (Rs.Tag.IsMatch(snap.Screen ?? "")) body["screen"] = snap.Screen;
        SendBinary("ui.tree", packed, raw.Length, body);
    }

    private void SendBinary(string kind, byte[] bytes, int? raw, JsonObject body)
    {
        // The parts take consecutive seqs from _seq + 1; for example, with _seq at 4, three parts
        // use 5, 6 and 7, leaving _seq at 7.
        var parts = RsWire.Binary(_cfg.SessionId, _epoch, kind, _seq + 1, bytes, raw, body);
        _seq += parts.Count;
        foreach (var e in parts) _out.Send(e, false);
        _mirror = _mirror with { SentSeq = _seq };
        // The unacked timer starts only if it is not already running.
        _unackedSince ??= _now();
    }

    /// <summary>
    /// Before the first epoch the envelope epoch is raised to 1; kinds in Rs.PriorityKinds are sent
    /// as priority.
    /// </summary>
    private void Send(string kind, JsonObject body, int? seq) =>
        _out.Send(RsWire.Envelope(_cfg.SessionId, Math.Max(1, _epoch), kind, body, seq), Rs.PriorityKinds.Contains(kind));

    /// <summary>Works out the channel state; on a change tells the operator and the window.</summary>
    private void UpdateState()
    {
        // The first match wins: host offline, then hidden, then operator offline, then active if
        // synced, else syncing.
        var (state, reason) = !_joined ? ("paused", "host_offline") : _hidden ? ("paused", "host_hidden")
            : !_peer ? ("paused", "operator_offline") : Synced ? ("active", (string?)null) : ("syncing", null);
        // Nothing is reported before the first join, or when the state and reason did not change.
        if (!_joinedOnce || (state == _state && reason == _pauseReason)) return;
        var now = _now();
        // The pause start is kept when a pause only changes its reason, so Tick's PauseEndMs check
        // counts from the first pause.
        if (state == "paused") { if (_pausedSince < 0) _pausedSince = now; }
        else if (_pausedSince >= 0)
        {
            _pausedSince = -1;
            // Back from a pause: input waits out the grace span, so stale clicks do not land.
            if (_activeOnce) _graceUntil = now + Rs.GraceMs;
        }
        if (state == "active") _activeOnce = true;
        _state = state;
        _pauseReason = reason;
        // The operator hears of the change only while joined, but the window is always told.
        if (_joined) SendState();
        _emit(new HostEvent.Phase(state, reason));
    }

    private void SendState()
    {
        var now = _now();
        var body = new JsonObject { ["state"] = _state, ["rev"] = ++_stateRev };
        if (_pauseReason is not null) body["reason"] = _pauseReason;
        // The remaining hold and grace spans are clamped to at least 1 ms and at most their full
        // length.
        if (_holdUntil > now) body["holdMs"] = Math.Clamp(_holdUntil - now, 1, Rs.ClientInputHoldMs);
        if (_graceUntil > now) body["graceMs"] = Math.Clamp(_graceUntil - now, 1, Rs.GraceMs);
        Send("state", body, null);
    }

    /// <summary>
    /// Each step lowers quality by 20, down to a floor of 10: 70, 50, 30, 10.
    /// </summary>
    private void LowerQuality() => _quality = Math.Max(10, _quality - 20);

    private static int Inset(int v) => Math.Clamp(v, 0, Rs.PxInsetMax);

    private void FlushLog()
    {
        // The next timed flush is due LogFlushMs from now, and the loop emits the pending entries
        // in batches of at most LogBatchMax.
        _nextLogAt = _now() + LogFlushMs;
        while (_log.Count > 0)
        {
            var n = Math.Min(Rs.LogBatchMax, _log.Count);
            _emit(new HostEvent.Log(_log.GetRange(0, n)));
            _log.RemoveRange(0, n);
        }
    }

    private void Finish(string reason, bool local)
    {
        if (_ended) return;
        _ended = true;
        // Capture stops and the pending log is flushed before the Ended event, whose unknown
        // reasons become "error".
        _platform.StopCapture();
        FlushLog();
        _emit(new HostEvent.Ended(Rs.In(Rs.EndReasons, reason) ? reason : "error", local));
    }
}
