/*
 * Runs the dialog that binds a scanned barcode to a menu item, and undoes that binding. TryOpen
 * fills the state from the controller's live data and the current operator. Search, Pick and Back
 * move between the Pick and Confirm steps, and BindAsync or UndoAsync call the server through
 * CallAsync. Each change replaces the record in State with a `with` copy. When the server asks for
 * a PIN, the direction is kept in _pending and OnPinAsync, registered in the constructor, repeats
 * the call with the PIN operator's ticket. Success goes through Applied, which updates the
 * controller, writes the risk journal and moves to Done or Undone.
 */
using System.Linq;
using Garvora.Core.Support;
using Garvora.Device;
using Garvora.Orders.Hall;
using DravaTra.Catalog;
using DravaTra.App.Strings;
using DravaTra.Controller;
using DravaTra.Money;
using DravaTra.Scan;

namespace DravaTra.App.Session;

/// Экран привязки штрихкода из зала. Подтверждение — маркер: если у оператора на него нет права,
/// появляется уже экран кода со вторым входом.
public sealed class PosBarcodeBindModel
{
    private readonly PosSession _session;
    private readonly PosOperatorModel _operator;
    private readonly PosBarcodeBindClient _client;

    /// <summary>
    /// Callback given to TryOpen. Dismiss clears it, so AddToTicket takes a copy first.
    /// </summary>
    private Action<CdnMenuItem>? _addToTicket;

    /// Ждёт PIN: true — привязка, false — отвязка, null — ничего не ждёт.
    private bool? _pending;

    public StateCell<BarcodeBindUiState> State { get; } = new(new BarcodeBindUiState());

    /// <summary>
    /// Short form; each assignment publishes a new state through State.
    /// </summary>
    private BarcodeBindUiState S { get => State.Value; set => State.Value = value; }

    public PosBarcodeBindModel(PosSession session, PosOperatorModel op)
    {
        _session = session;
        _operator = op;
        _client = new PosBarcodeBindClient(session.Money);
        // The operator model calls this back with whoever entered the PIN after
        // RequestBarcodeBindPin.
        op.BarcodeBindPin = OnPinAsync;
    }

    /// Открывает диалог, только если есть сеть, код можно привязать и известно заведение.
    /// Идентификатор пишется в журнал рисков; не знаем ровно его — не привязываем.
    public bool TryOpen(string? code, Action<CdnMenuItem> addToTicket)
    {
        var c = _session.Controller.Taking.Value;
        var ru = RuMarking.IsRuMarkingCountry(c.Location?.Country);
        // Refuses when already open, offline, the code is not bindable under the location's
        // country rule, or the location has no id.
        if (S.Open || !_session.Network.IsOnline() || !PosBarcodeBind.IsBindable(code, ru)
            || c.Location?.Id is not { })
            return false;

        var candidates = PosBarcodeBind.Candidates(c.Categories, "", 30);
        // With no candidates the dialog stays closed, so Pick always has something to show.
        if (candidates.Count == 0) return false;

        _addToTicket = addToTicket;
        // Drops a PIN wait left over from an earlier dialog.
        _pending = null;
        var op = _session.Operator.Value.Operator;
        // Ticket and ByName come from the current operator. They name the person binding until a
        // PIN call replaces them.
        S = new BarcodeBindUiState(Code: code!.Trim(), Step: BarcodeBindStep.Pick, Query: "", Candidates: candidates,
            Item: null, Ticket: op?.Ticket, ByName: op?.Name, Busy: false, Error: null);
        return true;
    }

    public void Search(string query)
    {
        if (!S.Open || S.Step != BarcodeBindStep.Pick) return;
        // Состав берётся живой, а не из диалога: пока искали, могла доехать синхронизация —
        // снимок со старта дал бы нерабочие кнопки.
        var categories = _session.Controller.Taking.Value.Categories;
        S = S with { Query = query, Candidates = PosBarcodeBind.Candidates(categories, query, 30) };
    }

    public void Pick(CdnMenuItem item)
    {
        if (!S.Open || S.Busy || S.Step != BarcodeBindStep.Pick) return;
        // Clears an error from an earlier attempt so it does not show on the new confirmation.
        S = S with { Step = BarcodeBindStep.Confirm, Item = item, Error = null };
    }

    public void Back()
    {
        if (!S.Open || S.Busy || S.Step != BarcodeBindStep.Confirm) return;
        S = S with { Step = BarcodeBindStep.Pick, Item = null, Error = null };
    }

    /// Во время запроса не дать закрыть — ответ позовёт <see cref="Applied"/> уже по закрытому.
    /// Тот бы повесил в сессии чужую привязку, про которую оператор решил, что её не приняли.
    public void Dismiss()
    {
        if (S.Busy) return;
        _pending = null;
        _addToTicket = null;
        S = new BarcodeBindUiState();
    }

    public void AddToTicket()
    {
        if (S.Busy || S.Step != BarcodeBindStep.Done || S.Item is not { } item) return;
        // Taken before Dismiss nulls the field; the item is added only after the dialog is closed.
        var add = _addToTicket;
        Dismiss();
        add?.Invoke(item);
    }

    /// «Привязать» — только из <c>Confirm</c>, «Отвязать» — только из <c>Done</c>.
    public Task BindAsync() =>
        S.Step != BarcodeBindStep.Confirm ? Task.CompletedTask : RunAsync(bind: true);

    /// <summary>
    /// Undo is allowed only from Done, so only a binding made in this dialog can be undone.
    /// </summary>
    public Task UndoAsync() =>
        S.Step != BarcodeBindStep.Done ? Task.CompletedTask : RunAsync(bind: false);

    private async Task RunAsync(bool bind)
    {
        // Every later state is built from this snapshot.
        var ui = S;
        if (ui.Busy || !ui.Open || ui.Item is not { } item) return;
        // When offline, shows the error without a server call and without setting Busy.
        if (!_session.Network.IsOnline())
        {
            S = ui with { Error = PosAppStrings.BarcodeBindFailed };
            return;
        }

        // Busy blocks Pick, Back, Dismiss, AddToTicket and a second run until the answer arrives.
        S = ui with { Busy = true, Error = null };
        BarcodeBindOutcome result;
        try { result = await CallAsync(ui, bind, ui.Ticket); }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _session.Log.Error("barcode-bind", bind ? "привязка штрихкода" : "отмена привязки штрихкода", ex);
            S = ui with { Busy = false, Error = PosAppStrings.BarcodeBindFailed };
            return;
        }

        if (result is BarcodeBindOutcome.Done) { Applied(ui, bind, ui.Ticket, ui.ByName); return; }

        // Remembers the direction and releases Busy before asking for a PIN for this code, so the
        // PIN callback can pick the call up.
        if (result.NeedsPin)
        {
            _pending = bind;
            S = ui with { Busy = false };
            _operator.RequestBarcodeBindPin(ui.Code);
            return;
        }
        S = ui with { Busy = false, Error = FailureText(result) };
    }

    private async Task<string?> OnPinAsync(PinOperator op)
    {
        var ui = S;
        // Without a pending direction or an open dialog with a chosen item, it returns null and
        // makes no call.
        if (_pending is not { } bind || !ui.Open || ui.Item is null) return null;

        S = ui with { Busy = true, Error = null };
        BarcodeBindOutcome result;
        // Same request, but sent with the ticket of the operator who entered the PIN.
        try { result = await CallAsync(ui, bind, op.Ticket); }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _session.Log.Error("barcode-bind", "привязка штрихкода по PIN", ex);
            S = ui with { Busy = false };
            return PosAppStrings.PosPinNetworkError;
        }

        if (result is BarcodeBindOutcome.Done) { Applied(ui, bind, op.Ticket, op.Name); return null; }
        S = ui with { Busy = false };
        // Still no right: _pending stays set, so another PIN can be tried, and the text goes back
        // to the PIN screen.
        if (result.NeedsPin) return PosAppStrings.BarcodeBindPinNoRight;
        // Any other failure ends the wait and shows its text in the dialog instead.
        _pending = null;
        S = ui with { Busy = false, Error = FailureText(result) };
        return null;
    }

    private async Task<BarcodeBindOutcome> CallAsync(BarcodeBindUiState ui, bool bind, string? ticket)
    {
        // The location is read again at call time. Without one, the result is Failed, which
        // FailureText shows as the generic failure.
        if (_session.Controller.Taking.Value.Location?.Id is not { } location)
            return new BarcodeBindOutcome.Failed();
        var ownerId = await _session.Auth.Sessions.CurrentOwnerIdAsync(_session.Life);
        return bind
            ? await _client.BindAsync(ownerId, location, ui.Item!.Id, ui.Code, ticket, _session.Life)
            : await _client.UnbindAsync(ownerId, location, ui.Item!.Id, ui.Code, ticket, _session.Life);
    }

    private void Applied(BarcodeBindUiState ui, bool bind, string? ticket, string? byName)
    {
        _pending = null;
        var (code, item) = (ui.Code, ui.Item!);
        // Updates the local catalog straight away.
        _session.Controller.ApplyBarcodeBind(code, item.Id, bind);

        // The risk entry is written only if the location id is still known here.
        if (_session.Controller.Taking.Value.Location?.Id is { } location)
            _session.Controller.RecordRisk(
                "barcode_bind", location, 0,
                PosBarcodeBind.RiskDetail(bind, code, item.Name, byName));

        // Ticket and ByName now hold whoever actually performed the action, so a later Undo is
        // sent with that ticket.
        S = ui with
        {
            Step = bind ? BarcodeBindStep.Done : BarcodeBindStep.Undone,
            Ticket = ticket, ByName = byName, Busy = false, Error = null,
        };
    }

    /// <summary>
    /// Any outcome not listed, Failed included, gets the generic message.
    /// </summary>
    private string FailureText(BarcodeBindOutcome r) =>
        r switch
        {
            BarcodeBindOutcome.Variants => PosAppStrings.BarcodeBindVariants,
            BarcodeBindOutcome.Taken t => PosAppStrings.BarcodeBindTaken(OwnerName(t)),
            BarcodeBindOutcome.NotBindable => PosAppStrings.BarcodeBindNotBindable,
            BarcodeBindOutcome.ItemNotFound => PosAppStrings.BarcodeBindItemNotFound,
            BarcodeBindOutcome.Forbidden => PosAppStrings.BarcodeBindNoRight,
            _ => PosAppStrings.BarcodeBindFailed,
        };

    private string OwnerName(BarcodeBindOutcome.Taken t)
    {
        var controller = _session.Controller;

        // Сначала название из каталога кассы, потом — то, что прислал сервер.
        var name = controller.Taking.Value.Categories
            .SelectMany(c => c.Items)
            .FirstOrDefault(i => i.Id == t.OwnerItemId)?.Name;
        if (!string.IsNullOrWhiteSpace(name)) return name;

        // Example: no catalog name, OwnerName null, OwnerItemId "x" gives "x"; a blank id gives
        // "—".
        return t.OwnerName ?? (string.IsNullOrWhiteSpace(t.OwnerItemId) ? "—" : t.OwnerItemId);
    }
}
