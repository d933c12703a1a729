using Garvora.Orders.Data;

namespace DravaTra.ShiftTasks;

/// <summary>
/// The shift checklist of the current location: loads the board (again after five minutes or on
/// another location), keeps the last board when the network is gone (stale, read only) and toggles
/// one task at a time, applying the server's answer.
/// </summary>
public sealed class PosShiftTasksFlow(PosShiftTasksClient client, Func<bool> cloudReachable, Func<long>? clock = null)
{
    public const long ReloadAfterMs = 5 * 60_000;

    private long Now => clock?.Invoke() ?? DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

    public ShiftTasksUi Ui { get; private set; } = new();

    public event Action? Changed;

    private void Set(ShiftTasksUi ui)
    {
        Ui = ui;
        Changed?.Invoke();
    }

    /// <summary>Whether the board of <paramref name="locationId"/> should be (re)loaded now.</summary>
    public bool Due(string locationId) =>
        !Ui.Loading && (Ui.LocationId != locationId || Ui.LoadedAtMs is not { } at || Now - at >= ReloadAfterMs);

    public async Task LoadAsync(string locationId, CancellationToken ct = default)
    {
        if (Ui.Loading && Ui.LocationId == locationId) return;
        var kept = Ui.LocationId == locationId ? Ui.Board : null;
        Set(Ui with { LocationId = locationId, Board = kept, Loading = true });
        if (!cloudReachable())
        {
            Set(Ui with { Loading = false, Stale = kept is not null, Failure = ShiftTasksFailure.Offline, ErrorCode = null, LoadedAtMs = Now });
            return;
        }
        try
        {
            var board = await client.BoardAsync(locationId, ct).ConfigureAwait(false);
            if (Ui.LocationId == locationId)
                Set(Ui with { Board = board, Loading = false, Stale = false, Failure = ShiftTasksFailure.None, ErrorCode = null, LoadedAtMs = Now });
        }
        catch (Exception ex) when (ex is not OperationCanceledException || !ct.IsCancellationRequested)
        {
            if (Ui.LocationId != locationId) return;
            var (failure, code) = Classify(ex);
            Set(Ui with { Loading = false, Stale = kept is not null && failure == ShiftTasksFailure.Offline, Failure = failure, ErrorCode = code, LoadedAtMs = Now });
        }
    }

    /// <summary>Marks an open task done, or reopens a done one; refused while another toggle runs or the board is stale.</summary>
    public async Task ToggleAsync(ShiftTaskItem task, CancellationToken ct = default)
    {
        if (Ui.BusyTaskId is not null || Ui.Stale || Ui.LocationId is not { } loc || task.Id.Length == 0) return;
        Set(Ui with { BusyTaskId = task.Id, Failure = ShiftTasksFailure.None, ErrorCode = null });
        try
        {
            var done = !task.IsDone;
            var saved = await client.ToggleAsync(loc, task.Id, done, ct).ConfigureAwait(false) ?? task with { IsDone = done, IsDoing = false };
            var board = Ui.Board;
            Set(Ui with
            {
                BusyTaskId = null,
                Board = board is null ? null : board with { Items = board.Items.Select(t => t.Id == task.Id ? saved : t).ToList() },
            });
        }
        catch (Exception ex) when (ex is not OperationCanceledException || !ct.IsCancellationRequested)
        {
            var (failure, code) = Classify(ex);
            Set(Ui with { BusyTaskId = null, Failure = failure == ShiftTasksFailure.Rejected ? ShiftTasksFailure.CouldNotLoad : failure, ErrorCode = code ?? failure.ToString() });
        }
    }

    /// <summary>Drops the last failure message (the sheet closed).</summary>
    public void ClearMessage()
    {
        if (Ui.Failure != ShiftTasksFailure.None && Ui.Board is not null) Set(Ui with { Failure = ShiftTasksFailure.None, ErrorCode = null });
    }

    private static (ShiftTasksFailure, string?) Classify(Exception ex) => ex switch
    {
        StaffApiException { Status: 401 or 403 } s => (ShiftTasksFailure.Rejected, s.ErrorCode),
        StaffApiException s => (ShiftTasksFailure.CouldNotLoad, s.ErrorCode),
        HttpRequestException or TimeoutException or OperationCanceledException => (ShiftTasksFailure.Offline, null),
        _ => (ShiftTasksFailure.CouldNotLoad, null),
    };
}
