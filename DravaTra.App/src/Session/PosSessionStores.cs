using System.Diagnostics;
using Garvora.Core.Cache;
using Garvora.Core.Platform;
using Garvora.Core.Support;
using DravaTra.Money;
using Garvora.Sync;
using static Garvora.Sync.SyncRuntime;

namespace DravaTra.App.Session;

/// <summary>
/// Holds the stores opened before the window exists. Ownership passes to one session through Claim,
/// and Dispose closes the handles only while they are still unclaimed.
/// </summary>
public sealed class PosSessionStores : IDisposable
{
    /// <summary>
    /// Both flags are read and written only under _lock. Once either flag is set, Dispose does
    /// nothing.
    /// </summary>
    private bool _claimed;
    private bool _disposed;
    private readonly object _lock = new();

    // context.md §17 Шаг 24.2: конструктор закрыт; строитель — фабричный
    // OpenAsync. Никаких ASP.NET-зависимостей, как у исходного Open.
    private PosSessionStores(
        string installationId,
        LocalCopy copy,
        CacheScopeRegistry scopeRegistry,
        PreparedStore journal,
        ShiftLedger? shiftLedger,
        Exception? shiftLedgerError)
    {
        InstallationId = installationId;
        Copy = copy;
        ScopeRegistry = scopeRegistry;
        Journal = journal;
        ShiftLedger = shiftLedger;
        ShiftLedgerError = shiftLedgerError;
    }

    public string InstallationId { get; }

    public LocalCopy Copy { get; }

    public CacheScopeRegistry ScopeRegistry { get; }

    public PreparedStore Journal { get; }

    public ShiftLedger? ShiftLedger { get; }

    public Exception? ShiftLedgerError { get; }

    /// <summary>
    /// Первое измерение сети, снятое до окна. SystemNetworkSignals
    /// .NetworkAvailabilityChanged уже слушали — у кого из окон первого
    /// — тот и мог пропустить выпуск, и тогда IsAvailable оставался false
    /// навсегда. Пробу делает OpenAsync, событие же едет от окна, так что
    /// запомнить надо здесь, а не опрашивать потом: иначе щель между
    /// пробой и подпиской теряется опять, только уже как состояние.
    /// null — проба не состоялась (исключение), клиент идёт своим ходом.
    /// </summary>
    public bool? NetworkAvailable { get; private init; }

    /// <summary>
    /// ManagedThreadId потока, в котором всё это открывалось — для
    /// диагностики: ждать на нём неверно, копирование отдельное (context.md
    /// §5).
    /// </summary>
    public int OpenedOnThread { get; private init; }

    public long CopyMs { get; private init; }

    public long JournalMs { get; private init; }

    public long LedgerMs { get; private init; }

    public long NetworkMs { get; private init; }

    public long TotalMs { get; private init; }

    public bool Claimed
    {
        get
        {
            lock (_lock)
                return _claimed;
        }
    }

    /// <summary>
    /// Путь сборки — в поток: реестр, журнал команд, журнал кассового дня,
    /// первое чтение сети. Всё файловое и блокирующее, и всё оно стояло в
    /// конструкторе PosSession — в главном потоке — до первого кадра; новое
    /// окно вырастало за две секунды после нажатия. Теперь оно уже готово,
    /// когда клиент его просит (context.md §17 Шаг 24.2): DI отдал сюда
    /// только корень первого экрана.
    /// </summary>
    public static Task<PosSessionStores> OpenAsync(AppDataLayout layout, ICoreLog log)
        => Task.Run(() => Open(layout, log));

    public static PosSessionStores Open(AppDataLayout layout, ICoreLog log)
    {
        // One stopwatch spans every phase. Each tN is the time elapsed since the start, so a phase
        // length is a difference. For example, t2=130 and t3=400 give JournalMs=270. The registry
        // step (t2-t1) has no field of its own and shows up only in TotalMs.
        var clock = Stopwatch.StartNew();

        // Свой файл: онлайн-кэш больше не в Copy, перенос миграции не нужен.
        string installationId = SyncRuntime.LoadInstallationId(layout);

        var copy = LocalCopyRuntime.Open(layout, clock: null, log: log);
        long t1 = clock.ElapsedMilliseconds;

        // Кэширующий уровень (context.md §15): реестр областей онлайн-кэша.
        // Свой JSON рядом с журналом; CacheScopeRegistry реализует интерфейс
        // ядра ICacheScopeRegistry. (ConfigurePosCacheScopes() у POS пуст —
        // каталог вычисляема на месте, кэширующий уровень ему не нужен;
        // реестр поднят ради VM менеджерских экранов истории, §15.10.)
        var scopeRegistry = new CacheScopeRegistry(
            Path.Combine(layout.Root, "cache-scopes.json"));
        long t2 = clock.ElapsedMilliseconds;

        PreparedStore journal = SyncRuntime.OpenStore(layout);
        long t3 = clock.ElapsedMilliseconds;

        // Журнал кассового дня; предохранитель ExternallyHandledException (
        // context.md §28.3.5): кассир продолжит без журнала.
        ShiftLedger? shiftLedger = null;
        Exception? shiftLedgerError = null;
        // A ledger failure is kept instead of thrown, so the till still opens, with ShiftLedger
        // null and ShiftLedgerError set. Cancellation still propagates.
        try { shiftLedger = ShiftLedger.CreateDefault(layout.Root); }
        catch (Exception ex) when (ex is not OperationCanceledException) { shiftLedgerError = ex; }
        long t4 = clock.ElapsedMilliseconds;

        // Первое измерение сети — в потоке, до окна (см. NetworkAvailable:
        // надёжной подпиской событие у окон не получалось). Краткий вызов
        // API без ожидания в петле (context.md §1.2).
        bool? network = null;
        // Any exception here, cancellation included, leaves network null, which means the probe
        // did not happen.
        try { network = SystemNetworkSignals.Instance.IsAvailable; }
        catch (Exception) { /* проба не состоялась — клиент решит сам */ }

        // TotalMs is read after NetworkMs, so it is never less than the sum of the phases. When
        // called through OpenAsync, OpenedOnThread is a pool thread, not the UI thread.
        return new PosSessionStores(installationId, copy, scopeRegistry, journal, shiftLedger, shiftLedgerError)
        {
            NetworkAvailable = network,
            NetworkMs = clock.ElapsedMilliseconds - t4,
            OpenedOnThread = Environment.CurrentManagedThreadId,
            CopyMs = t1,
            JournalMs = t3 - t2,
            LedgerMs = t4 - t3,
            TotalMs = clock.ElapsedMilliseconds
        };
    }

    /// <summary>
    /// Сессия забирает открытые stores в себя: PosSession.Dispose закроет
    /// их. До нового окна (context.md §15.13: три newSession подряд не
    /// делили существующие ресурсы). Повторно открыть нельзя — хэндлы
    /// обслуживаются ровно одним городом, второй получил бы закрытые
    /// дескрипторы; пока stores не отданы, владелец один — их Dispose
    /// можно вызвать без приглашения сессии.
    /// </summary>
    public void Claim()
    {
        lock (_lock)
        {
            // Claim after Dispose throws ObjectDisposedException. A second Claim throws
            // InvalidOperationException, so only one session can own the handles.
            ObjectDisposedException.ThrowIf(_disposed, this);
            if (_claimed)
                throw new InvalidOperationException("session stores are already claimed by a session");
            _claimed = true;
        }
    }

    /// <summary>
    /// The schema field appears only when the journal store is a SqliteCommandStore. The migration
    /// time is added only when the opened schema was not 2.
    /// </summary>
    public string Describe() =>
        ($"copyMs={CopyMs} journalMs={JournalMs} "
         + (Journal.Store is SqliteCommandStore sql
             ? $"schema={sql.OpenedSchema}{(sql.OpenedSchema != 2 ? $"→2 migrateMs={sql.MigrateMs}" : "")}"
             : "schema=?")
         + $" ledgerMs={LedgerMs} netMs={NetworkMs} totalMs={TotalMs}" + (Journal.Error == null ? "" : " journal=failed")
         + (ShiftLedgerError == null ? "" : " ledger=failed"));

    /// <summary>
    /// Dispose закрывает хэндлы, которые держит владелец. До Claim это его
    /// долг; после Claim их закроет Dispose сессии — здесь становится
    /// идемпотентно пустым, чтобы отказ создания окна после Claim (context.md
    /// §15.13, шаг 4a; существующее окно ничего не роняет) не тянул закрытие
    /// живой сессии. ConfigurationGuard (не синхронный): открытые
    /// SQLite-хэндлы не дают файлу журнала движения удалиться посреди
    /// конфигурации, пока stores ещё не переданы сессии.
    /// </summary>
    public void Dispose()
    {
        lock (_lock)
        {
            // The check and the set happen under one lock, so concurrent calls close the handles
            // at most once. The closing itself runs outside the lock.
            if (_claimed || _disposed)
                return;
            _disposed = true;
        }
        (Journal.Store as IDisposable)?.Dispose();
        ShiftLedger?.Dispose();
        Copy.Dispose();
    }
}
