/*
 * Runs the write-off dialog for the lines of the current ticket. Open checks that the ticket can
 * be written off and takes a snapshot of its items. ConfirmAsync asks for approval when needed,
 * submits the write-off through PosWriteoffClient and can print a non-fiscal blank. On success it
 * calls the callback that Open stored. A non-null item list in the single WriteoffUiState cell
 * means the dialog is open. Dismiss and a successful confirm both clear _newTicket, so it runs at
 * most once per Open.
 */
using Garvora.Core.Support;
using Garvora.Device;
using Garvora.Orders.Bill;
using DravaTra.App.Strings;
using DravaTra.Money;
using DravaTra.Taking;

namespace DravaTra.App.Session;

/// <summary>Тело таба «Списание»: позиции чека, нужно ли одобрение, идёт ли запись, ошибка.</summary>
public sealed record WriteoffUiState(
    IReadOnlyList<PosWriteoffItem>? Items = null,
    bool NeedsApproval = false,
    bool Busy = false,
    string? Error = null)
{
    /// <summary>
    /// The dialog counts as open exactly when an item list has been captured, so the default state
    /// is closed.
    /// </summary>
    public bool Open => Items is not null;
}

/// <summary><para>Списание пищи из открытого чека.</para>
/// <para>Причина — отдельной строкой; без права списания нужно одобрение. Без сети списание не
/// проводится. По желанию печатается нефискальный бланк списания.</para></summary>
public sealed class PosWriteoffModel
{
    private readonly PosSession _session;
    private readonly PosOperatorModel _operator;
    private readonly PosWriteoffClient _client;
    /// <summary>
    /// Holds the ticket-reset callback from Open until a write-off is queued or the dialog is
    /// dismissed.
    /// </summary>
    private Action? _newTicket;

    public StateCell<WriteoffUiState> State { get; } = new(new WriteoffUiState());

    public PosWriteoffModel(PosSession session, PosOperatorModel op)
    {
        _session = session;
        _operator = op;
        _client = new PosWriteoffClient(session.Money);
    }

    private WriteoffUiState S { get => State.Value; set => State.Value = value; }

    /// <summary><para>Открыть по списку позиций открытого чека.</para>
    /// <para><paramref name="newTicket"/> — что выполнить после успешного списания: открытый чек
    /// сбрасывается, иначе те же позиции ушли бы и в продажу.</para></summary>
    public void Open(Action newTicket)
    {
        // A second Open while the dialog is showing keeps the current snapshot and callback.
        if (S.Open)
            return;
        var taking = _session.Controller.Taking.Value;
        // A ticket tied to an existing order, or one with no lines, is refused with a flash and
        // the dialog stays closed.
        switch (PosWriteoff.Block(taking.TargetOrder is not null, taking.Lines))
        {
            case PosWriteoffBlock.OpenOrder:
                _session.ShowFlash(PosAppStrings.WriteoffBlockedOrder);
                return;
            case PosWriteoffBlock.Empty:
                _session.ShowFlash(PosAppStrings.WriteoffBlockedEmpty);
                return;
        }
        _newTicket = newTicket;
        // Items and the approval requirement are captured now, and ConfirmAsync works from this
        // snapshot rather than the live ticket.
        S = new WriteoffUiState(
            PosWriteoff.Items(taking.Lines),
            PosWriteoff.NeedsApproval(_session.Operator.Value.Permissions));
    }

    public void Dismiss()
    {
        // Closing is blocked during a submit, so the result that is still in flight has a state to
        // update.
        if (S.Busy)
            return;
        _newTicket = null;
        S = new WriteoffUiState();
    }

    /// <summary>Подпись причины для бланка: текст известного кода, иначе сам код.</summary>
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
        // The state is read once, and every later branch restores the dialog from this same
        // snapshot.
        var ui = S;
        if (!ui.Open || ui.Busy || ui.Items is not { } items)
            return;
        // A write-off is refused while offline, and the dialog stays open with an error.
        if (!_session.Network.IsOnline())
        {
            S = ui with { Error = PosAppStrings.WriteoffOffline };
            return;
        }
        if (_session.Controller.Taking.Value.Location is not { } location)
            return;

        S = ui with { Busy = true, Error = null };
        var reasonLabel = ReasonLabel(draft.Reason);
        ReceiptApproval? approval = null;
        // Approval is decided from the operator's current permissions, not from the NeedsApproval
        // flag stored when the dialog opened.
        if (PosWriteoff.NeedsApproval(_session.Operator.Value.Permissions))
        {
            var detail = PosAppStrings.WriteoffApprovalDetail(
                PosWriteoff.Summary(items) + " · " + reasonLabel);
            // The approval request uses the Discount kind, and its detail joins the item summary
            // and the reason label.
            approval = await _operator.RequestApprovalAsync(ApprovalKind.Discount, detail);
            if (approval is null)
            {
                // Отказ — в окне ввода остаётся всё: повтор с новой попыткой без перепечатывания.
                S = ui with { Busy = false };
                return;
            }
        }
        var op = _session.Operator.Value.Operator;
        // One id links the request and the printed blank, and BlankOpId derives the print job's id
        // from it.
        var opId = PosWriteoff.NewId();
        PosWriteoffOutcome outcome;
        try
        {
            var owner = await _session.Auth.Sessions.CurrentOwnerIdAsync(_session.Life);
            var body = PosWriteoff.RequestBody(
                owner, _session.Monitor.OrderFolder(location.Id), opId, items, draft,
                op?.Ticket, op?.Name, approval?.Ticket, approval?.ByName);
            outcome = await _client.SubmitAsync(body, _session.Life);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _session.Log.Error("writeoff", "чек списания", ex);
            // Any exception while building or sending the request becomes a failed outcome, so it
            // reaches the generic error branch below.
            outcome = new PosWriteoffOutcome.Failed(null);
        }

        switch (outcome)
        {
            case PosWriteoffOutcome.Queued:
                // The callback is taken and cleared before the state is reset, so it cannot run
                // twice.
                var newTicket = _newTicket;
                _newTicket = null;
                S = new WriteoffUiState();
                // For example, three items give a flash built from "3" formatted in the current
                // culture.
                var flash = PosAppStrings.WriteoffDone(items.Count.ToString(System.Globalization.CultureInfo.CurrentCulture));
                if (draft.Print)
                {
                    // The employee name on the blank prefers the operator, then the signed-in
                    // account, then an empty string.
                    var waiter = string.IsNullOrWhiteSpace(op?.Name) ? _session.Me.Value?.Name ?? "" : op.Name;
                    var doc = PosWriteoff.Blank(
                        location.DisplayName, opId, items, reasonLabel,
                        new PosWriteoffBlankLabels(
                            PosAppStrings.WriteoffBlankTitle, PosAppStrings.WriteoffBlankReason,
                            PosAppStrings.WriteoffBlankEmployee, PosAppStrings.WriteoffBlankApprovedBy,
                            PosAppStrings.WriteoffBlankNote, PosAppStrings.WriteoffBlankNotFiscal),
                        BillTime.Paper(DateTimeOffset.UtcNow), draft.Note, waiter, approval?.ByName);
                    try
                    {
                        var result = await _session.SlipPrinter.PrintAsync(
                            location.Id, doc, PosWriteoff.BlankOpId(opId), _session.PrecheckText(), _session.Life);
                        // A print failure does not undo the write-off, and its reason is appended
                        // to the success flash.
                        if (result is PrecheckOutcome.Failed failed)
                            flash += " " + PosAppStrings.BillPrintFailed(failed.Reason);
                    }
                    catch (Exception ex) when (ex is not OperationCanceledException)
                    {
                        _session.Log.Error("writeoff", "бланк списания", ex);
                        flash += " " + PosAppStrings.BillPrintFailed(ex.Message);
                    }
                }
                _session.ShowFlash(flash);
                // The ticket is reset only after the flash, and only when the write-off was
                // queued.
                newTicket?.Invoke();
                break;
            case PosWriteoffOutcome.Forbidden:
                // Without the right, the items stay in the dialog and the no-right error is shown.
                S = ui with { Busy = false, Error = PosAppStrings.WriteoffNoRight };
                break;
            default:
                // Сбой записи — не молчание: окно остаётся, повтор без перевода позиций.
                S = ui with { Busy = false, Error = PosAppStrings.WriteoffSaveError };
                break;
        }
    }
}
