/*
 * Runs the dialog in which a cashier asks to move a shift. OpenAsync works out who and where,
 * loads that day's shifts through ShiftChange and preselects the first one. The setters and Select
 * edit the fields, and SubmitAsync checks the times locally before sending. All state is one
 * immutable ShiftChangeUiState in State, replaced whole through S on every change. The idempotency
 * key created on open also acts as a token: a load that finishes after the dialog was dismissed or
 * reopened is dropped.
 */
using Garvora.Core.Support;
using Garvora.Device;
using Garvora.Orders.Data;
using DravaTra.App.Strings;
using DravaTra.Money;

namespace DravaTra.App.Session;

/// <summary>Просьба о сдвиге смены (§29 wiki). Сеть — та же кассирская (<see cref="PosSession.StaffApi"/>).</summary>
public sealed class PosShiftChangeModel(PosSession session)
{
    private readonly PosSession _session = session;

    /// <summary>
    /// Observable holder the UI reads; starts as the default, closed state.
    /// </summary>
    public StateCell<ShiftChangeUiState> State { get; } = new(new());

    /// <summary>
    /// Shorthand so each edit is a single `with` assignment to State.Value.
    /// </summary>
    private ShiftChangeUiState S
    {
        get => State.Value;
        set => State.Value = value;
    }

    /// <summary>Открыть на пине. Смена дня берётся у сервера по местному времени терминала (<see cref="DateTime.Now"/>) — день по часам заведения, как и во всём POS.</summary>
    public async Task OpenAsync()
    {
        var op = _session.Operator.Value.Operator;
        var me = _session.Me.Value;
        // The operator's sub wins when it is non-blank; otherwise the signed-in user's sub is
        // used.
        var sub = string.IsNullOrWhiteSpace(op?.Sub) ? me?.Sub : op.Sub;
        var name = string.IsNullOrWhiteSpace(op?.Name) ? me?.Name ?? "" : op.Name;
        var location = _session.CurrentLocation?.Id;
        // Without a location or a sub there is nothing to look up, so the dialog never opens.
        if (location is null || string.IsNullOrWhiteSpace(sub))
        {
            _session.ShowFlash(PosAppStrings.ServiceTipsNoCashier);
            return;
        }
        // A null subject later selects the "no shifts" text worded for the signed-in user rather
        // than for someone else.
        var subject = ShiftChange.SubjectOf(op?.Sub, me?.Sub);
        var key = ShiftChange.NewIdempotencyKey();
        // Opens at once in Loading state, so the UI shows progress while the schedule loads.
        S = new ShiftChangeUiState(Open: true, Loading: true, Name: name, IdempotencyKey: key, SubjectSub: subject);
        try
        {
            var today = DateOnly.FromDateTime(DateTime.Now);
            var shifts = await ShiftChange.FindShiftsAsync(_session.StaffApi, location, sub, today, _session.Life);
            // Dismiss or a newer OpenAsync replaces the key or clears Open, so a stale result is
            // thrown away here.
            if (!S.Open || S.IdempotencyKey != key) return;
            if (shifts.Count == 0)
            {
                S = S with { Loading = false, Empty = subject == null ? PosAppStrings.ServiceShiftChangeNoShifts(name) : PosAppStrings.ServiceShiftChangeNoShiftsOther(name) };
                return;
            }
            // Автовыбор — первая смена в графике; время заполняется из неё.
            var picked = shifts[0];
            // Missing planned times become empty fields rather than null.
            S = S with { Loading = false, Shifts = shifts, SelectedId = picked.Id, Start = picked.PlannedStart ?? "", End = picked.PlannedEnd ?? "" };
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            _session.Log.Error("shift-change", "чтение графика для просьбы о сдвиге", e);
            if (S.Open && S.IdempotencyKey == key)
                S = S with { Loading = false, Error = PosAppStrings.ServiceShiftChangeLoadError };
        }
    }

    /// <summary>Выбор плитки сдвигает поля ввода на выбранную смену, как и в <see cref="OpenAsync"/>. Выбор, которого нет в списке, игнорируется.</summary>
    public void Select(string id)
    {
        // An id not in Shifts, or no Shifts at all, leaves the state unchanged.
        if (S.Shifts?.FirstOrDefault(s => s.Id == id) is not { } w) return;
        S = S with { SelectedId = id, Start = w.PlannedStart ?? "", End = w.PlannedEnd ?? "", Error = null };
    }

    /// <summary>
    /// Each edit clears Error so an old message does not stay beside new input.
    /// </summary>
    public void SetStart(string text) => S = S with { Start = text, Error = null };

    public void SetEnd(string text) => S = S with { End = text, Error = null };

    public void SetReason(string text) => S = S with { Reason = text, Error = null };

    /// <summary>
    /// Unlisted failures fall back to the generic error text.
    /// </summary>
    private static string FailureText(ShiftChangeFailure f) => f switch
    {
        ShiftChangeFailure.Same => PosAppStrings.ServiceShiftChangeSame,
        ShiftChangeFailure.Started => PosAppStrings.ServiceShiftChangeStarted,
        ShiftChangeFailure.Locked => PosAppStrings.ServiceTipsLocked,
        ShiftChangeFailure.Duplicate => PosAppStrings.ServiceShiftChangeDuplicate,
        ShiftChangeFailure.Mismatch => PosAppStrings.ServiceShiftChangeNotYours,
        ShiftChangeFailure.NotFound => PosAppStrings.ServiceShiftChangeNotFound,
        ShiftChangeFailure.Invalid => PosAppStrings.ServiceShiftChangeInvalidTime,
        ShiftChangeFailure.Forbidden => PosAppStrings.ServiceShiftChangeForbidden,
        _ => PosAppStrings.ServiceShiftChangeError,
    };

    /// <summary>Отправка. Сначала клиентская проверка времени против выбранной смены. Если просьба уже принята (повторное нажатие / гонка), окно закрывается как успех, не как сбой.</summary>
    public async Task SubmitAsync()
    {
        // Busy blocks a second tap while a send is in progress; with no selected shift nothing
        // happens.
        if (S.Selected is not { } w || S.Busy) return;
        // Both times are normalized before the check, and the same values go into the request
        // body.
        var start = ShiftChange.NormalizeTime(S.Start);
        var end = ShiftChange.NormalizeTime(S.End);
        if (ShiftChange.Check(w, start, end) is { } failure)
        {
            S = S with { Error = FailureText(failure) };
            return;
        }
        var body = ShiftChange.RequestBody(w, start, end, S.Reason, S.IdempotencyKey, S.SubjectSub);
        // Busy is set before the await, so repeated taps stop at the guard above.
        S = S with { Busy = true, Error = null };
        try
        {
            var duplicate = await ShiftChange.SubmitAsync(_session.StaffApi, body, _session.Life);
            // The default state closes the dialog; a duplicate reply still counts as success.
            S = new ShiftChangeUiState();
            _session.ShowFlash(duplicate ? PosAppStrings.ServiceShiftChangeDuplicate : PosAppStrings.ServiceShiftChangeSent);
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            _session.Log.Error("shift-change", "просьба о сдвиге смены", e);
            var api = e as StaffApiException;
            // Errors that are not StaffApiException reach FailureOf as status 0 with no code.
            S = S with { Busy = false, Error = FailureText(ShiftChange.FailureOf(api?.Status ?? 0, api?.ErrorCode)) };
        }
    }

    /// <summary>
    /// Closing also clears the key, so a load still in flight is ignored when it completes.
    /// </summary>
    public void Dismiss() => S = new ShiftChangeUiState();
}
