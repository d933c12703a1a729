namespace DravaTra.App.Session;

using Garvora.Auth;
using Garvora.Auth.Session;
using Garvora.Core.Platform;
using Garvora.Core.Session;
using Garvora.Core.Support;
using Garvora.Device;
using Garvora.Orders.State;
using DravaTra.Sync;
using Garvora.Sync;

/// <summary>P2-09, P3-05: LAN-среда кассы внутри <c>PosAppSession</c> + оверлей журнала.
/// <para>
/// Владеет средой во время процесса: <c>Bind</c> — на выбор точки (гость так же видит
/// журнал), <c>OnJournalChangedAsync</c> — из слушателя журнала (пересобрать оверлей,
/// объявить тип, окно разговора). Что-то упало — сформулированное сообщение, процесс
/// твой.
/// </para>
/// <para>Накладка журнала (привязка её решила): вкладка «Заказы» строится ровно из той
/// выдачи, что бегут щелчки — кэша сводки нет, граница конкуренции — поток Ui.
/// <c>Changed</c> подписчика надо смотреть в тот поток, ПОСЛЕ этой границы, ПЕРЕД
/// чтением той же выдачи (PLAN.md §9.4): два кадра кончаемого заказа подряд —
/// последний должен убрать старый молча (§9.4.4). Сами выдачи — монотонная версия:
/// старее той, что уже легла, не ложится (PLAN.md §9.9) —
/// <c>PosOrdersOverlay.ReadOverlayAsync</c>, тест в <c>PosOrdersOverlayCanonicalTests</c>.
/// Ядро (<c>DravaTra</c>) оверлей не знает: оверлей встаёт ровно на то место, что
/// движение вперёд талоном (служба знает — ядро не знает).</para>
/// </summary>
public sealed class PosLan : IAsyncDisposable
{
    /// <summary>
    /// Without a command engine there is no LAN runtime, and _lan stays null for the whole life of
    /// the object. Bind and Dispose then do nothing, the overlay map is built without a LAN side,
    /// and Source starts and stays Cloud unless the fallback reports otherwise.
    /// </summary>
    public PosLan(
        AuthServices auth,
        AppDataLayout layout,
        SyncRuntime sync,
        OrdersMonitorController monitor,
        ICoreLog log,
        Func<ILanStation>? station = null)
    {
        Source = new StateCell<LanFeedSource>(LanFeedSource.Cloud);
        _sync = sync;
        _monitor = monitor;
        _log = log;
        if (sync.Engine is not null)
        {
            SessionManager sessions = auth.Sessions;
            // Declared before the grant client so the revoked callback can capture it. The
            // callback checks for null because it may run before the assignment below.
            LanRuntime? lan = null;
            OfflineGrantClient client = new(
                new SecretOfflineGrantStore(auth.Secrets, "offline-grant"),
                () => ValueTask.FromResult(sessions.Brand.ApiBase),
                async () => await sessions.CurrentIdTokenAsync(),
                installationId: () => sync.InstallationId,
                revoked: async () =>
                {
                    if (lan is not null)
                        await lan.RevokedAsync();
                });
            lan = new LanRuntime(
                "pos",
                sync.InstallationId,
                sync.Journal,
                sync.Transport,
                sessions,
                client,
                LanRuntime.ReplicaDirOf(layout),
                registry: LanRuntime.RegistryFor(sessions),
                station: station,
                onJournalChanged: sync.Kick,
                statusReporter: LanRuntime.StatusReporterFor(sessions),
                appVersion: Program.Version);
            _lan = lan;
            // Subscribed only once the runtime is fully built and stored, so a handler never sees
            // _lan null while the runtime exists.
            _lan.Changed += OnLanChanged;
        }
        else
            log.Warn("lan", "журнал команд не открылся — касса вне сети точки");
        _fallback = new LanFeedFallback(() => _lan?.Feed("orders-open"), null, 1500);
        _docs = new LanOrderDocReader(() => _lan?.OrderDocs(), null, 1500);
        // A source switch changes which snapshot counts as our own in the overlay, so the overlay
        // is rebuilt. The refresh is not awaited; it logs its own failures.
        _fallback.SourceChanged += s =>
        {
            Source.Value = s;
            RefreshOverlayAsync();
        };
    }

    private readonly SyncRuntime _sync;
    private readonly OrdersMonitorController _monitor;
    private readonly ICoreLog _log;
    /// <summary>Установка липнет к организации, в которой властно (не к локации): подтверждения и
    /// кухонная печать — точками разных организаций разных локаций, но узел один на установку,
    /// и одна установка владеет этим узлом в каждый момент —
    /// «к одному полю — одному властному узлу» (PLAN.md §9.3.1, общее правило).</summary>
    private readonly LanRuntime? _lan;
    private readonly LanFeedFallback _fallback;
    private readonly LanOrderDocReader _docs;
    /// <summary>Сравнение ТОЧНОЕ (PLAN.md §9.7.3): команда кассира ложится только когда
    /// цель — та же точка, что в заказе; чужая или пустая точка — отказ «точка не та».</summary>
    private string? _boundTo;
    /// <summary>«Есть привязка» — флаг в духе Interlocked (Volatile-чтение/запись,
    /// PLAN.md §9.7.2).</summary>
    private int _bound;

    /// <summary>Откуда вкладка берёт на этот кадр: коннект узла (журнал), облако целиком или
    /// собственный узел с облаком по остальным. P3-09: индикатор подхода — отдельная клетка
    /// состояния (PLAN.md §9.7: issue/state), не обёртка: что именно смена источника меняет,
    /// решает подписчик.</summary>
    public StateCell<LanFeedSource> Source { get; }
    public LanRuntime? Runtime => _lan;

    /// <summary>Сводка заказов (открытые/закрытые) — общий путь с вкладкой чтением заказов:
    /// LAN, потом облако, потом последняя живая.</summary>
    public async Task<string> FetchAggregateAsync(
        Func<CancellationToken, Task<string>> cloud, CancellationToken ct)
    {
        string dto = await _fallback.FetchAsync(cloud, ct).ConfigureAwait(false);
        // Any source other than our own bridge triggers an early rediscovery; 1500 * 20 passes
        // 30000.
        if (!_fallback.Source.Bridge)
        {
            // Облако не досталось (нет связи/401) — но точка наверняка рядом: повторный обход,
            // не ждём 30 с (PLAN.md §9.11).
            _lan?.OnNetworkAvailable(1500 * 20);
        }
        return dto;
    }

    /// <summary>Документ заказа (детали и оплаты): LAN, потом облако.</summary>
    public Task<string> ReadOrderDocAsync(
        string orderId, Func<CancellationToken, Task<string>> cloud, CancellationToken ct) =>
        _docs.ReadAsync(orderId, cloud, ct);

    /// <summary>Привязка к точке (касса привязывается на выбор точки; гость — так же,
    /// его журнал видит точку так же). Мост/сокет через ядро. Продолжение await'а — без
    /// захвата потока UI: касса вызывает это с потока UI, цепочка до <c>BindAsync</c> не
    /// держит SemaphoreSlim (защита от гонок — Interlocked, не поток).</summary>
    public void Bind(string locationId)
    {
        if (_lan is null)
            return;
        // Повторный вызов для той же точки — ничего не делает; «привязка поднята» — только
        // по точному равенству (PLAN.md §9.7.3).
        if (Volatile.Read(ref _bound) == 1
            && string.Equals(_boundTo, locationId, StringComparison.Ordinal))
            return;
        // _boundTo is written before the Volatile flag. A reader that sees _bound == 1 through
        // Volatile.Read also sees this location.
        _boundTo = locationId;
        Volatile.Write(ref _bound, 1);
        // Not awaited. BindAsync logs every failure except cancellation, which stays on the
        // discarded task.
        _ = BindAsync(locationId);
    }

    /// <summary>Продолжение await'ов — без захвата потока UI (PLAN.md §9.7.2):
    /// память, не интерфейс.</summary>
    private async Task BindAsync(string locationId)
    {
        try
        {
            // Reached only from Bind, after _lan was checked for null.
            await _lan!.BindAsync(locationId).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _log.Warn("lan", "привязка к точке", ex);
        }
    }

    /// <summary>Слушатель журнала (тот же поток, что Ui — фасад консьюмера): объявить тип,
    /// освободить окно спорного разговора, пересобрать оверлей.</summary>
    public async Task OnJournalChangedAsync()
    {
        if (_lan is not null)
        {
            try
            {
                // Продолжение без захвата Ui: journal.Added занят тоже, передыхать
                // очередь JournalAsync (в DEBUG — ассерт) можно только оттуда, а не с
                // потока UI.
                await _lan.OnJournalChangedAsync().ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                _log.Warn("lan", "журнал → сеть точки", ex);
            }
        }
        // Runs even when the LAN step failed or there is no runtime, so pending local commands
        // still reach the orders view.
        await RefreshOverlayAsync().ConfigureAwait(false);
    }

    /// <summary>Состояние сети ушло (импульс или путь коннекта) — до накладки журнала:
    /// наложение ТИХО ничем не заполняется, если облачной дыры нет (PLAN.md §6.58).</summary>
    private void OnLanChanged()
    {
        // The orders monitor reloads only when the bridge holds newer text than before. The
        // overlay is rebuilt on every change.
        if (_fallback.NewerBridgeText() is not null)
            _monitor.RefreshAsync();
        RefreshOverlayAsync();
    }

    /// <summary>Кеш разбора живой выдачи накладки: не точнее выдачи, но кадры журнала не
    /// будят сокет вхолостую.</summary>
    private readonly PosLanOverlayReader _overlay = new(256);

    /// <summary>Планировщик один на процесс: внутри вызова Ui теперь есть await'ы
    /// (PLAN.md §9.7.2), два кадра подряд не должны гонять чтение журнала поперёк.
    /// Монотонность выдачи — у обоих карт, каждый на своём пути (PLAN.md §9.9).</summary>
    private readonly SemaphoreSlim _overlayGate = new(1, 1);

    /// <summary>Позиция оверлея: карта ничем не дополняется (PLAN.md §4.1/§9.7.4 — здесь и
    /// есть новый заказ: в нём БРОШЕННЫЕ, не ждущие решения), проход с локальным открытым
    /// заказом — оверлей ПИТАНИЯ (PLAN.md §9.10.14). Без узла карта пуста:
    /// <c>LocalQueued</c>/<c>LocalSending</c> уже в проекции.</summary>
    public async Task RefreshOverlayAsync()
    {
        CommandJournal? journal = _sync.Journal;
        // With no journal the monitor keeps whatever overlay it already has.
        if (journal is null)
            return;
        // Refreshes come from several callers without being awaited. The gate makes them run one
        // after another, so an older map cannot overwrite a newer one mid-read.
        await _overlayGate.WaitAsync().ConfigureAwait(false);
        try
        {
            IReadOnlyDictionary<string, OrderOverlay.Patch> map = await _overlay.ReadAsync(
                journal,
                () =>
                {
                    // _lan is read once into a local, and the source is read at the moment of the
                    // call, not when the refresh was queued.
                    LanRuntime? lan = _lan;
                    if (lan is null)
                        return null;
                    LanFeedSource source = _fallback.Source;
                    return new PosLanOverlayReader.LanSide(
                        lan.OverlayEntries(),
                        lan.SelfOrigin,
                        // «Свой снимок» — только пока путь держит СВОЙ узел: иначе
                        // БРОШЕННЫЕ на карте были бы ЧУЖИЕ (журнал заказов не читает
                        // никто, PLAN.md §9.7.4).
                        source.Bridge ? source.Included : null);
                }).ConfigureAwait(false);
            // Полный оверлей (с питанием): без локального «печатается», «ошибка печати точки»
            // висела бы до перезагрузки заказа.
            _monitor.SetPendingOverlay(PosOrdersOverlay.Overlay(map));
        }
        // WPF-обработчик событий проглатывают все исключения — наложение пробивает день
        // молча. Исключение UI-поверхности: вложенная ошибка — лог, UI жив.
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _log.Warn("lan", "наложение журнала", ex);
        }
        finally
        {
            // Released in finally so a failed read does not block every later refresh. The
            // returned previous count is not needed.
            _ = _overlayGate.Release();
        }
    }

    public async ValueTask DisposeAsync()
    {
        if (_lan is null)
            return;
        // Unsubscribed before stopping, so no refresh starts while the runtime shuts down.
        _lan.Changed -= OnLanChanged;
        try
        {
            await _lan.StopAsync(false).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _log.Warn("lan", "остановка", ex);
        }
        // Runs even if StopAsync threw a non-cancellation error, which is only logged.
        _lan.Dispose();
    }
}
