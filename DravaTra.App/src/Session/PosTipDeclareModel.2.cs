/*
 * Drives the tip-declaration dialog for the cashier's current shift. OpenAsync works out the
 * cashier and location from the session, looks up the shift through ShiftTips and fills
 * TipDeclareUiState. SaveAsync or ClearAsync then send the amount through DeclareAsync. All dialog
 * state lives in one StateCell that each step replaces with a new record, and Dismiss or a
 * successful save resets it to the defaults. A declaration can only be sent after OpenAsync has
 * found a shift, because DeclareAsync does nothing while Shift is null.
 */
using Garvora.Core.Models;
using Garvora.Core.Support;
using Garvora.Device;
using Garvora.Orders.Data;
using DravaTra.App.Strings;
using DravaTra.Money;

namespace DravaTra.App.Session;

/// <summary>Тело таба «Заявить чаевые».</summary>
public sealed record TipDeclareUiState(
    bool Open = false,
    bool Loading = false,
    bool Busy = false,
    string Name = "",
    WorkShift? Shift = null,
    string ShiftDate = "",
    string Text = "",
    string? Error = null);

/// <summary><para>Заявление чаевых кассира.</para>
/// <para>Смена кассира — из PIN-входа, без ID с клавиатуры.</para></summary>
public sealed class PosTipDeclareModel
{
    private readonly PosSession _session;

    public PosTipDeclareModel(PosSession session)
    {
        _session = session;
        State = new(new TipDeclareUiState());
    }

    public StateCell<TipDeclareUiState> State { get; }

    private TipDeclareUiState S { get => State.Value; set => State.Value = value; }

    /// <summary>Открыть под смену текущего кассира на текущей локации.</summary>
    public async Task OpenAsync()
    {
        var op = _session.Operator.Value.Operator;
        var me = _session.Me.Value;
        // The PIN-logged-in operator takes precedence, and the signed-in account is used only when
        // the operator's Sub is blank. The name falls back the same way and ends at an empty
        // string.
        var sub = string.IsNullOrWhiteSpace(op?.Sub) ? me?.Sub : op.Sub;
        var name = string.IsNullOrWhiteSpace(op?.Name) ? me?.Name ?? "" : op.Name;
        var locationId = _session.CurrentLocation?.Id;
        // Without a location or a cashier identity there is nothing to look up, so a flash is
        // shown and the dialog stays closed.
        if (locationId is null || string.IsNullOrWhiteSpace(sub))
        {
            _session.ShowFlash(PosAppStrings.ServiceTipsNoCashier);
            return;
        }

        S = new(Open: true, Loading: true, Name: name);
        try
        {
            var shift = await ShiftTips.FindShiftAsync(
                _session.StaffApi, locationId, sub, DateTimeOffset.UtcNow, _session.Life);
            // The dialog may have been dismissed while the lookup was running, and writing the
            // result then would reopen a closed state.
            if (!S.Open)
                return;
            // A previously declared amount above zero is prefilled as major-unit text, while zero
            // leaves the field empty.
            S = shift is null
                ? S with { Loading = false, Error = PosAppStrings.ServiceTipsNoShift(name) }
                : S with
                {
                    Loading = false,
                    Shift = shift,
                    ShiftDate = ShortDate(shift.Date),
                    Text = shift.DeclaredCashMinor > 0 ? ShiftTips.MajorText(shift.DeclaredCashMinor) : "",
                };
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _session.Log.Error("tips", "поиск смены для заявления чаевых", ex);
            if (S.Open)
                S = S with { Loading = false, Error = FailureText(ex) };
        }
    }

    /// <summary>
    /// A 10-character value is taken as yyyy-MM-dd and rebuilt from characters 8–9, a dot, then
    /// characters 5–6, which gives dd.MM. Any other length is shown unchanged.
    /// </summary>
    private static string ShortDate(string date)
        => date.Length == 10 ? date.Substring(8, 2) + "." + date.Substring(5, 2) : date;

    private string FailureText(Exception e)
    {
        // Exceptions that are not StaffApiException are classified with status 0 and no error
        // code.
        var api = e as StaffApiException;
        return ShiftTips.FailureOf(api?.Status ?? 0, api?.ErrorCode) switch
        {
            TipDeclareFailure.Locked => PosAppStrings.ServiceTipsLocked,
            TipDeclareFailure.NoShift => PosAppStrings.ServiceTipsNoShift(S.Name),
            TipDeclareFailure.Forbidden => PosAppStrings.ServiceTipsForbidden,
            _ => PosAppStrings.ServiceTipsError,
        };
    }

    public void SetText(string text) => S = S with { Text = text, Error = null };

    /// <summary>Подтвердить сумму из окна.</summary>
    public Task SaveAsync()
    {
        var text = S.Text;
        // Text that does not parse leaves the dialog open with an error and sends nothing.
        if (ShiftTips.ParseMinor(text) is not { } minor)
        {
            S = S with { Error = PosAppStrings.ServiceTipsInvalid };
            return Task.CompletedTask;
        }
        return DeclareAsync(minor);
    }

    /// <summary>«Нет» — заявление обнуляется, это явное действие кассира.</summary>
    public Task ClearAsync() => DeclareAsync(0);

    private async Task DeclareAsync(long minor)
    {
        var shift = S.Shift;
        // This blocks a declaration without a found shift and a second save while one is in
        // flight.
        if (shift is null || S.Busy)
            return;
        S = S with { Busy = true, Error = null };
        try
        {
            await ShiftTips.DeclareAsync(_session.StaffApi, shift, minor, _session.Life);
            // Success resets the whole state, which also closes the dialog because Open returns to
            // false.
            S = new TipDeclareUiState();
            _session.ShowFlash(PosAppStrings.ServiceTipsSaved);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _session.Log.Error("tips", "заявление чаевых", ex);
            // On failure the typed text and the shift are kept, so the cashier can retry.
            S = S with { Busy = false, Error = FailureText(ex) };
        }
    }

    /// <summary>Закрыть без сохранения.</summary>
    public void Dismiss() => S = new TipDeclareUiState();
}
