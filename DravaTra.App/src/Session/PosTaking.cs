/*
 * Connects order taking at the till to the shared taking host and the order controller, and adds
 * scanning of bill barcodes with a merge prompt. The constructor gives the host callbacks that
 * read payment state, monitored orders and folders. It also routes void and line-move approvals
 * through the operator's approval request. Scans come in through one scanner claim and are moved
 * onto the UI dispatcher. The controller checks each code as a bill first, and only codes that are
 * not bills reach the host. A merge question waits in BillMerge until AnswerBillMergeAsync clears
 * it and then opens or merges the scanned bill.
 */
using Garvora.Orders.Hall;
using Garvora.Orders.Logic;
using Garvora.Orders.Taking;
using DravaTra.App.Screens;
using DravaTra.App.Strings;
using DravaTra.Controller;
using DravaTra.Host;
using DravaTra.Money;
using DravaTra.Scan;
using DravaTra.Taking;
using Garvora.Scan;
using Garvora.Core.Support;
using Garvora.Device;

namespace DravaTra.App.Session;

/// <summary>Ведение счёта на кассе — тонкая обвязка над общим <see cref="TakingHost"/>.
/// Отмена чека и перенос позиций одобряются тут: гейт спрашивает оператора.
/// Здесь же — скан штрихкодов счетов и подписка на сканер.</summary>
public sealed class PosTaking : IPosTaking
{
    readonly PosShell _shell;
    /// <summary>
    /// Holds the scanner claim. A non-null value means scans are attached, so AttachScans ignores a
    /// second call and DetachScans knows what to release.
    /// </summary>
    IDisposable? _scanClaim;

    public PosTaking(PosShell shell)
    {
        _shell = shell;
        PosSession s = shell.Session;
        Controller = s.Controller;
        // The host reads payment state and the monitor's orders through delegates at call time, so
        // it sees later changes without being rebuilt. A missing Checkout counts as not paying.
        Host = new TakingHost(Controller,
            paying: () => shell.Checkout?.IsPaying ?? false,
            ownOrders: () => s.Monitor.Orders.Orders,
            folderForOrder: s.Monitor.OrderFolder,
            onPaidExist: (orderId, folder) => shell.Checkout?.HandOverAfterPay(orderId, folder));

        // Void and move approvals both go through ApproveAsync. The controller's void gate calls
        // the gate's method, while moves ask the operator directly.
        VoidGate = new TakingVoidGate(req => ApproveAsync(req));
        Controller.VoidGate = VoidGate.GateAsync;
        Controller.MoveApproval = req => ApproveAsync(req);
        // Permissions are read from the current operator value each time the controller asks, not
        // once at construction.
        Controller.VoidPermissions = () => TakingApprovals.ToTaking(s.Operator.Value.Permissions);
        MoveLines = TakingMoveLines.For(Controller, MoveLinesTexts.From(s.Text),
            () => OrdersStrings.NoStaffAccess, s.ShowFlash,
            e => s.Log.Warn("taking", "перенос позиций", e));
    }

    public PosOrderController Controller { get; }
    public TakingHost Host { get; }
    public TakingVoidGate VoidGate { get; }
    public TakingMoveLines MoveLines { get; }
    public TakingScreenOptions Options => TakingScreenOptions.PosFor(Session.Prefs.ServiceMode);
    public PosSession Session => _shell.Session;

    /// <summary>Одобрение спрашивается у оператора; ответ переводится в одобрение
    /// приёма заказа</summary>
    async Task<ReceiptApproval?> ApproveAsync(string detail) =>
        TakingApprovals.ToTaking(await _shell.Models.Operator.RequestApprovalAsync(ApprovalKind.Void, detail));

    public void NewTicket() => Host.NewTicket();
    public void StartOrderAt(TableCode table, string locationId) => Host.StartOrderAt(table, locationId);
    public void OpenOrder(Garvora.Core.Models.OrderSummary order) => Host.OpenOrder(order);
    public void HandOverAfterPay(Garvora.Core.Models.OrderSummary order) => Host.HandOverAfterPay(order);
    public void StartExchange(string refundReceiptId) => Host.StartExchange(refundReceiptId);
    public Task<ScanFeedback> HandleScanAsync(string code)
    {
        // A code the controller recognises as a bill is answered at once. Every other code goes to
        // the host together with the session lifetime.
        BillScanCheck? bills = Controller.BillScanOf(code);
        if (bills is not null) return Task.FromResult(BillScan(bills));
        return Host.HandleScanAsync(code, Session.Life);
    }

    /// <summary>Скан штрихкода счёта: проверка — в Controller.BillScanOf/MergeScannedBillAsync,
    /// экранное — здесь; вопрос о слиянии висит в баннере до ответа кассира.</summary>
    public StateCell<BillMergeAsk?> BillMerge { get; } = new(null);
    static string Label(Garvora.Core.Models.OrderSummary o) => BillScanCode.Label(o.OrderNumber, o.OrderId);
    ScanFeedback BillScan(BillScanCheck b)
    {
        ScanFeedback Err(string text) => new(text, ScanTone.Error);
        ScanFeedback Ok(string text) => new(text, ScanTone.Success);
        switch (b.Action)
        {
            case BillScanAction.NotFound: return Err(OrdersStrings.BillScanNotFound);
            case BillScanAction.ClosedInSystem: return Err(OrdersStrings.BillScanClosed);
            case BillScanAction.AlreadyOpen: return Ok(OrdersStrings.BillScanAlreadyOpen);
            // This case matches only when both the found and the current order are present.
            // Otherwise execution drops to the checks below, so for example an AskMerge with no
            // current order opens the found bill, unless the ticket is busy.
            case BillScanAction.AskMerge when b.Found is { } f && b.Current is { } cur:
                string scanned = Label(f);
                string text = OrdersStrings.BillScanMergeAsk(scanned, Label(cur));
                // баннер снимается ответом кассира (AnswerBillMergeAsync)
                BillMerge.Value = new BillMergeAsk(f, cur, text,
                    OrdersStrings.BillScanMergeOk, OrdersStrings.BillScanOpenInstead(scanned));
                // Reports success with the question text while the banner stays up and waits for
                // an answer.
                return Ok(text);
        }
        // Reached for actions the switch does not handle, and for an AskMerge that lacks an order.
        // A busy ticket blocks opening.
        if (b.Busy) return Err(OrdersStrings.BillScanTicketBusy);
        Garvora.Core.Models.OrderSummary? found = b.Found;
        if (found is null) return Err(OrdersStrings.BillScanNotFound);
        OpenOrder(found);
        return Ok(OrdersStrings.BillScanOpened(Label(found)));
    }

    /// <summary>Ответ баннера: «слить» — слияние отсканированного счёта с текущим;
    /// «открыть» — только отсканированный, текущий черновик не трогается.</summary>
    public async Task AnswerBillMergeAsync(bool merge)
    {
        BillMergeAsk? ask = BillMerge.Value;
        if (ask is null) return;
        // The banner is cleared before any await. An answer arriving while a merge is still
        // running then finds null and does nothing.
        BillMerge.Value = null;
        string scanned = Label(ask.Scanned);
        if (!merge)
        {
            OpenOrder(ask.Scanned);
            Session.ShowFlash(OrdersStrings.BillScanOpened(scanned));
            return;
        }
        MoveLinesOutcome outcome;
        // Cancellation propagates to the caller. Other failures are logged and turned into a
        // Failed outcome, so the cashier still sees an error text.
        try { outcome = await Controller.MergeScannedBillAsync(ask.Scanned, ask.Current, Session.Life); }
        catch (Exception ex) when (ex is not OperationCanceledException)
        { Session.Log.Warn("taking", "слияние счёта по скану", ex); outcome = new MoveLinesOutcome.Failed(); }
        // A null error means the merge succeeded, and an empty string means nothing is shown.
        string? error = MoveLinesTexts.From(Session.Text).OutcomeError(outcome, OrdersStrings.NoStaffAccess);
        if (error is null)
            Session.ShowFlash(OrdersStrings.BillScanMerged(scanned));
        else if (error.Length > 0)
            Session.ShowFlash(error);
    }

    /// <summary>Подписка на сканер; результат скана уходит в show. intercept позволяет экрану
    /// забрать код себе. Повторная подписка ничего не делает</summary>
    public void AttachScans(Action<ScanFeedback> show, Func<ScanEvent, bool>? intercept = null)
    {
        if (_scanClaim is not null) return;
        // The scanner callback is queued onto the UI dispatcher with BeginInvoke before intercept
        // and handling run.
        _scanClaim = _shell.Scans.Claim(e => _shell.Dispatcher.BeginInvoke(() =>
        {
            // If intercept returns true, the screen has taken the code and the scan goes no
            // further.
            if (intercept?.Invoke(e) == true) return;
            // Not awaited, because ScanAsync logs its own failures.
            _ = ScanAsync(PosScanInput.CodeOf(e), show);
        }));
    }

    async Task ScanAsync(string code, Action<ScanFeedback> show)
    {
        if (string.IsNullOrWhiteSpace(code)) return;
        // While any sheet is open, scans are dropped and no feedback is shown.
        if (_shell.HasSheets) return;
        try { show(await HandleScanAsync(code)); }
        catch (Exception ex) when (ex is not OperationCanceledException)
        { Session.Log.Warn("taking", "скан в чек", ex); }
    }

    /// <summary>Отписка от сканера</summary>
    public void DetachScans()
    {
        // Nulling the claim after disposal lets a later AttachScans subscribe again.
        _scanClaim?.Dispose();
        _scanClaim = null;
    }
}

/// <summary>
/// The pending merge question: the scanned and current orders, the banner text and the two button
/// labels.
/// </summary>
public sealed record BillMergeAsk(
    Garvora.Core.Models.OrderSummary Scanned,
    Garvora.Core.Models.OrderSummary Current,
    string Text,
    string MergeLabel,
    string OpenLabel);
