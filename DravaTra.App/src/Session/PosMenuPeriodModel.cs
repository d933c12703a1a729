using System;
using System.Threading.Tasks;
using Garvora.Core.Models;
using Garvora.Core.Support;
using Garvora.Device;
using Garvora.Orders.Taking;
using DravaTra.App.Strings;
using DravaTra.Catalog;
using DravaTra.Money;

namespace DravaTra.App.Session;

/// <summary>Form-cell state. Form == null = closed; the rest is invariant within one cell.</summary>
public sealed record MenuPeriodUiState(MenuPeriodForm? Form = null, string? Ticket = null,
        string? ByName = null, bool Busy = false, string? Error = null)
    { public bool Open => Form is not null; }

/// <summary>
/// Day/evening menu period switch (ADR-016). The sheet opens as a PREVIEW: the server is asked
/// first and the form shows what it returns; a pick or a revert is then a single call. PIN is the
/// service-item-edit flow (ADR-015): the operator's TICKET rides along, and a server that points
/// at PIN asks once with a mounted prompt (OnPinAsync re-reads the preview and opens the form
/// inside it).
/// </summary>
public sealed class PosMenuPeriodModel
{
    private readonly PosSession _session;
    private readonly PosOperatorModel _operator;
    private readonly PosMenuPeriodClient _client;

    public PosMenuPeriodModel(PosSession session, PosOperatorModel op)
    {
        _session = session;
        _operator = op;
        _client = new PosMenuPeriodClient(session.Money);
        // Registers this model as the operator's menu-period PIN handler; the prompt resolves
        // through OnPinAsync.
        op.MenuPeriodPin = OnPinAsync;
    }

    public StateCell<MenuPeriodUiState> State { get; } = new(new MenuPeriodUiState());

    private MenuPeriodUiState S { get => State.Value; set => State.Value = value; }

    public string? Timezone => _session.Controller.Taking.Value.Location?.PointRules?.Timezone;

    /// <summary>Open the preview: the sheet asks the server first (like the Журнал) and only knows its verdict then.</summary>
    public async Task OpenAsync()
    {
        if (!_session.Network.IsOnline())
        {
            _session.ShowFlash(PosAppStrings.ServiceMenuPeriodOffline);
            return;
        }
        var op = _session.Operator.Value.Operator;
        try
        {
            var r = await PreviewAsync(op?.Ticket);
            if (r is MenuPeriodOutcome.Form f)
            {
                // The ticket and name captured here are the ones PickAsync and RevertAsync send,
                // and the name shown in the risk detail.
                S = new MenuPeriodUiState(f.Data, op?.Ticket, op?.Name, Busy: false, Error: null);
                return;
            }
            // The prompt is only requested here; the form opens later, when OnPinAsync gets a Form
            // preview.
            if (r.NeedsPin)
            {
                _operator.RequestMenuPeriodPin();
                return;
            }
            _session.ShowFlash(FailureText(r));
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _session.Log.Error("menu-period", "открытие смены периода", ex);
            _session.ShowFlash(PosAppStrings.ServiceMenuPeriodFailed);
        }
    }

    public void Dismiss()
    {
        // Ignored while a save is in flight, so its result still lands in the open sheet.
        if (!S.Busy) S = new MenuPeriodUiState();
    }

    public Task PickAsync(MenuPeriodChoice choice) => SaveAsync(
        PosRiskDetail(choice.Label), (owner, loc, ui) => _client.PickAsync(owner, loc,
            _session.Locale, choice, ui.Ticket, ui.ByName, _session.Life));

    public Task RevertAsync() => SaveAsync(PosRiskDetail(PosAppStrings.ServiceMenuPeriodRevert),
        (owner, loc, ui) => _client.RevertAsync(owner, loc, _session.Locale, ui.Ticket, _session.Life));

    /// <summary>Risk detail: what was done, plus the PIN holder's name when a PIN was given.</summary>
    private string PosRiskDetail(string what)
    {
        var who = S.ByName;
        return string.IsNullOrWhiteSpace(who) ? what : what + " · PIN: " + who;
    }

    /// <summary>Shared save path: one call, then apply + flash + risk record on success, an inline error otherwise.</summary>
    private async Task SaveAsync(string detail,
        Func<string, string, MenuPeriodUiState, Task<MenuPeriodOutcome>> call)
    {
        // All error states below are built from this snapshot, keeping the ticket and form that
        // the call used.
        var ui = S;
        // Without a location, the save does nothing.
        if (ui.Busy || _session.Controller.Taking.Value.Location?.Id is not { } loc) return;
        if (!_session.Network.IsOnline())
        {
            S = ui with { Error = PosAppStrings.ServiceMenuPeriodOffline };
            return;
        }
        S = ui with { Busy = true, Error = null };
        try
        {
            var owner = await _session.Auth.Sessions.CurrentOwnerIdAsync(_session.Life);
            var r = await call(owner, loc, ui);
            if (r is MenuPeriodOutcome.Saved saved)
            {
                S = new MenuPeriodUiState();
                _session.Controller.ApplyMenuPeriod(loc, saved.Active);
                _session.ShowFlash(saved.Active is { } a ? PosAppStrings.ServiceMenuPeriodSaved(a.Label ?? "") : PosAppStrings.ServiceMenuPeriodReverted);
                // A risk record is written only for a saved outcome, with amount 0 and the detail
                // built before the call.
                _session.Controller.RecordRisk("menu_item_edit", loc, 0, detail);
                return;
            }
            // Any outcome other than Saved keeps the form open with an inline error.
            S = ui with { Busy = false, Error = FailureText(r) };
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _session.Log.Error("menu-period", "смена периода", ex);
            S = ui with { Busy = false, Error = PosAppStrings.ServiceMenuPeriodFailed };
        }
    }

    /// <summary>One-shot PIN from the mounted prompt — resolves with null on success (sheet reopens inside it) or an inline reason.</summary>
    private async Task<string?> OnPinAsync(PinOperator op)
    {
        try
        {
            var r = await PreviewAsync(op.Ticket);
            if (r is MenuPeriodOutcome.Form f)
            {
                S = new MenuPeriodUiState(f.Data, op.Ticket, op.Name, Busy: false, Error: null);
                return null;
            }
            // After a PIN, NeedsPin means that PIN holder lacks the right, so the reason goes back
            // to the prompt. Other failures flash, and null closes the prompt.
            if (r.NeedsPin) return PosAppStrings.ServiceItemEditPinNoRight;
            _session.ShowFlash(FailureText(r));
            return null;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _session.Log.Error("menu-period", "проверка PIN смены периода", ex);
            return PosAppStrings.PosPinNetworkError;
        }
    }

    private async Task<MenuPeriodOutcome> PreviewAsync(string? ticket)
    {
        // No location maps to Failed, which shows the generic failure text.
        if (_session.Controller.Taking.Value.Location?.Id is not { } loc) return new MenuPeriodOutcome.Failed();
        var owner = await _session.Auth.Sessions.CurrentOwnerIdAsync(_session.Life);
        return await _client.PreviewAsync(owner, loc, _session.Locale, ticket, _session.Life);
    }

    private static string FailureText(MenuPeriodOutcome r) => r switch
    {
        MenuPeriodOutcome.Forbidden => PosAppStrings.ServiceItemEditNoRight,
        MenuPeriodOutcome.PinRequired or MenuPeriodOutcome.PinRejected or MenuPeriodOutcome.PinNoRight => PosAppStrings.ServiceItemEditPinNoRight,
        MenuPeriodOutcome.Stale => PosAppStrings.ServiceMenuPeriodStale,
        _ => PosAppStrings.ServiceMenuPeriodFailed,
    };
}
