/*
 * Keeps one shared per-session shadow of a location's hotel folios, room names and room occupancy.
 * That shadow is refreshed from owner-written storage and patched optimistically by local actions.
 * RefreshAsync reads folios, overlays locally saved pre-auth holds and hides locally settled
 * folios until the owner's data catches up, then raises Changed. ApplySettle and SaveHoldAsync
 * edit Folios under the same lock before the owner confirms, and background tasks bound to the
 * session lifetime re-read later to reconcile. A nested adapter forwards pre-auth terminal calls
 * to the session bridge.
 */
using System.Runtime.CompilerServices;
using System.Text.Json.Nodes;
using Garvora.Core.Models;
using Garvora.Core.Signal;
using Garvora.Core.Support;
using DravaTra.Card;
using DravaTra.Data;
using DravaTra.Hotel;
using DravaTra.Sync;
using Garvora.Sync;

namespace DravaTra.App.Session;

/// <summary>
/// Модель hotel-теней точки: счета и состояние номеров (комната, гость, pre-auth).
/// Общая на точку (между вкладками); обновляется через <see cref="RefreshAsync"/>.
/// </summary>
public sealed class PosHotelModel
{
    /// <summary>
    /// The weak table gives each session exactly one model without keeping the session alive.
    /// GetValue builds it on first request, so every caller for the same session shares its state.
    /// </summary>
    private static readonly ConditionalWeakTable<PosSession, PosHotelModel> Models = new();
    public static PosHotelModel For(PosSession session) => Models.GetValue(session, static s => new PosHotelModel(s));

    private readonly PosSession _session;
    private readonly FolioRepository _repo;
    private readonly FloorPlanRepository _plans;
    /// <summary>
    /// Holds saved from this device, keyed by folio id. They are re-applied on every successful
    /// refresh so a hold stays visible before the owner's copy includes it.
    /// </summary>
    private readonly Dictionary<string, List<PosFolioHold>> _localHolds = new(StringComparer.Ordinal);
    /// <summary>
    /// Guards _localHolds, _settled and every replacement of Folios that depends on them.
    /// </summary>
    private readonly Lock _lock = new();

    private PosHotelModel(PosSession session)
    {
        _session = session;
        _repo = new FolioRepository(session.Storage, session.Auth.Sessions, session.Sync.Signals, null);
        _plans = new FloorPlanRepository(session.Storage, session.Auth.Sessions, null);
        Journal = new FileJournalStorage(Path.Combine(session.DataRoot, "bar-preauth-journal"));
    }

    /// <summary>Журнал холдов pre-auth бара — файлы в каталоге данных сессии.</summary>
    public IJournalStorage Journal { get; }

    /// <summary>
    /// Raised after refreshes, settles and hold saves. It can fire on a thread-pool thread when the
    /// refresh comes from a background recheck.
    /// </summary>
    public event System.Action? Changed;

    // ===== Состояние =====

    public IReadOnlyList<PosFolio>? Folios { get; private set; }
    /// <summary>
    /// Set only on a successful read, so a failed read keeps the previous list and its location.
    /// </summary>
    public string? FoliosLocation { get; private set; }

    /// <summary>Сбой чтения счетов от владельца (смена/ошибка чтения) — текст повтора.</summary>
    public bool FoliosFailed { get; private set; }

    /// <summary>Имена номеров точки — общие для счетов и гостей.</summary>
    public IReadOnlyDictionary<string, string> RoomNames { get; private set; } =
        new Dictionary<string, string>();

    /// <summary>Комнаты точки с гостем сейчас (rooms-state.json); null — сбой чтения.</summary>
    public IReadOnlySet<string>? Occupants { get; private set; }

    /// <summary>Счета точки locationId — общая тень для всех вкладок.
    /// withRooms — заодно имена номеров и занятость.</summary>
    public async Task RefreshAsync(string locationId, bool withRooms, CancellationToken ct = default)
    {
        // Background rechecks pass false and skip the plan and occupancy reads.
        if (withRooms)
        {
            // Имена номеров точки — из плана зала; сбой не валит тень номеров.
            try
            {
                // If this throws, RoomNames keeps its previous value.
                RoomNames = RoomCharge.RoomNames(await _plans.FetchFloorPlanAsync(ct), locationId);
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                _session.Log.Warn("hotel", "план зала (имена номеров)", e);
            }

            // OccupantsAsync yields null on failure, which replaces any earlier set.
            Occupants = await OccupantsAsync(locationId, ct);
        }

        // Сбой чтения счетов — признак повтора на месте счетов, не молчание и не ложная пустота.
        var read = await _repo.ReadAsync(ct);
        // Folios is left untouched here, so a view can keep showing the last list next to a retry
        // prompt.
        if (read.State == CopyState.Failed || read.Value is null)
        {
            if (read.Error is { } e)
            {
                _session.Log.Warn("hotel", "счета точки", e);
            }

            FoliosFailed = true;
        }
        else
        {
            // PosFoliosFile.OpenAt narrows the owner's data to locationId before holds and settles
            // are applied.
            var open = PosFoliosFile.OpenAt(read.Value, locationId);
            lock (_lock)
            {
                // Локальные холды pre-auth накладываются на счета; погашенные локально скрыты.
                Folios = HideSettled(BarPreauth.OverlayLocalHolds(open, _localHolds));
            }

            FoliosLocation = locationId;
            FoliosFailed = false;
        }

        // Raised on failure too, so views can show the retry state.
        Changed?.Invoke();
    }

    /// <summary>
    /// With folios loaded for location "A", asking for "B" returns an empty list rather than A's
    /// folios.
    /// </summary>
    public IReadOnlyList<PosFolio> FoliosAt(string locationId)
        => FoliosLocation == locationId ? Folios ?? Array.Empty<PosFolio>() : Array.Empty<PosFolio>();

    public string RoomName(string roomId) => RoomCharge.RoomName(RoomNames, roomId);

    /// <summary>Счёт, в начислениях которого есть строка заказа.</summary>
    public PosFolio? FolioOfOrder(string locationId, string? orderId)
        => string.IsNullOrEmpty(orderId) ? null
            : FoliosAt(locationId).FirstOrDefault(f =>
                f.Charges.Any(c => string.Equals(c.Id, "order-" + orderId, StringComparison.OrdinalIgnoreCase)));

    /// <summary>После начисления на номер — перепроверка счёта, не больше 3 раз:
    /// отказ сообщается через say, появление заказа в счёте завершает проверку.</summary>
    public void WatchCharge(string locationId, string folioId, string orderId, string attemptAt, Action<string> say)
        => Task.Run(async () =>
        {
            try
            {
                // The delays grow linearly, to 1×, 2× and 3× RecheckAfter, so three checks span
                // six RecheckAfter in total.
                for (var i = 0; i < 3; i++)
                {
                    // Ending the session life cancels the delay or refresh, and the catch below
                    // ends the watch quietly.
                    await Task.Delay(RoomCharge.RecheckAfter * (i + 1), _session.Life);
                    await RefreshAsync(locationId, withRooms: false, _session.Life);
                    var folio = FoliosAt(locationId).FirstOrDefault(x => x.Id == folioId);
                    // A rejection is checked before the order's presence and is reported once,
                    // ending the watch. If neither appears after three rounds, the watch stops
                    // without a message.
                    var text = RoomCharge.ChargeRejection(folio, attemptAt);
                    if (text is not null)
                    {
                        say(RoomCharge.RejectionText(RoomChargeTexts.ForLocale(_session.Locale), text));
                        return;
                    }

                    if (folio is not null && folio.Charges.Any(c => c.Id == "order-" + orderId))
                    {
                        return;
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
        });

    /// <summary>Пакеты питания гостей точки. Сбой → null.</summary>
    public async Task<MealPackages?> MealPackagesAsync(string locationId, CancellationToken ct = default)
    {
        try
        {
            // Any failure other than cancellation is logged and turned into null.
            return MealPackage.Parse(await _session.StaffApi.PostAsync(
                "/pms/guests/lookup", MealPackage.RequestBody(locationId), ct));
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            _session.Log.Warn("hotel", "пакеты питания", e);
            return null;
        }
    }

    // Погашенные локально счета до подтверждения владельцем (id → момент погашения).
    private readonly Dictionary<string, string> _settled = new(StringComparer.Ordinal);

    /// <summary>
    /// Must run under _lock, since it edits _settled. A locally settled folio stays hidden while it
    /// is still listed and its SettleBlockedAt sorts ordinally before the settle moment. With
    /// settle moment "b" and SettleBlockedAt "a", it stays hidden. Once SettleBlockedAt is "b" or
    /// later, or the folio is gone, the entry is dropped.
    /// </summary>
    private IReadOnlyList<PosFolio> HideSettled(IReadOnlyList<PosFolio> open)
    {
        // The keys are copied because the loop removes entries from the dictionary it walks.
        foreach (var id in _settled.Keys.ToList())
        {
            var o = open.FirstOrDefault(x => x.Id == id);
            // Пока владелец не догнал момент погашения, счёт остаётся скрытым.
            if (o is not null
                && string.CompareOrdinal(o.SettleBlockedAt ?? "", _settled[id]) < 0)
            {
                continue;
            }

            _settled.Remove(id);
        }

        return open.Where(f => !_settled.ContainsKey(f.Id)).ToList();
    }

    public async Task<IReadOnlySet<string>?> OccupantsAsync(string locationId, CancellationToken ct = default)
    {
        try
        {
            var r = await PosCanonRead.ReadOwnerFileAsync<JsonNode>(
                _session.Storage, _session.Auth.Sessions, "rooms-state.json", null, raw => JsonNode.Parse(raw), null, ct);
            // A failed copy gives null, meaning "unknown", as distinct from an empty set.
            return r.State == CopyState.Failed ? null : FolioSettle.Occupants(r.Value, locationId);
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            _session.Log.Warn("hotel", "состояние номеров", e);
            return null;
        }
    }

    /// <summary>
    /// Writes through the repository only; the local shadow is not touched.
    /// </summary>
    public Task<SignalResult> WriteFolioUpdateAsync(
        LocationInfo loc, string folioId, JsonObject update, CancellationToken ct = default)
        => _repo.WriteUpdateAsync(loc.S3Prefix, loc.Id, folioId, update, ct);

    /// <summary>Оптимистично применить запись взыскания/выселения; владелец перезапишет при расхождении.</summary>
    public void ApplySettle(string locationId, PosFolio folio, string op, IReadOnlyList<JsonObject> payments, string attemptAt)
    {
        // For op "settle" the folio is recorded and removed from the list. Any other op keeps it
        // and appends the given payments, with a missing id becoming "" and a missing amount
        // becoming 0.
        lock (_lock)
        {
            if (op == "settle")
            {
                _settled[folio.Id] = attemptAt;
            }

            if (Folios is { } list)
            {
                Folios = op == "settle"
                    ? [.. list.Where(f => f.Id != folio.Id)]
                    : [.. list.Select(f => f.Id != folio.Id ? f : f with
                    {
                        Payments = [.. f.Payments, .. payments.Select(p => new PosFolioLine(
                            (string?)p["id"] ?? "", (double?)p["amount"] ?? 0))]
                    })];
            }
        }

        // Raised outside the lock so handlers can read the model without contending for it.
        Changed?.Invoke();

        // Гость мог быть выселен сервер-записью между нашей сверкой и записью: фоновая сверка.
        Task.Run(async () =>
        {
            try
            {
                // After four seconds the owner's copy is re-read. A stale optimistic edit is
                // corrected by the normal refresh path, and failures other than cancellation are
                // logged.
                await Task.Delay(TimeSpan.FromSeconds(4), _session.Life);
                await RefreshAsync(locationId, false, _session.Life);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                _session.Log.Warn("hotel", "счета после закрытия", e);
            }
        });
    }

    public async Task<SignalResult> SaveHoldAsync(
        LocationInfo loc, string folioId, PosFolioHold hold, string by, CancellationToken ct = default)
    {
        // The local hold and the shown folio are updated before the write. The hold stays in
        // _localHolds whatever the write returns.
        lock (_lock)
        {
            // The first hold for a folio starts a new list. BarPreauth.UpsertHold merges the new
            // hold into it.
            var list = _localHolds.TryGetValue(folioId, out var l) ? l : new List<PosFolioHold>();
            _localHolds[folioId] = [.. BarPreauth.UpsertHold(list, hold)];
            if (Folios is { } folios)
            {
                // This patches the currently shown folio, so views see the hold before the next
                // refresh.
                Folios = folios.Select(f => f.Id != folioId ? f : f with
                {
                    Holds = BarPreauth.UpsertHold(f.HoldList, hold)
                }).ToList();
            }
        }

        Changed?.Invoke();
        return await _repo.WriteHoldAsync(loc.S3Prefix, loc.Id, folioId, hold, by, ct);
    }

    /// <summary>
    /// A new adapter is built on each access; it reads the session's terminal at every call.
    /// </summary>
    public IHoldBridge Bridge => new SessionHoldBridge(_session);

    /// <summary>Шлюз холдов над мостом сессии: нет моста — отказ/null по контракту интерфейса.</summary>
    private sealed class SessionHoldBridge(PosSession session) : IHoldBridge
    {
        /// <summary>
        /// Re-read per call, so pairing or unpairing the bridge takes effect on the next operation.
        /// </summary>
        private BridgeTerminalClient? Client => session.Bridge.Terminal;

        /// <summary>
        /// With no terminal, it returns an already completed outcome built from false, true, no
        /// result and "bridge not paired", instead of throwing.
        /// </summary>
        public Task<TerminalOutcome<TerminalChargeResult>> PreauthAsync(
            TerminalPreauthRequest req, CancellationToken ct = default)
            => Client?.PreauthAsync(req, ct) ?? Task.FromResult(
                new TerminalOutcome<TerminalChargeResult>(false, true, null, "bridge not paired"));

        public Task<TerminalOutcome<TerminalTransactionStatus>> ReconcileAsync(
            string opId, string deviceId, CancellationToken ct = default)
            => Client?.ReconcileAsync(opId, deviceId, ct) ?? Task.FromResult(
                new TerminalOutcome<TerminalTransactionStatus>(false, true, null, null));

        public Task<TerminalOutcome<TerminalCaptureResult>> CaptureAsync(
            TerminalCaptureRequest req, CancellationToken ct = default)
            => Client?.CaptureAsync(req, ct) ?? Task.FromResult(
                new TerminalOutcome<TerminalCaptureResult>(false, true, null, null));

        public Task<TerminalOutcome<TerminalVoidResult>> VoidAsync(
            string deviceId, string opId, string transactionId, CancellationToken ct = default)
            => Client?.VoidAsync(deviceId, opId, transactionId, ct) ?? Task.FromResult(
                new TerminalOutcome<TerminalVoidResult>(false, true, null, null));

        /// <summary>
        /// Null here means support could not be determined because no terminal is available.
        /// </summary>
        public Task<bool?> PreauthSupportedAsync(string deviceId, CancellationToken ct = default)
            => Client?.PreauthSupportedAsync(deviceId, ct) ?? Task.FromResult<bool?>(null);
    }
}
