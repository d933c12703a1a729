/*
 * Drives the till's menu-period form for the current location. OpenAsync previews with the
 * signed-in operator's ticket. If the server demands a PIN, it opens the operator model's PIN pad,
 * whose submit calls OnPinAsync to preview again with the verifying person's ticket. PickAsync and
 * RevertAsync share SaveAsync, which holds a busy flag in State, applies the saved period to the
 * controller and records a risk entry.
 */
using Garvora.Core.Models;
using Garvora.Core.Support;
using Garvora.Device;
using DravaTra.App.Strings;
using DravaTra.Catalog;
using DravaTra.Money;

namespace DravaTra.App.Session;

public sealed class PosMenuPeriodModel
{
    readonly PosSession _session;
    readonly PosOperatorModel _operator;
    readonly PosMenuPeriodClient _client;

    /// <summary>
    /// The form is closed while the first argument is null and the state is not busy; every reset
    /// writes this same value.
    /// </summary>
    public StateCell<MenuPeriodUiState> State { get; } =
        new(new MenuPeriodUiState(null, null, null, false, null));

    public PosMenuPeriodModel(PosSession session, PosOperatorModel op)
    {
        _session = session;
        _operator = op;
        _client = new PosMenuPeriodClient(session.Money);
        // Registers this model as the one MenuPeriod PIN handler, so a pad opened by
        // RequestMenuPeriodPin returns here with the verified operator.
        op.MenuPeriodPin = OnPinAsync;
    }

    MenuPeriodUiState S { get => State.Value; set => State.Value = value; }

    public string? Timezone => _session.Controller.Taking.Value.Location?.PointRules?.Timezone;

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
            // The ticket is null when no operator is signed in; the answer is a form, a PIN demand
            // or a failure.
            var result = await PreviewAsync(op?.Ticket);
            if (result is MenuPeriodOutcome.Form form)
            {
                S = new MenuPeriodUiState(form.Data, op?.Ticket, op?.Name, false, null);
                return;
            }

            // The flow continues in OnPinAsync once a PIN is verified on the pad.
            if (result.NeedsPin)
            {
                _operator.RequestMenuPeriodPin();
                return;
            }

            _session.ShowFlash(FailureText(result));
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _session.Log.Error("menu-period", "открытие смены периода", ex);
            _session.ShowFlash(PosAppStrings.ServiceMenuPeriodFailed);
        }
    }

    public void Dismiss()
    {
        // Closing is ignored while a save runs; SaveAsync clears or restores the form itself when
        // it ends.
        if (!S.Busy) S = new MenuPeriodUiState(null, null, null, false, null);
    }

    public Task PickAsync(MenuPeriodChoice choice) => SaveAsync(
        PosRiskDetail(choice.Label),
        (owner, loc, ui) => _client.PickAsync(owner, loc, _session.Locale, choice, ui.Ticket, ui.ByName, _session.Life));

    public Task RevertAsync() => SaveAsync(
        PosRiskDetail(PosAppStrings.ServiceMenuPeriodRevert),
        (owner, loc, ui) => _client.RevertAsync(owner, loc, _session.Locale, ui.Ticket, _session.Life));

    /// <summary>
    /// Uses the name stored with the form, so a PIN-approved change is logged with the approver:
    /// "Breakfast" with ByName "K" gives "Breakfast · PIN: K", and an empty name gives just
    /// "Breakfast".
    /// </summary>
    string PosRiskDetail(string what) => string.IsNullOrWhiteSpace(S.ByName) ? what : what + " · PIN: " + S.ByName;

    async Task SaveAsync(string detail, Func<string, string, MenuPeriodUiState, Task<MenuPeriodOutcome>> call)
    {
        var ui = S;
        // Error paths restore this snapshot, so the form data, ticket and name survive a failed
        // save; a tap while busy, or a missing location, does nothing.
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
            var outcome = await call(owner, loc, ui);
            if (outcome is MenuPeriodOutcome.Saved saved)
            {
                S = new MenuPeriodUiState(null, null, null, false, null);
                // A null Active means the period was reverted.
                _session.Controller.ApplyMenuPeriod(loc, saved.Active);
                _session.ShowFlash(saved.Active is null
                    ? PosAppStrings.ServiceMenuPeriodReverted
                    : PosAppStrings.ServiceMenuPeriodSaved(saved.Active.Label ?? ""));

                _session.Controller.RecordRisk("menu_item_edit", loc, 0, detail);
            }
            else
            {
                S = ui with { Busy = false, Error = FailureText(outcome) };
            }
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _session.Log.Error("menu-period", "смена периода", ex);
            S = ui with { Busy = false, Error = PosAppStrings.ServiceMenuPeriodFailed };
        }
    }

    async Task<string?> OnPinAsync(PinOperator op)
    {
        try
        {
            // Previews with the ticket of the person who just entered the PIN, not the signed-in
            // operator.
            var result = await PreviewAsync(op.Ticket);
            if (result is MenuPeriodOutcome.Form form)
            {
                S = new MenuPeriodUiState(form.Data, op.Ticket, op.Name, false, null);
                return null;
            }

            // Returned text keeps the PIN pad open with that error; null closes it.
            if (result.NeedsPin) return PosAppStrings.ServiceItemEditPinNoRight;

            _session.ShowFlash(FailureText(result));
            return null;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _session.Log.Error("menu-period", "проверка PIN смены периода", ex);
            // A thrown error shows on the pad as a network error rather than as a wrong PIN.
            return PosAppStrings.PosPinNetworkError;
        }
    }

    async Task<MenuPeriodOutcome> PreviewAsync(string? ticket)
    {
        // Without a location this is a plain failure and no server call is made.
        if (_session.Controller.Taking.Value.Location?.Id is not { } loc) return new MenuPeriodOutcome.Failed();
        var owner = await _session.Auth.Sessions.CurrentOwnerIdAsync(_session.Life);
        return await _client.PreviewAsync(owner, loc, _session.Locale, ticket, _session.Life);
    }

    /// <summary>
    /// The three PIN outcomes share one no-right text; anything unmatched gets the generic failure.
    /// </summary>
    static string FailureText(MenuPeriodOutcome r) => r switch
    {
        MenuPeriodOutcome.Forbidden => PosAppStrings.ServiceItemEditNoRight,
        MenuPeriodOutcome.PinRequired or MenuPeriodOutcome.PinRejected or MenuPeriodOutcome.PinNoRight
            => PosAppStrings.ServiceItemEditPinNoRight,
        MenuPeriodOutcome.Stale => PosAppStrings.ServiceMenuPeriodStale,
        _ => PosAppStrings.ServiceMenuPeriodFailed
    };
}
