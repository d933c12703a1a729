/*
 * Drives the hall panel of one location through an immutable HallPanelUiState held in State,
 * replacing the whole record on every change. OpenAsync picks the location and calls RefreshAsync,
 * which runs the loads for tables, floor plan, table statuses and reservations side by side and
 * merges what arrived. For any load that failed, it keeps the earlier value. Reservation actions
 * go through WriteAsync, which marks the reservation busy, sends the action to the reservations
 * repository and, on success, overlays the sent fields on the local copy with Apply instead of
 * reloading. Moving a seated booking to another table can also move its single open bill through
 * the orders monitor.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using DravaTra.Hall.Timeline;
using Garvora.Core.Json;
using Garvora.Device;
using Garvora.Orders.Hall;
using Garvora.Orders.State;
using Garvora.Sync;

namespace DravaTra.Hall;

/// <summary>
/// The hall panel of a location: loads its tables, floor plan, reservations and manual table
/// statuses into <see cref="State"/>, and changes reservations (create, edit, status, table) through
/// the journal, applying each accepted change to the state at once. A seated guest's open bill
/// follows the reservation to its new table.
/// </summary>
public sealed class HallPanelController
{
    private readonly OrdersMonitorController _monitor;
    private readonly HallPanelData _data;
    private readonly Action<string>? _log;
    /// <summary>
    /// Counts refreshes: each RefreshAsync takes the next number and applies its result only if no
    /// later refresh started in the meantime.
    /// </summary>
    private int _generation;

    private HallPanelController(OrdersMonitorController monitor, HallPanelData data, Action<string>? log)
    {
        _monitor = monitor;
        _data = data;
        _log = log;
    }

    public static HallPanelController For(OrdersMonitorController monitor, HallPanelData data, Action<string>? log = null) => new(monitor, data, log);

    public StateCell<HallPanelUiState> State { get; } = new(new HallPanelUiState());

    /// <summary>
    /// Reads and replaces the whole record held in State; the record itself is never changed in
    /// place.
    /// </summary>
    private HallPanelUiState S { get => State.Value; set => State.Value = value; }

    public void SetTab(string tab) => S = S with { Tab = tab };

    public void ClearError() => S = S with { Error = null };

    /// <summary>Shows <paramref name="locationId"/> (another location starts from empty) and loads it.</summary>
    public Task OpenAsync(string locationId, CancellationToken ct = default)
    {
        // Switching location drops every loaded value, busy flag and error of the old one, and
        // only the tab carries over; reopening the same location keeps what is shown while it
        // reloads.
        if (S.LocationId != locationId) S = new HallPanelUiState { LocationId = locationId, Tab = S.Tab };
        return RefreshAsync(ct);
    }

    /// <summary>Reloads the location's data; a load that a newer one overtook is dropped.</summary>
    public async Task RefreshAsync(CancellationToken ct = default)
    {
        if (S.LocationId is not { } loc) return;
        // Interlocked gives overlapping refreshes distinct numbers, so a refresh that started
        // earlier but finishes later sees its number is stale at the check below and discards its
        // result.
        var generation = Interlocked.Increment(ref _generation);
        S = S with { Loading = true };
        // Try runs each load up to its first await right here, so these three loads and the
        // reservations read run at once and are awaited only below; a failing load yields null and
        // is logged.
        var tables = Try(() => _data.Tables.FetchTableCodesAsync(loc, ct), "tables");
        var plans = Try(() => _data.FloorPlans.FetchFloorPlanAsync(ct), "floor plan");
        var statuses = Try(() => _data.Statuses.FetchAsync(loc, ct), "table statuses");
        var reservations = _data.Reservations.ReadReservationsAsync(loc, ct);
        CopyRead<IReadOnlyList<Reservation>>? read = null;
        // Reservations are caught separately from Try because their read result also says whether
        // it is a stale local copy and when it was fetched.
        try { read = await reservations.ConfigureAwait(false); }
        catch (Exception ex) when (ex is not OperationCanceledException) { _log?.Invoke("reservations: " + ex.Message); }
        var (t, p, st) = (await tables.ConfigureAwait(false), await plans.ConfigureAwait(false), await statuses.ConfigureAwait(false));
        // Also dropped when the location changed during loading, so one location's data never
        // lands in another's state.
        if (generation != _generation || S.LocationId != loc) return;
        var s = S;
        // A null result keeps the previously shown value, e.g. a failed table load leaves the old
        // table codes while fresh reservations still apply. LoadFailed reflects only the
        // reservations, and CopyAtMs is set only for a stale copy. A fetched plan map lacking this
        // location sets Floorplan to null.
        S = s with
        {
            Loading = false,
            LoadFailed = read?.Value is null,
            CopyAtMs = read is { State: CopyState.Stale } ? read.FetchedAtMs : null,
            Reservations = read?.Value ?? s.Reservations,
            TableCodes = t ?? s.TableCodes,
            Floorplan = p is null ? s.Floorplan : p.GetValueOrDefault(loc),
            TableStatusDoc = st ?? s.TableStatusDoc,
        };
    }

    /// <summary>
    /// Turns a failed load into null with a log line prefixed by what failed, such as "tables: ";
    /// OperationCanceledException is not caught and ends the refresh.
    /// </summary>
    private async Task<T?> Try<T>(Func<Task<T>> load, string what) where T : class
    {
        try { return await load().ConfigureAwait(false); }
        catch (Exception ex) when (ex is not OperationCanceledException) { _log?.Invoke(what + ": " + ex.Message); return null; }
    }

    /// <summary>Whether the booking overlaps another live booking at its table.</summary>
    public bool Overlaps(Reservation r) => !string.IsNullOrEmpty(r.CodeId) && !TimelineBooking.CanMoveTo(r, r.CodeId, S.Reservations);

    /// <summary>Books a new reservation from a form body; the new reservation, or null with <see cref="HallPanelUiState.Error"/> set.</summary>
    public async Task<Reservation?> CreateReservationAsync(JsonObject input, CancellationToken ct = default)
    {
        // One creation at a time: a call while another is in flight returns null without a
        // request.
        if (S.LocationId is not { } loc || S.CreatingReservation) return null;
        // The id is made here so the same body is both sent and turned into the local reservation;
        // the clone leaves the caller's form object unchanged.
        var id = "rsv_" + Guid.NewGuid().ToString("N");
        var body = (JsonObject)input.DeepClone();
        body["id"] = id;
        body["locationId"] = loc;
        S = S with { CreatingReservation = true, Error = null };
        try
        {
            var res = await _data.Reservations.WriteAsync(loc, id, "create", body, ct).ConfigureAwait(false);
            if (!res.Success) { S = S with { Error = res.Error ?? "create failed" }; return null; }
            var created = body.Deserialize<Reservation>(GarvoraJson.Options)!;
            // The new booking is added only if the panel still shows the location it was made for.
            if (S.LocationId == loc) S = S with { Reservations = [.. S.Reservations, created] };
            return created;
        }
        finally { S = S with { CreatingReservation = false }; }
    }

    /// <summary>Applies an edit's changed fields.</summary>
    public Task<bool> EditReservationAsync(Reservation r, JsonObject patch, CancellationToken ct = default) =>
        WriteAsync(r, "update", patch, ct);

    /// <summary>
    /// Each status action checks ReservationActions first, so a change the card would not offer,
    /// e.g. confirming a seated booking, returns false with no request.
    /// </summary>
    public Task<bool> ConfirmReservationAsync(Reservation r, CancellationToken ct = default) =>
        HallPanelLogic.ReservationActions(r).CanConfirm ? Status(r, "confirmed", ct) : Task.FromResult(false);

    public Task<bool> SeatReservationAsync(Reservation r, CancellationToken ct = default) =>
        HallPanelLogic.ReservationActions(r).CanSeat ? Status(r, "seated", ct) : Task.FromResult(false);

    public Task<bool> CompleteReservationAsync(Reservation r, CancellationToken ct = default) =>
        HallPanelLogic.ReservationActions(r).CanComplete ? Status(r, "completed", ct) : Task.FromResult(false);

    public Task<bool> NoShowReservationAsync(Reservation r, CancellationToken ct = default) =>
        HallPanelLogic.ReservationActions(r).CanNoShow ? Status(r, "no_show", ct) : Task.FromResult(false);

    public Task<bool> CancelReservationAsync(Reservation r, CancellationToken ct = default) =>
        HallPanelLogic.ReservationActions(r).CanCancel ? Status(r, "cancelled", ct) : Task.FromResult(false);

    /// <summary>Moves the booking to <paramref name="code"/> (null: no table); a seated guest's only open bill at the old table moves with it.</summary>
    public async Task<bool> AssignReservationTableAsync(Reservation r, TableCode? code, CancellationToken ct = default)
    {
        // Unassigning (null code) skips the overlap check; otherwise a clash sets Error to
        // "overlap" and nothing is written.
        if (code is not null && !TimelineBooking.CanMoveTo(r, code.Id, S.Reservations)) { S = S with { Error = "overlap" }; return false; }
        var ok = await WriteAsync(r, "table", new JsonObject { ["codeId"] = code?.Id, ["tableLabel"] = code?.Name }, ct).ConfigureAwait(false);
        // r is the reservation before the move, so r.CodeId is the old table. The bill follows
        // only after a successful write, for a seated guest, when exactly one open order of this
        // location sits at the old table; if there are none or several, the orders stay put.
        if (ok && code is not null && r.Status == "seated" && !string.IsNullOrEmpty(r.CodeId)
            && _monitor.Orders.Orders.Where(o => o.QrCode == r.CodeId && o.LocationId == S.LocationId && HallLogic.IsOpenOrderStatus(o.Status)).ToList()
                is [var bill])
            await _monitor.TransferOrderToTableAsync(bill, code.Id, code.Name, "", "").ConfigureAwait(false);
        return ok;
    }

    private Task<bool> Status(Reservation r, string status, CancellationToken ct) => WriteAsync(r, "status", new JsonObject { ["status"] = status }, ct);

    private async Task<bool> WriteAsync(Reservation r, string action, JsonObject patch, CancellationToken ct)
    {
        // A reservation with a write in flight rejects a second action, so two writes never
        // overlap on one booking.
        if (S.LocationId is not { } loc || S.BusyReservationIds.Contains(r.Id)) return false;
        // A fresh set is built because the state record must not be mutated in place.
        S = S with { BusyReservationIds = new HashSet<string>(S.BusyReservationIds) { r.Id }, Error = null };
        try
        {
            var res = await _data.Reservations.WriteAsync(loc, r.Id, action, patch, ct).ConfigureAwait(false);
            // Without a message from the repository, the error names the action, e.g. "status
            // failed".
            if (!res.Success) { S = S with { Error = res.Error ?? action + " failed" }; return false; }
            // If the reservation is no longer in the list, for example because another location
            // was loaded, the replacement below changes nothing.
            var updated = Apply(r, patch);
            S = S with { Reservations = S.Reservations.Select(x => x.Id == r.Id ? updated : x).ToList() };
            return true;
        }
        finally
        {
            // Runs after success, failure and exceptions alike, so a reservation never stays
            // marked busy.
            var busy = new HashSet<string>(S.BusyReservationIds);
            busy.Remove(r.Id);
            S = S with { BusyReservationIds = busy };
        }
    }

    /// <summary>
    /// Overlays the patch keys on the reservation's JSON form, so the keys must match the property
    /// names as serialized under GarvoraJson.Options. Example: {"status":"seated"} changes only the
    /// status, and a key with a null value clears that field. Values are cloned because a JsonNode
    /// can have only one parent.
    /// </summary>
    private static Reservation Apply(Reservation r, JsonObject patch)
    {
        var o = JsonSerializer.SerializeToNode(r, GarvoraJson.Options)!.AsObject();
        foreach (var (key, value) in patch) o[key] = value?.DeepClone();
        return o.Deserialize<Reservation>(GarvoraJson.Options)!;
    }
}
