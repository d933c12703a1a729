/*
 * Connects a checkout engine to the till window. The constructor builds the engine with callbacks
 * into the session and models: open-shift check, fiscal-first settings and fiscal device
 * operations, cash rounding and error logging. It also wires the customer display pusher and ties
 * the window's Loaded/Unloaded events to Start/Stop. Start attaches once and, on the first attach
 * only, tries to restore an offline sale left unfinished by an earlier run. Checkout requests pass
 * a foreign-order check and an optional guard before reaching the engine. The explicit
 * ICheckoutPorts members route engine requests to the session, models, bridge and storage, and
 * customer-screen frames follow the live order unless a held frame pins the screen.
 */
using Garvora.Core.Models;
using Garvora.Core.Support;
using Garvora.Orders.Logic;
using Garvora.Orders.Pay;
using Garvora.Orders.State;
using DravaTra.App.Screens;
using DravaTra.Card;
using DravaTra.Catalog;
using DravaTra.Controller;
using DravaTra.Display;
using DravaTra.Host;
using DravaTra.Money;
using DravaTra.Money.PaymentAdjust;
using Garvora.Print.Bridge;
using Garvora.UI.Theme;
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace DravaTra.App.Session;

/// <summary>
/// Склейка чекаут-движка <see cref="CheckoutHost"/> с окном кассы: провода, платёжные
/// двери, экран покупателя, кард-оунер. Вся механика оплаты — в движке.
/// </summary>
public sealed partial class PosCheckout : IPosCheckout, ICardChargeOwner, ICheckoutPorts
{
    private readonly PosShell _shell;
    private readonly PosSession _session;
    private readonly PosModels _models;
    private readonly CustomerDisplayPusher _display;
    /// <summary>
    /// Guards Start and Stop so repeated Loaded/Unloaded events neither start the engine twice nor
    /// unsubscribe twice; the resume loop also reads it to stop once the window detaches.
    /// </summary>
    private bool _attached;
    /// <summary>
    /// Способ из быстрой кнопки, ждущий окна листа оплаты/шторки: тик записи отсекает
    /// забытое окно — без него старая кнопка выбрала бы способ на будущей оплате.
    /// </summary>
    private (string method, long atTick)? _preferred;
    /// <summary>
    /// Milliseconds on the Environment.TickCount64 clock; TakePreferredMethod honours a
    /// quick-button method only when fewer than this many have passed since it was recorded.
    /// </summary>
    private const long WindowCapMs = 30_000;
    /// <summary>
    /// Set on the first Start, so a later reload of the window never retries restoring the offline
    /// sale.
    /// </summary>
    private bool _resumeTried;
    /// <summary>
    /// While non-null, the live frames from ShowOnCustomerDisplay are dropped and the held frame
    /// stays on screen; volatile because it is read on the display path as well as set by
    /// Hold/Release.
    /// </summary>
    private volatile CustomerScreenInput? _held;
    private readonly CustomerScreenSender _screenSender = new CustomerScreenSender((TimeProvider?)null);

    public PosCheckout(PosShell shell)
    {
        _shell = shell;
        _session = shell.Session;
        _models = shell.Models;
        PosSession s = _session;
        // The options lambdas capture the session and shell and run only when the engine calls
        // them, so they read current settings and models rather than values from construction
        // time.
        Host = new CheckoutHost(s.Controller, this, new CheckoutOptions
        {
            Text = s.Text,
            Locale = s.Locale,
            ViewSettings = new ViewSettingsRepositorySource(new PosViewSettingsRepository(s.Storage, s.Auth.Sessions)),
            Life = s.Life,
            TerminalConfigured = _ => shell.Models.Card.TerminalConfigured,
            CardSettled = (loc, opId) => shell.Models.Card.Flow.Settled(loc, opId),
            OnError = (e, m) => s.Log.Warn("checkout", m, e),
            ImagesBase = s.Auth.Sessions.Brand.ImagesBase,
            CashRoundingOf = loc => s.TakingSettings.PayOptionsOf(loc).Rounding,
            FiscalFirstOf = (loc, ct) => FiscalFirstOnAsync(loc, ct),
            FiscalFirstKktOf = (loc, ct) => PosPaymentAdjustFiscalOps.ProbeAsync(s.FiscalOps, loc, ct),
            FiscalFirstCorrection = (loc, body, ct) => PosPaymentAdjustFiscalOps.CorrectionAsync(s.FiscalOps, loc, body, ct),
            // Открытая смена — прямое условие оплаты нового чека.
            ReadyToCreateOrder = async (loc, ct) =>
            {
                // Any open shift at the location allows a new order; with none, the cashier sees a
                // flash and the shift dialog opens with startOnOpenShift set, and false keeps the
                // engine from creating the order.
                if ((await s.Controller.LoadOpenShiftsAsync(loc, ct)).Count > 0)
                    return true;
                s.Log.Info("checkout", "оплата нового чека без открытой смены: заказ не создан, предлагаю открыть смену");
                s.ShowFlash(Strings.PosAppStrings.PosShiftRequired);
                shell.OpenCashShift(startOnOpenShift: true);
                return false;
            },
        });
        // DisplayLink is passed as a method, so the bridge's current device link is looked up
        // through it rather than fixed here.
        _display = new CustomerDisplayPusher(
            DisplayLink,
            new CustomerDisplayClient(),
            onDiag: m => s.Log.Info("display", m));
        // Облачный путь: кадр уходит облачным каналом точки.
        if (s.SendCloudFrame is { } sendCloud)
            _display.Cloud = (p, ct) =>
            {
                // The frame needs the location of the current order; with no location or an empty
                // id, nothing is sent and the result is false.
                string? loc = s.Controller.Taking.Value.Location?.Id;
                return loc is { Length: > 0 }
                    ? sendCloud(CustomerDisplayCloud.Message(loc, p).ToJsonString(), ct)
                    : Task.FromResult(false);
            };
        PaymentView.Attach(shell, this);
        StockReserveView.AttachGuard(shell, this);
        PosSettingsLiveHost.Attach(shell, s, Host);
        // Loaded can fire again after Unloaded; Start and Stop tolerate that through _attached.
        shell.Loaded += (_, _) => Start();
        shell.Unloaded += (_, _) => Stop();
    }

    /// <summary>Чекаут-движок оплаты — общий путь боковой панели и окна «Документы».</summary>
    public CheckoutHost Host { get; }

    /// <summary>Сессия кассы, к которой привязан чекаут-движок.</summary>
    public PosSession Session => _session;

    /// <summary>Общие модели окна кассы — тот же набор, что у боковой панели.</summary>
    public PosModels Models => _models;

    private void Start()
    {
        if (_attached) return;
        _attached = true;
        Host.Start();
        Session.Monitor.DetailChanged += OnDetail;
        if (!_resumeTried)
        {
            _resumeTried = true;
            // Not awaited; the method catches its own exceptions, so nothing escapes unobserved.
            _ = ResumeInterruptedSaleAsync();
        }
    }

    /// <summary>Сколько ждать досылки продаж перед восстановлением листа оплаты.</summary>
    private static readonly System.TimeSpan ResumeWaitCap = System.TimeSpan.FromMinutes(3);
    /// <summary>Сколько ждать простоя кассы перед восстановлением листа оплаты.</summary>
    private static readonly System.TimeSpan ResumeIdleCap = System.TimeSpan.FromMinutes(10);

    private async Task ResumeInterruptedSaleAsync()
    {
        try
        {
            // The order id is captured so the steps below can notice that the pending sale changed
            // or was cleared while waiting.
            string? orderId = Session.Controller.PendingOfflineSale?.OrderId;
            if (orderId is null) return;
            await Models.Card.Started;
            Task resumed = Session.SalesResumed;
            // Waits for the sales resend for at most three minutes; if the delay task finishes
            // first, the sheet is not restored.
            if (resumed != await Task.WhenAny(resumed, Task.Delay(ResumeWaitCap, Session.Life)))
            {
                Session.Log.Warn("checkout", "офлайн-продажа прошлого запуска: досылка продаж не завершилась — лист не восстанавливаю");
                return;
            }
            // Лист не встаёт поверх живого стола — ждём простоя кассы.
            long until = Environment.TickCount64 + (long)ResumeIdleCap.TotalMilliseconds;
            // Polls once a second while the window stays attached, the same sale is still pending
            // and the till is busy; passing the deadline gives up silently.
            while (_attached && Session.Controller.PendingOfflineSale?.OrderId == orderId && !TillIdle())
            {
                if (Environment.TickCount64 > until) return;
                await Task.Delay(System.TimeSpan.FromSeconds(1), Session.Life);
            }
            // The loop also exits on detach or a changed sale, so those are checked again before
            // restoring.
            if (!_attached || Session.Controller.PendingOfflineSale?.OrderId != orderId)
                return;
            if (await Host.ResumeOfflineSaleAsync())
                Session.Log.Info("checkout", "офлайн-продажа прошлого запуска: лист оплаты восстановлен");
        }
        catch (System.OperationCanceledException) { }
        catch (System.Exception e) { Session.Log.Warn("checkout", "восстановление офлайн-продажи прошлого запуска", e); }
    }

    /// <summary>Врезка идёт только на простое стола; касса осталась чистой.</summary>
    private bool TillIdle()
    {
        // Idle means no payment in progress, an order view exists, it is not submitting and has no
        // lines; a missing view counts as busy.
        if (Host.IsPaying) return false;
        TakingUi? taking = Session.Controller.Taking.Value;
        return taking is not null && !taking.Submitting && taking.Lines.Count == 0;
    }

    private void Stop()
    {
        if (!_attached) return;
        _attached = false;
        // The engine is disposed on each Stop, and the detail subscription is dropped as well.
        Host.Dispose();
        Session.Monitor.DetailChanged -= OnDetail;
        // Касса закрыта — экраны покупателя пустеют
        _display.Update(Array.Empty<string>());
        Session.CustomerScreen?.Show(Array.Empty<string>());
    }

    private void OnDetail(DetailUi d)
    {
        // Only non-empty flashes are shown; clearing afterwards keeps the same flash from showing
        // again on the next detail change.
        if (string.IsNullOrEmpty(d.Flash)) return;
        Session.ShowFlash(d.Flash);
        Session.Monitor.ClearFlash(); // «выдан»/«возврат» отрисован — не дублировать
    }

    private BridgeLink DisplayLink() => Session.Bridge.CurrentDeviceLink();

    // ---------- IPosCheckout ----------

    public void Checkout()
    {
        // A plain checkout drops any quick-button method still waiting, so it cannot choose the
        // method for this payment.
        _preferred = null;
        // The returned task is not awaited, so the caller returns before the guards and the engine
        // finish.
        GuardedCheckoutAsync();
    }

    public void CheckoutWith(string method)
    {
        // The tick lets TakePreferredMethod discard the method if the payment sheet opens more
        // than 30 seconds later.
        _preferred = (method, Environment.TickCount64);
        GuardedCheckoutAsync();
    }

    /// <summary>Страж перед выбором способа оплаты.</summary>
    public Func<Task<bool>>? BeforeCheckout { get; set; }

    /// <summary>Оплата прошла мимо листа оплаты.</summary>
    public event Action? PaidOutsideSheet;

    /// <summary>Сообщить подписчикам об оплате мимо листа.</summary>
    public void NotifyPaidOutsideSheet() => PaidOutsideSheet?.Invoke();

    private async Task GuardedCheckoutAsync()
    {
        // Чужой активный чек — оплату здесь не принимают.
        if (!Host.IsPaying && Session.Controller.ForeignBlocked()) return;
        // Страж перед оплатой — только пока оплата ещё не идёт.
        if (!Host.IsPaying && !await PayGuardAsync())
            return;
        await Host.CheckoutAsync();
    }

    /// <summary>
    /// Включён ли порядок «сначала фискализация» для точки: только для точек в России;
    /// незагруженные настройки точки ждём не дольше 4 секунд.
    /// </summary>
    private async Task<bool> FiscalFirstOnAsync(string loc, CancellationToken ct)
    {
        var s = Session;
        string? country = s.Location(loc)?.Country;
        // Case-insensitive, so "ru" also matches; any other or missing country returns false
        // without loading settings.
        if (!string.Equals(country, "RU", StringComparison.OrdinalIgnoreCase)) return false;
        if (!s.TakingSettings.IsLoaded(loc))
        {
            using CancellationTokenSource cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
            // The linked source adds a 4-second limit to the caller's token; WaitAsync stops the
            // wait at that limit even if warming is still running.
            cts.CancelAfter(System.TimeSpan.FromSeconds(4));
            try { await s.TakingSettings.WarmAsync(loc, cts.Token).WaitAsync(cts.Token); }
            catch (OperationCanceledException) when (!ct.IsCancellationRequested) { /* настройки не успели — прежний порядок */ }
        }
        // After a timeout this reads whatever settings are already loaded; a cancelled caller
        // token is not caught and propagates instead.
        return s.TakingSettings.FiscalFirstActive(loc, country);
    }

    /// <summary>
    /// Вход из хвостов шита к варианту печати (EntryChoice.CashPrecheck, Cashless/Mixed.ViaPrecheck):
    /// вилка two-phase + отказ правила до снятия чека кассы, сообщение кассиру — в плашку.
    /// </summary>
    /// <returns>true — пускать к маршруту вместо precheck; false — отказ показан, чек не тронут.</returns>
    public async Task<bool> FiscalFirstEntryAsync(PrecheckEntry entry, OrderSummary order)
    {
        PosOrderController ctl = Session.Controller;
        bool on = false;
        // The setting is looked up only for CashPrecheck or RefundWaste entries without an
        // awaiting fiscal-first record; every other entry goes to the refusal check with on as
        // false.
        if (entry is PrecheckEntry.CashPrecheck or PrecheckEntry.RefundWaste
            && ctl.FiscalFirstAwaitingOf(order.LocationId, order.OrderId) is null)
            try { on = await FiscalFirstOnAsync(order.LocationId, Session.Life); }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                // A failure to read settings is logged and on stays false, so the refusal check
                // still runs.
                Session.Log.Warn("checkout", "fiscal-first: settings", e);
            }
        // A non-null message means the entry is refused: it is flashed to the cashier and the
        // order is left untouched.
        if (ctl.FiscalFirstEntryRefusal(entry, order.LocationId, order.OrderId, on) is string message)
        {
            Session.ShowFlash(message);
            return false;
        }
        return true;
    }

    /// <summary>Страж перед оплатой: без подписки — сразу; упавший страж оплату не держит.</summary>
    public async Task<bool> PayGuardAsync()
    {
        // With no guard subscribed, payment is allowed straight away.
        if (BeforeCheckout is not { } guard) return true;
        try
        {
            return await guard();
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            // A guard that throws does not block payment; only cancellation propagates.
            Session.Log.Warn("checkout", "страж перед оплатой упал — оплата как раньше", e);
            return true;
        }
    }

    /// <summary>Забрать способ из быстрой кнопки, если он записан недавно; запись сбрасывается.</summary>
    public string? TakePreferredMethod()
    {
        (string method, long tick)? p = _preferred;
        _preferred = null;
        // Example: a method recorded at tick 1000 and taken at 25000 is 24000 ms old, under 30000,
        // so it is returned; at 32000 it is null. The record is cleared in both cases.
        return p is { } q && Environment.TickCount64 - q.tick < WindowCapMs ? q.method : null;
    }

    /// <summary>Передача заказа после оплаты — в движке.</summary>
    public void HandOverAfterPay(string orderId, string? domainFolder)
        => Host.HandOverAfterPay(orderId, domainFolder);

    /// <summary>Идёт ли оплата в движке.</summary>
    public bool IsPaying => Host.IsPaying;

    // ---------- ICardChargeOwner ----------

    public Task<bool> ApprovedAsync(CardChargeRequest request, string opId, CardTerminalPayment payment, ReaderTip readerTip)
        => Host.CardApprovedAsync(request, opId, payment, readerTip);

    public void Cancelled() => Host.CardCancelled();

    // ---------- ICheckoutPorts ----------

    void ICheckoutPorts.OpenDetail(OrderSummary order) => Session.Monitor.OpenOrder(order);

    void ICheckoutPorts.CloseDetail() => Session.Monitor.CloseDetail();

    LocationInfo? ICheckoutPorts.Location(string locationId) => Session.Location(locationId);

    void ICheckoutPorts.Flash(string text) => Session.ShowFlash(text);

    Task ICheckoutPorts.RefreshOrdersAsync() => Session.Monitor.RefreshAsync();

    ReceiptAudit ICheckoutPorts.Audit(ReceiptApproval approval) => Models.Operator.BuildAudit(approval);

    Task<ReceiptApproval> ICheckoutPorts.RequestApprovalAsync(ApprovalKind kind, string detail)
        => Models.Operator.RequestApprovalAsync(kind, detail);

    /// <summary>
    /// Null when the operator has no permissions object.
    /// </summary>
    bool? ICheckoutPorts.CanApprove => Session.Operator.Value.Permissions?.CanApprove;

    CheckoutActor? ICheckoutPorts.Actor
    {
        get
        {
            // A PIN operator takes precedence and carries its ticket; otherwise the signed-in
            // staff member is used with no ticket, and null means there is neither.
            PinOperator? op = Session.Operator.Value.Operator;
            if (op is not null)
                return new CheckoutActor(op.Sub, op.Name, op.Role, op.Ticket);
            StaffIdentity? me = Session.Me.Value;
            return me is null ? null : new CheckoutActor(me.Sub, me.Name, me.Role, null);
        }
    }

    async Task<long?> ICheckoutPorts.DebtLimitMinorAsync(string locationId, CancellationToken ct)
    {
        string? owner = await Session.Auth.Sessions.CurrentOwnerIdAsync(ct);
        // Without an owner id the profile path cannot be built, so there is no limit.
        if (string.IsNullOrWhiteSpace(owner)) return null;
        string? profile;
        try
        {
            // The profile is read from the brand's data bucket under the owner and location;
            // CheckoutLogic turns its text into the limit.
            profile = await Session.Storage.DownloadTextAsync(
                Session.Auth.Sessions.Brand.DataBucket,
                $"users/{owner}/locations/{locationId}/profile.location.json",
                ct);
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            Session.Log.Warn("checkout", "профиль точки для лимита долга", e);
            // A download failure other than cancellation is logged and treated as no limit.
            return null;
        }
        return CheckoutLogic.DebtLimitMinorOfProfile(profile);
    }

    async Task<TerminalInfo?> ICheckoutPorts.ProbeTerminalAsync(string locationId, CancellationToken ct)
    {
        PosBridge bridge = Session.Bridge;
        // The local bridge port is probed only when none is known yet.
        if (bridge.LocalPort.Value is null)
            await bridge.ProbeLocalAsync(ct);
        BridgeTerminalClient? terminal = bridge.Terminal;
        if (terminal is null)
        {
            // With no terminal client, the stored terminal is cleared so the card model does not
            // keep an old one.
            Models.Card.Terminal.Value = null;
            return null;
        }
        TerminalAvailability status = await terminal.StatusAsync(ct);
        Models.Card.Remember(status);
        // Only an Available status carries info; any other status stores null as the terminal.
        TerminalInfo? info = (status as TerminalAvailability.Available)?.Info;
        Models.Card.Terminal.Value = info;
        // Pending card operations are checked only when a terminal answered as available.
        if (info is not null)
            await Models.Card.Flow.CheckPendingAsync(locationId);
        return info;
    }

    bool ICheckoutPorts.CardBusy => Models.Card.Flow.Busy;

    bool ICheckoutPorts.StartCardCharge(CardChargeRequest request) => Models.Card.Charge(request, this);

    void ICheckoutPorts.OfferTipAfter(TipAfterTarget target) => Models.TipAfter.Offer(target);

    void ICheckoutPorts.ClearTipAfter() => Models.TipAfter.Clear();

    // ---------- шит на экране покупателя ----------

    public void HoldCustomerScreen(CustomerScreenInput input)
    {
        // Set before pushing, so live frames arriving at the same time are dropped rather than
        // overwriting the held one.
        _held = input;
        PushCustomerScreens(input);
    }

    public void ReleaseCustomerScreen()
    {
        // No-op when nothing is held; otherwise the engine is asked to refresh the display once
        // the hold is cleared.
        if (_held is null) return;
        _held = null;
        Host.RefreshDisplay();
    }

    // ---------- загрузка экрана покупателя ----------

    /// <summary>Кассовый кадр экрану покупателя: по живому чеку, кроме удержанного кадра.</summary>
    void ICheckoutPorts.ShowOnCustomerDisplay(IReadOnlyList<string> lines)
    {
        PosSession s = Session;
        if (_held is not null) return;
        // The order view is taken as non-null here.
        TakingUi taking = s.Controller.Taking.Value!;
        CheckoutUi pay = Host.State.Value;
        // The frozen flag follows the engine's frozen display; the paying flag is set for any
        // progress except Failed; the change text uses the cash result formatted in its currency,
        // with a template carrying an {amount} placeholder.
        CustomerScreenInput input = CustomerScreenInput.Of(
            lines,
            Host.FrozenDisplay is not null,
            pay.Progress is not null and not PaymentProgress.Failed,
            taking.View.CustomerScreen,
            taking.View.Workspace.Workspace?.Id,
            taking.Location?.DisplayName,
            s.Locale,
            null,
            CustomerScreenInput.ChangeOf(pay.ResultCashReceived, pay.ResultChange,
                a => OrderDisplay.FormatPrice(a, pay.ResultCurrency), Strings.PosAppStrings.CashTenderReceived,
                Strings.PosAppStrings.CashTenderChange("{amount}")),
            taking.Location?.LogoUrl);
        PushCustomerScreens(input);
    }

    /// <summary>LED-дублёр и экран покупателя на мониторе: один и тот же кадр обоим.</summary>
    private void PushCustomerScreens(CustomerScreenInput input)
    {
        try
        {
            DravaTraTheme t = PosTheme.Current;
            // The frame is built for the current theme, with a lookup from theme id to its base.
            _display.Update(_screenSender.Next(input, t.Id, t.Base, id => DravaTraThemes.ById(id)?.Base));
        }
        catch (Exception e)
        {
            // Сбой построения кадра — мосту уходит голый кадр
            Session.Log.Warn("display", "экран покупателя: кадр мосту", e);
            // The LED display still gets the bare lines when the frame cannot be built.
            _display.Update(input.Lines);
        }
        // The monitor screen has its own try, so a failure there does not affect the LED display
        // and is only logged.
        try { Session.CustomerScreen?.Show(input); }
        catch (Exception e) { Session.Log.Warn("display", "экран покупателя на мониторе", e); }
    }
}
