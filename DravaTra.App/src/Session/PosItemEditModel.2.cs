using System;
using System.Threading.Tasks;
using Garvora.Core.Support;
using Garvora.Device;
using Garvora.Orders.Hall;
using DravaTra.App.Strings;
using DravaTra.Catalog;
using DravaTra.Money;

namespace DravaTra.App.Session;

/// <summary>
/// Правка одной позиции меню прямо из зала (категория «Правка позиции» служебного меню). Сохранённая
/// правка сразу накладывается на монитор заказов и записывается в журнал рисков. Если текущая смена
/// редактировать не может, у кассира просят PIN менеджера.
/// </summary>
public sealed class PosItemEditModel
{
    private readonly PosSession _session;
    private readonly PosOperatorModel _operator;
    private readonly PosItemEditClient _client;

    public StateCell<ItemEditUiState> State { get; } = new(new ItemEditUiState());

    public PosItemEditModel(PosSession session, PosOperatorModel op)
    {
        _session = session;
        _operator = op;
        _client = new PosItemEditClient(session.Money);
        // The PIN dialog on the operator model calls back here; this constructor takes over that
        // single slot, so only the last-built edit model receives manager PINs.
        op.ItemEditPin = OnPinAsync;
    }

    private ItemEditUiState S
    {
        get => State.Value;
        set => State.Value = value;
    }

    /// <summary>Пункт служебного меню. Окно — после того, как оценка позиции пришла: до неё ни формы, ни
    /// права просить PIN у кассира нет.</summary>
    public async Task OpenAsync(CdnMenuItem item)
    {
        // Both the preview and the save go to the server, so without a network there is nothing to
        // show and no dialog is opened.
        if (!_session.Network.IsOnline())
        {
            _session.ShowFlash(PosAppStrings.ServiceItemEditOffline);
            return;
        }
        // Remembered before the preview so that a PIN entered after a "needs PIN" answer is
        // checked against this same item.
        _target = item;
        var op = _session.Operator.Value.Operator;
        try
        {
            // The first preview uses the current shift's ticket; a null ticket when no operator is
            // signed in still goes out and usually comes back as "needs PIN".
            var first = await PreviewAsync(item.Id, op?.Ticket);
            if (first is ItemEditOutcome.Form form)
            {
                S = new ItemEditUiState(item.Id, form.Data, op?.Ticket, op?.Name);
                return;
            }
            // No form is opened here; the operator model shows the PIN field, and the form opens
            // later from OnPinAsync with the manager's ticket.
            if (first.NeedsPin)
            {
                _operator.RequestItemEditPin(item.Name);
                return;
            }
            _session.ShowFlash(FailureText(first));
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _session.Log.Error("item-edit", "открытие правки позиции", ex);
            _session.ShowFlash(PosAppStrings.ServiceItemEditFailed);
        }
    }

    /// <summary>Закрытие без сохранения. Во время записи окно не закрывается.</summary>
    public void Dismiss()
    {
        if (S.Busy)
        {
            return;
        }
        S = new ItemEditUiState();
    }

    /// <summary>Сохранение правки. Окно закрывается при успехе или когда менять было нечего; иначе
    /// остаётся открытым с текстом ошибки.</summary>
    public async Task SaveAsync(ItemEditDraft draft)
    {
        // Captured once: the ticket and signer name used below belong to the state that was open
        // when saving began, even if the state changes during the awaits.
        var ui = S;
        // A second tap while a save is running, or a save with no open item or no current
        // location, is ignored.
        if (ui.Busy || ui.ItemId is not { } itemId || _session.CurrentLocation?.Id is not { } loc)
        {
            return;
        }
        S = ui with { Busy = true, Error = null };
        try
        {
            var owner = await _session.Auth.Sessions.CurrentOwnerIdAsync(_session.Life);
            var saved = await _client.SaveAsync(owner, loc, itemId, _session.Locale, draft, ui.Ticket, _session.Life);
            switch (saved)
            {
                case ItemEditOutcome.Saved s:
                    // The dialog is closed before the monitor and the risk log are updated, so a
                    // throw from either is caught below with the dialog already reset to a clean
                    // state.
                    S = new ItemEditUiState();
                    _session.Controller.ApplyItemEdit(itemId, s.Name, s.Price);
                    _session.ShowFlash(PosAppStrings.ServiceItemEditSaved(s.Name));
                    // Правка меню пишется в журнал рисков. Подпись под строкой журнала — имя менеджера,
                    // чей PIN разрешил правку.
                    var by = string.IsNullOrWhiteSpace(ui.ByName) ? "" : " · PIN: " + ui.ByName;
                    // The third argument is passed as zero: an item edit moves no money.
                    _session.Controller.RecordRisk("menu_item_edit", loc, 0,
                        s.Name + ": " + string.Join("; ", s.Changes) + by);
                    break;
                // A save that changed nothing closes the dialog without a flash or a log entry.
                case ItemEditOutcome.Refused { Reason: "no-change" }:
                    S = new ItemEditUiState();
                    break;
                default:
                    // The draft stays in the dialog; only Busy is cleared, and the error is shown
                    // so the cashier can correct it and retry.
                    S = ui with { Busy = false, Error = FailureText(saved) };
                    break;
            }
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _session.Log.Error("item-edit", "сохранение правки позиции", ex);
            S = ui with { Busy = false, Error = PosAppStrings.ServiceItemEditFailed };
        }
    }

    /// <summary>PIN, введённый менеджером: оценка позиции повторяется с его билетом. Строка ошибки уходит
    /// обратно к полю PIN.</summary>
    private async Task<string?> OnPinAsync(PinOperator op)
    {
        var item = _target;
        if (item is null)
        {
            // With no dialog opened there is no item to check the PIN against; null tells the PIN
            // field there is no error to show.
            return null;
        }
        try
        {
            // The same item is previewed again, this time with the manager's ticket; that ticket
            // and name then sign the save and the risk-log entry.
            var result = await PreviewAsync(item.Id, op.Ticket);
            if (result is ItemEditOutcome.Form form)
            {
                S = new ItemEditUiState(item.Id, form.Data, op.Ticket, op.Name);
                return null;
            }
            if (result.NeedsPin)
            {
                // И этот PIN права на правку не даёт.
                return PosAppStrings.ServiceItemEditPinNoRight;
            }
            // Any other failure is flashed on the screen, and null lets the PIN field close.
            _session.ShowFlash(FailureText(result));
            return null;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _session.Log.Error("item-edit", "проверка PIN правки позиции", ex);
            return PosAppStrings.PosPinNetworkError;
        }
    }

    /// <summary>Позиция, под которую открыт диалог. Запоминается при открытии: PIN, введённый после ответа
    /// «нужен PIN», проверяется по той же позиции.</summary>
    private CdnMenuItem? _target;

    private async Task<ItemEditOutcome> PreviewAsync(string itemId, string? ticket)
    {
        if (_session.CurrentLocation?.Id is not { } loc)
        {
            // No location means there is nothing to preview; this is reported as a general failure
            // rather than a thrown exception.
            return new ItemEditOutcome.Failed();
        }
        var owner = await _session.Auth.Sessions.CurrentOwnerIdAsync(_session.Life);
        return await _client.PreviewAsync(owner, loc, itemId, _session.Locale, ticket, _session.Life);
    }

    private static string FailureText(ItemEditOutcome r) => r switch
    {
        ItemEditOutcome.NotFound => PosAppStrings.ServiceItemEditNotFound,
        ItemEditOutcome.Forbidden => PosAppStrings.ServiceItemEditNoRight,
        ItemEditOutcome.Refused { Reason: "empty-name" } => PosAppStrings.ServiceItemEditEmptyName,
        ItemEditOutcome.Refused { Reason: "bad-price" } => PosAppStrings.ServiceItemEditBadPrice,
        ItemEditOutcome.Refused => PosAppStrings.ServiceItemEditNoChange,
        _ => PosAppStrings.ServiceItemEditFailed,
    };
}
