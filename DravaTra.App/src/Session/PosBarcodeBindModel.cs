/*
 * Runs the panel shown when a scanned code is not in the catalogue. TryOpen decides which of three
 * actions are possible: bind the code to an existing item, create a new item for it, or sell it at
 * an open price. Binding moves Pick → Confirm → Done, and undo moves Done → Undone; creating moves
 * Pick → NewItem. Each server call runs through the bind or new-item client, and the controller
 * and ticket change only after a Done or Created outcome. When the server demands a PIN, the
 * pending action is kept and replayed by OnPinAsync under the PIN operator's ticket.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Garvora.Device;
using Garvora.Orders.Hall;
using DravaTra.App.Strings;
using DravaTra.Catalog;
using DravaTra.Controller;
using Garvora.Core.Support;
using DravaTra.Money;
using DravaTra.Money.FreePrice;

namespace DravaTra.App.Session;

/// <summary>
/// Owns the unknown-barcode bind panel: search for the item, bind / no-bind,
/// confirm by manager PIN, or create a new item for the code. The ticket is
/// not touched until the server has applied the change.
/// </summary>
public sealed class PosBarcodeBindModel
{
    private readonly PosSession _session;
    private readonly PosOperatorModel _operator;
    private readonly PosBarcodeBindClient _client;
    private readonly PosBarcodeNewItemClient _create;
    /// <summary>
    /// Set in TryOpen and cleared by Dismiss, so every caller copies it to a local before
    /// dismissing and invokes it afterwards.
    /// </summary>
    private Action<CdnMenuItem>? _addToTicket;
    private Action<string>? _sellByPrice;
    /// <summary>
    /// Null means no bind call is waiting for a PIN; true replays a bind and false replays an
    /// unbind once a PIN arrives.
    /// </summary>
    private bool? _pending;
    private NewItemDraft? _pendingCreate;
    /// <summary>
    /// Keeps one op id for every create attempt of the same code, including the retry after a PIN.
    /// It is reset only after a successful create; Dismiss does not clear it.
    /// </summary>
    private (string Code, string OpId)? _createOp;

    /// <summary>
    /// Starts closed with no code, and is the same state Dismiss restores.
    /// </summary>
    public StateCell<BarcodeBindUiState> State { get; } =
        new StateCell<BarcodeBindUiState>(new BarcodeBindUiState(null, BarcodeBindStep.Pick, "", null, null, null, null, false, null, true));

    public PosBarcodeBindModel(PosSession session, PosOperatorModel op)
    {
        _session = session;
        _operator = op;
        _client = new PosBarcodeBindClient(session.Money);
        _create = new PosBarcodeNewItemClient(session.Money);
        // Registers the PIN handler, which is the only path by which PIN entries requested below
        // come back to this model.
        op.BarcodeBindPin = OnPinAsync;
    }

    private BarcodeBindUiState S
    {
        get => State.Value;
        set => State.Value = value;
    }

    /// <summary>
    /// Returns false when the panel is already open, there is no location, or no action is offered.
    /// Example: offline, a valid code and no sellByPrice gives can=false, canSell=false and
    /// codeOk&amp;&amp;online=false, so the panel does not open.
    /// </summary>
    public bool TryOpen(string code, Action<CdnMenuItem> addToTicket, Action<string>? sellByPrice = null)
    {
        TakingUi taking = _session.Controller.Taking.Value;
        // The marking-country flag changes which codes are bindable or refused, and which VAT
        // tokens the new-item form offers.
        bool ma = DravaTra.Scan.RuMarking.IsRuMarkingCountry(taking.Location?.Country);
        if (S.Open || taking.Location?.Id is not { } loc) return false;
        bool online = _session.Network.IsOnline();
        // The initial candidate list uses an empty query and is capped at 30 items. Binding is
        // offered only if that list is non-empty.
        var cand = PosBarcodeBind.Candidates(taking.Categories, "", 30);
        bool can = online && PosBarcodeBind.IsBindable(code, ma) && cand.Count > 0;
        bool codeOk = PosBarcodeUnknown.CodeRefusal(code, ma) == null;
        bool canSell = codeOk
                       && sellByPrice != null
                       && _session.TakingSettings.FreePriceOf(loc).OpenAmount;
        // Opens if any single action is possible: bind, sell by price, or create a new item (valid
        // code and online).
        if (!can && !canSell && !(codeOk && online)) return false;
        _addToTicket = addToTicket;
        _sellByPrice = sellByPrice;
        _pending = null;
        _pendingCreate = null;
        // Seeds the state with the operator holding the current PIN, so the first server call runs
        // under their ticket and name.
        PinOperator? pin = _session.Operator.Value.Operator;
        S = new BarcodeBindUiState(code.Trim(), BarcodeBindStep.Pick, "", cand, null,
            pin?.Ticket, pin?.Name, false, null, can, canSell, codeOk,
            NewItemCategoriesOf(taking.Categories),
            ma ? PosBarcodeUnknown.RuVatTokens : System.Array.Empty<string>());
        return true;
    }

    /// <summary>Bind panel strings in the till's locale.</summary>
    public PosBarcodeUnknownTexts Texts => PosBarcodeUnknownTexts.ForLocale(_session.Locale);

    /// <summary>
    /// Skips categories with empty ids, keeps the first category for each id (ordinal compare), and
    /// shows the id when the name is blank. Pre-seeding the uncategorized id drops any catalogue
    /// category with that id, so it appears once, last, under the localized label.
    /// </summary>
    private IReadOnlyList<BarcodeNewItemCategory> NewItemCategoriesOf(IEnumerable<CdnCategory> categories)
    {
        // «Без категории» is always offered: an item without a category is still created.
        string none = PosOrderController.UncategorizedCategoryId;
        var seen = new HashSet<string>(StringComparer.Ordinal) { none };
        var offered = categories.Where(c => !string.IsNullOrEmpty(c.Id) && seen.Add(c.Id!))
            .Select(c => new BarcodeNewItemCategory(c.Id!, string.IsNullOrWhiteSpace(c.Name) ? c.Id! : c.Name)).ToList();
        offered.Add(new BarcodeNewItemCategory(none, Texts.Uncategorized));
        return offered;
    }

    /// <summary>Sells the code as an open-amount line.</summary>
    public void SellByPrice()
    {
        // Dismiss clears _sellByPrice, so the callback is copied first and invoked after the panel
        // has closed.
        if (!S.Open || S.Busy || !S.CanSellByPrice || S.Code is not { } code) return;
        Action<string>? hand = _sellByPrice;
        Dismiss();
        hand?.Invoke(code);
    }

    public void ClearError()
    {
        if (S.Open && !S.Busy && S.Error != null) S = S with { Error = null };
    }

    public void StartNewItem()
    {
        // A new item can only be started from the Pick step, never from Confirm or Done.
        if (S.Open && !S.Busy && S.CanNewItem && S.Step == BarcodeBindStep.Pick)
            S = S with { Step = BarcodeBindStep.NewItem, Error = null };
    }

    /// <summary>
    /// Checks the input locally, then calls the server. Created adds the item to the ticket; a PIN
    /// demand stores the draft and asks the operator model for a PIN; any other outcome shows an
    /// error. Cancellation is not caught and propagates to the caller.
    /// </summary>
    public async Task CreateAsync(string name, string priceText, string categoryId, string? vat)
    {
        BarcodeBindUiState ui = S;
        if (!ui.Open || ui.Busy || ui.Step != BarcodeBindStep.NewItem || ui.Code is not { } code) return;
        var ma = DravaTra.Scan.RuMarking.IsRuMarkingCountry(_session.Controller.Taking.Value.Location?.Country);
        // The parsed price is judged by NewItemRefusal; the draft below carries it rounded to two
        // decimals.
        double price = PosBarcodeUnknown.ParsePrice(priceText);
        string? refusal = PosBarcodeUnknown.NewItemRefusal(_session.Network.IsOnline(), true, null, code, name, price, ma);
        if (refusal != null)
        {
            S = ui with { Error = CreateFailureText(new BarcodeNewItemOutcome.Refused(refusal, null)) };
            return;
        }
        // The name is trimmed and a blank VAT token is sent as null.
        var draft = new NewItemDraft(name.Trim(), PosFreePriceRound(price), categoryId, string.IsNullOrWhiteSpace(vat) ? null : vat);
        // Busy blocks the other actions and Dismiss until this call settles; every exit path below
        // resets it from the snapshot.
        S = ui with { Busy = true, Error = null };
        BarcodeNewItemOutcome outcome;
        try { outcome = await CallCreateAsync(ui, draft, ui.Ticket); }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _session.Log.Error("barcode-new-item", "новая позиция по штрихкоду", ex);
            S = ui with { Busy = false, Error = Texts.Failed };
            return;
        }
        if (outcome is BarcodeNewItemOutcome.Created c) { Created(ui, draft, c.Item, ui.ByName); return; }
        if (outcome.NeedsPin)
        {
            _pendingCreate = draft;
            // Clearing _pending keeps a stale bind direction from being replayed if the create
            // path does not apply when the PIN arrives.
            _pending = null;
            S = ui with { Busy = false };
            _operator.RequestBarcodeBindPin(code);
            return;
        }
        S = ui with { Busy = false, Error = CreateFailureText(outcome) };
    }

    private static double PosFreePriceRound(double v) => PosFreePrice.Round2(v);

    /// <summary>
    /// With no location this returns Refused("failed"), which CreateFailureText shows as the
    /// generic failure text.
    /// </summary>
    private async Task<BarcodeNewItemOutcome> CallCreateAsync(BarcodeBindUiState ui, NewItemDraft d, string? ticket)
    {
        TakingUi taking = _session.Controller.Taking.Value;
        if (taking.Location?.Id is not { } loc) return new BarcodeNewItemOutcome.Refused("failed", null);
        string code = ui.Code!;
        // The op id is derived from the current Unix milliseconds and is replaced only when the
        // code differs from the last attempt.
        if (_createOp?.Code != code) _createOp = (code, PosBarcodeUnknown.NewOpId(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()));
        string owner = await _session.Auth.Sessions.CurrentOwnerIdAsync(_session.Life);
        // The uncategorized pseudo-id is sent as no category at all.
        string? cat = d.CategoryId == PosOrderController.UncategorizedCategoryId ? null : d.CategoryId;
        var body = PosBarcodeUnknown.CreateBody(owner, loc, code, d.Name, d.Price, cat, d.Vat, null,
            PosBarcodeUnknown.ItemTypeOf(taking.Location?.BusinessType), _createOp.Value.OpId, ticket);
        return await _create.CreateAsync(body, _session.Life);
    }

    /// <summary>
    /// Clears both pending markers, applies the item to the controller, and records the manager
    /// risk events with the PIN operator's name appended. It then closes the panel, adds the item
    /// to the ticket, and shows a flash.
    /// </summary>
    private void Created(BarcodeBindUiState ui, NewItemDraft d, BarcodeNewItem item, string? byName)
    {
        _pendingCreate = null;
        _createOp = null;
        string code = ui.Code!;
        PosOrderController ctrl = _session.Controller;
        ctrl.ApplyCreatedItem(item, code, d.CategoryId);
        if (ctrl.Taking.Value.Location?.Id is { } loc)
            foreach (PosBarcodeUnknown.RiskEvent ev in PosBarcodeUnknown.Effects(item.Name, item.Price, code).manager)
                ctrl.RecordRisk(ev.Type, loc, ev.Amount,
                    string.IsNullOrWhiteSpace(byName) ? ev.Detail : ev.Detail + " · PIN: " + byName);
        // Prefers the item already in the catalogue; otherwise a minimal card
        // built from the created item.
        CdnMenuItem cdn = ctrl.Taking.Value.Categories.SelectMany(c => c.Items).FirstOrDefault(i => i.Id == item.Id)
                          ?? new CdnMenuItem { Id = item.Id, Name = item.Name, Price = item.Price, Status = "active", ItemType = item.ItemType };
        Action<CdnMenuItem>? hand = _addToTicket;
        // Busy must be cleared first, because Dismiss does nothing while Busy is set.
        S = S with { Busy = false };
        Dismiss();
        hand?.Invoke(cdn);
        // Two Fill passes substitute the item name and then the code into the text.
        _session.ShowFlash(PosBarcodeUnknownTexts.Fill(PosBarcodeUnknownTexts.Fill(Texts.Created, "name", item.Name), "code", code));
    }

    /// <summary>
    /// The Taken arm reuses OwnerName by wrapping the owner in a bind Taken outcome, using "" when
    /// no owner id came back. Reasons without an arm fall back to the generic text.
    /// </summary>
    private string CreateFailureText(BarcodeNewItemOutcome r) => r switch
    {
        BarcodeNewItemOutcome.Refused { Reason: "offline" } => Texts.Offline,
        BarcodeNewItemOutcome.Refused { Reason: "denied" } => Texts.Denied,
        BarcodeNewItemOutcome.Refused { Reason: "taken" } t
            => PosBarcodeUnknownTexts.Fill(Texts.Taken, "name", OwnerName(new BarcodeBindOutcome.Taken(t.OwnerItemId ?? "", t.OwnerName))),
        BarcodeNewItemOutcome.Refused { Reason: "invalid" } => Texts.Invalid,
        BarcodeNewItemOutcome.Refused { Reason: "code" } => Texts.BadCode,
        BarcodeNewItemOutcome.Refused { Reason: "category" } => Texts.CategoryMissing,
        _ => Texts.Failed,
    };

    /// <summary>
    /// Recomputes candidates from the current catalogue on every query, capped at 30, only while on
    /// the Pick step.
    /// </summary>
    public void Search(string query)
    {
        if (!S.Open || S.Step != BarcodeBindStep.Pick) return;
        S = S with
        {
            Query = query,
            Candidates = PosBarcodeBind.Candidates(_session.Controller.Taking.Value.Categories, query, 30),
        };
    }

    public void Pick(CdnMenuItem item)
    {
        if (S.Open && !S.Busy && S.Step == BarcodeBindStep.Pick)
            S = S with { Step = BarcodeBindStep.Confirm, Item = item, Error = null };
    }

    public void Back()
    {
        if (S.Open && !S.Busy && (S.Step == BarcodeBindStep.Confirm || S.Step == BarcodeBindStep.NewItem))
            S = S with { Step = BarcodeBindStep.Pick, Item = null, Error = null };
    }

    /// <summary>
    /// Does nothing while a call is in flight, so the call can finish and apply its result before
    /// the state is reset.
    /// </summary>
    public void Dismiss()
    {
        if (S.Busy) return;
        _pending = null;
        _pendingCreate = null;
        _addToTicket = null;
        _sellByPrice = null;
        S = new BarcodeBindUiState(null, BarcodeBindStep.Pick, "", null, null, null, null, false, null, true);
    }

    public void AddToTicket()
    {
        // Adding is allowed only after a bind has succeeded, which means the Done step with an
        // item.
        if (S.Busy || S.Step != BarcodeBindStep.Done || S.Item is not { } item) return;
        Action<CdnMenuItem>? hand = _addToTicket;
        Dismiss();
        hand?.Invoke(item);
    }

    /// <summary>
    /// Binding runs only from Confirm, and undo runs an unbind only from Done.
    /// </summary>
    public Task BindAsync() => S.Step == BarcodeBindStep.Confirm ? RunAsync(true) : Task.CompletedTask;

    public Task UndoAsync() => S.Step == BarcodeBindStep.Done ? RunAsync(false) : Task.CompletedTask;

    private async Task RunAsync(bool bind)
    {
        BarcodeBindUiState ui = S;
        if (ui.Busy || !ui.Open || ui.Item == null) return;
        // When offline, fails at once with the generic bind error and no server call.
        if (!_session.Network.IsOnline())
        {
            S = ui with { Error = PosAppStrings.BarcodeBindFailed };
            return;
        }
        S = ui with { Busy = true, Error = null };
        BarcodeBindOutcome outcome;
        try { outcome = await CallAsync(ui, bind, ui.Ticket); }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _session.Log.Error("barcode-bind", bind ? "привязка штрихкода" : "отмена привязки штрихкода", ex);
            S = ui with { Busy = false, Error = PosAppStrings.BarcodeBindFailed };
            return;
        }
        if (outcome is BarcodeBindOutcome.Done)
        {
            Applied(ui, bind, ui.Ticket, ui.ByName);
            return;
        }
        if (outcome.NeedsPin)
        {
            // Remembers the direction so OnPinAsync can repeat the same bind or unbind.
            _pending = bind;
            S = ui with { Busy = false };
            _operator.RequestBarcodeBindPin(ui.Code);
            return;
        }
        S = ui with { Busy = false, Error = FailureText(outcome) };
    }

    /// <summary>
    /// The returned string is a message for the PIN prompt; null means nothing to show there. A
    /// pending create takes priority, but only while the panel is still on NewItem.
    /// </summary>
    private async Task<string?> OnPinAsync(PinOperator op)
    {
        BarcodeBindUiState ui = S;
        if (_pendingCreate is { } draft && ui.Open && ui.Step == BarcodeBindStep.NewItem)
            return await OnCreatePinAsync(ui, draft, op);
        if (_pending is not { } bind || !ui.Open || ui.Item == null) return null;
        S = ui with { Busy = true, Error = null };
        BarcodeBindOutcome outcome;
        try { outcome = await CallAsync(ui, bind, op.Ticket); }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _session.Log.Error("barcode-bind", "привязка штрихкода по PIN", ex);
            S = ui with { Busy = false };
            return PosAppStrings.PosPinNetworkError;
        }
        if (outcome is BarcodeBindOutcome.Done)
        {
            Applied(ui, bind, op.Ticket, op.Name);
            return null;
        }
        S = ui with { Busy = false };
        // Another PIN demand keeps _pending, so a different operator can try a PIN.
        if (outcome.NeedsPin) return PosAppStrings.BarcodeBindPinNoRight;
        // Any other failure ends the PIN flow and shows the error in the panel instead.
        _pending = null;
        S = ui with { Busy = false, Error = FailureText(outcome) };
        return null;
    }

    private async Task<string?> OnCreatePinAsync(BarcodeBindUiState ui, NewItemDraft draft, PinOperator op)
    {
        S = ui with { Busy = true, Error = null };
        BarcodeNewItemOutcome outcome;
        try { outcome = await CallCreateAsync(ui, draft, op.Ticket); }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _session.Log.Error("barcode-new-item", "новая позиция по штрихкоду по PIN", ex);
            S = ui with { Busy = false };
            return PosAppStrings.PosPinNetworkError;
        }
        if (outcome is BarcodeNewItemOutcome.Created c)
        {
            // The created item runs under the PIN operator's ticket and name.
            Created(ui with { Ticket = op.Ticket, ByName = op.Name }, draft, c.Item, op.Name);
            return null;
        }
        S = ui with { Busy = false };
        // A denial is treated like a PIN without the right, so the prompt stays open for another
        // PIN.
        if (outcome.NeedsPin || outcome is BarcodeNewItemOutcome.Refused { Reason: "denied" })
            return PosAppStrings.BarcodeBindPinNoRight;
        _pendingCreate = null;
        S = ui with { Busy = false, Error = CreateFailureText(outcome) };
        return null;
    }

    private async Task<BarcodeBindOutcome> CallAsync(BarcodeBindUiState ui, bool bind, string? ticket)
    {
        // With no location this returns Failed, which FailureText shows as the generic error.
        if (_session.Controller.Taking.Value.Location?.Id is not { } loc) return new BarcodeBindOutcome.Failed();
        string owner = await _session.Auth.Sessions.CurrentOwnerIdAsync(_session.Life);
        BarcodeBindOutcome outcome = bind
            ? await _client.BindAsync(owner, loc, ui.Item!.Id, ui.Code!, ticket, _session.Life)
            : await _client.UnbindAsync(owner, loc, ui.Item!.Id, ui.Code!, ticket, _session.Life);
        return outcome;
    }

    /// <summary>Applied by the server — reflect the binding locally.</summary>
    private void Applied(BarcodeBindUiState ui, bool bind, string? ticket, string? byName)
    {
        _pending = null;
        string code = ui.Code!;
        CdnMenuItem item = ui.Item!;
        // The local catalogue changes only here, after the server has reported Done.
        _session.Controller.ApplyBarcodeBind(code, item.Id, bind);
        if (_session.Controller.Taking.Value.Location?.Id is { } loc)
            _session.Controller.RecordRisk("barcode_bind", loc, 0,
                PosBarcodeBind.RiskDetail(bind, code, item.Name, byName));
        // Bind moves to Done and unbind to Undone. The ticket and name are stored so a later
        // undo runs under the same ticket.
        S = ui with { Step = bind ? BarcodeBindStep.Done : BarcodeBindStep.Undone, Ticket = ticket, ByName = byName, Busy = false, Error = null };
    }

    /// <summary>
    /// Maps each refusal kind to its text; unmatched outcomes get the generic bind failure.
    /// </summary>
    private string FailureText(BarcodeBindOutcome r) => r switch
    {
        BarcodeBindOutcome.Variants => PosAppStrings.BarcodeBindVariants,
        BarcodeBindOutcome.Taken t => PosAppStrings.BarcodeBindTaken(OwnerName(t)),
        BarcodeBindOutcome.NotBindable => PosAppStrings.BarcodeBindNotBindable,
        BarcodeBindOutcome.ItemNotFound => PosAppStrings.BarcodeBindItemNotFound,
        BarcodeBindOutcome.Forbidden => PosAppStrings.BarcodeBindNoRight,
        _ => PosAppStrings.BarcodeBindFailed,
    };

    /// <summary>
    /// Prefers the owner's name from the local catalogue, then the server's name, then the owner
    /// id. Example: Taken("", null) yields "—".
    /// </summary>
    private string OwnerName(BarcodeBindOutcome.Taken t)
    {
        string? name = _session.Controller.Taking.Value.Categories.SelectMany(c => c.Items)
            .FirstOrDefault(i => i.Id == t.OwnerItemId)?.Name;
        if (!string.IsNullOrWhiteSpace(name)) return name;
        return t.OwnerName ?? (string.IsNullOrWhiteSpace(t.OwnerItemId) ? "—" : t.OwnerItemId);
    }

    /// <summary>
    /// Kept between the first create call and the PIN retry, so the retry sends the same values.
    /// </summary>
    private sealed record NewItemDraft(string Name, double Price, string CategoryId, string? Vat);
}
