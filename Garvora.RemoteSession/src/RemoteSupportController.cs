using System.Text.RegularExpressions;
using Garvora.RemoteSession.Contract;
using Garvora.RemoteSession.Coordinator;
using Garvora.RemoteSession.Host;

namespace Garvora.RemoteSession;

/// <summary>
/// GUI-free remote lifecycle engine (app_spec.md 5, draft-remote-support.md 3.1–3.4).
/// Owns offer/accept/decline, the wait poll, the host, extend and dismissal.
/// WPF is an adapter: the window subscribes to <see cref="Changed"/> and renders.
/// No screen capture, no WPF types, and <see cref="Decline"/> is best-effort:
/// its failure changes nothing, and the session, extend and host never wait on it (3.4).
/// </summary>
public class RemoteSupportController
{
    /// <summary>The client poll cadence of a relayed wait (3.1).</summary>
    public const long WaitPollMs = 2000;

    /// <summary>Consecutive poll failures tolerated before the wait fails once past
    /// its deadline (7.1).</summary>
    public const int MaxPollFailures = 3;

    /// <summary>Extend is offered this long before the cap (3.3).</summary>
    public const long ExtendShowBeforeMs = 600_000;

    /// <summary>
    /// Matches every character outside letters, digits and . + _ -; SafeVersion turns each match
    /// into '-'.
    /// </summary>
    private static readonly Regex VersionJunk =
        new(@"[^0-9A-Za-z.+_\-]", RegexOptions.CultureInvariant);

    private readonly IRemoteCoordinatorApi _coordinator;
    private readonly Func<HostInfo> _hostInfo;
    private readonly IRemoteHostFactory _hosts;
    private readonly Action<Action> _post;
    private readonly Func<long> _wallNow;
    private readonly long _pollMs;
    private readonly Func<TimeSpan, CancellationToken, Task> _delay;

    // id/rev of the last declined request, so a refresh does not show it again
    private (string id, int rev)? _declined;

    // single-flight indicator reset (3.1 / 7.1): a second reason arriving while the
    // request check is in flight is dropped, not queued per render
    private bool _requestBusy;

    // ---- flow state (UI-thread only, 12.8) -------------------------------------
    private string? _waitId;

    private CancellationTokenSource? _flow; // cancels the in-flight wait/ack/poll
    private IRemoteHostHandle? _host;       // the live host process, only in Hosting

    public RemoteUiState State { get; private set; } = new RemoteUiState.Idle();

    /// <summary>The incoming request to answer; only kept while State is quiet.</summary>
    public IncomingRequest? Incoming { get; private set; }

    /// <summary>
    /// Raised after every change of State or Incoming.
    /// </summary>
    public event Action? Changed;

    /// <summary>Raises <see cref="Changed"/> for state a derived facade keeps.</summary>
    protected void OnChanged() => Changed?.Invoke();

    public RemoteSupportController(
        IRemoteCoordinatorApi coordinator,
        Func<HostInfo> hostInfo,
        IRemoteHostFactory hosts,
        Action<Action> post,
        Func<long>? wallNow = null,
        long pollMs = WaitPollMs,
        Func<TimeSpan, CancellationToken, Task>? delay = null)
    {
        _coordinator = coordinator;
        _hostInfo = hostInfo;
        _hosts = hosts;
        _post = post;
        // The clock and delay can be injected. By default they are Unix milliseconds and
        // Task.Delay.
        _wallNow = wallNow ?? (() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
        _pollMs = pollMs;
        _delay = delay ?? ((d, ct) => Task.Delay(d, ct));
    }

    // ---- client: offer (3.1) -------------------------------------------------

    public void Allow()
    {
        // A second Allow or Accept during Starting or Hosting is ignored, so no second flow is
        // started.
        if (State is RemoteUiState.Hosting or RemoteUiState.Starting) return; // 12.4
        Set(new RemoteUiState.Starting(), clearIncoming: true);
        var cts = NewFlow();
        _ = RunAsync(cts, () => _coordinator.OfferAsync(_hostInfo(), cts.Token)); // 12.5
    }

    // ---- provider: accept / decline (3.2) --------------------------------------

    public void Accept(IncomingRequest req)
    {
        if (State is RemoteUiState.Hosting or RemoteUiState.Starting) return;
        Set(new RemoteUiState.Starting(), clearIncoming: true);
        var cts = NewFlow();
        _ = RunAsync(cts, () => _coordinator.AcceptAsync(_hostInfo(), req.Id, req.Rev, cts.Token));
    }

    /// <summary>
    /// Immediate quiet state + best-effort decline at the coordinator (3.4).
    /// The declined request is not shown again by a later refresh.
    /// </summary>
    public void Decline(IncomingRequest req)
    {
        // The decline is recorded before anything else so a refresh already in flight filters it
        // out when its result is posted.
        _declined = (req.Id, req.Rev);
        Incoming = null; // away at once
        Changed?.Invoke();
        _ = Quiet(() => _coordinator.DeclineAsync(req.Id, req.Rev));
    }

    /// <summary>
    /// Ask the coordinator whether a request is waiting for us (3.1); single-flight
    /// so a burst of reasons is one check. A failed check changes nothing.
    /// </summary>
    public void RefreshRequest()
    {
        if (_requestBusy) return;
        _requestBusy = true;
        _ = RefreshAsync();
    }

    private async Task RefreshAsync()
    {
        IncomingRequest? r;
        try
        {
            r = await _coordinator.CurrentRequestAsync().ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            // _requestBusy is UI-thread state, so even the failure path resets it through _post.
            _post(() => { _requestBusy = false; });
            return;
        }
        _post(() =>
                  {
                      _requestBusy = false;
                      // A request is shown only while the state is quiet, before its expiry and
                      // unless it is the exact id/rev just declined. A new rev of a declined id
                      // shows again.
                      IncomingRequest? show =
                          r != null && State.IsQuiet &&
                          r.ExpiresAt > _wallNow() &&
                          _declined != (r.Id, r.Rev)
                              ? r
                              : null;
                      // Changed is skipped when nothing differs, so repeated refreshes do not
                      // cause needless renders.
                      if (show == Incoming) return;
                      Incoming = show;
                      Changed?.Invoke();
                  });
    }

    // ---- client: cancel / end the wait (3.1, 6.4) ------------------------------

    /// <summary>
    /// Stops a running host; otherwise cancels the current flow and tells the
    /// coordinator to free the `waiting` marker (best-effort, 6.4).
    /// </summary>
    public void Cancel()
    {
        // With a host running, only the host is stopped. Its Ended event then sets the state and
        // finalizes the session.
        if (_host != null)
        {
            _host.Stop("client_cancel");
            return;
        }
        // The id is taken before clearing so the best-effort EndWait can still name the wait the
        // coordinator should free.
        var id = _waitId;
        _waitId = null;
        _flow?.Cancel();
        _flow = null;
        Set(new RemoteUiState.Idle());
        if (id != null) _ = Quiet(() => _coordinator.EndWaitAsync(id));
    }

    // ---- extend (3.3) ----------------------------------------------------------

    /// <summary>
    /// Asks the coordinator for more time; only while hosting, extendable and with
    /// no extend in flight. On success the host gets the new expiry.
    /// </summary>
    public void Extend()
    {
        if (State is not RemoteUiState.Hosting h || !h.CanExtend || h.Extending) return;
        Set(h with { Extending = true }, clearIncoming: false);
        _ = ExtendAsync(h.SessionId);
    }

    private async Task ExtendAsync(string sessionId)
    {
        RemoteSessionInfo? s;
        try
        {
            s = await _coordinator.ExtendAsync(sessionId).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            s = null; // stays hosting; re-evaluate on the next push
        }
        _post(() =>
                  {
                      // The reply is dropped if hosting ended or a different session is being
                      // hosted by the time it arrives.
                      if (State is not RemoteUiState.Hosting cur || cur.SessionId != sessionId) return;
                      if (s == null)
                      {
                          Set(cur with { Extending = false }, clearIncoming: false);
                          return;
                      }
                      // The host gets the new expiry first, so its timers match the state the
                      // window is about to render.
                      _host?.OnExpiresAt(s.ExpiresAt); // new push: reset the timers, re-show
                      Set(cur with { Extending = false, ExpiresAt = s.ExpiresAt, CapAt = s.CapAt },
                          clearIncoming: false);
                  });
    }

    // ---- dismissal (3.4) -------------------------------------------------------

    /// <summary>Back to idle; only after an end reason (native dismiss control).</summary>
    public void Dismiss()
    {
        // Dismiss does nothing unless the session has ended or failed.
        if (State is RemoteUiState.Ended or RemoteUiState.Failed)
            Set(new RemoteUiState.Idle());
    }

    /// <summary>
    /// Clean dotted form for transport: other characters than letters, digits, _-.+
    /// become '-', leading _-.+ stripped, 32 chars; "0" when missing or invalid (3.4).
    /// </summary>
    public static string SafeVersion(string? v)
    {
        if (v == null) return "0";
        // Example: "..1.2 (x)" becomes "..1.2--x-" and then "1.2--x-". Rs.HostVersion decides
        // whether the result is kept or replaced by "0".
        var s = VersionJunk.Replace(v, "-").TrimStart('.', '+', '_', '-');
        // The cut happens after replacement and trimming, so the length limit applies to the final
        // characters.
        if (s.Length > 32) s = s[..32];
        return Rs.HostVersion.IsMatch(s) ? s : "0";
    }

    // ---- flow engine -------------------------------------------------------------

    private CancellationTokenSource NewFlow()
    {
        // Only one flow is ever current. The old one is cancelled, and every later check of _flow
        // == cts drops its results.
        _flow?.Cancel(); // a new flow evicts the old one (its stale result is dropped)
        _flow = new CancellationTokenSource();
        return _flow;
    }

    /// <summary>
    /// One start_offer/session_accept call whose result is handled on the UI thread
    /// only if this flow is still current (cancel/dismiss/local end win, 12.5).
    /// </summary>
    private async Task RunAsync(
        CancellationTokenSource cts,
        Func<Task<MatchResult>> call)
    {
        try
        {
            var result = await call().ConfigureAwait(false);
            // For a Waiting result this await lasts as long as the poll loop.
            await OnUi(async () => await HandleAsync(cts, result)).ConfigureAwait(false);
        }
        catch (OperationCanceledException) when (cts.IsCancellationRequested)
        {
            // cancelled: Cancel()/NewFlow already set the state
        }
        catch (RemoteHttpException e)
        {
            _post(() =>
                      {
                          // Only the current flow may report a failure. A cancelled or replaced
                          // flow stays silent.
                          if (_flow == cts) Set(new RemoteUiState.Failed(e.Code));
                      });
        }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            _post(() =>
                      {
                          if (_flow == cts) Set(new RemoteUiState.Failed("network"));
                      });
        }
    }

    private Task OnUi(Func<Task> f)
    {
        // The posted function returns a Task. Unwrap makes the caller await that Task, for a
        // Waiting result the whole poll loop, not just the post. A synchronous throw from the
        // function reaches the awaiting caller too.
        var tcs = new TaskCompletionSource<Task>();
        _post(() =>
                  {
                      try { tcs.SetResult(f()); }
                      catch (Exception e) { tcs.SetException(e); }
                  });
        return tcs.Task.Unwrap();
    }

    /// <summary>Runs on the UI thread (HandleAsync/poll always via OnUi). 12.5</summary>
    private Task HandleAsync(CancellationTokenSource cts, MatchResult r)
    {
        // A result from a replaced or cancelled flow is ignored, so a late offer or accept reply
        // cannot revive a cancelled flow.
        if (_flow != cts) return Task.CompletedTask; // superseded
        switch (r)
        {
            case MatchResult.Waiting w: // draft-remote-support.md 5.3.1
                           _waitId = w.WaitId;
                           Set(new RemoteUiState.Offering(w.ExpiresAt));
                           return PollAsync(cts, w.WaitId, w.ExpiresAt);
            case MatchResult.Matched m: // 5.3.4: start host
                           Matched(m.Session, m.Handle);
                           break;
            case MatchResult.Expired:
                           // Expired ends with a visible reason. Declined falls back to Idle with
                           // no reason.
                           FinishWait("offer_expired");
                           break;
            default: // MatchResult.Declined
                           FinishWait(reason: null);
                           break;
        }
        return Task.CompletedTask;
    }

    /// <summary>
    /// Polls the wait every poll interval until it resolves (5.3.1). Failures are
    /// retried; the wait fails only after more than MaxPollFailures in a row once
    /// its deadline has passed (3.1).
    /// </summary>
    private async Task PollAsync(CancellationTokenSource cts, string id, long expiresAt)
    {
        var failures = 0;
        while (true)
        {
            // The delay comes before each poll, so the first check happens one interval after the
            // offer.
            try { await _delay(TimeSpan.FromMilliseconds(_pollMs), cts.Token).ConfigureAwait(false); }
            catch (OperationCanceledException) { return; } // flow cancelled
            if (cts.IsCancellationRequested) return;
            MatchResult? r;
            try
            {
                r = await _coordinator.WaitForAsync(id, cts.Token).ConfigureAwait(false);
                // Any successful poll resets the count, so only consecutive failures count.
                failures = 0;
            }
            catch (OperationCanceledException) when (cts.IsCancellationRequested) { return; }
            catch (Exception ex) when (ex is not OutOfMemoryException)
            {
                // The wait fails only when both hold: more than MaxPollFailures failures in a row,
                // and the clock past the deadline plus one poll interval. Example: with 2000 ms
                // polling and expiresAt T, the fourth straight failure fails the wait only after
                // T+2000. Until then failures retry without limit.
                if (++failures > MaxPollFailures && _wallNow() > expiresAt + _pollMs)
                {
                    var code = (ex as RemoteHttpException)?.Code ?? "network";
                    _post(() =>
                              {
                                  // Cancel or a newer flow may have run since the poll began. The
                                  // flow and the wait id must both still match, or this stale
                                  // failure must not overwrite their state.
                                  if (_flow != cts || _waitId != id) return;
                                  _waitId = null;
                                  Set(new RemoteUiState.Failed(code));
                              });
                    return;
                }
                continue;
            }
            if (r is MatchResult.Waiting w)
            {
                _post(() =>
                          {
                              if (_flow == cts && _waitId == id)
                                  Set(new RemoteUiState.Offering(w.ExpiresAt));
                          });
                continue;
            }
            // Any result other than Waiting is resolved on the UI thread. The flow and wait id are
            // checked again there because the UI thread may have moved on since the poll returned.
            await OnUi(() => _flow == cts && _waitId == id ? HandleAsync(cts, r) : Task.CompletedTask)
                .ConfigureAwait(false);
            return;
        }
    }

    private void FinishWait(string? reason)
    {
        _waitId = null;
        Set(reason == null ? new RemoteUiState.Idle() : new RemoteUiState.Ended(reason));
    }

    // ---- host lifecycle ------------------------------------------------------------

    private void Matched(RemoteSessionInfo s, string handle)
    {
        _waitId = null;
        Incoming = null;
        // An already-ended session shows as Ended with its reason, falling back to "expired",
        // instead of a success.
        if (s.State == "ended")
        {
            // matched client on an already-ended session (reconnect race): no stale success
            Set(new RemoteUiState.Ended(s.EndReason ?? "expired"));
            return;
        }
        Set(new RemoteUiState.Hosting(s.Id, s.OperatorName, s.OperatorFirm, s.OperatorKind,
                                      s.Scope, "connecting", null, s.ExpiresAt, s.CapAt, false));
        try
        {
            // The event callback is bound to this session id, so events from an old host cannot
            // touch a later session.
            _host = _hosts.Start(s, handle, e => OnHostEvent(s.Id, e));
        }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            _host = null;
            // If the host fails to start, the session is still closed at the coordinator. That
            // call's failure is ignored.
            _ = Quiet(() => _coordinator.EndSessionAsync(s.Id)); // bounded remote finalize
            Set(new RemoteUiState.Failed("internal"));
        }
    }

    private void OnHostEvent(string sessionId, HostEvent e)
    {
        switch (e)
        {
            // Phase events apply only while hosting the same session. Otherwise they are dropped.
            case HostEvent.Phase p when State is RemoteUiState.Hosting h && h.SessionId == sessionId:
                Set(h with { Phase = p.Value, PauseReason = p.Reason });
                break;
            case HostEvent.Log l:
                _ = Quiet(() => _coordinator.LogAsync(sessionId, l.Entries));
                break;
            case HostEvent.Ended ended:
                // _host is cleared first so a later Cancel no longer routes to Stop on a finished
                // host.
                _host = null; // host finalized (local stop wins, or host died)
                // a local stop also finalizes the session at the coordinator
                if (ended.Local)
                    _ = Quiet(() => _coordinator.EndSessionAsync(sessionId));
                Set(new RemoteUiState.Ended(ended.Reason));
                break;
        }
    }

    // ---- state plumbing ---------------------------------------------------------------

    private void Set(RemoteUiState s, bool clearIncoming = false)
    {
        State = s;
        // Any non-quiet state always clears Incoming, so a request is never shown next to an
        // active flow.
        if (clearIncoming || !s.IsQuiet) Incoming = null;
        Changed?.Invoke();
    }

    /// <summary>Best-effort remote call whose failure must change nothing (offline policy).</summary>
    private static async Task Quiet(Func<Task> f)
    {
        // Every failure except OutOfMemoryException is swallowed, so callers never see the result.
        try { await f().ConfigureAwait(false); }
        catch (Exception ex) when (ex is not OutOfMemoryException) { }
    }
}
