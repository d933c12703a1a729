namespace DravaTra.TimeClock;

/// <summary>
/// The time clock sheet's flow: lists today's people by bucket, punches one person at a time, asks
/// each person's PIN on the hall list when the till requires it, and offers "leave anyway" when
/// open checks stop a clock-out. Offline nothing is punched.
/// </summary>
public sealed class PosTimeClockFlow(
    PosTimeClockClient client,
    Func<CancellationToken, Task<IReadOnlyList<ClockPerson>>> people,
    Func<bool> cloudReachable,
    Func<TimeZoneInfo> zone,
    Func<bool> pinRequired,
    Func<DateTimeOffset>? clock)
{
    private ClockAction _pending;
    private string? _lastPin;
    private CancellationTokenSource _cts = new();

    public TimeClockUi Ui { get; private set; } = new();

    public event Action? Changed;

    private void Set(TimeClockUi ui)
    {
        Ui = ui;
        Changed?.Invoke();
    }

    /// <summary>Starts the sheet on <paramref name="route"/> and loads it.</summary>
    public Task OpenAsync(PosClockRoute route)
    {
        _cts = new CancellationTokenSource();
        _lastPin = null;
        Set(new TimeClockUi { Route = route, Zone = zone() });
        return RefreshAsync();
    }

    public async Task RefreshAsync()
    {
        var ct = _cts.Token;
        var offline = !cloudReachable();
        Set(Ui with { Offline = offline, Loading = !offline, LoadFailed = false, Zone = zone() });
        if (offline) return;
        try
        {
            var tz = zone();
            var now = clock?.Invoke() ?? DateTimeOffset.UtcNow;
            var today = DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(now, tz).DateTime);
            var list = await people(ct).ConfigureAwait(false);
            var shifts = await client.ShiftsAsync(today, ct).ConfigureAwait(false);
            var rows = list.Select(p => PosTimeClock.RowOf(p, shifts, today, tz))
                .OrderBy(r => r.Name, StringComparer.CurrentCultureIgnoreCase).ToList();
            if (!ct.IsCancellationRequested) Set(Ui with { Rows = rows, Loading = false });
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested) { }
        catch (Exception ex) when (ex is not OperationCanceledException || !ct.IsCancellationRequested)
        {
            Set(Ui with { Loading = false, LoadFailed = true, Offline = !cloudReachable() });
        }
    }

    /// <summary>A tap on a person's punch: asks the PIN first on the hall list when the till requires it.</summary>
    public Task TapAsync(ClockRow row, ClockAction action)
    {
        if (Ui.BusySub is not null || !row.Actions.Contains(action)) return Task.CompletedTask;
        if (!cloudReachable()) { Set(Ui with { Offline = true, Error = new ClockError.Offline(), ErrorName = row.Name }); return Task.CompletedTask; }
        if (Ui.Route == PosClockRoute.Hall && pinRequired())
        {
            _pending = action;
            Set(Ui with { PinFor = row, Error = null, ErrorName = null, Done = null, DoneReview = null });
            return Task.CompletedTask;
        }
        return PunchAsync(row, action, null, false);
    }

    public Task SubmitPinAsync(string pin)
    {
        if (Ui.PinFor is not { } row || Ui.BusySub is not null) return Task.CompletedTask;
        if (pin.Length == 0) { Set(Ui with { Error = new ClockError.WrongPin() }); return Task.CompletedTask; }
        _lastPin = pin;
        return PunchAsync(row, _pending, pin, false);
    }

    public void CancelPin()
    {
        _lastPin = null;
        Set(Ui with { PinFor = null, Error = null, ErrorName = null });
    }

    /// <summary>Clocks out despite open checks (after the person saw the warning), with the PIN already given.</summary>
    public Task ConfirmOutAsync(ClockRow row) =>
        Ui.Error is ClockError.OpenChecks { CanConfirm: true } ? PunchAsync(row, ClockAction.Out, _lastPin, true) : Task.CompletedTask;

    /// <summary>The sheet closed: a running load is dropped, and no error, PIN or done note is kept for next time.</summary>
    public void Close()
    {
        _cts.Cancel();
        _lastPin = null;
        Ui = Ui with { PinFor = null, Error = null, ErrorName = null, Done = null, DoneReview = null, BusySub = null };
    }

    private async Task PunchAsync(ClockRow row, ClockAction action, string? pin, bool confirm)
    {
        Set(Ui with { BusySub = row.Sub, Error = null, ErrorName = null, Done = null, DoneReview = null });
        ClockPunch res;
        try { res = await client.PunchAsync(row.Sub, action, pin, confirm, _cts.Token).ConfigureAwait(false); }
        catch (Exception ex) when (ex is not OperationCanceledException) { res = new ClockPunch(null, null, new ClockError.Failed(ex.Message)); }
        catch (OperationCanceledException) { Set(Ui with { BusySub = null }); return; }
        if (res.Error is { } error)
        {
            Set(Ui with
            {
                BusySub = null, Error = error, ErrorName = row.Name,
                PinFor = error is ClockError.WrongPin ? Ui.PinFor : null,
                Offline = error is ClockError.Offline || Ui.Offline,
            });
            if (error is not ClockError.OpenChecks) _lastPin = null;
            return;
        }
        _lastPin = null;
        Set(Ui with { BusySub = null, PinFor = null, Done = new ClockDone(row.Name, action), DoneReview = res.Review });
        await RefreshAsync().ConfigureAwait(false);
    }
}
