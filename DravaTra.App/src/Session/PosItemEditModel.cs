using Garvora.Device;
using Garvora.Orders.Hall;
using DravaTra.Catalog;
using DravaTra.Money;
using DravaTra.App.Strings;
using Garvora.Core.Support;

namespace DravaTra.App.Session;

/// <summary>UI-состояние окна «Правка позиции»: позиция, форма (с данными «как сейчас»),
/// билет и имя оператора, идёт ли сохранение, текст ошибки. <c>Form == null</c> — окно закрыто.</summary>
public sealed record ItemEditUiState(
    string? ItemId = null,
    ItemEditForm? Form = null,
    string? Ticket = null,
    string? ByName = null,
    bool Busy = false,
    string? Error = null)
{
    /// <summary>Открыто ли окно правки.</summary>
    public bool Open => Form != null;
}

/// <summary>
/// Контроллер правки позиции меню из «Ещё»: предпоказ формы и сохранение правки на сервере.
/// PIN проверяется сервером; нет права на правку — запрос PIN с именем позиции. Только онлайн.
/// </summary>
public sealed class PosItemEditModel
{
    private readonly PosSession _session;
    private readonly PosOperatorModel _operator;
    private readonly PosItemEditClient _client;
    /// <summary>
    /// Item from the latest OpenAsync call. The PIN callback previews this item, and nothing here
    /// clears it when the window closes.
    /// </summary>
    private CdnMenuItem? _target;

    /// <summary>Снимок правки позиции меню (на UI-потоке).</summary>
    public StateCell<ItemEditUiState> State { get; } = new(new ItemEditUiState());

    public PosItemEditModel(PosSession session, PosOperatorModel op)
    {
        _session = session;
        _operator = op;
        _client = new PosItemEditClient(session.Money);
        // Введённый PIN для правки позиции проверяет этот контроллер.
        op.ItemEditPin = OnPinAsync;
    }

    private ItemEditUiState S
    {
        get => State.Value;
        set => State.Value = value;
    }

    /// <summary>Открыть правку позиции. Проверяет сеть, берёт билет текущего оператора, загружает
    /// предпоказ. Нет права — запрос PIN с именем позиции; прочие отказы — сообщение.</summary>
    public async Task OpenAsync(CdnMenuItem item)
    {
        // Editing works only online. This check runs before _target changes, so an offline attempt
        // leaves the earlier target for the PIN callback.
        if (!_session.Network.IsOnline()) { _session.ShowFlash(PosAppStrings.ServiceItemEditOffline); return; }
        _target = item;
        // With no current operator, the ticket and name are null and the server decides whether a
        // PIN is needed.
        var op = _session.Operator.Value.Operator;
        try
        {
            var outcome = await PreviewAsync(item.Id, op?.Ticket);
            switch (outcome)
            {
                case ItemEditOutcome.Form { Data: var form }:
                    // The ticket and name go into the state, so the save runs under that ticket
                    // and the risk record names that operator.
                    S = new ItemEditUiState(ItemId: item.Id, Form: form, Ticket: op?.Ticket, ByName: op?.Name);
                    break;
                // Any outcome other than Form that has NeedsPin asks for a PIN. The window stays
                // closed until OnPinAsync receives a form.
                case { NeedsPin: true }:
                    _operator.RequestItemEditPin(item.Name);
                    break;
                default:
                    _session.ShowFlash(FailureText(outcome));
                    break;
            }
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            _session.Log.Error("item-edit", "открытие правки позиции", e);
            _session.ShowFlash(PosAppStrings.ServiceItemEditFailed);
        }
    }

    /// <summary>Закрыть окно (не во время сохранения).</summary>
    public void Dismiss()
    {
        // Closing is ignored while a save is in flight. Otherwise a failed save would rebuild the
        // state from its snapshot and reopen the window.
        if (!S.Busy) S = new ItemEditUiState();
    }

    /// <summary>Сохранить правку: сервер проверяет права; позиция обновлена — окно закрывается,
    /// новое имя/цена идут на кассу, правка записывается в журнал рисков.</summary>
    public async Task SaveAsync(ItemEditDraft draft)
    {
        // Every result path builds from this snapshot, so the ItemId and Ticket used are the ones
        // from when the save started.
        var ui = S;
        // Busy blocks a second save. With no open item or no location, the call does nothing and
        // shows no error.
        if (ui.Busy || ui.ItemId == null || _session.CurrentLocation?.Id is not { } loc) return;
        S = ui with { Busy = true, Error = null };
        try
        {
            var owner = await _session.Auth.Sessions.CurrentOwnerIdAsync(_session.Life);
            var outcome = await _client.SaveAsync(owner, loc, ui.ItemId, _session.Locale, draft,
                ui.Ticket, _session.Life);
            switch (outcome)
            {
                case ItemEditOutcome.Saved saved:
                {
                    S = new ItemEditUiState();
                    _session.Controller.ApplyItemEdit(ui.ItemId, saved.Name, saved.Price);
                    _session.ShowFlash(PosAppStrings.ServiceItemEditSaved(saved.Name));
                    // A blank ByName adds nothing. Otherwise " · PIN: " and the name are appended
                    // to the record text.
                    var pin = string.IsNullOrWhiteSpace(ui.ByName) ? "" : " · PIN: " + ui.ByName;
                    // Both amounts are zero. The detail text is the new name plus the server's
                    // change list joined with "; ", e.g. "Soup: a; b".
                    _session.Controller.RecordRisk("menu_item_edit",
                        loc, 0d, $"{saved.Name}: {string.Join("; ", saved.Changes)}{pin}", null, null, null, null,
                        0d, null, null);
                    break;
                }
                // "no-change" closes the window without a message. Other refusals keep it open
                // with their text.
                case ItemEditOutcome.Refused { Reason: "no-change" }:
                    S = new ItemEditUiState(); // ничего не менялось — закрыть
                    break;
                default:
                    // The form and ticket are kept, so the operator can correct the draft and save
                    // again.
                    S = ui with { Busy = false, Error = FailureText(outcome) };
                    break;
            }
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            _session.Log.Error("item-edit", "сохранение правки позиции", e);
            S = ui with { Busy = false, Error = PosAppStrings.ServiceItemEditFailed };
        }
    }

    /// <summary>Колбэк <see cref="PosOperatorModel"/>: проверить PIN; нет права на правку — текст в окошке
    /// (<c>null</c> = ничего не писать). Сбой — текст сетевой ошибки.</summary>
    private async Task<string?> OnPinAsync(PinOperator op)
    {
        // If no item has been opened, this returns null and the PIN pad shows nothing.
        if (_target is not { } item) return null;
        try
        {
            var outcome = await PreviewAsync(item.Id, op.Ticket);
            switch (outcome)
            {
                case ItemEditOutcome.Form { Data: var form }:
                    // The PIN operator's ticket replaces the current operator's, so saving uses
                    // the rights of whoever entered the PIN.
                    S = new ItemEditUiState(ItemId: item.Id, Form: form, Ticket: op.Ticket, ByName: op.Name);
                    return null;
                case { NeedsPin: true }:
                    return PosAppStrings.ServiceItemEditPinNoRight;
                default:
                    // Other failures go to a flash message, and the pad gets null.
                    _session.ShowFlash(FailureText(outcome));
                    return null;
            }
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            _session.Log.Error("item-edit", "проверка PIN правки позиции", e);
            return PosAppStrings.PosPinNetworkError;
        }
    }

    /// <summary>Загрузить предпоказ формы правки позиции от имени переданного билета.</summary>
    private async Task<ItemEditOutcome> PreviewAsync(string itemId, string? ticket)
    {
        // Without a location, this reports Failed, which shows the generic failure text.
        if (_session.CurrentLocation?.Id is not { } loc) return new ItemEditOutcome.Failed();
        var owner = await _session.Auth.Sessions.CurrentOwnerIdAsync(_session.Life);
        return await _client.PreviewAsync(owner, loc, itemId, _session.Locale,
            ticket, _session.Life);
    }

    /// <summary>Текст причины провала.</summary>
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
