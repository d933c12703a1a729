namespace DravaTra.App.Session;

using Garvora.Core.Models;
using Garvora.Device;
using Garvora.Orders.Hall;
using Garvora.Orders.Logic;
using DravaTra.App.Screens;
using DravaTra.App.Strings;
using DravaTra.Host;
using DravaTra.Money;
using DravaTra.Taking;
using Garvora.Orders.Taking;
using DravaTra.Controller;
using DravaTra.Scan;
using Garvora.Scan;
using static Garvora.Core.Support.CoreLogExtensions;

/// <summary>
/// Taking wiring on top of the shared <see cref="PosOrderController"/> and the KDS monitor, plus
/// bill-code scans and the bill merge prompt.
/// </summary>
public sealed class PosTaking : IPosTaking
{
    private readonly PosShell _shell;
    private IDisposable? _scanClaim;

    /// <summary>
    /// Bill merge awaiting the cashier's answer: a scanned bill code found another bill while a ticket is
    /// open. Yes ⇒ move the scanned bill's lines onto the opened ticket; No ⇒ just open the scanned bill.
    /// Null = no prompt live.
    /// </summary>
    public StateCell<BillMergeAsk?> BillMerge { get; } = new(null);

    public PosTaking(PosShell shell)
    {
        _shell = shell;
        var session = shell.Session;
        Controller = session.Controller;
        Host = new TakingHost(
            Controller,
            isPaying: () => shell.Checkout?.IsPaying == true,
            openingOrders: () => session.Monitor.Orders.Orders,
            timingSource: session.Monitor.OrderFolder,
            handOver: (orderId, folder) => shell.Checkout?.HandOverAfterPay(orderId, folder));

        // Void checks and line moves both go through the same operator approval prompt, which asks
        // for VoidApproval.
        VoidGate = new TakingVoidGate(detail => ApproveAsync(detail));
        Controller.VoidGate = VoidGate.GateAsync;
        Controller.MoveApproval = detail => ApproveAsync(detail);
        // Permissions are read when the check runs, not once here, so a change of operator takes
        // effect at once.
        Controller.VoidPermissions = () => TakingApprovals.ToTaking(session.Operator.Value.Permissions);

        // «Перенести» order-footer command: shared host logic; the warn log and flash are wired here.
        MoveLines = TakingMoveLines.For(
            Controller,
            MoveLinesTexts.From(session.Text),
            () => OrdersStrings.NoStaffAccess,
            session.ShowFlash,
            e => session.Log.Warn("taking", "перенос позиций", e));
    }

    public PosOrderController Controller { get; }

    public TakingHost Host { get; }

    public TakingVoidGate VoidGate { get; }

    public TakingMoveLines MoveLines { get; }

    public TakingScreenOptions Options { get; } = TakingScreenOptions.Pos;

    /// <summary>
    /// Exposes the POS session on the seam; a passthrough without state of its own.
    /// </summary>
    public PosSession Session => _shell.Session;

    private async Task<ReceiptApproval> ApproveAsync(string detail) =>
        TakingApprovals.ToTaking(await _shell.Models.Operator.RequestApprovalAsync(ApprovalKind.VoidApproval, detail));

    public void NewTicket() => Host.NewTicket();

    public void StartOrderAt(TableCode table, string? locationId) => Host.StartOrderAt(table, locationId);

    public void OpenOrder(OrderSummary order) => Host.OpenOrder(order);

    public void HandOverAfterPay(OrderSummary order) => Host.HandOverAfterPay(order);

    public void StartExchange(string refundReceiptId) => Host.StartExchange(refundReceiptId);

    /// <summary>
    /// One feed for every hand-keyed code: a bill code first, then the shared taking scans
    /// (item label / table code). The auto-attached scanner feed below goes through here too.
    /// </summary>
    public Task<ScanFeedback> HandleScanAsync(string code)
    {
        // A bill code takes precedence over item or table scans; only codes that BillScanOf does
        // not recognise reach the host.
        if (Controller.BillScanOf(code) is { } check)
        {
            return Task.FromResult(BillScan(check));
        }

        return Host.HandleScanAsync(code, Session.Life);
    }

    static string Label(OrderSummary o) => BillScanCode.Label(o.OrderNumber, o.OrderId);

    ScanFeedback BillScan(BillScanCheck b)
    {
        static ScanFeedback Err(string text) => new(text, ScanTone.Error);
        static ScanFeedback Ok(string text) => new(text, ScanTone.Ok);

        switch (b.Action)
        {
            case BillScanAction.NotFound:
                return Err(OrdersStrings.BillScanNotFound);

            case BillScanAction.Closed:
                return Err(OrdersStrings.BillScanClosed);

            case BillScanAction.AlreadyOpen:
                return Ok(OrdersStrings.BillScanAlreadyOpen);

            // Merge is only offered when both the scanned bill and the open ticket are present;
            // otherwise it falls through to the checks below.
            case BillScanAction.Merge when b.Found is { } f && b.Current is { } c:
                var scanned = Label(f);
                var ask = OrdersStrings.BillScanMergeAsk(scanned, Label(c));
                // Setting the prompt only asks the question; nothing moves until
                // AnswerBillMergeAsync runs. The scan itself reports Ok with the question text.
                BillMerge.Value = new BillMergeAsk(
                    f,
                    c,
                    ask,
                    OrdersStrings.BillScanMergeOk,
                    OrdersStrings.BillScanOpenInstead(scanned));
                return Ok(ask);
        }

        // A busy ticket blocks opening another bill, and this is checked before Found so that the
        // busy message wins.
        if (b.Busy)
        {
            return Err(OrdersStrings.BillScanTicketBusy);
        }

        if (b.Found is not { } order)
        {
            return Err(OrdersStrings.BillScanNotFound);
        }

        OpenOrder(order);
        return Ok(OrdersStrings.BillScanOpened(Label(order)));
    }

    /// <summary>
    /// Cashier answered the merge prompt: Yes ⇒ the scanned bill's lines move onto the opened ticket;
    /// No ⇒ open the scanned bill.
    /// </summary>
    public async Task AnswerBillMergeAsync(bool merge)
    {
        var ask = BillMerge.Value;
        if (ask is null)
        {
            return;
        }

        // The prompt is cleared before awaiting, so a second answer, such as a double tap, returns
        // early instead of merging twice.
        BillMerge.Value = null;
        var from = Label(ask.Scanned);
        if (!merge)
        {
            OpenOrder(ask.Scanned);
            Session.ShowFlash(OrdersStrings.BillScanOpened(from));
            return;
        }

        MoveLinesOutcome outcome;
        try
        {
            outcome = await Controller.MergeScannedBillAsync(ask.Scanned, ask.Current, Session.Life);
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            Session.Log.Warn("taking", "слияние счёта по скану", e);
            // Any non-cancellation failure is mapped to Failed so that it shows the generic
            // outcome error rather than escaping the handler.
            outcome = new MoveLinesOutcome.Failed();
        }

        var error = MoveLinesTexts.From(Session.Text)
            .OutcomeError(outcome, OrdersStrings.NoStaffAccess);
        // A null error means success. An empty string means the outcome needs no flash, so nothing
        // is shown.
        if (error is null)
        {
            Session.ShowFlash(OrdersStrings.BillScanMerged(from));
        }
        else if (error.Length > 0)
        {
            Session.ShowFlash(error);
        }
    }

    /// <summary>
    /// Attaches the POS feed to the shared shell scanner: a scanned code goes through
    /// <see cref="HandleScanAsync"/> and its feedback is shown via <paramref name="show"/>; ignored while
    /// a sheet is open.
    /// </summary>
    public void AttachScans(Action<ScanFeedback> show)
    {
        // Only one claim is held at a time; a repeat attach is a no-op until DetachScans releases
        // it.
        if (_scanClaim is not null)
        {
            return;
        }

        // Scanner events are marshalled onto the UI dispatcher, because the handler touches state
        // cells and shows feedback.
        _scanClaim = _shell.Scans.Claim(e => _shell.Dispatcher.BeginInvoke(() =>
            ScanAsync(PosScanInput.CodeOf(e), show)));
    }

    private async Task ScanAsync(string? code, Action<ScanFeedback> show)
    {
        // Blank codes and scans that arrive while a sheet is open are dropped silently, with no
        // feedback.
        if (string.IsNullOrWhiteSpace(code) || _shell.HasSheets)
        {
            return;
        }

        try
        {
            show(await HandleScanAsync(code));
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            // Failures are only logged; the scanner callback has no caller that could handle them.
            Session.Log.Warn("taking", "скан в чек", e);
        }
    }

    public void DetachScans()
    {
        _scanClaim?.Dispose();
        _scanClaim = null;
    }
}
