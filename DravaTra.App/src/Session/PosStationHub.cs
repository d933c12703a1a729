/*
 * Keeps one snapshot of the companion service (mode, devices, pairs, pairing QR, recent outcomes,
 * busy, error and notice) and raises Changed with the new snapshot after every change. Start runs
 * a background loop that polls through RefreshAsync, resumes the companion once the service first
 * reports On and, while the pairing window is open, keeps a live QR issued. Watch and the owner
 * actions wake that loop or refresh directly. Actions go through ActAsync, which marks the view
 * busy, runs the call, publishes an error code or notice and then refreshes. IsStationManagedAsync
 * checks session-known orders, the companion's outgoing queue, a marker cache and finally the
 * marker callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Garvora.Auth;
using Garvora.Core.Support;

namespace DravaTra.App.Session
{
    /// <summary>
    /// POS-версия хаба спутников: опрос службы устройств и пар, выпуск QR
    /// для сопряжения на табло, действия владельца (одобрить/отказать/отозвать)
    /// и проверка, ведёт ли ордер спутник.
    /// </summary>
    public sealed class PosStationHub : IAsyncDisposable
    {
        /// <summary>
        /// Cap on the Outcomes list: CheckOutcomeAsync keeps the newest outcome plus at most 19
        /// others.
        /// </summary>
        private const int KeepOutcomes = 20;

        /// <summary>Интервалы опроса: окно сопряжения открыто, закрыто, служба выключена.</summary>
        public static readonly TimeSpan OpenPoll = TimeSpan.FromSeconds(2);
        public static readonly TimeSpan IdlePoll = TimeSpan.FromSeconds(10);
        public static readonly TimeSpan OffPoll = TimeSpan.FromSeconds(60);

        private readonly PosStationApi _api;
        private readonly ICoreLog? _log;
        private readonly Func<DateTimeOffset> _now;
        /// <summary>
        /// The marker callback gets the location id, the order id with "order/" removed but case
        /// kept, and the token. A null result means unknown and is never cached.
        /// </summary>
        private readonly Func<string, string, CancellationToken, Task<bool?>>? _marker;
        private readonly object _sync = new();
        /// <summary>
        /// Cancelled by DisposeAsync. Its token ends the loop and the quiet declines.
        /// </summary>
        private readonly CancellationTokenSource _life = new();
        /// <summary>
        /// Has a single permit. RefreshAsync takes it with a zero timeout, so overlapping passes
        /// are skipped rather than queued.
        /// </summary>
        private readonly SemaphoreSlim _refresh = new(1, 1);
        /// <summary>
        /// An immutable record that is replaced whole under _sync, so readers always get a
        /// consistent snapshot.
        /// </summary>
        private StationHubView _view;
        private bool _open;
        /// <summary>
        /// Кэш ответов маркера по ордеру (<see cref="IsStationManagedAsync"/>):
        /// true — навсегда, false — 20 с. Доступ под <c>_sync</c>.
        /// </summary>
        private readonly Dictionary<string, (bool Yes, DateTimeOffset At)> _markers = new(StringComparer.Ordinal);
        /// <summary>
        /// Нормализованные id станционных ордеров, известные в этом сеансе.
        /// </summary>
        private readonly HashSet<string> _stationOrders = new(StringComparer.Ordinal);
        /// <summary>
        /// Wakes the loop's wait. The loop replaces it before each wait.
        /// RunContinuationsAsynchronously keeps TrySetResult from running the loop inline on the
        /// caller's thread.
        /// </summary>
        private TaskCompletionSource _kick = new(TaskCreationOptions.RunContinuationsAsynchronously);
        private Task? _loop;

        public PosStationHub(PosStationApi api, PosStationCompanion? companion = null,
                             ICoreLog? log = null, Func<DateTimeOffset>? now = null,
                             Func<string, string, CancellationToken, Task<bool?>>? marker = null)
        {
            _api = api;
            Companion = companion;
            _log = log;
            _now = now ?? (() => DateTimeOffset.UtcNow);
            _marker = marker;
            if (companion != null)
                companion.Changed += () => Publish(v => v with { OwnDeviceId = companion.Identity?.DeviceId });
            _view = new StationHubView { OwnDeviceId = companion?.Identity?.DeviceId };
        }

        /// <summary>Свой спутник (сопряжение и подписанные запросы) — null без него.</summary>
        public PosStationCompanion? Companion { get; }
        /// <summary>
        /// Each read takes the lock separately. Code that reads View twice may see two different
        /// snapshots.
        /// </summary>
        public StationHubView View { get { lock (_sync) return _view; } }

        public event Action<StationHubView>? Changed;

        private long Now => _now().ToUnixTimeSeconds();

        private void Publish(Func<StationHubView, StationHubView> f)
        {
            StationHubView v;
            // f runs under the lock against the latest view, so concurrent publishers build on
            // each other's changes. Every snapshot gets the current Unix seconds as Now. Changed
            // is raised outside the lock, so handlers may read View or publish again.
            lock (_sync) v = _view = f(_view) with { Now = Now };
            Changed?.Invoke(v);
        }

        public void Start()
        {
            // The ??= under the lock makes repeated Start calls launch only one loop.
            lock (_sync)
                _loop ??= Task.Run(LoopAsync);
        }

        /// <summary>
        /// Окно «Доступ по паре» открыто — опрос частый, QR живой.
        /// Закрыто — редкий, выпущенный QR гасится.
        /// </summary>
        public void Watch(bool open)
        {
            _open = open;
            if (!open)
            {
                var qr = View.Qr;
                // Only a QR still in the "issued" state is declined. The decline is not awaited.
                if (qr != null && View.QrState == "issued")
                    _ = DeclineQuietAsync(qr.PairId);
                Publish(v => v with { Qr = null, Notice = null, Error = null });
            }
            // Makes the new poll interval take effect now instead of after the current delay.
            Kick();
        }

        private void Kick()
        {
            TaskCompletionSource k;
            // Read under the lock because the loop swaps the source before each wait.
            lock (_sync) k = _kick;
            k.TrySetResult();
        }

        private async Task LoopAsync()
        {
            while (!_life.IsCancellationRequested)
            {
                try
                {
                    await RefreshAsync(_life.Token).ConfigureAwait(false);
                    // _resumed lets ResumeAsync run once per hub, after the first pass that sees
                    // the service On. The flag is set before the call, so a throwing ResumeAsync
                    // is not retried.
                    if (View.Mode == StationMode.On && !_resumed)
                        if (Companion is { } cmp) { _resumed = true; await cmp.ResumeAsync(_life.Token).ConfigureAwait(false); }
                    if (_open)
                        await RenewQrIfDueAsync(_life.Token).ConfigureAwait(false);
                }
                catch (OperationCanceledException) when (_life.IsCancellationRequested)
                {
                    // Only cancellation of the hub ends the loop. Other exceptions are logged and
                    // polling continues.
                    break;
                }
                catch (Exception ex)
                {
                    _log?.Warn("station", "опрос службы спутников", ex);
                }
                // Examples: service not On with the window open waits 4 s (OpenPoll doubled), not
                // On and closed waits 60 s, On and open waits 2 s, On and closed waits 10 s.
                var delay = View.Mode != StationMode.On ? _open ? OpenPoll * 2 : OffPoll
                    : _open ? OpenPoll : IdlePoll;
                TaskCompletionSource k;
                // A fresh source is installed before waiting, so a Kick from now on ends this wait
                // early.
                lock (_sync) k = _kick = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
                // WhenAny completes when the delay ends or is cancelled, or when a kick arrives.
                // After disposal the while condition ends the loop.
                try { await Task.WhenAny(Task.Delay(delay, _life.Token), k.Task).ConfigureAwait(false); }
                catch (OperationCanceledException) { break; }
            }
        }

        /// <summary>
        /// Один проход опроса: устройства, а при включённой службе — и пары.
        /// Вызов во время уже идущего прохода пропускается.
        /// </summary>
        public async Task RefreshAsync(CancellationToken ct = default)
        {
            // The zero timeout returns at once when another pass holds the semaphore. The caller
            // is not told that no poll happened.
            if (!await _refresh.WaitAsync(0, ct).ConfigureAwait(false)) return;
            try
            {
                var (r, devices) = await _api.DevicesAsync(ct).ConfigureAwait(false);
                var mode = ModeOf(r);
                // When the service is not On, the devices, pairs and QR are cleared, so the view
                // shows no leftovers from an earlier On state.
                if (mode != StationMode.On)
                {
                    Publish(v => v with { Mode = mode, Devices = Array.Empty<StationDevice>(), Pairs = Array.Empty<StationPair>(), Qr = null });
                    return;
                }
                var (pr, pairs) = await _api.PairsAsync(ct).ConfigureAwait(false);
                // If the pairs request fails, the previous pairs are kept while the devices are
                // still replaced.
                Publish(v => v with { Mode = StationMode.On, Devices = devices, Pairs = pr.Ok ? pairs : v.Pairs });
            }
            finally { _refresh.Release(); }
        }

        /// <summary>Режим службы по ответу: транспорт не дошёл — нет моста, успех — включена, иначе — выключена.</summary>
        public static StationMode ModeOf(StationReply r)
        {
            if (r is null) return StationMode.Off;
            // Transport is checked before Ok, so a transport failure gives NoBridge whatever Ok
            // says.
            if (r.Transport) return StationMode.NoBridge;
            if (r.Ok) return StationMode.On;
            return r.Disabled ? StationMode.Off : StationMode.Off;
        }

        // --- выпуск QR на табло ---

        private bool _resumed;
        /// <summary>
        /// The app from the last NewQrAsync call, reused when the loop renews the QR.
        /// </summary>
        private string _qrApp = "waiter";

        /// <summary>
        /// Новый QR (<c>qr.issue</c> <c>app:waiter</c>). Предыдущий, ещё не
        /// сканированный, тут же гасится отказом.
        /// </summary>
        public async Task NewQrAsync(string app = "waiter", CancellationToken ct = default)
        {
            _qrApp = app;
            // The previous QR is captured before issuing so it can be declined once the new one
            // exists.
            var old = View.Qr;
            Publish(v => v with { Busy = true, Error = null, Notice = null });
            try
            {
                var (r, qr) = await _api.IssueAsync(app, ct: ct).ConfigureAwait(false);
                // The old QR is declined only after the issue call returns, and only if the view
                // still shows it as issued.
                if (old != null && View.QrState == "issued")
                    await DeclineQuietAsync(old.PairId).ConfigureAwait(false);
                // On failure the previous QR stays and Error gets Code(r). A transport failure
                // also switches Mode to NoBridge.
                Publish(v => v with
                {
                    Busy = false,
                    Qr = qr ?? v.Qr,
                    Error = qr == null ? Code(r) : null,
                    Mode = qr == null && r.Transport ? StationMode.NoBridge : v.Mode,
                });
            }
            catch
            {
                // Busy is cleared before rethrowing so the view does not stay busy. ActAsync and
                // PairSelfAsync follow the same pattern.
                Publish(v => v with { Busy = false });
                throw;
            }
            await RefreshAsync(ct).ConfigureAwait(false);
        }

        /// <summary>
        /// Держит QR живым, пока окно открыто и служба включена:
        /// погашенный (отказ/подтверждение) или истёкший — новый.
        /// </summary>
        private async Task RenewQrIfDueAsync(CancellationToken ct)
        {
            var v = View;
            // Nothing is issued while another action holds Busy.
            if (v.Mode != StationMode.On || v.Busy) return;
            // && binds tighter than ||, so a renewal happens in three cases: there is no QR, the
            // QR was confirmed or declined, or zero seconds are left in the issued or expired
            // state.
            if (v.Qr == null || v.QrState is "confirmed" or "declined"
                || v.QrSecondsLeft == 0 && v.QrState is "issued" or "expired")
                await NewQrAsync(_qrApp, ct).ConfigureAwait(false);
        }

        private async Task DeclineQuietAsync(string pairId)
        {
            // Uses the hub's lifetime token rather than the caller's. Only cancellation is
            // swallowed; other errors reach whoever awaits this task.
            try { await _api.DeclineAsync(pairId, _life.Token).ConfigureAwait(false); }
            catch (OperationCanceledException) { }
        }

        // --- действия ---

        public Task ConfirmAsync(string pairId, string? code = null, string? name = null, CancellationToken ct = default)
            => ActAsync(() => ConfirmCoreAsync(pairId, code, name, ct), "confirmed", ct);

        /// <summary>
        /// Подтверждение пары: при наличии подписи сотрудника — подписанный запрос;
        /// без неё пара чужого приложения (не <c>pos</c>) отклоняется локально
        /// с <c>staff_session_required</c>, остальные подтверждаются напрямую.
        /// </summary>
        private Task<StationReply> ConfirmCoreAsync(string pairId, string? code, string? name, CancellationToken ct)
        {
            var p = new Dictionary<string, object?>(StringComparer.Ordinal) { ["pairId"] = pairId };
            // Empty code or name values are left out of the payload, not sent as empty strings.
            if (!string.IsNullOrEmpty(code)) p["code"] = code;
            if (!string.IsNullOrEmpty(name)) p["name"] = name;
            var body = Companion?.StaffRequest("pair.confirm", p);
            // A staff-signed body takes precedence and is sent whatever the pair's app is.
            if (body != null) return _api.ConfirmSignedAsync(pairId, body, ct);
            // The app is looked up in the last published pairs. A pair missing from the view has a
            // null app and is confirmed directly.
            var app = View.Pairs.FirstOrDefault(x => x.PairId == pairId)?.App;
            if (!string.IsNullOrEmpty(app) && app != "pos")
                return Task.FromResult(new StationReply(403, "rejected", "staff_session_required", null, null));
            return _api.ConfirmAsync(pairId, code, name, ct);
        }

        public Task DeclineAsync(string pairId, CancellationToken ct = default)
            => ActAsync(() => _api.DeclineAsync(pairId, ct), "declined", ct);

        public Task RevokeAsync(string deviceId, string? reason = null, CancellationToken ct = default)
            => ActAsync(() => _api.RevokeAsync(deviceId, reason, ct), "revoked", ct);

        private async Task ActAsync(Func<Task<StationReply>> act, string notice, CancellationToken ct)
        {
            Publish(v => v with { Busy = true, Error = null, Notice = null });
            StationReply r;
            try { r = await act().ConfigureAwait(false); }
            catch
            {
                Publish(v => v with { Busy = false });
                throw;
            }
            // Example: a successful decline publishes the notice "declined". A failure with no
            // Code and Transport set publishes the error "unreachable".
            Publish(v => v with { Busy = false, Error = r.Ok ? null : Code(r), Notice = r.Ok ? notice : null });
            await RefreshAsync(ct).ConfigureAwait(false);
        }

        /// <summary>
        /// Запрашивает исход операции по id. Найденный исход встаёт первым в список
        /// последних исходов; null — пустой id или исхода нет (код ошибки в панели).
        /// </summary>
        public async Task<StationOutcome?> CheckOutcomeAsync(string opId, CancellationToken ct = default)
        {
            // A whitespace-only id counts as empty and makes no request.
            opId = opId.Trim();
            if (opId.Length == 0) return null;
            var (r, o) = await _api.OutcomeAsync(opId, ct).ConfigureAwait(false);
            if (o == null)
            {
                // When no outcome comes back, only Error changes and Outcomes stays as it was.
                Publish(v => v with { Error = Code(r) });
                return null;
            }
            // Example: with 20 kept, a new id goes first and the oldest is dropped. An id already
            // listed moves to the front and the count stays at 20.
            Publish(v => v with
            {
                Error = null,
                // В списке исходов — последние 20, новые впереди; один id — одна запись.
                Outcomes = [o, .. v.Outcomes.Where(x => x.OpId != o.OpId).Take(KeepOutcomes - 1)],
            });
            return o;
        }

        /// <summary>
        /// Сопряжение этого устройства с самим собой — без QR и без кода.
        /// </summary>
        public async Task PairSelfAsync(string? name, CancellationToken ct = default)
        {
            // Returns without publishing anything when there is no companion.
            if (Companion == null) return;
            Publish(v => v with { Busy = true, Error = null, Notice = null });
            StationStep r;
            try { r = await Companion.PairSelfAsync(name, ct).ConfigureAwait(false); }
            catch
            {
                Publish(v => v with { Busy = false });
                throw;
            }
            Publish(v => v with
            {
                Busy = false,
                Error = r.Ok ? null : r.Code,
                Notice = r.Ok ? "paired" : null,
                OwnDeviceId = Companion.Identity?.DeviceId,
            });
            await RefreshAsync(ct).ConfigureAwait(false);
        }

        /// <summary>
        /// Example: Code null with Transport set gives "unreachable", and Code null without it
        /// gives "failed".
        /// </summary>
        private static string Code(StationReply r)
            => r.Code ?? (r.Transport ? "unreachable" : "failed");

        /// <summary>
        /// Запоминает ордер как станционный до конца сеанса.
        /// </summary>
        public void NoteStationOrder(string orderId)
        {
            // Normalised so that "order/ab" and "AB" hit the same entry.
            lock (_sync) _stationOrders.Add(Norm(orderId));
        }

        /// <summary>
        /// true — ордер ведёт спутник: известен в сеансе, стоит в своей очереди
        /// исходящих или так ответил маркер службы. Положительный ответ маркера
        /// кэшируется навсегда, отрицательный — на 20 с; ошибка чтения — false без кэша.
        /// </summary>
        public async Task<bool> IsStationManagedAsync(string orderId, string? locationId, CancellationToken ct = default)
        {
            // When the service is not On, the result is false without checking any cache.
            if (View.Mode != StationMode.On) return false;
            // Example: "order/ab12" gives raw "ab12" for the marker call and id "AB12" as the key
            // for the sets and the cache.
            var raw = orderId.StartsWith("order/", StringComparison.Ordinal) ? orderId["order/".Length..] : orderId;
            var id = Norm(raw);
            locationId ??= Companion?.Identity?.LocationId;
            lock (_sync)
            {
                if (_stationOrders.Contains(id)) return true;
                // The companion's outgoing queue is enumerated while holding _sync.
                if (Companion?.Outgoing.Any(o => Norm(o.EntityId) == id) is true)
                    return true;
                // Example: a false answer cached 15 s ago returns false. One cached 25 s ago falls
                // through to the marker.
                if (_markers.TryGetValue(id, out var cached)
                    && (cached.Yes || _now() - cached.At < TimeSpan.FromSeconds(20)))
                    return cached.Yes;
            }
            if (_marker == null || string.IsNullOrEmpty(locationId)) return false;
            bool? yes;
            try
            {
                yes = await _marker(locationId, raw, ct).ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                // ошибка чтения — неизвестность, а не отрицательный ответ: не кэшируется
                _log?.Warn("station", "маркер станционного заказа не прочитался", ex);
                return false;
            }
            // An unknown answer returns false and leaves the cache alone.
            if (yes is null) return false;
            lock (_sync)
            {
                _markers[id] = (yes.Value, _now());
                // A true answer also joins _stationOrders, so later checks return at the first
                // lookup.
                if (yes.Value) _stationOrders.Add(id);
            }
            return yes.Value;
        }

        private static string Norm(string id) => (id.StartsWith("order/", StringComparison.Ordinal) ? id["order/".Length..] : id).ToUpperInvariant();
        
        public async ValueTask DisposeAsync()
        {
            // Cancels first so the loop's wait and any quiet declines end. The loop is awaited
            // before the source is disposed, so its token is not used afterwards.
            await _life.CancelAsync().ConfigureAwait(false);
            if (_loop != null)
                try { await _loop.ConfigureAwait(false); } catch (OperationCanceledException) { }
            _life.Dispose();
        }
    }
}
