/*
 * Connects the checkout core to this POS. The constructor builds a CheckoutHost with this object
 * as its ports, creates the customer-display pusher and attaches the payment view. It ties Start
 * and Stop to the shell's Loaded and Unloaded events. Panel taps start checkouts and may leave a
 * short-lived preferred payment method, which the host takes back once. Card charges go to the
 * card model with this object as owner, so approval and cancellation come back here and are passed
 * on to the host. The port members answer the host's questions from session state, the operator
 * model and stored location profiles.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Garvora.Print.Bridge;
using DravaTra.App.Screens;
using DravaTra.Card;
using DravaTra.Controller;
using DravaTra.Display;
using DravaTra.Host;
using DravaTra.Money;
using Garvora.Orders.State;
using Garvora.Core.Models;

namespace DravaTra.App.Session;

/// <summary>POS-сторона платежа: спор выбора оплаты, кабельное списание хозяина, админский аппрув чека и коробка на чек. Сам спор и машина паузы — в ядре (Pos.Host.CheckoutHost); здесь только порты: чек на экран, карта по проводу, глаза админа, бейдж на панель оплаты.</summary>
public sealed class PosCheckout : IPosCheckout, ICardChargeOwner, ICheckoutPorts
{
    private readonly PosShell _shell;
    private readonly PosSession _session;
    private readonly PosModels _models;
    private readonly CustomerDisplayPusher _display;
    /// <summary>
    /// Guards against double start or stop when Loaded or Unloaded fire more than once.
    /// </summary>
    private bool _attached;
    /// <summary>
    /// Payment method chosen on the panel, with the TickCount64 value at the moment it was chosen.
    /// </summary>
    private (string Method, long At)? _preferred;

    public PosCheckout(PosShell shell)
    {
        _shell = shell; _session = shell.Session; _models = shell.Models;
        PosSession s = _session;
        Host = new CheckoutHost(s.Controller, this, new CheckoutOptions
        {
            Text = s.Text,
            Locale = s.Locale,
            ViewSettings = new ViewSettingsRepositorySource(new DravaTra.Catalog.PosViewSettingsRepository(s.Storage, s.Auth.Sessions)),
            Life = s.Life,
            OnError = (e, m) => s.Log.Warn("checkout", m, e),
        });
        // The display target is resolved through a delegate rather than fixed here, so the current
        // bridge state decides where lines go.
        _display = new(() => DisplayLink(), new(), null, null, m => s.Log.Info("display", m));
        PaymentView.Attach(shell, this);
        // The host runs only while the shell is loaded.
        shell.Loaded += (_, _) => Start();
        shell.Unloaded += (_, _) => Stop();
    }

    public CheckoutHost Host { get; }
    public PosSession Session => _session;
    public PosModels Models => _models;

    private void Start()
    {
        if (_attached) return;
        _attached = true;
        Host.Start();
        _session.Monitor.DetailChanged += OnDetail;
    }

    private void Stop()
    {
        if (!_attached) return;
        _attached = false;
        Host.Dispose();
        _session.Monitor.DetailChanged -= OnDetail;
        // Pushing an empty list blanks the customer display on stop.
        _display.Update([]);
    }

    private void OnDetail(DetailUi d)
    {
        if (string.IsNullOrEmpty(d.Flash)) return;
        _session.ShowFlash(d.Flash);
        // Clearing after showing keeps the same flash from showing again on the next detail
        // change.
        _session.Monitor.ClearFlash();
    }

    private BridgeLink? DisplayLink()
    {
        PosBridge b = _session.Bridge;
        // A paired bridge is used only when its fingerprint is known; otherwise the local port
        // gives a loopback link, and with neither there is no display link.
        if (b.Pair.Value is { Fingerprint: { } fp } p) return new BridgeLink(p.Host, p.Port, p.Token, fp);
        return b.LocalPort.Value is { } port ? BridgeLink.Loopback(port) : null;
    }

    // === чекаут с панели: механика в DravaTra.Host.CheckoutHost; решения POS — порты ниже. ===

    /// <summary>Обычный чекаут без предпочтённого способа оплаты.</summary>
    public void Checkout()
    {
        // Clearing here keeps an earlier panel tap from steering a plain checkout.
        _preferred = null;
        Host.CheckoutAsync();
    }

    /// <summary>Чекаут со способом оплаты, выбранным на панели.</summary>
    public void CheckoutWith(string method)
    {
        // The tick stamp lets TakePreferredMethod discard a choice that has gone stale.
        _preferred = (method, Environment.TickCount64);
        Host.CheckoutAsync();
    }

    /// <summary>На спор выбора: предпочтённый способ, если недавно тапнули в пикере.</summary>
    public string? TakePreferredMethod()
    {
        var p = _preferred;
        _preferred = null;
        // The preference is cleared on every read and counts only within 30 s: tapped at tick
        // 100000 and read at 125000, the difference is 25000 and the method is returned; read at
        // 131000 it returns null.
        return p is { } v && Environment.TickCount64 - v.At < 30_000 ? v.Method : null;
    }

    /// <summary>Чек закрыт: передача заказа после оплаты.</summary>
    public void HandOverAfterPay(string orderId, string domainFolder) => Host.HandOverAfterPay(orderId, domainFolder);

    /// <summary>Идёт оплата чекаута.</summary>
    public bool IsPaying => Host.IsPaying;

    // === ICardChargeOwner: итог списания уходит в DravaTra.Host.CheckoutHost ===

    public Task<bool> ApprovedAsync(CardChargeRequest request, string opId, CardTerminalPayment payment, ReaderTip readerTip)
        => Host.CardApprovedAsync(request, opId, payment, readerTip);

    /// <summary>
    /// Reached through PosCardModel when the order is cancelled or the operator marks the charge
    /// unpaid.
    /// </summary>
    public void Cancelled() => Host.CardCancelled();

    // === порты ===

    void ICheckoutPorts.OpenDetail(OrderSummary order) => _session.Monitor.OpenOrder(order);
    void ICheckoutPorts.CloseDetail() => _session.Monitor.CloseDetail();
    LocationInfo? ICheckoutPorts.Location(string locationId) => _session.Location(locationId);
    void ICheckoutPorts.Flash(string text) => _session.ShowFlash(text);
    Task ICheckoutPorts.RefreshOrdersAsync() => _session.Monitor.RefreshAsync();
    ReceiptAudit ICheckoutPorts.Audit(ReceiptApproval approval) => _models.Operator.BuildAudit(approval);
    Task<ReceiptApproval?> ICheckoutPorts.RequestApprovalAsync(ApprovalKind kind, string detail) => _models.Operator.RequestApprovalAsync(kind, detail);
    /// <summary>
    /// Null when the operator carries no permissions, as distinct from an explicit false.
    /// </summary>
    bool? ICheckoutPorts.CanApprove => _session.Operator.Value.Permissions?.CanApprove;
    bool ICheckoutPorts.CardBusy => _models.Card.Flow.Busy;
    /// <summary>
    /// Passing this object as owner routes the charge result back into the host; returns false when
    /// the card flow is busy.
    /// </summary>
    bool ICheckoutPorts.StartCardCharge(CardChargeRequest request) => _models.Card.Charge(request, this);
    void ICheckoutPorts.OfferTipAfter(TipAfterTarget target) => _models.TipAfter.Offer(target);
    void ICheckoutPorts.ClearTipAfter() => _models.TipAfter.Clear();
    void ICheckoutPorts.ShowOnCustomerDisplay(IReadOnlyList<string> lines) => _display.Update(lines);

    /// <summary>Кто проводит оплату: оператор по PIN, иначе вошедший сотрудник.</summary>
    CheckoutActor? ICheckoutPorts.Actor
    {
        get
        {
            // A PIN operator wins over the signed-in user and keeps its ticket; the signed-in user
            // has no ticket; with neither the actor is null.
            if (_session.Operator.Value.Operator is { } op) return new CheckoutActor(op.Sub, op.Name, op.Role, op.Ticket);
            return _session.Me.Value is { } me ? new CheckoutActor(me.Sub, me.Name, me.Role, null) : null;
        }
    }

    /// <summary>Лимит долга клиента точки — из её профиля; нет — ядро берёт базу.</summary>
    async Task<long?> ICheckoutPorts.DebtLimitMinorAsync(string locationId, CancellationToken ct)
    {
        var owner = await _session.Auth.Sessions.CurrentOwnerIdAsync(ct);
        // With no owner id the profile cannot be located, so the core falls back to its base
        // limit.
        if (string.IsNullOrWhiteSpace(owner)) return null;
        string? json;
        try { json = await _session.Storage.DownloadTextAsync(_session.Auth.Sessions.Brand.DataBucket, $"users/{owner}/locations/{locationId}/profile.location.json", ct); }
        catch (Exception e) when (e is not OperationCanceledException) { _session.Log.Warn("checkout", "профиль точки для лимита долга", e); return null; }
        // Parsing the profile JSON into a minor-unit limit is left to CheckoutLogic.
        return CheckoutLogic.DebtLimitMinorOfProfile(json);
    }

    /// <summary>Катит терминал в фазе SELECT — автовыбор карты на оплате. Механика — в DravaTra.Host.CheckoutHost.</summary>
    async Task<TerminalInfo?> ICheckoutPorts.ProbeTerminalAsync(string locationId, CancellationToken ct)
    {
        PosBridge bridge = _session.Bridge;
        if (bridge.LocalPort.Value is not { } port) await bridge.ProbeLocalAsync(ct);
        // No terminal client clears the shared Terminal cell, so StandaloneRequest will also
        // return null.
        if (bridge.Terminal is not { } client) { _models.Card.Terminal.Value = null; return null; }
        TerminalInfo? info = (await client.StatusAsync(ct) as TerminalAvailability.Available)?.Info;
        _models.Card.Terminal.Value = info;
        // Unlike PosCardModel.StartAsync, the journal is checked only for an available terminal,
        // and against the location passed in.
        if (info is not null) await _models.Card.Flow.CheckPendingAsync(locationId);
        return info;
    }
}
