/*
 * Drives the phone handoff sheet as a phase machine over a single published PhoneHandoffView.
 * OpenAsync issues a QR pair through the station API and starts a background loop that polls the
 * pair list every two seconds, moving the phase from Showing through Checking and Ready to Done,
 * Declined, Failed or Unavailable. The cashier finishes with ConfirmAsync or DeclineAsync. Every
 * API step holds one single-slot semaphore, so issuing, polling, confirming and declining never
 * overlap. The view is swapped under a lock, and each change is raised through Changed with the
 * current time stamped in.
 */
using System.Net.Http;
using System.Text.Json.Nodes;
using Garvora.Core.Support;
using DravaTra.App.Session;

namespace DravaTra.App.Companions;

/// <summary>
/// Введение нового кассира сканом с телефона (ТЗ16.6.3 §5). Sheet:
/// показать QR → опрашивать пару до подтверждения/истечения → план → подтвердить или отказать.
///
/// Что можно и нельзя подтверждать — в <see cref="PhoneHandoffRules"/> и <see cref="PhoneHandoffFlow"/>;
/// здесь — только последовательный проход по <c>stationApi</c> и публикация представления для VM/VIEW
/// (VM 20.5). Шаги модели не перекрываются.
/// </summary>
public sealed class PhoneHandoffModel : IAsyncDisposable
{
    /// <summary>Пауза между опросами пары.</summary>
    public static readonly TimeSpan Poll = TimeSpan.FromSeconds(2);

    private readonly PosStationApi _api;
    private readonly PhoneHandoffFlow _flow;
    /// <summary>
    /// The default lookup returns null, so ConfirmAsync passes a null workspace when the pair
    /// carries no valid one.
    /// </summary>
    private readonly Func<string, string> _workspaceOf;
    private readonly ICoreLog? _log;
    private readonly Func<DateTimeOffset> _now;
    private readonly Action? _stationChanged;

    /// <summary>
    /// _sync guards _view and the one-time start of _loop. _step serializes API steps. Cancelling
    /// _life ends the loop and blocks new issues.
    /// </summary>
    private readonly object _sync = new();
    private readonly SemaphoreSlim _step = new(1, 1);
    private readonly CancellationTokenSource _life = new();
    private Task? _loop;
    private PhoneHandoffView _view = new();

    public PhoneHandoffModel(
        PosStationApi api,
        PhoneHandoffFlow flow,
        Func<string, string>? workspaceOf = null,
        ICoreLog? log = null,
        Func<DateTimeOffset>? now = null,
        Action? stationChanged = null)
    {
        _api = api;
        _flow = flow;
        _workspaceOf = workspaceOf ?? (_ => null!);
        _log = log;
        _now = now ?? (() => DateTimeOffset.UtcNow);
        _stationChanged = stationChanged;
    }

    public PhoneHandoffView View
    {
        // Each read returns a copy stamped with the current Unix seconds, so a view read later
        // reflects the later time while the stored _view keeps its old stamp.
        get { lock (_sync) { return _view with { Now = Now }; } }
    }

    public event Action<PhoneHandoffView>? Changed;

    private long Now => _now().ToUnixTimeSeconds();

    private void Publish(Func<PhoneHandoffView, PhoneHandoffView> f)
    {
        PhoneHandoffView v;
        // The transform runs under the lock, so concurrent publishes each apply to the latest view
        // and none overwrites another. Changed is raised after the lock is released.
        lock (_sync) { _view = f(_view) with { Now = Now }; v = _view; }
        Changed?.Invoke(v);
    }

    // -------------------------------------------------------------------------
    // Выдача
    // -------------------------------------------------------------------------

    /// <summary>Открыть sheet: выдать QR и запустить опрос (ТЗ16.6.3 §5 шаги 1–7).</summary>
    public async Task OpenAsync(string app = "pos", bool poll = true)
    {
        // The QR is issued before the loop starts, so the first poll already finds a PairId.
        await NewQrAsync(app).ConfigureAwait(false);
        // Because of ??= under the lock, repeated OpenAsync calls start at most one loop, and none
        // starts after disposal has begun.
        if (poll && !_life.IsCancellationRequested)
            lock (_sync) _loop ??= Task.Run(LoopAsync);
    }

    /// <summary>«Обновить QR» — выдать заново, погасив показанный.</summary>
    public async Task NewQrAsync(string? app = null, CancellationToken ct = default)
    {
        await _step.WaitAsync(ct).ConfigureAwait(false);
        // A null app reuses the app of the QR currently on show.
        try { await IssueCoreAsync(app ?? View.App, ct).ConfigureAwait(false); }
        finally { _step.Release(); }
    }

    private async Task IssueCoreAsync(string app, CancellationToken ct)
    {
        if (_life.IsCancellationRequested) return;
        // The old view is captured before Issuing is published, because the phase check below has
        // to see the previous phase.
        var was = View;
        Publish(v => v with { App = app, Busy = true, Error = null, Phase = HandoffPhase.Issuing });
        // Only a pair still being issued or shown is declined. A pair the phone has already
        // answered is left alone.
        if (was.PairId is { } old && was.Phase is HandoffPhase.Issuing or HandoffPhase.Showing)
            await DeclineQuietAsync(old).ConfigureAwait(false);
        var (r, qr) = await _api.IssueAsync(app, null, null, ct).ConfigureAwait(false);
        if (qr is null)
        {
            var mode = PosStationHub.ModeOf(r);
            // Transport and disabled failures mean the station itself is unreachable. They show
            // the hub's mode with no error. Any other failure sets Mode Off, shows the reply code
            // or "failed", and clears the pair.
            var unavailable = r.Transport || r.Disabled;
            Publish(v => v with
            {
                Busy = false,
                Mode = unavailable ? mode : StationMode.Off,
                QrText = null, PairId = null, Pair = null, Plan = null, Done = null,
                Error = unavailable ? null : r.Code ?? "failed",
                Phase = unavailable ? HandoffPhase.Unavailable : HandoffPhase.Failed,
            });
            return;
        }
        var (text, https) = PhoneHandoffRules.QrToShow(qr.Url, qr.InstallUrl);
        // The location comes from the QR wire data when present. Otherwise the previously known
        // location is kept.
        var lo = qr.Wire is null ? null : PhoneHandoffRules.S(qr.Wire, "lo");
        Publish(v => v with
        {
            Busy = false,
            Mode = StationMode.On,
            QrText = text,
            QrHttps = https,
            QrExpiresAt = qr.ExpiresAt,
            PairId = qr.PairId,
            StationLocationId = lo ?? v.StationLocationId,
            Pair = null, Plan = null, Done = null, Error = null,
            Phase = HandoffPhase.Showing,
        });
    }

    // -------------------------------------------------------------------------
    // Опрос и план (ТЗ16.6.3 §5.6–5.7)
    // -------------------------------------------------------------------------

    private async Task LoopAsync()
    {
        while (!_life.IsCancellationRequested)
        {
            // The delay comes before the step, so the first poll happens two seconds after
            // opening.
            try { await Task.Delay(Poll, _life.Token).ConfigureAwait(false); }
            catch (OperationCanceledException) { break; }
            try { await StepAsync(_life.Token).ConfigureAwait(false); }
            catch (OperationCanceledException) when (_life.IsCancellationRequested) { break; }
            catch (Exception e) { _log?.Warn("handoff", "опрос пары", e); }
        }
    }

    /// <summary>Один опрос пары. Занят другим шагом — просто выходит: опрос подождёт следующего такта.</summary>
    public async Task StepAsync(CancellationToken ct = default)
    {
        // A zero timeout makes the poll skip this tick instead of queueing behind a confirm,
        // decline or reissue.
        if (!await _step.WaitAsync(0, ct).ConfigureAwait(false)) return;
        try
        {
            var v = View;
            // Polling pauses during phases where another step is mid-flight. Unavailable keeps the
            // PairId, so polling continues and can recover.
            if (v.PairId is not { } pid || v.Phase is HandoffPhase.Issuing or HandoffPhase.Checking or HandoffPhase.Working)
                return;
            var r = await _api.SendAsync(HttpMethod.Get, "/station/v1/pairs", null, null, ct).ConfigureAwait(false);
            if (!r.Ok)
            {
                // Other failed replies change nothing, and the next tick retries.
                if (r.Transport || r.Disabled)
                    Publish(x => x with
                    {
                        Mode = PosStationHub.ModeOf(r),
                        Phase = HandoffPhase.Unavailable,
                    });
                return;
            }
            var pair = PhoneHandoffRules.ParsePairs(r.Body).FirstOrDefault(p => p.PairId == pid);
            // A pair missing from the list counts as issued while time remains and as expired
            // otherwise. For example, with SecondsLeft at 0 and no match, the state is "expired".
            var state = pair?.State ?? (v.SecondsLeft > 0 ? "issued" : "expired");
            switch (state)
            {
                case "issued":
                    return;
                // An expired pair is silently reissued only while the QR is on show. In any other
                // phase it falls to the default case and fails with "pair_token_expired".
                case "expired" when v.Phase == HandoffPhase.Showing:
                    await IssueCoreAsync(v.App, ct).ConfigureAwait(false);
                    return;
                case "pending_confirmation":
                    // The plan is requested only on the first sighting while Showing. Later polls
                    // in Ready or later phases only refresh the pair data.
                    if (v.Phase == HandoffPhase.Showing)
                    {
                        // Checking is published before the plan request, so the view shows
                        // progress and the poll guard skips until Ready.
                        Publish(x => x with { Pair = pair, Phase = HandoffPhase.Checking });
                        var plan = await _flow.PlanAsync(pair!, v.StationLocationId ?? "", HandoffD2.Device, ct)
                            .ConfigureAwait(false);
                        Publish(x => x with { Plan = plan, Phase = HandoffPhase.Ready });
                    }
                    else Publish(x => x with { Pair = pair });
                    return;
                case "confirmed":
                    Publish(x => x with { Pair = pair, Phase = HandoffPhase.Done });
                    return;
                case "declined":
                    Publish(x => x with { Pair = pair, Phase = HandoffPhase.Declined });
                    return;
                default:
                    Publish(x => x with
                    {
                        Pair = pair ?? x.Pair,
                        Phase = HandoffPhase.Failed,
                        Error = "pair_token_expired",
                    });
                    return;
            }
        }
        finally { _step.Release(); }
    }

    // -------------------------------------------------------------------------
    // Действие кассира
    // -------------------------------------------------------------------------

    /// <summary>Подтвердить (ТЗ16.6.3 §5.7) — D2 выбор места. Только из Ready с уже присланным планом.</summary>
    public async Task ConfirmAsync(HandoffChoice? choice = null, CancellationToken ct = default)
    {
        await _step.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            var v = View;
            // Confirm does nothing unless the view is Ready with both a pair and a plan from the
            // poll.
            if (v.Phase != HandoffPhase.Ready || v.Pair is not { } pair || v.Plan is not { } plan) return;
            Publish(x => x with { Busy = true, Error = null, Phase = HandoffPhase.Working });
            // The pair's own workplace is used only if it matches WorkspaceIdRe. Otherwise the
            // workspace is looked up by station location.
            var ws = pair.Workplace is { } w && PhoneHandoffRules.WorkspaceIdRe.IsMatch(w)
                ? w : _workspaceOf(v.StationLocationId!);
            var done = await _flow.RunAsync(pair, plan, v.StationLocationId ?? "", choice, ws, ct)
                .ConfigureAwait(false);
            Publish(x => x with
            {
                Busy = false,
                Done = done.Ok ? done : null,
                Phase = done.Ok ? HandoffPhase.Done : HandoffPhase.Failed,
                Error = done.Ok ? null : done.Reply.Code ?? (done.Reply.Transport ? "unreachable" : "failed"),
            });
            // The station-changed callback fires after both success and failure.
            _stationChanged?.Invoke();
        }
        finally { _step.Release(); }
    }

    /// <summary>Отказать (ТЗ16.6.3 §5.4): погасить QR пары.</summary>
    public async Task DeclineAsync(CancellationToken ct = default)
    {
        await _step.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            // Declining without a pair does nothing and publishes nothing.
            if (View.PairId is not { } pid) return;
            Publish(v => v with { Busy = true, Error = null });
            var r = await _api.DeclineAsync(pid, ct).ConfigureAwait(false);
            Publish(x => x with
            {
                Busy = false,
                Phase = r.Ok ? HandoffPhase.Declined : x.Phase,
                Error = r.Ok ? null : r.Code ?? "failed",
            });
            _stationChanged?.Invoke();
        }
        finally { _step.Release(); }
    }

    /// <summary>
    /// Погасить пару без шума (best-effort): ошибка только пишется в лог.
    /// </summary>
    private async Task DeclineQuietAsync(string pairId)
    {
        // CancellationToken.None lets the decline run even while disposal is cancelling _life.
        try { await _api.DeclineAsync(pairId, CancellationToken.None).ConfigureAwait(false); }
        catch (Exception e) when (e is not OperationCanceledException) { _log?.Warn("handoff", "погасить QR", e); }
    }

    public async ValueTask DisposeAsync()
    {
        // The order matters: cancel the loop, wait for it to end, and then take _step, so any
        // confirm or decline still in flight finishes before the final check.
        await _life.CancelAsync().ConfigureAwait(false);
        if (_loop is not null)
            try { await _loop.ConfigureAwait(false); } catch (OperationCanceledException) { }
        await _step.WaitAsync().ConfigureAwait(false);
        try
        {
            var v = View;
            // Only a QR still being issued or shown is declined when the sheet closes. Answered
            // pairs stay as they are.
            if (v.PairId is { } pid && v.Phase is HandoffPhase.Issuing or HandoffPhase.Showing)
                await DeclineQuietAsync(pid).ConfigureAwait(false);
        }
        finally { _step.Release(); }
    }
}
