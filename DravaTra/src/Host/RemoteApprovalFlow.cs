using System.Globalization;
using DravaTra.Money;

namespace DravaTra.Host;

/// <summary>
/// The remote half of a PIN-pad approval: while the pad waits for a manager's PIN, the cashier can send the request to
/// a supervisor's app instead. Idle → Sending → Waiting (polled until decided or expired) → Applying (the approved
/// request is sealed into an approval stamp, raised by <see cref="Approved"/>) or Final (declined, expired, failed).
/// <see cref="Finished"/> tells the pad to close.
/// </summary>
public sealed class RemoteApprovalFlow(RemoteApprovalApi api)
{
    /// <summary>What to ask: the location, the approval kind's wire name, its detail, the cashier's session ticket and the order context (read lazily).</summary>
    public sealed record Ask(string LocationId, string Kind, string? Detail, string? OperatorTicket,
        Func<CancellationToken, Task<RemoteApprovalContext>> Context);

    /// <summary>Where the flow stands.</summary>
    public abstract record Phase
    {
        private Phase() { }

        public sealed record Idle : Phase;
        public sealed record Sending : Phase;

        /// <summary>Waiting for the supervisor; <paramref name="Unsaved"/>: the ticket held lines not yet saved when asked.</summary>
        public sealed record Waiting(RemoteApprovalRequest Request, bool Unsaved) : Phase;
        public sealed record Applying(RemoteApprovalRequest Request) : Phase;
        public sealed record ApplyFailed(RemoteApprovalRequest Request) : Phase;

        /// <summary>The end of a request: its status (declined, expired, cancelled, error), who decided, whether to offer asking again.</summary>
        public sealed record Final(string Status, string? DecidedBy, string? Reason) : Phase
        {
            public bool IsError => Status != "cancelled";
            public bool CanRetry => Status is "declined" or "expired" or "error";
        }
    }

    /// <summary>How often a waiting request is polled.</summary>
    public TimeSpan PollInterval { get; init; } = TimeSpan.FromSeconds(2);

    /// <summary>How long the order context may take before the request is sent without waiting further.</summary>
    public TimeSpan ContextLimit { get; init; } = TimeSpan.FromSeconds(5);

    private readonly object _gate = new();
    private Ask? _ask;
    private CancellationTokenSource? _run;
    private Phase _current = new Phase.Idle();

    public event Action<Phase>? Changed;
    public event Action<ReceiptApproval>? Approved;
    public event Action? Finished;

    public Phase Current { get { lock (_gate) return _current; } }

    /// <summary>A request can be offered: an ask is set.</summary>
    public bool Ready { get { lock (_gate) return _ask is not null; } }

    /// <summary>The cashier's note to the supervisor.</summary>
    public string Note { get; private set; } = "";

    public void SetNote(string? note) => Note = note ?? "";

    /// <summary>Offers a new ask; anything still running for an earlier one is withdrawn.</summary>
    public void Start(Ask ask)
    {
        Stop(withdraw: true);
        lock (_gate) _ask = ask;
        Note = "";
        Set(new Phase.Idle());
    }

    /// <summary>Sends the request and waits for the decision. Does nothing unless idle with an ask.</summary>
    public async Task SendAsync()
    {
        Ask? ask;
        CancellationTokenSource run;
        lock (_gate)
        {
            if (_ask is null || _current is not Phase.Idle) return;
            ask = _ask;
            run = _run = new CancellationTokenSource();
            _current = new Phase.Sending();
        }
        Changed?.Invoke(new Phase.Sending());
        var ct = run.Token;
        try
        {
            RemoteApprovalContext context;
            using (var bounded = CancellationTokenSource.CreateLinkedTokenSource(ct))
            {
                bounded.CancelAfter(ContextLimit);
                try { context = await ask.Context(bounded.Token); }
                catch (OperationCanceledException) when (!ct.IsCancellationRequested)
                { context = new RemoteApprovalContext(null, 0, null, null, 0, false, new RemoteApprovalScope()); }
            }
            var request = await api.CreateAsync(ask, context, Note, ct);
            SetIf(run, new Phase.Waiting(request, context.Unsaved));
            await WaitAsync(run, request, ct);
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested) { }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            SetIf(run, new Phase.Final("error", null, e.Message));
        }
    }

    private async Task WaitAsync(CancellationTokenSource run, RemoteApprovalRequest request, CancellationToken ct)
    {
        while (true)
        {
            await Task.Delay(PollInterval, ct);
            var now = await api.GetAsync(request.Id, ct) ?? request;
            if (now.Pending && now.ExpiresAt is { } until && until <= DateTimeOffset.UtcNow)
                now = now with { Status = "expired" };
            if (now.Pending) continue;
            if (now.Status == "approved")
            {
                await ApplyAsync(run, now, ct);
                return;
            }
            SetIf(run, new Phase.Final(now.Status, now.DecidedBy, now.Reason));
            return;
        }
    }

    private async Task ApplyAsync(CancellationTokenSource run, RemoteApprovalRequest request, CancellationToken ct)
    {
        if (!SetIf(run, new Phase.Applying(request))) return;
        ReceiptApproval stamp;
        try { stamp = await api.ApplyAsync(request.Id, ct); }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            SetIf(run, new Phase.ApplyFailed(request));
            return;
        }
        lock (_gate)
        {
            if (!ReferenceEquals(_run, run)) return;
            _run = null;
            _ask = null;
            _current = new Phase.Idle();
        }
        Changed?.Invoke(new Phase.Idle());
        Approved?.Invoke(stamp);
    }

    /// <summary>Applies an approved request again after a failure.</summary>
    public async Task RetryApplyAsync()
    {
        CancellationTokenSource run;
        RemoteApprovalRequest request;
        lock (_gate)
        {
            if (_current is not Phase.ApplyFailed failed) return;
            request = failed.Request;
            run = _run = new CancellationTokenSource();
        }
        await ApplyAsync(run, request, run.Token);
    }

    /// <summary>
    /// The cancel and close buttons: a waiting request is withdrawn and the ask is offered again; from a final state or
    /// a failed apply the approval ends and the pad closes.
    /// </summary>
    public void Cancel()
    {
        var current = Current;
        if (current is Phase.Waiting or Phase.Sending)
        {
            Stop(withdraw: true);
            Set(new Phase.Idle());
            return;
        }
        if (current is Phase.Final or Phase.ApplyFailed)
        {
            Stop(withdraw: false);
            lock (_gate) _ask = null;
            Set(new Phase.Idle());
            Finished?.Invoke();
        }
    }

    /// <summary>Asks again after a decline or expiry, with the same note.</summary>
    public void Again()
    {
        if (Current is Phase.Final { CanRetry: true }) Set(new Phase.Idle());
    }

    /// <summary>Drops the flow at once (the till locks or the prompt is answered elsewhere): a waiting request is withdrawn and the pad is told to close.</summary>
    public void Abandon()
    {
        bool had;
        lock (_gate) had = _ask is not null || _run is not null;
        Stop(withdraw: true);
        lock (_gate) _ask = null;
        Set(new Phase.Idle());
        if (had) Finished?.Invoke();
    }

    /// <summary>Time left as "m:ss"; null without an expiry or once it has passed.</summary>
    public static string? LeftLabel(DateTimeOffset? expiresAt, DateTimeOffset now)
    {
        if (expiresAt is not { } at || at <= now) return null;
        var left = at - now;
        return ((int)left.TotalMinutes).ToString(CultureInfo.InvariantCulture) + ":" + left.Seconds.ToString("00", CultureInfo.InvariantCulture);
    }

    private void Stop(bool withdraw)
    {
        CancellationTokenSource? run;
        RemoteApprovalRequest? pending;
        lock (_gate)
        {
            run = _run;
            _run = null;
            pending = _current is Phase.Waiting w ? w.Request : null;
        }
        run?.Cancel();
        if (withdraw && pending is not null)
            _ = api.CancelAsync(pending.Id, CancellationToken.None).ContinueWith(static t => _ = t.Exception, TaskScheduler.Default);
    }

    private void Set(Phase next)
    {
        lock (_gate) _current = next;
        Changed?.Invoke(next);
    }

    /// <summary>Sets the phase only while <paramref name="run"/> is still the flow's current run.</summary>
    private bool SetIf(CancellationTokenSource run, Phase next)
    {
        lock (_gate)
        {
            if (!ReferenceEquals(_run, run)) return false;
            _current = next;
        }
        Changed?.Invoke(next);
        return true;
    }
}
