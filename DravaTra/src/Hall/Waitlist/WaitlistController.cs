using Garvora.Device;
using Garvora.Orders.Data;
using Garvora.Orders.Hall;
using Garvora.Sync;

namespace DravaTra.Hall.Waitlist;

/// <summary>
/// The walk-in queue of a location, one per session so the queue panel and the table map see the
/// same state. Reads work offline from the last copy; every change needs the network, is applied
/// to <see cref="State"/> once the server took it, and one entry takes one request at a time.
/// </summary>
public sealed class WaitlistController
{
    public const long RefreshAfterMs = 60_000;

    private readonly WaitlistRepository _repo;
    private readonly HallPanelController _hall;
    private readonly Func<string, CancellationToken, Task<IReadOnlyList<Reservation>>> _reservations;
    private readonly Func<bool> _online;
    private readonly Func<long> _now;

    private WaitlistController(WaitlistRepository repo, HallPanelController hall,
        Func<string, CancellationToken, Task<IReadOnlyList<Reservation>>> reservations, Func<bool> online, Func<long>? clock)
    {
        _repo = repo;
        _hall = hall;
        _reservations = reservations;
        _online = online;
        _now = clock ?? (() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
    }

    public static WaitlistController ForHall(WaitlistRepository repo, HallPanelController hall,
        Func<string, CancellationToken, Task<IReadOnlyList<Reservation>>> reservations, Func<bool> online, Func<long>? clock = null) =>
        new(repo, hall, reservations, online, clock);

    public StateCell<WaitlistUiState> State { get; } = new(new WaitlistUiState());

    private WaitlistUiState S { get => State.Value; set => State.Value = value; }

    public bool Online => _online();

    /// <summary>Changes are possible: online with a location open.</summary>
    public bool CanWrite => _online() && S.LocationId is not null;

    /// <summary>Whether <paramref name="locationId"/> is not the one loaded, or its data is over a minute old.</summary>
    public bool NeedsRefresh(string locationId) =>
        !S.Loading && (S.LocationId != locationId || S.LoadedAtMs is not { } at || _now() - at > RefreshAfterMs);

    /// <summary>The label's count of waiting parties; null before a location is open.</summary>
    public WaitlistSummary? Summary() => S.LocationId is null ? null : new WaitlistSummary(WaitlistLogic.Active(S.File.Entries).Count);

    public void ClearError() => S = S with { Error = null, ErrorTable = null };

    public void ClearSeated() => S = S with { SeatedTable = null };

    public Task OpenAsync(string locationId, CancellationToken ct = default)
    {
        if (S.LocationId != locationId) S = new WaitlistUiState { LocationId = locationId };
        return RefreshAsync(ct);
    }

    public async Task RefreshAsync(CancellationToken ct = default)
    {
        if (S.LocationId is not { } loc) return;
        S = S with { Loading = true };
        CopyRead<WaitlistFile>? read = null;
        try { read = await _repo.ReadAsync(loc, ct).ConfigureAwait(false); }
        catch (Exception ex) when (ex is not OperationCanceledException) { }
        if (S.LocationId != loc) return;
        S = S with
        {
            Loading = false,
            LoadFailed = read?.Value is null,
            File = read?.Value ?? S.File,
            LoadedAtMs = _now(),
            CopyAtMs = read is { State: CopyState.Stale } ? read.FetchedAtMs : null,
        };
    }

    /// <summary>An empty form for a new party with the next ticket number.</summary>
    public WaitlistEntry NewDraft() => new()
    {
        Id = "wl_" + Guid.NewGuid().ToString("N"),
        TicketNo = S.File.Entries.Select(e => e.TicketNo).DefaultIfEmpty(0).Max() + 1,
    };

    /// <summary>Adds a party to the queue; false with <see cref="WaitlistUiState.Error"/> set when it was not added.</summary>
    public async Task<bool> AddAsync(WaitlistEntry draft, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(draft.Name)) { S = S with { Error = WaitlistError.NameRequired }; return false; }
        if (!CanWrite) { S = S with { Error = WaitlistError.Offline }; return false; }
        var entry = draft with
        {
            Name = draft.Name.Trim(), Status = "queued", PartySize = Math.Clamp(draft.PartySize, 1, 99),
            QuotedWaitMin = Math.Max(0, draft.QuotedWaitMin), CreatedAt = HallLogic.Iso(_now()),
        };
        S = S with { Adding = true, Error = null };
        try { return await SaveAsync(entry, ct).ConfigureAwait(false) is not null; }
        finally { S = S with { Adding = false }; }
    }

    /// <summary>Calls a queued party to the host stand; the no-show countdown starts.</summary>
    public Task InviteAsync(WaitlistEntry e, CancellationToken ct = default) =>
        e.Status == "queued" ? ChangeAsync(e, x => x with { Status = "invited", InvitedAt = HallLogic.Iso(_now()) }, ct) : Task.CompletedTask;

    public Task NoShowAsync(WaitlistEntry e, CancellationToken ct = default) =>
        e.Status == "invited" ? ChangeAsync(e, x => Closed(x, "no_show"), ct) : Task.CompletedTask;

    public Task RemoveAsync(WaitlistEntry e, CancellationToken ct = default) =>
        WaitlistStatus.IsActive(e.Status) ? ChangeAsync(e, x => Closed(x, "cancelled"), ct) : Task.CompletedTask;

    /// <summary>Puts an invited, no-show or cancelled party back in the queue (keeping its place by join time).</summary>
    public Task RequeueAsync(WaitlistEntry e, CancellationToken ct = default) =>
        e.Status is "invited" or "no_show" or "cancelled"
            ? ChangeAsync(e, x => x with { Status = "queued", InvitedAt = null, ClosedAt = null, ClosedBy = null }, ct)
            : Task.CompletedTask;

    /// <summary>
    /// Seats a waiting party at <paramref name="table"/>. A table a booking holds right now (by the
    /// latest reservations) is refused. When the request left but its answer was lost, the party
    /// counts as seated and the error says the queue may lag. The table, or null when not seated.
    /// </summary>
    public async Task<WaitlistFreeTable?> SeatAsync(WaitlistEntry e, WaitlistFreeTable table, CancellationToken ct = default)
    {
        if (!WaitlistStatus.IsActive(e.Status) || S.LocationId is not { } loc) return null;
        if (!CanWrite) { S = S with { Error = WaitlistError.Offline }; return null; }
        try
        {
            var now = _now();
            var held = (await _reservations(loc, ct).ConfigureAwait(false)).Any(r => r.CodeId == table.CodeId
                && (r.Status == "seated" || Timeline.TimelineBooking.Editable(r) && Timeline.TimelineBooking.Window(r) is { } w && w.Start <= now && now < w.End));
            if (held) { S = S with { Error = WaitlistError.SaveFailed, ErrorTable = table.Label }; return null; }
        }
        catch (Exception ex) when (ex is not OperationCanceledException) { }
        var seated = await ChangeAsync(e, x => Closed(x, "seated") with { CodeId = table.CodeId, TableLabel = table.Label }, ct, partialTable: table.Label)
            .ConfigureAwait(false);
        if (seated is null && S.Error != WaitlistError.SeatPartial) return null;
        S = S with { SeatedTable = table.Label };
        _ = _hall.RefreshAsync(ct);
        return table;
    }

    private WaitlistEntry Closed(WaitlistEntry x, string status) => x with { Status = status, ClosedAt = HallLogic.Iso(_now()), ClosedBy = "staff" };

    private async Task<WaitlistEntry?> ChangeAsync(WaitlistEntry e, Func<WaitlistEntry, WaitlistEntry> change, CancellationToken ct, string? partialTable = null)
    {
        if (S.BusyIds.Contains(e.Id)) return null;
        if (!CanWrite) { S = S with { Error = WaitlistError.Offline }; return null; }
        S = S with { BusyIds = new HashSet<string>(S.BusyIds) { e.Id }, Error = null };
        try { return await SaveAsync(change(e), ct, partialTable).ConfigureAwait(false); }
        finally
        {
            var busy = new HashSet<string>(S.BusyIds);
            busy.Remove(e.Id);
            S = S with { BusyIds = busy };
        }
    }

    private async Task<WaitlistEntry?> SaveAsync(WaitlistEntry entry, CancellationToken ct, string? partialTable = null)
    {
        var loc = S.LocationId!;
        try
        {
            var saved = await _repo.SaveAsync(loc, entry, ct).ConfigureAwait(false);
            if (S.LocationId == loc)
                S = S with { File = S.File with { Entries = [.. S.File.Entries.Where(x => x.Id != saved.Id), saved] } };
            return saved;
        }
        catch (Exception ex) when (partialTable is not null && ex is HttpRequestException or TaskCanceledException && !ct.IsCancellationRequested)
        {
            S = S with { Error = WaitlistError.SeatPartial, ErrorTable = partialTable };
            return null;
        }
        catch (Exception ex) when (ex is StaffApiException or HttpRequestException or TaskCanceledException && !ct.IsCancellationRequested)
        {
            S = S with { Error = WaitlistError.SaveFailed };
            return null;
        }
    }
}
