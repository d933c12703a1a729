using System;
using System.Runtime;
using System.Threading;
using System.Threading.Tasks;
using Garvora.Auth;
using Garvora.Auth.Session;
using Garvora.Core.Platform;
using Garvora.Core.Session;
using Garvora.Core.Support;
using Garvora.Device;
using Garvora.Orders.State;
using DravaTra.Sync;
using Garvora.Sync;

namespace DravaTra.App.Session;

/// <summary>
/// Связка этой кассы с сетью точки поверх журнала команд синхронизации: лента зала и документы заказов
/// берутся из сети точки с откатом на облако, а команды журнала накладываются на монитор заказов при
/// каждом изменении журнала или ленты.
/// </summary>
public sealed class PosLan : IAsyncDisposable
{
    private readonly SyncRuntime _sync;
    private readonly OrdersMonitorController _monitor;
    private readonly ICoreLog _log;
    private readonly LanRuntime? _lan;
    private readonly LanFeedFallback _fallback;
    private readonly LanOrderDocReader _docs;
    private string? _boundTo;
    private int _bound;

    /// <summary>Откуда сейчас идёт лента зала — из сети точки или из облака.</summary>
    public StateCell<LanFeedSource> Source { get; } = new(LanFeedSource.Cloud);

    /// <summary>Сеть точки этой кассы; null, если журнал команд не открылся.</summary>
    public LanRuntime? Runtime => _lan;

    public PosLan(AuthServices auth, AppDataLayout layout, SyncRuntime sync,
        OrdersMonitorController monitor, ICoreLog log, Func<ILanStation?>? station = null)
    {
        _sync = sync;
        _monitor = monitor;
        _log = log;

        if (sync.Engine is not null)
        {
            // Офлайн-гранты: при отзыве гранта об этом узнаёт и сеть точки.
            var sessions = auth.Sessions;
            // Declared before the grant client so the revocation callback can capture it; a
            // revocation that arrives before the assignment below is ignored.
            LanRuntime? lan = null;
            var offline = new OfflineGrantClient(
                new SecretOfflineGrantStore(auth.Secrets, "offline-grant"),
                () => new ValueTask<string>(sessions.Brand.ApiBase),
                async () => await sessions.CurrentIdTokenAsync(),
                () => sync.InstallationId,
                onRevoked: async () => { if (lan is not null) { await lan.RevokedAsync(); } });
            lan = new LanRuntime("pos", sync.InstallationId,
                sync.Journal, sync.Transport,
                sessions, offline,
                LanRuntime.ReplicaDirOf(layout), station: station,
                onBridgeAttempt: sync.Kick,
                lineRunner: LanRuntime.RegistryFor(sessions));
            _lan = lan;
            _lan.Changed += OnLanChanged;
        }
        else
        {
            // Без журнала команд касса работает только через облако.
            log.Warn("lan", "журнал команд не открылся — касса вне сети точки", exception: null);
        }

        // Лента зала — из сети точки, а без неё — из облака.
        _fallback = new LanFeedFallback(() => _lan?.Feed("orders-open"), null, 1500, null);
        // Each switch between the local network and the cloud changes which orders are already in
        // the feed, so the overlay is recomputed.
        _fallback.SourceChanged += source => { Source.Value = source; _ = RefreshOverlayAsync(); };

        _docs = new LanOrderDocReader(() => _lan?.OrderDocs(), null, 1500, null);
    }

    /// <summary>
    /// Сводка монитора по ленте зала: из сети точки, если она доступна, иначе из облака.
    /// </summary>
    public async Task<string> FetchAggregateAsync(Func<CancellationToken, Task<string>> cloud, CancellationToken ct)
    {
        var text = await _fallback.FetchAsync(cloud, ct).ConfigureAwait(false);
        // Bridge is false when the text came from the local network; only then is that network
        // reported as reachable, with 30000 as the passed value.
        if (!_fallback.Source.Bridge)
        {
            // Лента пришла из сети точки.
            _lan?.OnNetworkAvailable(30000);
        }
        return text;
    }

    /// <summary>Снимок заказа по id для страницы «Заказ»: из сети точки, иначе из облака.</summary>
    public Task<string?> ReadOrderDocAsync(string orderId,
        Func<CancellationToken, Task<string>> cloud, CancellationToken ct)
        => _docs.ReadAsync(orderId, cloud, ct);

    public void Bind(string locationId)
    {
        // Повторная привязка к той же точке ничего не делает; сама привязка идёт фоном, чтобы не держать
        // поток окна.
        if (_lan is null) { return; }
        // _bound is written before BindAsync starts, so a second call for the same location while
        // the first bind is still running also returns early; a failed bind is never retried for
        // the same location.
        if (Volatile.Read(ref _bound) == 1 && string.Equals(_boundTo, locationId, StringComparison.Ordinal))
        {
            return;
        }
        _boundTo = locationId;
        Volatile.Write(ref _bound, 1);
        // Not awaited; BindAsync catches and logs its own errors, so none reach the caller.
        _ = BindAsync(locationId);
    }

    private async Task BindAsync(string locationId)
    {
        try
        {
            await _lan!.BindAsync(locationId).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _log.Warn("lan", "привязка к точке", ex);
        }
    }

    /// <summary>Журнал команд изменился: передать это сети точки и пересчитать наложение на монитор.</summary>
    public async Task OnJournalChangedAsync()
    {
        if (_lan is not null)
        {
            try
            {
                await _lan.OnJournalChangedAsync().ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                _log.Warn("lan", "журнал → сеть точки", ex);
            }
        }
        // Runs even when the network handoff fails, so the monitor still shows the pending journal
        // commands.
        await RefreshOverlayAsync().ConfigureAwait(false);
    }

    /// <summary>Сеть точки сообщила об изменении: при новой ленте обновить монитор и пересчитать
    /// наложение.</summary>
    private void OnLanChanged()
    {
        // The monitor is refreshed only when the local network holds newer feed text; the refresh
        // task is not awaited.
        if (_fallback.NewerBridgeText() is not null) { _monitor.RefreshAsync(); }
        _ = RefreshOverlayAsync();
    }

    public async Task RefreshOverlayAsync()
    {
        var journal = _sync.Journal;
        if (journal is null) { return; }
        try
        {
            var entries = await journal.SnapshotAsync().ConfigureAwait(false);
            var feed = _fallback.Source;
            var overlay = _lan is not null
                ? _lan.Patches(entries, feed.Bridge ? feed.Included : null)
                : OrderOverlay.Pending(entries);
            _monitor.SetPendingOverlay(PosOrdersOverlay.Overlay(overlay));
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _log.Warn("lan", "наложение журнала", ex);
        }
    }

    public async ValueTask DisposeAsync()
    {
        if (_lan is null) { return; }
        // Unsubscribed first so that no change event arrives during the stop and schedules more
        // overlay work.
        _lan.Changed -= OnLanChanged;
        try
        {
            await _lan.StopAsync(false).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _log.Warn("lan", "остановка", ex);
        }
        // Dispose runs even if the stop failed and was logged.
        _lan.Dispose();
    }
}
