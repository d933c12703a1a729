using System.Globalization;
using System.Text.Json.Nodes;
using DravaTra.DaySummary;
using DravaTra.Host.Shifts;
using DravaTra.Money;
using Garvora.Core.Support;
using Garvora.Orders.Data;
using Garvora.Sync;

namespace DravaTra.Controller;

public sealed partial class PosOrderController
{
    // ── reading ──

    /// <summary>The location's current shift (the acting cashier's open one, else any open one); null when none is open.</summary>
    public async Task<CashShiftRecord?> CurrentShiftAsync(string locationId, CancellationToken ct) =>
        (await CurrentShiftReadAsync(locationId, ct).ConfigureAwait(false)) switch
        {
            { State: CopyState.Failed, Error: { } e } => throw e,
            var r => r.Value,
        };

    /// <summary>
    /// The current shift as read now: fresh from the cloud (and kept), or, when the cloud cannot answer, the kept copy
    /// with when it was kept; failed when there is neither.
    /// </summary>
    public async Task<CopyRead<CashShiftRecord>> CurrentShiftReadAsync(string locationId, CancellationToken ct)
    {
        try
        {
            var open = await new CashShiftClient(Api).ListOpenShiftsAsync(locationId, ct).ConfigureAwait(false);
            var sub = Actor().Sub;
            var shift = open.FirstOrDefault(s => s.Cashier.Sub == sub) ?? open.FirstOrDefault();
            if (shift is not null && KeptShift(locationId) is { Id: var keptId } kept && keptId == shift.Id)
                shift = shift with { Movements = shift.Movements.Count > 0 ? shift.Movements : kept.Movements };
            KeepShift(locationId, shift);
            return new CopyRead<CashShiftRecord>(CopyState.Fresh, shift, null);
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            if (Kept(ShiftName(locationId)) is { } kept && FromJson<CashShiftRecord>(kept.Value) is { } shift)
                return new CopyRead<CashShiftRecord>(CopyState.Cached, shift.IsOpen ? shift : null, kept.AtMs, e);
            return new CopyRead<CashShiftRecord>(CopyState.Failed, null, null, e);
        }
    }

    /// <summary>The location's open shifts; offline, the kept open shift.</summary>
    public async Task<IReadOnlyList<CashShiftRecord>> LoadOpenShiftsAsync(string locationId, CancellationToken ct)
    {
        if (!Online) return KeptShift(locationId) is { IsOpen: true } kept ? [kept] : [];
        return await new CashShiftClient(Api).ListOpenShiftsAsync(locationId, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Closed shifts of the location by the history query (<c>from=…&amp;to=…</c> or <c>limit=…</c>, and <c>cashier=…</c>),
    /// newest first.
    /// </summary>
    public async Task<IReadOnlyList<CashShiftRecord>> ListShiftHistoryAsync(string locationId, string query, CancellationToken ct)
    {
        var body = new JsonObject { ["locationId"] = locationId, ["status"] = "closed" };
        foreach (var part in query.Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            var eq = part.IndexOf('=');
            if (eq <= 0) continue;
            var (key, value) = (part[..eq], Uri.UnescapeDataString(part[(eq + 1)..]));
            body[key] = key == "limit" && int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var n) ? n : value;
        }
        var reply = await Api.PostAsync("cash-shift/list", body, ct).ConfigureAwait(false);
        return [.. ((reply?["shifts"] ?? reply) as JsonArray ?? []).OfType<JsonObject>().Select(ShiftWire.Shift).OfType<CashShiftRecord>()
            .OrderByDescending(s => s.ClosedAt ?? s.OpenedAt, StringComparer.Ordinal)];
    }

    /// <summary>The X report of the location's open shift (provisional: the shift goes on); throws when no shift is open.</summary>
    public async Task<ShiftXReport> XReportAsync(string locationId, CancellationToken ct)
    {
        var shift = await CurrentShiftAsync(locationId, ct).ConfigureAwait(false)
            ?? throw new InvalidOperationException("no open shift at " + locationId);
        var reply = await CallAsync("cash-shift/report", new JsonObject { ["locationId"] = locationId, ["shiftId"] = shift.Id }, ct).ConfigureAwait(false);
        var fresh = reply["shift"] is JsonObject so && ShiftWire.Shift(so) is { } s ? s : shift;
        var report = ShiftWire.Report(reply["report"] as JsonObject ?? reply, fresh);
        KeepShift(locationId, fresh);
        return new ShiftXReport(fresh, report, true);
    }

    /// <summary>A shift may close without its X summary only offline, when it is open and the journal will carry the close.</summary>
    public bool ShiftCanCloseOffline(CashShiftRecord? shift, bool cloudReachable) =>
        !cloudReachable && shift is { IsOpen: true } && _services.ShiftJournal is not null;

    // ── commands (through the shift journal) ──

    /// <summary>Opens a shift for the acting cashier with the opening float (and its count by denomination).</summary>
    public async Task<CashShiftRecord> OpenShiftAsync(string locationId, double openingFloat, string note, CancellationToken ct, CashCount? count = null)
    {
        var id = ShiftJournal.Ids();
        var actor = Actor();
        var at = NowIso();
        var payload = new JsonObject
        {
            ["locationId"] = locationId, ["shiftId"] = id, ["openingFloat"] = CashShiftMath.Round2(openingFloat), ["note"] = note,
            ["count"] = ShiftWire.CountJson(count), ["cashier"] = ActorJson(), ["stationId"] = _services.StationId, ["at"] = at,
        };
        var res = await ShiftCommandAsync("shift.open", id, payload, ct).ConfigureAwait(false);
        var shift = ShiftWire.Replied(res) ?? new CashShiftRecord
        {
            Id = id, LocationId = locationId, Status = "open", Cashier = actor, OpenedAt = at, OpeningFloat = CashShiftMath.Round2(openingFloat),
        };
        shift = shift with { Pending = res is JournalRpcResult.Queued or JournalRpcResult.Uncertain };
        KeepShift(locationId, shift);
        return shift;
    }

    /// <summary>A cash movement (pay-in, pay-out, drop; a payout to a supplier carries its document) on the open shift.</summary>
    public async Task<CashShiftRecord> AddShiftMovementAsync(string locationId, string shiftId, CashMovementType type, double amount, string reason,
        string opId, CancellationToken ct, SupplierPayout? payout = null)
    {
        var movement = new CashMovement { Id = opId, Type = CashMovementTypes.Wire(type), Amount = CashShiftMath.Round2(amount), Reason = reason, At = NowIso() };
        if (payout?.ForType(type) is { } p) movement = p.ApplyTo(movement);
        var payload = new JsonObject
        {
            ["locationId"] = locationId, ["shiftId"] = shiftId, ["movement"] = ToJson(movement), ["cashier"] = ActorJson(),
            ["stationId"] = _services.StationId,
        };
        var res = await ShiftCommandAsync("shift.cash", shiftId, payload, ct).ConfigureAwait(false);
        var shift = ShiftWire.Replied(res)
            ?? (KeptShift(locationId) is { } kept && kept.Id == shiftId ? kept : await CurrentShiftAsync(locationId, ct).ConfigureAwait(false))
            ?? new CashShiftRecord { Id = shiftId, LocationId = locationId, Cashier = Actor() };
        if (shift.Movements.All(m => m.Id != opId)) shift = shift with { Movements = [.. shift.Movements, movement] };
        shift = shift with { Pending = res is JournalRpcResult.Queued or JournalRpcResult.Uncertain };
        KeepShift(locationId, shift);
        return shift;
    }

    /// <summary>
    /// Closes the shift with the counted cash. The location's recount policy may refuse (<see cref="CloseCountRefusedException"/>:
    /// recount, or a reason for the difference). Queued offline, the shift closes pending and its Z report comes later.
    /// </summary>
    public async Task<CashShiftRecord> CloseShiftAsync(string locationId, string shiftId, double countedCash, string note, CancellationToken ct,
        CloseExtras? extras = null)
    {
        var at = NowIso();
        var payload = new JsonObject
        {
            ["locationId"] = locationId, ["shiftId"] = shiftId, ["countedCash"] = CashShiftMath.Round2(countedCash), ["note"] = note,
            ["count"] = ShiftWire.CountJson(extras?.Count), ["reason"] = extras?.Reason, ["cashier"] = ActorJson(),
            ["stationId"] = _services.StationId, ["at"] = at,
        };
        var res = await ShiftCommandAsync("shift.close", shiftId, payload, ct).ConfigureAwait(false);
        var pending = res is JournalRpcResult.Queued or JournalRpcResult.Uncertain;
        var replied = res is JournalRpcResult.Delivered { ReplyJson: { } json } ? JsonNode.Parse(json) as JsonObject : null;
        var shift = (replied?["shift"] is JsonObject so ? ShiftWire.Shift(so) : null)
            ?? (KeptShift(locationId) is { } kept && kept.Id == shiftId ? kept : new CashShiftRecord { Id = shiftId, LocationId = locationId, Cashier = Actor() });
        shift = shift with
        {
            Status = "closed", ClosedAt = shift.ClosedAt ?? at, Pending = pending,
            Report = replied?["report"] is JsonObject ro ? ShiftWire.Report(ro, shift) : shift.Report,
        };
        KeepShift(locationId, shift);
        return shift;
    }

    /// <summary>
    /// Sends a shift command through the journal (without one, straight to <c>cash-shift</c>). A refusal throws: the
    /// recount policy's as <see cref="CloseCountRefusedException"/>, any other as <see cref="InvalidOperationException"/>.
    /// </summary>
    private async Task<JournalRpcResult> ShiftCommandAsync(string type, string shiftId, JsonObject payload, CancellationToken ct)
    {
        JournalRpcResult res = _services.ShiftJournal?.Invoke() is { } journal
            ? type switch
            {
                "shift.open" => await journal.OpenAsync(shiftId, payload, ct).ConfigureAwait(false),
                "shift.close" => await journal.CloseAsync(shiftId, payload, ct).ConfigureAwait(false),
                _ => await journal.CashAsync(shiftId, payload, ct).ConfigureAwait(false),
            }
            : new JournalRpcResult.NoJournal();
        if (res is JournalRpcResult.NoJournal)
        {
            try
            {
                var reply = await Api.PostAsync("cash-shift", new JsonObject { ["type"] = type, ["shiftId"] = shiftId, ["payload"] = payload.DeepClone() }, ct)
                    .ConfigureAwait(false);
                res = new JournalRpcResult.Delivered("", reply?.ToJsonString());
            }
            catch (StaffApiException e)
            {
                res = new JournalRpcResult.Refused("", e.ErrorCode, null);
            }
        }
        if (res is JournalRpcResult.Refused refused)
        {
            var reply = refused.ReplyJson is { } r ? JsonNode.Parse(r) as JsonObject : null;
            if (ShiftWire.Refusal(refused.Code, reply) is { } refusal) throw new CloseCountRefusedException(refusal);
            throw new InvalidOperationException(type + " refused: " + (refused.Code ?? Str(reply?["message"]) ?? "unknown"));
        }
        return res;
    }

    private static string ShiftName(string locationId) => "cash-shift/" + locationId;

    private CashShiftRecord? KeptShift(string locationId) => Kept(ShiftName(locationId)) is { } k ? FromJson<CashShiftRecord>(k.Value) : null;

    /// <summary>Keeps the location's shift as last known (no open shift is kept as such, so an old open one does not come back).</summary>
    private void KeepShift(string locationId, CashShiftRecord? shift) =>
        Keep(ShiftName(locationId), shift is null ? new JsonObject { ["status"] = "none" } : ToJson(shift));
}

/// <summary>The X report of an open shift: the shift as it stands, its report, and whether the report is provisional.</summary>
public sealed record ShiftXReport(CashShiftRecord Shift, CashReport Report, bool Provisional);
