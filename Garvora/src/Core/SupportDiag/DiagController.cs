/*
 * Runs support diagnostics. While the window is in the foreground, a poll loop reads the current
 * support request every two minutes, or sooner after Signal, and exposes it as Prompt, raising
 * Changed when it changes. SendAsync and SendSelfReportAsync upload the POS bundle through the
 * host's API, then the bridge part once the till is no longer busy, and report the outcome through
 * Result. Prompt, the loop's token source and the wake semaphore are shared under _gate. All work
 * runs on the _life token, so Dispose stops the loop and a send cancelled by it ends without
 * raising Result.
 */
namespace Garvora.Core.SupportDiag;

/// <summary>
/// Диагностика для поддержки: следит за запросом поддержки (опрос и пробуждение по кадру), ведёт лист
/// согласия, отправляет пакет кассы и часть моста, а также самоотчёт по просьбе кассира.
/// </summary>
public sealed class DiagController : IDisposable
{
    /// <summary>Как часто опрашивается запрос, пока окно на переднем плане.</summary>
    public static readonly TimeSpan PollEvery = TimeSpan.FromMinutes(2);

    /// <summary>Как часто проверяется, освободилась ли касса для выгрузки моста.</summary>
    public static readonly TimeSpan BusyRecheck = TimeSpan.FromSeconds(2);

    private readonly DiagControllerHost _host;
    /// <summary>
    /// Owns the lifetime of all work: the poll loop token is linked to it and both send paths use
    /// it directly.
    /// </summary>
    private readonly CancellationTokenSource _life = new();
    /// <summary>
    /// Guards _prompt, _loop and _wake, which are read and replaced from the UI and from background
    /// continuations.
    /// </summary>
    private readonly Lock _gate = new();
    /// <summary>
    /// Wakes the current poll loop early; it is replaced each time a loop starts, so each loop
    /// waits on its own semaphore.
    /// </summary>
    private SemaphoreSlim _wake = new(0);
    /// <summary>
    /// Non-null exactly while the window is in the foreground and a poll loop is running.
    /// </summary>
    private CancellationTokenSource? _loop;
    private DiagPrompt? _prompt;

    public DiagController(DiagControllerHost host) => _host = host;

    /// <summary>Изменился запрос или его состояние.</summary>
    public event Action? Changed;

    /// <summary>Итог отправки.</summary>
    public event Action<DiagResult>? Result;

    /// <summary>Текущий запрос поддержки; null — показывать нечего.</summary>
    public DiagPrompt? Prompt { get { lock (_gate) return _prompt; } }

    /// <summary>Текущее время контроллера (для отсчёта до истечения запроса).</summary>
    public DateTimeOffset Now => DateTimeOffset.Now;

    /// <summary>Будет ли самоотчёт просить часть моста: нужен вход, и касса не занята оплатой.</summary>
    public bool WillSendBridge => _host.SignedIn() && !_host.Busy();

    /// <summary>Окно на переднем плане: опрос идёт; в фоне — стоит.</summary>
    public void SetForeground(bool foreground)
    {
        lock (_gate)
        {
            // Returns when the requested state already holds, so repeated calls neither start a
            // second loop nor cancel a missing one.
            if (foreground == _loop is not null) return;
            if (!foreground) { _loop!.Cancel(); _loop = null; return; }
            _loop = CancellationTokenSource.CreateLinkedTokenSource(_life.Token);
            // The new loop gets a fresh semaphore with a count of zero, so signals left on the old
            // one cannot wake it.
            _wake = new SemaphoreSlim(0);
            _ = PollLoopAsync(_wake, _loop.Token);
        }
    }

    /// <summary>Запрос изменился на сервере: опросить сейчас.</summary>
    public void Signal()
    {
        // The semaphore is read under the lock but released outside it, so Signal always targets
        // the loop that is current at that moment.
        SemaphoreSlim wake;
        lock (_gate) wake = _wake;
        // Releases only when the count is zero, so a burst of signals leads to a single extra
        // refresh.
        if (wake.CurrentCount == 0) wake.Release();
    }

    private async Task PollLoopAsync(SemaphoreSlim wake, CancellationToken ct)
    {
        while (!ct.IsCancellationRequested)
        {
            await RefreshAsync(ct).ConfigureAwait(false);
            // Returns true on Signal and false after PollEvery; either way the loop refreshes
            // again. Cancellation from going to the background or from Dispose ends the loop.
            try { await wake.WaitAsync(PollEvery, ct).ConfigureAwait(false); }
            catch (OperationCanceledException) { return; }
        }
    }

    /// <summary>Перечитывает текущий запрос; пока идёт отправка, лист не трогается.</summary>
    internal async Task RefreshAsync(CancellationToken ct)
    {
        // Signed out: the prompt is cleared, unless a send is in progress.
        if (!_host.SignedIn()) { SetPrompt(null, onlyIfIdle: true); return; }
        DiagRequest? request;
        try { request = await _host.Api.CurrentAsync(_host.DeviceName(), ct).ConfigureAwait(false); }
        catch (Exception e) when (e is HttpRequestException or DiagHttpException or TaskCanceledException && !ct.IsCancellationRequested)
        {
            return; // network trouble keeps whatever is shown
        }
        catch (OperationCanceledException) { return; }
        // A request whose expiry has already passed is treated as no request.
        if (request?.ExpiresAt is { } exp && exp <= Now) request = null;
        // onlyIfIdle keeps a refresh from replacing or clearing a prompt that is being sent.
        SetPrompt(request is null ? null : new DiagPrompt(request, false), onlyIfIdle: true);
    }

    private void SetPrompt(DiagPrompt? prompt, bool onlyIfIdle = false)
    {
        lock (_gate)
        {
            if (onlyIfIdle && _prompt is { Sending: true }) return;
            // When the new prompt equals the current one, Changed is not raised, so periodic polls
            // of an unchanged request do not redraw the sheet.
            if (_prompt == prompt) return;
            _prompt = prompt;
        }
        // Raised outside the lock, so handlers run without holding _gate.
        Changed?.Invoke();
    }

    /// <summary>Кассир отказал: запрос закрывается на сервере и пропадает с экрана.</summary>
    public async Task DeclineAsync()
    {
        var p = Prompt;
        if (p is null || p.Sending) return;
        // Cleared locally before the server call, so the sheet disappears even if the decline
        // request fails; those failures are swallowed.
        SetPrompt(null);
        try { await _host.Api.DeclineAsync(p.Request.Id, _life.Token).ConfigureAwait(false); }
        catch (Exception e) when (e is HttpRequestException or DiagHttpException or OperationCanceledException) { }
    }

    /// <summary>Кассир согласился: пакет кассы, затем (если просили) часть моста.</summary>
    public async Task SendAsync()
    {
        DiagPrompt p;
        lock (_gate)
        {
            // Claims the prompt by setting Sending under the lock; a second call, or a call with
            // no prompt, returns without doing anything.
            if (_prompt is not { Sending: false } current) return;
            p = _prompt = current with { Sending = true };
        }
        Changed?.Invoke();
        DiagResult result;
        try
        {
            // Uses the lifetime token rather than the poll token, so moving the window to the
            // background does not cancel an upload.
            var ct = _life.Token;
            var reply = await _host.Api.UploadAsync(p.Request.Id, _host.BuildPart(p.Request.Id), ct).ConfigureAwait(false);
            var bridge = p.Request.WantsBridge ? await BridgeAsync(p.Request.Id, reply, ct).ConfigureAwait(false) : null;
            // No bridge (null) or "sent" counts as plain success; any other status, such as
            // "unavailable:no_bridge", is passed on as a bridge issue.
            result = bridge is null or "sent" ? new DiagResult.Sent() : new DiagResult.SentBridgeIssue(bridge);
        }
        catch (Exception e) when (e is not OperationCanceledException || !_life.IsCancellationRequested)
        {
            // Also catches cancellations not caused by Dispose, such as an HttpClient timeout,
            // which Code maps to "timeout".
            result = new DiagResult.Failed(Code(e));
        }
        catch (OperationCanceledException) { return; }
        // Cleared without onlyIfIdle, because the prompt being cleared is the one marked Sending.
        SetPrompt(null);
        Result?.Invoke(result);
    }

    /// <summary>
    /// Самоотчёт кассира с пояснением <paramref name="note"/>: заводит обращение, отправляет пакет кассы и
    /// часть моста, шаги сообщаются через <paramref name="progress"/>.
    /// </summary>
    public async Task<DiagSelfReport?> SendSelfReportAsync(string? note, IProgress<DiagSendStep>? progress = null)
    {
        var ct = _life.Token;
        // Decided once at the start, so a later change in sign-in or busy state does not change
        // what this report asks for.
        var withBridge = WillSendBridge;
        string? host = null, reference = null, posStatus = null, bridgeStatus = null;
        // The host name is only shown to the cashier; failing to get it leaves it null and does
        // not stop the report.
        try { host = new Uri(await _host.ApiBase(ct).ConfigureAwait(false)).Host; }
        catch (Exception e) when (e is UriFormatException or HttpRequestException or InvalidOperationException) { }
        DiagSelfReport report;
        try
        {
            progress?.Report(DiagSendStep.Request);
            var request = await _host.Api.CreateSelfAsync(string.IsNullOrWhiteSpace(note) ? null : note.Trim(),
                _host.DeviceName(), withBridge, ct).ConfigureAwait(false);
            progress?.Report(DiagSendStep.Pos);
            var reply = await _host.Api.UploadAsync(request.Id, _host.BuildPart(request.Id), ct).ConfigureAwait(false);
            posStatus = "sent";
            // Falls back to the request id when the server returns no reference.
            reference = reply.Ref ?? request.Id;
            if (withBridge)
            {
                progress?.Report(DiagSendStep.Bridge);
                bridgeStatus = await BridgeAsync(request.Id, reply, ct).ConfigureAwait(false);
            }
            progress?.Report(DiagSendStep.Finish);
            // A bridge status classed as NeedBridge is not counted as a failure; any other status
            // except "sent" makes the report Partial.
            var bridgeFailed = withBridge && bridgeStatus != "sent"
                && DiagReasons.Classify(bridgeStatus) != DiagReasonKind.NeedBridge;
            report = new DiagSelfReport
            {
                Status = bridgeFailed ? DiagSelfStatus.Partial : DiagSelfStatus.Sent,
                Ref = reference, PosStatus = posStatus, BridgeRequested = withBridge, BridgeStatus = bridgeStatus,
                ApiHost = host, At = Now,
            };
        }
        catch (Exception e) when (e is not OperationCanceledException || !_life.IsCancellationRequested)
        {
            // When posStatus is already "sent", only the bridge step failed, so the report below
            // becomes Partial rather than Failed.
            var code = Code(e);
            var http = e as DiagHttpException;
            progress?.Report(DiagSendStep.Finish);
            report = new DiagSelfReport
            {
                // The POS part already went out when only the bridge step threw.
                Status = posStatus == "sent" ? DiagSelfStatus.Partial : DiagSelfStatus.Failed,
                Ref = reference, PosStatus = posStatus ?? "failed:" + code, BridgeRequested = withBridge,
                BridgeStatus = bridgeStatus, FailureCode = code,
                FailureKind = DiagReasons.Classify(code, http?.Status ?? 0), HttpStatus = http?.Status ?? 0,
                RetryAfterSec = http?.RetryAfterSec, ApiHost = host, At = Now,
            };
        }
        catch (OperationCanceledException) { return null; }
        // A Failed status or a missing Ref is reported as failure; the report is attached to the
        // result either way and is also returned.
        DiagResult result = report.Status == DiagSelfStatus.Failed || report.Ref is null
            ? new DiagResult.Failed(report.FailureCode ?? "unknown") { Report = report }
            : new DiagResult.SelfSent(report.Ref, report.BridgeStatus) { Report = report };
        Result?.Invoke(result);
        return report;
    }

    /// <summary>Выгрузка моста, когда касса свободна; статус сообщается серверу.</summary>
    private async Task<string> BridgeAsync(string requestId, DiagUploadReply reply, CancellationToken ct)
    {
        // Without an upload URL and ticket nothing is uploaded and nothing is reported to the
        // server.
        if (reply.BridgeUploadUrl is not { } url || reply.BridgeTicket is not { } ticket)
            return "unavailable:no_bridge";
        while (_host.Busy()) await Task.Delay(BusyRecheck, ct).ConfigureAwait(false);
        string status;
        // Uploader errors become "failed:" plus a short reason; cancellation is not caught and
        // propagates to the caller.
        try { status = await _host.Bridge().UploadAsync(requestId, url, ticket, ct).ConfigureAwait(false); }
        catch (Exception e) when (e is not OperationCanceledException) { status = "failed:" + DiagSendFlow.Reason(e.Message); }
        // Failure to report the status is ignored; the status is still returned.
        try { await _host.Api.ReportBridgeAsync(requestId, status, ct).ConfigureAwait(false); }
        catch (Exception e) when (e is HttpRequestException or DiagHttpException) { }
        return status;
    }

    /// <summary>
    /// Maps an exception to a short code: the server's code for DiagHttpException, "timeout" for
    /// any TaskCanceledException or an HttpRequestException whose message contains "timed out",
    /// "network" for other HttpRequestExceptions, and DiagSendFlow.Reason of the message otherwise.
    /// </summary>
    private static string Code(Exception e) => e switch
    {
        DiagHttpException h => h.Code,
        HttpRequestException or TaskCanceledException => e.Message.Contains("timed out", StringComparison.OrdinalIgnoreCase) || e is TaskCanceledException
            ? "timeout" : "network",
        _ => DiagSendFlow.Reason(e.Message),
    };

    /// <inheritdoc/>
    public void Dispose()
    {
        // Cancelling _life also cancels the linked poll loop token.
        _life.Cancel();
        _life.Dispose();
    }
}
