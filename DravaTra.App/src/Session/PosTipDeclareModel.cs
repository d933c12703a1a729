/*
 * Runs the "declare tips" sheet. OpenAsync picks the cashier, preferring the PIN operator over the
 * signed-in user, finds that cashier's shift at the current location through ShiftTips and fills
 * State. SetText edits the amount, SaveAsync parses it, and DeclareAsync sends it; ClearAsync
 * declares zero. Every change replaces the whole state record through S, and resetting to the
 * default record closes the sheet.
 */
using Garvora.Core.Support;
using Garvora.Device;
using Garvora.Orders.Data;
using DravaTra.App.Strings;
using DravaTra.Money;

namespace DravaTra.App.Session;

/// <summary>Состояние листа «Сдать чаевые»: смена кассира на текущем месте и объявленная сумма. Логика — <see cref="ShiftTips"/>.</summary>
public sealed record TipDeclareUiState(bool Open = false, bool Loading = false, bool Busy = false,
    string Name = "", WorkShift? Shift = null, string ShiftDate = "", string Text = "", string? Error = null);

public sealed class PosTipDeclareModel
{
    private readonly PosSession _session;

    public PosTipDeclareModel(PosSession session)
    {
        _session = session;
        State = new StateCell<TipDeclareUiState>(new());
    }

    public StateCell<TipDeclareUiState> State { get; }

    /// <summary>
    /// Shorthand for State.Value, so each assignment publishes a new record.
    /// </summary>
    private TipDeclareUiState S
    {
        get => State.Value;
        set => State.Value = value;
    }

    /// <summary>Открыть лист: берём кассира по PIN либо вошедшего сотрудника и ищем его смену на текущем месте.</summary>
    public async Task OpenAsync()
    {
        var op = _session.Operator.Value.Operator;
        var me = _session.Me.Value;
        // The operator's Sub is used unless it is blank; otherwise the signed-in user's Sub. The
        // name falls back the same way, ending at "".
        var sub = string.IsNullOrWhiteSpace(op?.Sub) ? me?.Sub : op.Sub;
        var name = string.IsNullOrWhiteSpace(op?.Name) ? me?.Name ?? "" : op.Name;
        var loc = _session.CurrentLocation?.Id;
        // Without a location or a subject, only a flash is shown and the sheet stays closed.
        if (loc == null || string.IsNullOrWhiteSpace(sub))
        {
            _session.ShowFlash(PosAppStrings.ServiceTipsNoCashier);
            return;
        }
        S = new(Open: true, Loading: true, Name: name);
        try
        {
            var shift = await ShiftTips.FindShiftAsync(_session.StaffApi, loc, sub, DateTimeOffset.UtcNow, _session.Life);
            // If Dismiss reset the state during the lookup, the result is discarded.
            if (!S.Open)
                return;
            // An existing declaration is prefilled as major-unit text; zero leaves the field
            // empty.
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
        catch (Exception e) when (e is not OperationCanceledException)
        {
            _session.Log.Error("tips", "поиск смены для заявления чаевых", e);
            if (S.Open)
                S = S with { Loading = false, Error = FailureText(e) };
        }
    }

    /// <summary>
    /// Takes characters 8–9 and 5–6, so a YYYY-MM-DD value becomes DD.MM; strings of any other
    /// length are returned unchanged.
    /// </summary>
    private static string ShortDate(string date) => date.Length == 10 ? date.Substring(8, 2) + "." + date.Substring(5, 2) : date;

    private string FailureText(Exception e)
    {
        var se = e as StaffApiException;
        // Exceptions that are not StaffApiException map with status 0 and no error code.
        return ShiftTips.FailureOf(se?.Status ?? 0, se?.ErrorCode) switch
        {
            TipDeclareFailure.PayrollLocked => PosAppStrings.ServiceTipsLocked,
            TipDeclareFailure.NotPresent => PosAppStrings.ServiceTipsNoShift(S.Name),
            TipDeclareFailure.Forbidden => PosAppStrings.ServiceTipsForbidden,
            _ => PosAppStrings.ServiceTipsError,
        };
    }

    /// <summary>
    /// Editing clears any shown error.
    /// </summary>
    public void SetText(string text) => S = S with { Text = text, Error = null };

    public Task SaveAsync()
    {
        // Unparsable text sets the invalid-amount error and sends nothing.
        if (ShiftTips.ParseMinor(S.Text) is not { } minor)
        {
            S = S with { Error = PosAppStrings.ServiceTipsInvalid };
            return Task.CompletedTask;
        }
        return DeclareAsync(minor);
    }

    public Task ClearAsync() => DeclareAsync(0);

    private async Task DeclareAsync(long minor)
    {
        // Ignored until a shift is loaded, or while a declaration is already in progress.
        if (S.Shift is not { } shift || S.Busy)
            return;
        S = S with { Busy = true, Error = null };
        try
        {
            await ShiftTips.DeclareAsync(_session.StaffApi, shift, minor, _session.Life);
            // Success resets everything, closing the sheet.
            S = new();
            _session.ShowFlash(PosAppStrings.ServiceTipsSaved);
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            _session.Log.Error("tips", "заявление чаевых", e);
            // On failure the sheet stays open with the mapped error and Busy cleared, so the
            // cashier can retry.
            S = S with { Busy = false, Error = FailureText(e) };
        }
    }

    public void Dismiss() => S = new();
}
