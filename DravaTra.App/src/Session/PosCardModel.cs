/*
 * Keeps the card-terminal state for a register session and routes card charges through a
 * CardChargeFlow, which it builds with a bridge-backed transport, a journal folder under the
 * session data root, and two callbacks. StartAsync checks the terminal once, stores the answer in
 * preferences and in Terminal, and reconciles pending charges when the terminal is available and a
 * location is known. Started completes whether or not that succeeds. Charge stores the owner and
 * location before starting the flow. The callbacks hand approvals to that owner, and turn manual
 * verdicts into risk records using _riskLocation, _voidedOpId and _manualNote.
 */
using Garvora.Core.Support;
using Garvora.Orders.Taking;
using DravaTra.Card;
using Garvora.Device;

namespace DravaTra.App.Session;

/// <summary>Оборудование терминала как состояние: сессия пишет сюда, экран показывает.</summary>
public sealed partial class PosCardModel
{
    private readonly PosSession _session;
    /// <summary>
    /// Each path that uses it (OnApproved, OtherMethod, a false OperatorResolves) first copies it
    /// and sets it to null, so a second callback finds nothing to notify.
    /// </summary>
    private ICardChargeOwner? _owner;

    /// <summary>Найденный терминал; null — терминала нет.</summary>
    public StateCell<TerminalInfo?> Terminal { get; } = new(null);

    public PosCardModel(PosSession session)
    {
        _session = session;
        Flow = new CardChargeFlow(
            new BridgeTerminal(session.Bridge),
            new FileJournalStorage(Path.Combine(session.DataRoot, "card-journal")),
            OnApproved,
            OnManualDecision);
        // Пропал пейринг и нет локального порта — отметку о терминале снимаем.
        session.Bridge.Pair.Changed += pair =>
        {
            // The flag is cleared only when both the pairing and the local port are gone; a lost
            // pairing with a local port still present leaves it set.
            if (pair is null && session.Bridge.LocalPort.Value is null)
                session.Prefs.CardTerminalKnown = false;
        };
    }

    /// <summary>Завершается, когда StartAsync отработал, успешно или нет.</summary>
    private readonly TaskCompletionSource _started =
        new(TaskCreationOptions.RunContinuationsAsynchronously);

    /// <summary>Завершается по окончании StartAsync.</summary>
    public Task Started => _started.Task;

    /// <summary>Запомнить, что терминал отвечал; провал проглатывается, обратной связи
    /// нет — файл настройки только кеш.</summary>
    public void Remember(TerminalAvailability availability)
    {
        try
        {
            switch (availability)
            {
                case TerminalAvailability.Available:
                    _session.Prefs.CardTerminalKnown = true; break;
                case TerminalAvailability.NoTerminal:
                    _session.Prefs.CardTerminalKnown = false; break;
                default: break; // нет ответа не стирает отметку
            }
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            // Only IO and access errors are caught here; any other exception reaches the caller,
            // and in StartAsync the finally still completes Started.
            _session.Log.Warn("card", "отметка терминала в настройках кассы", e);
        }
    }

    /// <summary>Настроен ли терминал на этой кассе: сейчас найден или помнится.</summary>
    public bool TerminalConfigured => Terminal.Value is not null || _session.Prefs.CardTerminalKnown;

    public CardChargeFlow Flow { get; }

    public static string Label(TerminalInfo info)
    {
        // Blank parts are dropped and an identical vendor and model appear once: vendor null with
        // model "M1" gives "M1", and "V" with "V" gives "V". Distinct compares case-sensitively.
        var label = string.Join(" ", new[] { info.Vendor, info.Model }
            .Where(s => !string.IsNullOrWhiteSpace(s)).Distinct());
        return string.IsNullOrEmpty(label) ? "Terminal" : label;
    }

    /// <summary>Разовый опрос терминала: нет клиента — терминала нет; ответ запоминается;
    /// терминал доступен и точка известна — сверяются зависшие списания. По окончании
    /// завершает <see cref="Started"/>.</summary>
    public async Task StartAsync()
    {
        try
        {
            // The probe is awaited only when no local port is known yet; the client is read after
            // it.
            var port = _session.Bridge.LocalPort.Value
                       ?? await _session.Bridge.ProbeLocalAsync(_session.Life);
            var client = _session.Bridge.Terminal;
            // With no client, preferences are not touched, and the return still runs the finally
            // below.
            if (client is null) { Terminal.Value = null; return; }

            var availability = await client.StatusAsync(_session.Life);
            Remember(availability);
            // Any result other than Available clears the published terminal.
            Terminal.Value = (availability as TerminalAvailability.Available)?.Info;

            if (availability is TerminalAvailability.Available
                && _session.CurrentLocation?.Id is { } free)
            {
                // Зависшие списания сверяются с терминалом.
                _riskLocation = free;
                await Flow.CheckPendingAsync(free);
            }
        }
        finally
        {
            // TrySetResult lets a repeated StartAsync call finish without throwing. Exceptions
            // from the body still reach the caller after Started completes.
            _started.TrySetResult();
        }
    }

    public bool Charge(CardChargeRequest request, ICardChargeOwner owner)
    {
        // A busy flow rejects the charge without replacing the current owner.
        if (Flow.Busy) return false;
        _owner = owner;
        _riskLocation = request.LocationId;
        // The flow's task is not awaited; Charge returns as soon as the flow has started.
        Flow.StartAsync(request);
        return true;
    }

    /// <summary>Запрос отдельного списания на заданную сумму; без терминала — null.</summary>
    public CardChargeRequest? StandaloneRequest(string locationId, double amount, string currency)
    {
        var info = Terminal.Value;
        if (info is null) return null;
        // Rounding avoids truncation: 19.99 × 100 is 1998.999… in double, which gives 1999 here,
        // while a plain cast would give 1998. Currency "eur" becomes "EUR", and a missing vendor
        // falls back to the label.
        return new CardChargeRequest(locationId, null, null,
            (long)Math.Round(amount * 100, MidpointRounding.AwayFromZero), currency.ToUpperInvariant(),
            Label(info), info.Vendor ?? Label(info), "", ReaderTipRequest.Off);
    }

    public Task RetryAsync() => Flow.RetryAsync();

    /// <summary>Отмена неразобранного списания из панели сверки: void через фискальные
    /// операции с отложенной отправкой; при успехе сверка закрывается.</summary>
    public async Task<FiscalOpResult?> VoidRecoveryAsync()
    {
        // The void acts only in the Recovery state at the Checking stage; in every other state
        // nothing is sent and null is returned.
        if (Flow.State.Value is not CardChargeState.Recovery { Stage: RecoveryStage.Checking } r)
            return null;
        var e = r.Entry;
        // The last charge or startup location comes first, then the current location; with
        // neither, NoRoute is returned and nothing is sent.
        var location = string.IsNullOrEmpty(_riskLocation) ? _session.CurrentLocation?.Id : _riskLocation;
        if (string.IsNullOrEmpty(location))
            return new FiscalOpResult.NoRoute("no location");
        var body = new System.Text.Json.Nodes.JsonObject { ["opId"] = e.OpId };
        if (e.TransactionId is { Length: > 0 } trx) body["transactionId"] = trx;
        if (e.DeviceId.Length > 0) body["deviceId"] = e.DeviceId;
        FiscalOpResult res;
        try
        {
            res = await _session.FiscalOps.SendAsync(FiscalCommand.TerminalVoid, location, body,
                confirmed: true, ct: _session.Life);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Cancellation still propagates; other failures become an Unknown result, so the
            // recovery panel stays open and gets an outcome.
            res = new FiscalOpResult.Unknown(ex.Message, FiscalOpVia.Local);
        }
        _session.Log.Info("card", $"отмена списания {e.OpId}: {res.GetType().Name}" + (res.ErrorText is { } et ? " — " + et : ""));
        if (res is FiscalOpResult.Ok)
        {
            // _voidedOpId is non-null only during this call, so OnManualDecision can tell that
            // this entry was voided and write a refund instead of a manual-payment record.
            _voidedOpId = e.OpId;
            Flow.RecoveryDismissApproved();
            _voidedOpId = null;
        }
        return res;
    }

    public void OtherMethod()
    {
        Flow.DismissDeclined();
        // The owner is cleared before Cancelled runs, so any re-entrant call sees null.
        var o = _owner; _owner = null;
        o?.Cancelled();
    }

    /// <summary>Оператор дал вердикт про неразобранное списание после сверки.</summary>
    public void OperatorResolves(bool paid)
    {
        Flow.OperatorResolves(paid);
        // When paid is true the owner is left in place.
        if (!paid) { var o = _owner; _owner = null; o?.Cancelled(); }
    }

    private void OnApproved(CardChargeRequest req, string opId, CardTerminalPayment payment, ReaderTip tip)
    {
        var owner = _owner;
        _owner = null;
        // No owner means the approval is not settled here; only a flash message is shown.
        if (owner is null)
        {
            _session.ShowFlash(CardChargeTexts.Reused(_session.Text));
            return;
        }
        _ = SettleAsync(owner, req, opId, payment, tip);
    }

    private async Task SettleAsync(ICardChargeOwner owner, CardChargeRequest req, string opId,
        CardTerminalPayment payment, ReaderTip tip)
    {
        bool ok;
        try { ok = await owner.ApprovedAsync(req, opId, payment, tip); }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            _session.Log.Error("card", "проводка после списания", e);
            ok = false;
        }
        // Settled is called only when the owner reports success; a false result or a caught
        // exception leaves the charge unsettled.
        if (ok) Flow.Settled(req.LocationId, opId);
    }

    /// <summary>Коммент оператора на ручное решение — берётся в запись о ручном решении.</summary>
    private string? _manualNote;
    /// <summary>
    /// OnManualDecision takes the note with Interlocked.Exchange, so each note goes into one record
    /// at most.
    /// </summary>
    public string? ManualNote
    {
        get => Volatile.Read(ref _manualNote);
        set => Volatile.Write(ref _manualNote, value);
    }

    private string? _voidedOpId;
    /// <summary>
    /// An empty string means unset. StartAsync and Charge set it, and nothing here clears it.
    /// </summary>
    private string _riskLocation = "";

    private void OnManualDecision(PosChargeJournalEntry e, bool paid, string how)
    {
        var note = Interlocked.Exchange(ref _manualNote, null);
        var loc = !string.IsNullOrEmpty(_riskLocation)
            ? _riskLocation
            : _session.CurrentLocation?.Id ?? "";
        // A voided entry gets a fixed refund detail, and the operator note consumed above is
        // discarded.
        if (_voidedOpId is { } voided && voided == e.OpId)
        {
            // Отмена списания из панели сверки → запись о возврате.
            var refund = PosCardCharge.RiskFields(e, "terminal void of an unrecorded card charge");
            _session.Controller.RecordRisk("refund", loc, refund.Amount, refund.Detail,
                e.OrderId, e.OrderNumber, null, null, refund.TipAmount);
            return;
        }
        // For paid=true, how "h" and note "late", the detail is "paid · h · late"; with a blank
        // note it is "paid · h".
        var f = PosCardCharge.RiskFields(e, (paid ? "paid" : "not_paid") + " · " + how
            + (string.IsNullOrWhiteSpace(note) ? "" : " · " + note));
        _session.Controller.RecordRisk("card_payment_manual", loc,
            f.Amount, f.Detail,
            e.OrderId, e.OrderNumber, null, null, f.TipAmount);
    }

    /// <summary>
    /// Transport of the cashier UI: which channel actually goes to the device
    /// right now — signalled by the bridge.
    /// </summary>
    private sealed class BridgeTerminal(PosBridge bridge) : ITerminalTransport
    {
        /// <summary>
        /// Evaluated on every call, so a channel switch by the bridge takes effect on the next
        /// call. The Terminal client is preferred and Lan is the fallback.
        /// </summary>
        private ITerminalTransport Current => bridge.Terminal ?? (ITerminalTransport)bridge.Lan;
        public Task<TerminalAvailability> StatusAsync(CancellationToken ct = default)
            => Current.StatusAsync(ct);
        public Task<TerminalOutcome<TerminalChargeResult>> ChargeAsync(TerminalChargeRequest req, CancellationToken ct = default)
            => Current.ChargeAsync(req, ct);
        public Task<TerminalOutcome<TerminalTransactionStatus>> ReconcileAsync(string opId, string deviceId, CancellationToken ct = default)
            => Current.ReconcileAsync(opId, deviceId, ct);
    }
}
