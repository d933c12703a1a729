/*
 * Drives card payments through a cable-connected terminal and keeps the charge journal in a folder
 * under the session data root. The constructor builds one CardChargeFlow over a BridgeTerminal
 * transport and a file journal, and the flow calls back into OnApproved and OnManualDecision.
 * Charge records the single owner waiting on the current charge. Each exit path (approval,
 * cancellation, unpaid operator decision) takes that owner and clears it, so it is notified at
 * most once. _riskLocation carries the location of the latest start or charge into risk records
 * written from manual decisions.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Garvora.Device;
using DravaTra.Card;
using DravaTra.Controller;
using DravaTra.Money;

namespace DravaTra.App.Session;

/// <summary>Кабельный терминал: тянет журнал списаний, гонит оплату по линии. Только этот слой трогает сеть — само списание целиком в ядре DravaTra.Card.</summary>
public sealed class PosCardModel
{
    private readonly PosSession _session;
    /// <summary>
    /// Owner of the charge in flight; null when nothing is waiting or after it has been notified.
    /// </summary>
    private ICardChargeOwner? _owner;
    /// <summary>
    /// Location that any later manual-decision risk record is filed under; set by StartAsync and by
    /// Charge.
    /// </summary>
    private string _riskLocation = "";

    public StateCell<TerminalInfo?> Terminal { get; } = new(null);

    public PosCardModel(PosSession session)
    {
        _session = session;
        // The journal lives in a "card-journal" folder under the session data root, and the flow
        // reports results only through the two callbacks passed here.
        Flow = new CardChargeFlow(
            new BridgeTerminal(session.Bridge), new FileJournalStorage(Path.Combine(session.DataRoot, "card-journal")),
            OnApproved, OnManualDecision);
    }

    public CardChargeFlow Flow { get; }

    /// <summary>
    /// Vendor and model are joined with blanks skipped and duplicates dropped, so vendor "X" with
    /// model "X" gives "X", and two blanks give "Terminal".
    /// </summary>
    public static string Label(TerminalInfo info) =>
        string.Join(" ", new[] { info.Vendor, info.Model }.Where(s => !string.IsNullOrWhiteSpace(s)).Distinct())
        is { Length: > 0 } label ? label : "Terminal";

    public async Task StartAsync()
    {
        // Without a known local port the bridge is probed first, because the terminal client may
        // only appear after probing.
        if (_session.Bridge.LocalPort.Value is not { } port) await _session.Bridge.ProbeLocalAsync(_session.Life);
        if (_session.Bridge.Terminal is not { } terminal) { Terminal.Value = null; return; }
        var status = await terminal.StatusAsync(_session.Life);
        // Any status other than Available leaves Terminal null, which makes StandaloneRequest
        // return null.
        Terminal.Value = (status as TerminalAvailability.Available)?.Info;
        // Unresolved journal entries are checked only when a current location is known.
        if (_session.CurrentLocation?.Id is { } at)
        {
            _riskLocation = at;
            await Flow.CheckPendingAsync(at);
        }
    }

    public bool Charge(CardChargeRequest request, ICardChargeOwner owner)
    {
        // Only one charge runs at a time; a busy flow rejects the request and leaves the existing
        // owner untouched.
        if (Flow.Busy) return false;
        _owner = owner;
        _riskLocation = request.LocationId;
        // The flow is started without awaiting, so Charge returns as soon as the charge is under
        // way.
        Flow.StartAsync(request);
        return true;
    }

    /// <summary>Отдельный расход — оплата отложенного без заказа (долг-клиента).</summary>
    public CardChargeRequest? StandaloneRequest(string locationId, double amount, string currency)
    {
        if (Terminal.Value is not { } info) return null;
        var tag = Label(info);
        // Amount becomes minor units rounded away from zero: 0.125 gives 12.5, rounded to 13.
        // There is no order id or number, and reader tipping is off.
        return new CardChargeRequest(locationId, null, null, (long)Math.Round(amount * 100d, MidpointRounding.AwayFromZero),
            currency.ToUpperInvariant(), tag, info.Vendor ?? tag, "", ReaderTipRequest.Off);
    }

    /// <summary>Повторить списание.</summary>
    public Task RetryAsync() => Flow.RetryAsync();

    /// <summary>Заказ отменили — отказанное списание уходит с глаз.</summary>
    public void OtherMethod()
    {
        Flow.DismissDeclined();
        // Taking the owner before clearing it means a repeat call finds null and does not cancel
        // twice.
        ICardChargeOwner? owner = _owner; _owner = null;
        owner?.Cancelled();
    }

    /// <summary>Админская сверка после зависшего списания: деньги пришли или нет.</summary>
    public void OperatorResolves(bool paid)
    {
        Flow.OperatorResolves(paid);
        // A paid decision leaves the owner in place; only an unpaid one cancels it.
        if (!paid) { ICardChargeOwner? owner = _owner; _owner = null; owner?.Cancelled(); }
    }

    private void OnApproved(CardChargeRequest req, string opId, CardTerminalPayment payment, ReaderTip tip)
    {
        ICardChargeOwner? owner = _owner; _owner = null;
        // An approval with no waiting owner only flashes a message and settles nothing.
        if (owner == null) { _session.ShowFlash(CardChargeTexts.Reused(_session.Text)); return; }
        // Settlement runs without being awaited so the flow callback returns at once.
        _ = SettleAsync(owner, req, opId, payment, tip);
    }

    private async Task SettleAsync(ICardChargeOwner owner, CardChargeRequest req, string opId, CardTerminalPayment payment, ReaderTip tip)
    {
        bool settled;
        try { settled = await owner.ApprovedAsync(req, opId, payment, tip); }
        catch (Exception e) when (e is not OperationCanceledException) { _session.Log.Error("card", "проводка после списания", e); settled = false; }
        // The journal entry is marked settled only after the owner confirms the posting.
        if (settled) Flow.Settled(req.LocationId, opId);
    }

    private void OnManualDecision(PosChargeJournalEntry e, bool paid, string how)
    {
        // The detail reads "paid · how" or "not_paid · how".
        var f = PosCardCharge.RiskFields(e, (paid ? "paid" : "not_paid") + " · " + how);
        // An empty remembered location falls back to the current location, then to "".
        string location = string.IsNullOrEmpty(_riskLocation) ? _session.CurrentLocation?.Id ?? "" : _riskLocation;
        _session.Controller.RecordRisk("card_payment_manual", location, f.Amount, f.Detail,
            e.OrderId, e.OrderNumber, tipAmount: f.TipAmount);
    }

    private sealed class BridgeTerminal(PosBridge bridge) : ITerminalTransport
    {
        /// <summary>
        /// Every call re-reads the bridge, so a terminal that appears or disappears takes effect on
        /// the next call, with the LAN transport used when none is set.
        /// </summary>
        private ITerminalTransport Current => bridge.Terminal ?? bridge.Lan;
        public Task<TerminalAvailability> StatusAsync(CancellationToken ct = default) => Current.StatusAsync(ct);
        public Task<TerminalOutcome<TerminalChargeResult>> ChargeAsync(TerminalChargeRequest req, CancellationToken ct = default) => Current.ChargeAsync(req, ct);
        public Task<TerminalOutcome<TerminalTransactionStatus>> ReconcileAsync(string opId, string deviceId, CancellationToken ct = default) => Current.ReconcileAsync(opId, deviceId, ct);
    }
}
