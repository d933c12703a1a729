/*
 * Drives the write-off dialog for the current order, from opening the dialog to submitting and
 * printing. `Open` rejects a targeted order or an empty line list and fills the dialog state from
 * the order lines. `ConfirmAsync` checks connectivity and asks for approval when permissions
 * require it. It then builds the request and submits it through `PosWriteoffClient`. On a queued
 * result it closes the dialog, optionally prints a blank, shows a flash message and runs the
 * callback given to `Open`. The `Busy` flag in the shared `StateCell` blocks both `Dismiss` and a
 * second confirmation while a submit is in flight.
 */
using Garvora.Core.Models;
using Garvora.Core.Support;
using Garvora.Device;
using Garvora.Orders.Bill;
using DravaTra.App.Strings;
using DravaTra.Controller;
using DravaTra.Money;
using DravaTra.Taking;

namespace DravaTra.App.Session;

/// <summary>
/// Состояние окна списания: позиции, нужно ли подтверждение, идёт отправка и текст ошибки.
/// Окно открыто, пока <see cref="Items"/> не <c>null</c>.
/// </summary>
/// <param name="Items">позиции списания; <c>null</c> — окно закрыто.</param>
/// <param name="NeedsApproval">права кассира требуют подтверждения списания.</param>
public sealed record WriteoffUiState(
    IReadOnlyList<PosWriteoffItem>? Items = null,
    bool NeedsApproval = false,
    bool Busy = false,
    string? Error = null)
{
    /// <summary>
    /// The dialog counts as open exactly when `Items` is non-null.
    /// </summary>
    public bool Open => Items != null;
}

/// <summary>
/// Модель окна списания: проверка заказа, подтверждение, отправка и печать бланка.
/// </summary>
public sealed class PosWriteoffModel
{
    private readonly PosSession _session;
    private readonly PosOperatorModel _operator;
    private readonly PosWriteoffClient _client;
    /// <summary>
    /// Callback saved by `Open`. It runs only after a queued write-off and is cleared on `Dismiss`
    /// or success.
    /// </summary>
    private Action? _newTicket;

    /// <summary>
    /// Starts closed, with null `Items`.
    /// </summary>
    public StateCell<WriteoffUiState> State { get; } = new(
        new WriteoffUiState((IReadOnlyList<PosWriteoffItem>?)null));

    public PosWriteoffModel(PosSession session, PosOperatorModel op)
    {
        _session = session;
        _operator = op;
        _client = new PosWriteoffClient(session.Money);
    }

    /// <summary>
    /// Each assignment replaces the whole record in the cell.
    /// </summary>
    private WriteoffUiState S { get => State.Value; set => State.Value = value; }

    /// <summary>Открывает списание по позициям текущего заказа; если списание недоступно — показывает сообщение.</summary>
    public void Open(Action? newTicket)
    {
        // A second `Open` while the dialog is open is ignored and keeps the first callback.
        if (S.Open) return;

        var controller = _session.Controller.Taking.Value;
        // `Block` yields a reason or null. OrderSelected maps to the order message, and any other
        // reason maps to the empty-order message.
        if (PosWriteoff.Block(controller.TargetOrder is not null, controller.Lines) is { } block)
        {
            _session.ShowFlash(block == PosWriteoffBlock.OrderSelected ? PosAppStrings.WriteoffBlockedOrder : PosAppStrings.WriteoffBlockedEmpty);
            return;
        }
        _newTicket = newTicket;
        // `NeedsApproval` is taken here for display only. `ConfirmAsync` re-reads the current
        // permissions before asking.
        S = new WriteoffUiState(PosWriteoff.Items(controller.Lines), NeedsApproval: PosWriteoff.NeedsApproval(_session.Operator.Value.Permissions));
    }

    public void Dismiss()
    {
        // The dialog cannot be closed while a submit is running.
        if (S.Busy) return;
        _newTicket = null;
        S = new WriteoffUiState();
    }

    /// <summary>
    /// Builds the fixed captions passed to `PosWriteoff.Blank`.
    /// </summary>
    internal static PosWriteoffBlankLabels BlankLabels() => new(
        PosAppStrings.WriteoffBlankTitle, PosAppStrings.WriteoffBlankReason, PosAppStrings.WriteoffBlankEmployee,
        PosAppStrings.WriteoffBlankApprovedBy, PosAppStrings.WriteoffBlankNote, PosAppStrings.WriteoffBlankNotFiscal);

    /// <summary>Подпись причины для бланка; неизвестный код возвращается как есть.</summary>
    public static string ReasonLabel(string id) => id switch
    {
        "spoilage" => PosAppStrings.WriteoffReasonSpoilage,
        "waste" => PosAppStrings.WriteoffReasonWaste,
        "breakage" => PosAppStrings.WriteoffReasonBreakage,
        "staff_meal" => PosAppStrings.WriteoffReasonStaffMeal,
        "tasting" => PosAppStrings.WriteoffReasonTasting,
        "shortage" => PosAppStrings.WriteoffReasonShortage,
        "other" => PosAppStrings.WriteoffReasonOther,
        _ => id,
    };

    public async Task ConfirmAsync(PosWriteoffDraft draft)
    {
        // Every later error state is derived from this snapshot with `with`.
        var ui = S;
        // Ignored when the dialog is closed or a submit is already busy.
        if (!ui.Open || ui.Busy || ui.Items is not { } items) return;

        if (!_session.Network.IsOnline())
        {
            // An offline state only sets an error. `Busy` is never raised.
            S = ui with { Error = PosAppStrings.WriteoffOffline };
            return;
        }
        var location = _session.Controller.Taking.Value.Location;
        // Without a location the method returns silently, before `Busy` is set.
        if (location is null) return;

        // `Busy` is set before the first await, so `Dismiss` and repeated confirms are held off.
        S = ui with { Busy = true, Error = null };
        var reasonLabel = ReasonLabel(draft.Reason);

        ReceiptApproval? approval = null;
        if (PosWriteoff.NeedsApproval(_session.Operator.Value.Permissions))
        {
            // Asks for approval with `ApprovalKind.Discount`. The detail text combines the item
            // summary and the reason label.
            approval = await _operator.RequestApprovalAsync(
                ApprovalKind.Discount,
                PosAppStrings.WriteoffApprovalDetail(PosWriteoff.Summary(items) + " · " + reasonLabel)).ConfigureAwait(true);
            // A null approval is treated as cancelled: `Busy` is cleared and no error is shown.
            if (approval is null) { S = ui with { Busy = false }; return; }
        }

        var op = _session.Operator.Value.Operator;
        // One id is reused for the request, the blank and the print operation id.
        var wid = PosWriteoff.NewId();
        PosWriteoffOutcome outcome;
        try
        {
            var body = PosWriteoff.RequestBody(
                await _session.Auth.Sessions.CurrentOwnerIdAsync(_session.Life),
                _session.Monitor.OrderFolder(location.Id), wid, items, draft,
                op?.Ticket, op?.Name, approval?.Ticket, approval?.ByName);
            outcome = await _client.SubmitAsync(body, _session.Life).ConfigureAwait(true);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Any non-cancellation exception is logged and handled as `Failed`. Cancellation
            // propagates out of the method.
            _session.Log.Error("writeoff", "чек списания", ex);
            outcome = new PosWriteoffOutcome.Failed(null);
        }

        switch (outcome)
        {
            case PosWriteoffOutcome.Queued:
                // The callback is taken and cleared, and the dialog is closed, before printing
                // starts.
                var newTicket = _newTicket;
                _newTicket = null;
                S = new WriteoffUiState();

                // The item count is formatted with the current culture for the flash text.
                var flash = PosAppStrings.WriteoffDone(items.Count.ToString(System.Globalization.CultureInfo.CurrentCulture));
                if (draft.Print)
                {
                    // Uses the operator name if it is not blank. Otherwise it uses the signed-in
                    // user's name, or an empty string.
                    var employee = string.IsNullOrWhiteSpace(op?.Name) ? _session.Me.Value?.Name ?? "" : op.Name;
                    var (applied, target) = await PosGuestPaper.PrepareAsync(_session, "money.writeoff",
                        location.Id, ct: _session.Life).ConfigureAwait(true);
                    var doc = PosWriteoff.Blank(location.DisplayName, wid, items, reasonLabel, BlankLabels(),
                        BillTime.Paper(DateTimeOffset.UtcNow), draft.Note, employee, approval?.ByName, 42, applied);
                    try
                    {
                        var printOutcome = await PosGuestPaper.PrintAsync(_session, applied, location.Id, doc,
                            PosWriteoff.BlankOpId(wid), _session.PrecheckText(), intent: null, target: target, ct: _session.Life)
                            .ConfigureAwait(true);
                        // A print failure only extends the flash message, and the write-off stays
                        // queued.
                        if (printOutcome is PrecheckOutcome.Failed pf) flash += " " + PosAppStrings.BillPrintFailed(pf.Reason);
                    }
                    catch (Exception ex) when (ex is not OperationCanceledException)
                    {
                        _session.Log.Error("writeoff", "бланк списания", ex);
                        flash += " " + PosAppStrings.BillPrintFailed(ex.Message);
                    }
                }

                _session.ShowFlash(flash);
                // The callback runs after the flash is shown, and only on a queued result.
                newTicket?.Invoke();
                break;
            case PosWriteoffOutcome.Forbidden:
                // The dialog stays open with its items so the cashier sees the missing right.
                S = ui with { Busy = false, Error = PosAppStrings.WriteoffNoRight };
                break;
            default:
                // `Failed` and any other outcome keep the dialog open with a generic save error.
                S = ui with { Busy = false, Error = PosAppStrings.WriteoffSaveError };
                break;
        }
    }
}
