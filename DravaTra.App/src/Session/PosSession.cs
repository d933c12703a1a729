using System.Collections.Concurrent;
using System.Text.Json.Nodes;
using Garvora.Auth;
using Garvora.Auth.Orders;
using Garvora.Core.Cache;
using Garvora.Core.Config;
using Garvora.Core.Json;
using Garvora.Core.Models;
using Garvora.Auth.Account;
using Garvora.Auth.Net;
using Garvora.Core.Net;
using Garvora.Device;
using Garvora.Auth.Storage;
using Garvora.Print.Bridge;
using Garvora.Core.Session;
using Garvora.Core.Support;
using Garvora.Core.Platform;
using Garvora.Core.Storage;
using Garvora.Core.Update;
using Garvora.Orders.Bill;
using Garvora.Orders.Data;
using Garvora.Orders.Hall;
using Garvora.Orders.KitchenPaper;
using Garvora.Orders.Pay;
using Garvora.Orders.Signals;
using Garvora.Orders.State;
using Garvora.Core.Signal;
using Garvora.Platform;
using DravaTra.Catalog;
using DravaTra.Controller;
using DravaTra.Data;
using DravaTra.Design.Write;
using DravaTra.Host;
using DravaTra.Money;
using DravaTra.Offline;
using DravaTra.Sync;
using DravaTra.Service.PrintQueue;
using DravaTra.Taking;
using Garvora.Platform.Storage;
using Garvora.Sync;
using Garvora.Sync.Autonomy;
using Garvora.Core.Telemetry;
using Garvora.Scan;
using DravaTra.Paper;
using DravaTra.Print;
using Garvora.Print;
using Garvora.Core.Staff;
using Garvora.Sync.SettingsSync;
using DravaTra.SettingsSync;
using Garvora.UI.Localization;
using Garvora.UI.Strings;
using DravaTra.App.Ui;
using DravaTra.App.Strings;
using Garvora.Core.Net.Probes;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Windows;
using DravaTra.Hall;
using DravaTra.Data.Transfer;
using DravaTra.OrderLifecycle;
using DravaTra.UpdateStatus;
using DravaTra.Taking.OrderOps;
using DravaTra.App;
using Garvora.Platform.Paths;
using DravaTra.Host.Commands.Receipts;
using DravaTra.Host.Shifts;
using System.Diagnostics;
using System.Text.Json;

namespace DravaTra.App.Session;

/// <summary>Сессия POS. Собирает сервисы слоёв и держит общее состояние.</summary>
public sealed class PosSession : IAsyncDisposable

{
    private readonly ICoreLog _log;
    private readonly Action<string> _routeUsed;
    private readonly CancellationTokenSource _life;
    private readonly LocalCopy _copy;
    private readonly PreparedStore _journalStore;
    private readonly SessionLocalCopy _copyPort;
    private PosPermissionsConfig? _permissions;
    private readonly string _dataRoot;
    private readonly StorageForecast _storageForecast;
    private readonly DrainProgress _drainProgress;
    private StorageOutlook? _storageOutlook;
    private long? _journalReplyAt;
    private readonly SyncCoalescer _syncSummary;
    private readonly SyncCoalescer _lanJournal;
    private readonly PosSyncSummaryReader _syncReader;
    private readonly ConcurrentDictionary<string, PosViewSettings> _rawViews = new();
    private Func<string, PosViewSettings, PosViewSettings>? _viewPreview;
    private bool _safeView = SafeViewAtLaunch;
    private PosDesignOutbox? _designOutbox;
    private long _kdsRefreshAt;

    /// <summary>
    /// Builds the whole till session in one pass; later steps close over fields set earlier, so the
    /// order of assignments matters (Sync must exist before Shifts, Autonomy before Lan, services
    /// before Controller). The stores opened before the window (installation id, local copy,
    /// scope registry, shift ledger) are claimed here and owned by the session from then on.
    /// </summary>
    public PosSession(AuthServices auth, AppDataLayout layout, PosPrefs prefs, PosBridge bridge, ICoreLog log,
        PosSessionStores stores)
    {
        var clock = Stopwatch.StartNew();
        stores.Claim();
        _life = new CancellationTokenSource();
        _drainProgress = new DrainProgress();
        StationMode = new(false);
        Me = new(null);
        WorkingSet = new(null);
        Operator = new(new OperatorUiState(null, null));
        SyncStatus = new(new SyncStatus());
        SyncItems = new(Array.Empty<SyncQueueItem>());
        Flash = new(null);
        LocationChoice = new(null);
        FiscalSales = new FiscalSaleRecorder();
        Auth = auth;
        _log = log;
        _dataRoot = layout.Root;
        Prefs = prefs;
        Bridge = bridge;
        // Which route a bridge call took is logged; Dispose unsubscribes the same handler.
        _routeUsed = route => log.Info("bridge", route);
        bridge.RouteUsed += _routeUsed;
        Text = new PosText(k => PosAppStrings.Table[k]);
        DeviceId = stores.InstallationId;
        DataRoot = layout.Root;
        _copy = stores.Copy;
        _journalStore = stores.Journal;
        // The copy port asks StationMode lazily through a delegate, so switching StationMode later
        // changes which identity the local copy binds to without rebuilding it.
        _copyPort = LocalCopyRuntime.Port(_copy, new PosSessionView(auth.Sessions, () => StationMode.Value), log);
        Storage = new CopyingStorage(auth.Storage, _copyPort);
        // Only the "cash-shift" and "receipts" RPC names and the journal's signal routes
        // ("signal:order" → /signals/order) resolve to a URL; any other name maps to null.
        ShiftRpc = new RpcHttpTransport(
            name => name switch
            {
                "cash-shift" => auth.Sessions.Brand.ApiBase.TrimEnd('/') + "/cash-shift",
                "receipts" => auth.Sessions.Brand.ApiBase.TrimEnd('/') + "/receipts",
                _ when name.StartsWith("signal:", StringComparison.Ordinal) => auth.Sessions.Brand.ApiBase.TrimEnd('/') + "/signals/" + name["signal:".Length..],
                _ => null,
            },
            async () => await auth.Sessions.CurrentIdTokenAsync(CancellationToken.None),
            new OpsReceiptHttp(new SessionReceiptAuth(auth.Sessions), null, null),
            ShiftJournal.Ids,
            null,
            null);
        // The sync identity view always reports true for its flag, unlike the copy port which
        // follows StationMode. The same transport sends the journal's signals (and relays other
        // registers' rows over the LAN); the journal is the one the stores opened off the UI thread.
        Sync = new SyncRuntime("pos", layout, Storage, new PosSessionView(auth.Sessions, () => true), Program.Version,
            ShiftRpc, null, null, stores.Journal, null,
            [("rpc:", ShiftRpc)],
            null, 6000, null);
        // Shifts and receipts read Sync.Engine through a delegate because the engine may be absent
        // or replaced after startup.
        Shifts = new ShiftJournal(() => Sync.Engine, ShiftRpc.TakeResponse, 4000, null);
        ReceiptCommands = new ReceiptsJournal(() => Sync.Engine, ShiftRpc.TakeResponse, 4000, null);
        Network = new PosNetworkMonitor(null);
        WifiSignal = new WifiSignalMonitor(null, null);
        StaffApi = new StaffApi(auth.Http,
            async ct => (await auth.Sessions.BrandAsync(ct)).ApiBase,
            ct => auth.Sessions.CurrentIdTokenAsync(ct));
        Money = MoneyApi.Of(StaffApi);
        var live = OrdersLive = new OrdersLiveList(new SessionOrdersListAuth(auth.Sessions), new SwrOrdersStore(auth.Cache), ReadAggregateDirectAsync, auth.Http, log);
        // With no LAN runtime the aggregate comes straight from the live list; with one, the LAN
        // fetch is tried and given the live fetch to fall back on.
        Orders = new OrdersRepository(Storage, auth.Sessions,
            ct => Lan is null ? live.FetchAggregateTextAsync(ct) : Lan.FetchAggregateAsync(live.FetchAggregateTextAsync, ct),
            live.PeekAggregateTextAgedAsync);
        Locations = new LocationsRepository(Storage, auth.Sessions, auth.StaffScope);
        StationApi = new PosStationApi(_ => Task.FromResult(bridge.LocalPort.Value));
        Companions = new PosStationHub(StationApi, new PosStationCompanion(StationApi,
            PosAutonomy.KeyStore?.Invoke() ?? (OperatingSystem.IsWindows() ? new DravaTra.Autonomy.CngStationKeys() : null),
            layout.Root, DeviceId), log: log);
        // Register is set here and replaced by SetRegisterName, so the register name stays in step
        // with prefs.
        // An order the station runs refuses local commands; the cashier is told why.
        var kitchenTap = new PosKitchenSignalTap(new PosStationOrderGuard(Sync.Signals, Companions,
            () => ShowFlash(PosStationTexts.ForLocale(Locale).Reason(StationApiCodes.StationManaged))), () => KitchenPrint!);
        Actions = new OrderActionsRepository(Storage, () => auth.Sessions.Brand.OrdersBucket, kitchenTap, null)
        {
            Register = PosRegister.Of(DeviceId, StationName),
        };
        // A command journaled while it goes through the tap is seen by kitchen printing as pending at once.
        Sync.Signals.OnJournaled = (command, _) => kitchenTap.Journaled(command);
        Staff = new StaffRepository(Storage, auth.Sessions);
        // The socket exists only when cloud WebSocket is enabled at construction; every later use
        // checks ws for null.
        GarvoraWebSocketClient? ws = auth.Sessions.CloudWsEnabled
            ? new GarvoraWebSocketClient(auth.Sessions, () => auth.Sessions.WsUrl, null, null, log)
            : null;
        // Hardware stays null without a socket, and both printers and the fiscal channel then
        // receive a null relay.
        if (ws is not null)
        {
            var relay = new WsHardwareRelay((text, ct) => ws.SendTextAsync(text, ct), null);
            ws.RawMessageReceived += relay.OnFrame;
            Hardware = relay;
            SendCloudFrame = ws.SendTextAsync;
            ws.MessageReceived += m => CloudMessage?.Invoke(m);
        }
        Monitor = new OrdersMonitorController(Orders, Locations, new MenuNamesRepository(Storage, auth.Sessions), Actions,
            new OrdersText(k => OrdersStrings.Table[k]),
            new OrdersMonitorOptions(false, true, true, true, false),
            ws is not null ? new WebSocketLiveFeed(ws) : null,
            (refresh, ct) => auth.Sessions.WriterTrustAsync(refresh, ct),
            () => auth.Sessions.CloudWsEnabled,
            null, null, log);
        Autonomy = PosAutonomy.Create(auth, DeviceId, log);
        // The journal signs commands with the station signer only when a journal exists; setting
        // it after Autonomy is created is required since the signer comes from Autonomy.
        if (Sync.Journal is { } journal) journal.StationSigner = Autonomy.Signer();
        _storageForecast = new StorageForecast(Path.Combine(layout.Root, "storage-forecast.json"));
        // These delegates are read later by Autonomy, so _storageOutlook and drain progress are
        // seen as they are at call time, not at construction.
        Autonomy.Online = () => Network.IsOnline();
        Autonomy.Storage = () => _storageOutlook;
        Autonomy.Drain = () => _drainProgress.View(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), Network.IsOnline());
        // Coming back online triggers an immediate renew instead of waiting for the auto-renew
        // cycle.
        Network.Online.Changed += online =>
        {
            if (online) Autonomy.KickRenew();
        };
        Autonomy.StartAutoRenew();
        // Lan is created after Autonomy because its last argument reads Autonomy.Active.
        Lan = new PosLan(auth, layout, Sync, Monitor, log, () => Autonomy.Active);
        Orders.DocReader = Lan.ReadOrderDocAsync;
        Tables = new TablesRepository(Storage, auth.Sessions, null);
        Hall = HallPanelController.For(Monitor,
            new HallPanelData(
                Tables,
                new FloorPlanRepository(Storage, auth.Sessions, null),
                new ReservationsRepository(Storage, auth.Sessions, Sync.Signals, null),
                new TableStatusRepository(Storage, auth.Sessions, null)),
            m => log.Info("hall", m));
        var cacheDir = Path.Combine(layout.Root, "cache");
        _cacheRoot = cacheDir;
        Scopes = new CacheScopeGuard(stores.ScopeRegistry, cacheDir, () => CacheScopeLimits.Default);
        Scopes.PersonAccessChanged += OnPersonAccessChanged;
        auth.Sessions.SessionRevoked += Scopes.OnRevoked;
        _viewSettingsRepo = new PosViewSettingsRepository(Storage, auth.Sessions);
        TakingSettings = new TakingLocationSettings(
            async ct => await auth.Sessions.CurrentOwnerIdAsync(ct),
            async (key, ct) => await ReadSettingsTextAsync(key, ct),
            e => log.Warn("taking", "настройки точки", e),
            null);
        // A ledger that fails to open leaves ShiftLedger null; the session still starts and
        // payments simply skip ledger recording.
        ShiftLedger = stores.ShiftLedger;
        if (stores.ShiftLedgerError is { } ledgerError) log.Error("shift", "журнал смен не открылся", ledgerError);
        // Ledger errors on a payment are logged and swallowed so a ledger failure never breaks the
        // payment signal.
        Sync.Signals.OnPayment = (orderId, payload) =>
        {
            try { ShiftLedger?.RecordPayment(orderId, payload); }
            catch (ShiftLedgerException e) { log.Error("shift", "оплата не записалась в журнал смен", e); }
        };
        var services = new PosControllerServices
        {
            Orders = new OrdersMonitorPosHost(Monitor),
            Post = Money,
            Put = new MoneyPost(StaffApi.PutAsync),
            OwnerId = async ct => await auth.Sessions.CurrentOwnerIdAsync(ct),
            Staff = () => Me.Value,
            Menu = new MenuRepositorySource(new MenuRepository(Storage, auth.Sessions, auth.Cache, null)),
            Products = new ProductsRepositorySource(new ProductsRepository(Storage, auth.Sessions, null)),
            Fiscal = new PosFiscalChannel(FiscalSales.Wrap(bridge.FiscalSaleAsync!)!, bridge.FiscalStatusAsync, FiscalSales.Wrap(Hardware)),
            ViewSettings = new ViewFilterSource(new ViewSettingsRepositorySource(_viewSettingsRepo), this),
        };
        // A KDS draft goes to LAN peers and, when present, the cloud socket; it counts as online
        // if either path is open.
        services.KdsDraft = new PosKdsDraftChannel
        {
            Send = async (draft, ct) =>
            {
                Lan.Runtime?.PublishKdsDraft(draft);
                if (ws is not null) await ws.SendTextAsync(PosKdsLiveDraft.Frame(draft), ct);
            },
            Online = () => ws?.State == WsState.Open || (Lan.Runtime?.HasPeers ?? false),
            LoadConfig = ct => LoadKdsDraftConfigAsync(auth, ct),
        };
        services.FormFactor = _formFactor = PosDeviceClass.Detect(prefs.TouchScreen);
        services.WorkspaceChoice = prefs.WorkspaceChoice;
        services.PaymentUnreconciled = PosJournalPorts.PaymentUncertainOf(() => Sync.Engine);
        services.ShiftJournal = () => new ShiftJournalCommands(Shifts);
        services.ReceiptsJournal = () => Sync.Engine is not null ? ReceiptCommands : null;
        services.RefundSagas = RefundSagaStore.CreateDefault(layout.Root);
        services.SaleSagas = SaleSagaStore.CreateDefault(layout.Root);
        services.PaymentQueued = PosJournalPorts.PaymentQueuedOf(() => Sync.Engine);
        services.ShiftLedger = ShiftLedger;
        services.IsOnline = CloudReachable;
        services.Copy = _copyPort;
        services.ReceiptsDb = (loc, ct) => OpenReceiptsDbAsync(auth, cacheDir, loc, ct);
        services.Guests = new GuestDirectory(
            ct => Task.FromResult(auth.Sessions.CloudWsEnabled),
            async ct => await auth.Sessions.CurrentOwnerIdAsync(ct),
            (bucket, key, ct) => auth.Sessions.Storage().GetBytesAsync(bucket, key, ct),
            Money,
            cacheDir);
        // Permissions already loaded are returned as is; only a null cache triggers a fresh load.
        services.Permissions = async ct => _permissions ?? await LoadPermissionsAsync(ct);
        // Offline references take a prefix from the device id and a sequence kept in prefs, so
        // numbers continue across restarts.
        services.OfflineRefs = new OfflineRefIssuer(OfflineNumbering.DevicePrefix(DeviceId), new PrefsOfflineSeq(prefs));
        services.VoidPolicyOf = TakingSettings.PolicyOf;
        services.StationId = DeviceId;
        services.StationName = StationName;
        services.ReturnReasonsOf = TakingSettings.ReasonsOf;
        // The home location falls back to the saved shift location when no location resolves.
        services.HomeLocationId = () => CurrentLocation?.Id ?? Prefs.ShiftLocationId;
        services.Storage = Storage;
        services.DataBucket = () => auth.Sessions.Brand.DataBucket;
        _services = services;
        Controller = new PosOrderController(services, new PosControllerOptions
        {
            Locale = Locale,
            Text = Text,
            OnError = (e, m) => log.Warn("pos", m, e),
            LocationOf = Location,
        });
        // Orders go to the cloud over REST: what the kitchen prints from is handed to kitchen printing as order signals.
        Controller.KitchenSignal += (command, result) => KitchenPrint?.Observe(command, result);
        // A socket state change re-pushes the KDS draft so a reconnect catches up.
        if (ws is not null) ws.StateChanged += _ => Controller.KickKdsDraft();
        SettingsLive = CreateSettingsLive(ws, log);
        Controller.ViewSettingsLoaded += OnLaunchPlaceView;
        GarvoraLanguage.Changed += OnLanguageChanged;
        auth.StaffScope.Observed += OnStaffObserved;
        prefs.ProblemRaised += OnPrefsProblem;
        StaffCredentials = new StaffCredentialsFlow(
            pin => Controller.VerifyPinAsync(pin, Life),
            badge => Controller.VerifyBadgeAsync(badge, Life),
            (t, p, tk) => Controller.SetStaffPinAsync(t, p, tk, Life),
            (t, b, tk) => Controller.SetStaffBadgeAsync(t, b, tk, Life),
            () => Staff.EmployeesAsync(Life));
        // Order changes may change the location list, so LAN is rebound to the current location
        // each time.
        Monitor.OrdersChanged += _ =>
        {
            LocationsChanged?.Invoke();
            BindLan();
        };
        Controller.Taking.Changed += t =>
        {
            TakingLocationId = t.Location?.Id;
            // Settings are warmed without awaiting; the taking-change handler does not wait for
            // them.
            if (t.Location?.Id is { } locationId) TakingSettings.WarmAsync(locationId, CancellationToken.None);
            BindLan();
        };
        // The journal summary and the LAN journal push are coalesced, so a burst of status
        // changes runs each at most once per gap.
        _syncReader = new PosSyncSummaryReader();
        _syncSummary = new SyncCoalescer(ReadSyncSummaryAsync, e => log.Warn("sync", "сводка журнала", e));
        _lanJournal = new SyncCoalescer(() => Lan.OnJournalChangedAsync(), e => log.Warn("lan", "журнал для соседей", e));
        SyncHealth = new(PosSyncSummaryReader.Unread(Sync.Status, SyncHealthContext()));
        if (Sync.Journal is { } j) j.StatusChanged += OnJournalStatus;
        PrintDocs = new PosPrintDocsStore(Storage, () => auth.Sessions.Brand.DataBucket,
            async ct => await auth.Sessions.CurrentOwnerIdAsync(ct), layout.Root, DeviceId, SendCloudFrame,
            () => CurrentLocation?.Id, m => log.Info("print-docs", m));
        Diag = new PosDiag(this, log);
        KitchenPrint = CreateKitchenPrint(auth, layout, log);
        if (ws is not null) ws.RawMessageReceived += Diag.OnFrame;
        CtorProfile = $"total={clock.ElapsedMilliseconds}ms";
    }

    public static bool SafeViewAtLaunch { get; set; }
    public bool SafeView => _safeView;
    public event Action<bool>? SafeViewChanged;

    public void SetSafeView(bool on)
    {
        if (_safeView == on) return;
        _safeView = on;
        ReapplyRawViews();
        try { SafeViewChanged?.Invoke(on); } catch (Exception) { }
    }

    public void SetViewPreview(Func<string, PosViewSettings, PosViewSettings>? preview)
    {
        _viewPreview = preview;
        ReapplyRawViews();
    }

    public PosViewSettings? RawView(string locationId)
        => _rawViews.GetValueOrDefault(locationId);

    internal PosViewSettings FilterView(string locationId, PosViewSettings raw)
    {
        _rawViews[locationId] = raw;
        if (_viewPreview is { } preview)
        {
            try { return preview(locationId, raw); } catch (Exception ex) { _log.Warn("pos.design", "предпросмотр режима настройки", ex); }
        }
        return _safeView ? SafeViewOf(raw) : raw;
    }

    public static PosViewSettings SafeViewOf(PosViewSettings raw)
        => raw with { Workspaces = null, ScreenLayout = null };

    private void ReapplyRawViews()
    {
        foreach (var (loc, raw) in _rawViews)
        {
            Controller.ApplyLiveViewSettings(loc, FilterView(loc, raw));
        }
    }

    public PosDesignOutbox DesignOutbox => _designOutbox ??= new PosDesignOutbox(
        new PosDesignWriter(Storage, () => Auth.Sessions.Brand.DataBucket,
            SendCloudFrame, null,
            (loc, rev) => SettingsLive.NoteApplied(loc, rev),
            new PosDesignHistoryWriter(Storage, () => Auth.Sessions.Brand.DataBucket)),
        new PosDesignDraftStore(Path.Combine(DataRoot, "design-drafts")));

    /// <summary>Текст настроек экрана выбранной точки: сеть, затем локальная копия; неполучено — null.</summary>
    public async Task<(JsonObject obj, string? etag, bool local)?> ReadDesignFileAsync(
        string locationId, CancellationToken ct = default)
    {
        var owner = await Auth.Sessions.CurrentOwnerIdAsync(ct).ConfigureAwait(false);
        if (string.IsNullOrEmpty(owner)) return null;
        var key = PosViewSettingsRepository.LocationPath(owner, locationId);
        var bucket = Auth.Sessions.Brand.DataBucket;
        try
        {
            var (text, etag) = Storage is IS3ConditionalStoring cond
                ? await cond.DownloadTextWithEtagAsync(bucket, key, ct).ConfigureAwait(false)
                : (await Storage.DownloadTextAsync(bucket, key, ct).ConfigureAwait(false), (string?)null);
            return JsonNode.Parse(text) is JsonObject obj ? (obj, etag, false) : null;
        }
        catch (Exception ex) when (ex is not OperationCanceledException || !ct.IsCancellationRequested)
        {
            if (StorageReadFailures.Classify(ex) == StorageReadFailure.NotFound) return null;
        }
        try
        {
            var local = Storage.PeekText(bucket, key);
            return local != null && JsonNode.Parse(local) is JsonObject o ? (o, null, true) : null;
        }
        catch (Exception) { return null; }
    }

    public async Task ApplyWrittenDesignAsync(string locationId, string fileText)
    {
        try
        {
            var view = await _viewSettingsRepo.ComposeLiveAsync(fileText, _life.Token);
            Controller.ApplyLiveViewSettings(locationId, FilterView(locationId, view));
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _log.Warn("pos.design", "вид точки после записи настройки экрана", ex);
        }
    }

    public async Task<string?> DesignKeyAsync(string locationId, CancellationToken ct = default)
    {
        var owner = await Auth.Sessions.CurrentOwnerIdAsync(ct).ConfigureAwait(false);
        return owner is { Length: > 0 } ? PosViewSettingsRepository.LocationPath(owner, locationId) : null;
    }
    public string CtorProfile { get; }
    public PosDiag Diag { get; }

    private readonly PosViewSettingsRepository _viewSettingsRepo;
    private readonly string _cacheRoot;

    public event Action<WsMessage>? CloudMessage;
    public Func<string, CancellationToken, Task<bool>>? SendCloudFrame { get; }
    public PosPrintDocsStore PrintDocs { get; }
    public PosKitchenPrint? KitchenPrint { get; private set; }
    public ErrorTelemetry? Telemetry { get; set; }
    private BridgeJobsClient KitchenJobs => new(new BridgeLinkJobsTransport(ct => Bridge.DeviceLinkAsync(ct, true)));

    private PosKitchenPrint? CreateKitchenPrint(AuthServices auth, AppDataLayout layout, ICoreLog log)
    {
        Func<bool> relayConnected = () => Monitor.FeedState == WsState.Connected;
        var printPorts = new PosKitchenPrintPorts
        {
            KdsSettings = async ct =>
            {
                var bucket = auth.Sessions.Brand.DataBucket;
                var owner = await auth.Sessions.CurrentOwnerIdAsync(ct).ConfigureAwait(false);
                var key = PosViewSettingsRepository.KdsPath(owner);
                if (Storage.PeekText(bucket, key) is { } copy)
                {
                    var now = Environment.TickCount64;
                    if (now - Interlocked.Read(ref _kdsRefreshAt) > 30_000)
                    {
                        Interlocked.Exchange(ref _kdsRefreshAt, now);
                        _ = Task.Run(async () =>
                        {
                            try { await Storage.DownloadTextAsync(bucket, key, _life.Token).ConfigureAwait(false); }
                            catch (Exception ex) when (ex is not OutOfMemoryException)
                            { log.Info("kitchen-print", $"kds-settings refresh: {ex.GetType().Name}"); }
                        });
                    }
                    return copy;
                }
                try { return await Storage.DownloadTextAsync(bucket, key, ct).ConfigureAwait(false); }
                catch (Exception ex) when (ex is not OperationCanceledException)
                { return Storage.PeekText(bucket, key); }
            },
            LocalCanon = (domain, orderId) => Orders.PeekOrderCanon(domain, orderId),
            SendingOrder = id =>
            {
                var taking = Controller.Taking.Value;
                return taking is { Active: true, DraftMode: true, Submitting: true } &&
                    taking.TargetOrder is { } send &&
                    string.Equals(send.OrderId, id, StringComparison.OrdinalIgnoreCase);
            },
            Canon = async (domain, orderId, ct) =>
            {
                using var budget = CancellationTokenSource.CreateLinkedTokenSource(ct);
                budget.CancelAfter(TimeSpan.FromSeconds(6));
                try { return await Orders.FetchOrderCanonAsync(domain, orderId, budget.Token).ConfigureAwait(false); }
                catch (Exception ex) when (ex is not OperationCanceledException || !ct.IsCancellationRequested) { return null; }
            },
            Claim = async (domain, orderId, patch, ct) =>
                (await Actions.UpdateOrderFieldsAsync(domain, orderId, patch, ct).ConfigureAwait(false)).Success,
            LocalPrint = (loc, body, ct) => Bridge.PrintAsync(body, ct),
            Relay = Hardware is { } remote
                ? (loc, bridgeId, body, ct) => bridgeId == null
                    ? remote.SendAsync(loc, "print", body, TimeSpan.FromSeconds(20), ct)
                    : remote.SendToBridgeAsync(loc, bridgeId, "print", body, TimeSpan.FromSeconds(20), ct)
                : null,
            RelayConnected = relayConnected,
            CloudOnline = () => CloudReachable() && relayConnected(),
            BridgeOfDevice = async (loc, deviceId, ct) =>
                (await PosBillPrinters.ListAsync(this, loc, ct).ConfigureAwait(false))
                    .FirstOrDefault(p => p.Target.DeviceId == deviceId)?.Target.BridgeId,
            PendingJobs = async (_, ct) =>
            {
                var jobs = new List<(string OpId, int Attempts)>();
                var read = await KitchenJobs.ListAsync(ct).ConfigureAwait(false);
                jobs.AddRange(read.Jobs.Select(j => (j.OpId, j.Attempts)));
                return jobs;
            },
            CancelJob = async (_, opId, ct) =>
                await KitchenJobs.CancelAsync(opId, ct).ConfigureAwait(false) is BridgeJobCancel.Cancelled,
            Menu = loc =>
            {
                var categories = Controller.Taking.Value.Location?.Id == loc
                    ? Controller.Taking.Value.Categories
                    : Array.Empty<CdnCategory>();
                return PosKitchenMenu.From(categories, Monitor.Orders.MenuNames);
            },
            PrintOnSave = loc => PosKitchenPrintPlan.PrintOnSaveOf(Controller.ViewFor(loc)?.AppearanceJson),
            ReceiptTarget = async (loc, ct) =>
            {
                var target = PosBillPrinters.Pref(this, loc).Receipt;
                var id = target?.DeviceId?.Trim();
                if (string.IsNullOrEmpty(id)) return new KitchenPrintTarget("receipt_printer", null, null);
                // Принтер чужого моста: без этого моста на кассе принтер не указывается.
                if (!string.IsNullOrEmpty(target!.BridgeId) &&
                    await PosBillPrinters.LocalBridgeIdAsync(this, ct).ConfigureAwait(false) != target.BridgeId)
                    id = null;
                return new KitchenPrintTarget("receipt_printer", id, null);
            },
            LiveEditingOrderId = () => Controller.Taking.Value is { Active: true, DraftMode: false, TargetOrder: { } live } ? live.OrderId : null,
            OrderLocation = id => Controller.Taking.Value.TargetOrder is { } layout &&
                string.Equals(layout.OrderId, id, StringComparison.OrdinalIgnoreCase) ? layout.LocationId :
                Monitor.Orders.Orders.FirstOrDefault(o => string.Equals(o.OrderId, id, StringComparison.OrdinalIgnoreCase))?.LocationId,
            Locale = () => GarvoraLanguage.Current,
            Labels = PosKitchenTexts.Labels,
            Paper = (kind, loc) => PosKitchenPrintPlan.PaperOf(PrintDocs.Resolve(kind, null, loc)),
            Devices = (_, ct) => PosKitchenPrintPaper.DevicesAsync(this, ct),
            ChangesLabels = () => (PosAppStrings.KitchenPaperTicketServiceCopy, PosAppStrings.KitchenPaperTicketOrder),
            DeviceId = DeviceId,
            LedgerPath = Path.Combine(layout.Root, "kitchen-print-ledger.json"),
        };
        var created = new PosKitchenPrint(printPorts)
        {
            QueuedText = s => $"{s}: {PosAppStrings.CashShiftPrintQueued}",
            FailedText = s => $"{s}: {PosAppStrings.PrintDocsTestFailed}",
            NoBridgeText = s => $"{s}: {PosAppStrings.PrintDocsTestNoBridge}"
        };
        created.Notice += ShowFlash;
        created.Problem += (step, reason) =>
        {
            log.Warn("kitchen-print", $"{step}: {reason}");
            try
            {
                Telemetry?.CaptureMessage($"Kitchen print: {step}: {reason}", "warning",
                    new Dictionary<string, string> { ["area"] = "kitchen-print", ["step"] = step },
                    "pos.kitchen-print");
            }
            catch (Exception ex) when (ex is not OutOfMemoryException) { log.Warn("kitchen-print", "телеметрия сбоя не записана", ex); }
        };
        created.Trace += m => log.Info("kitchen-print", m);
        created.Printed += r => log.Info("kitchen-print", $"{r.StationId}: {r.Outcome}{(r.Reason is { } why ? $" ({why})" : "")}");
        return created;
    }
    public PosSettingsLive? SettingsLive { get; }
    internal Func<bool>? SettingsPaymentOpen { get; set; }
    internal Func<bool>? SettingsActive { get; set; }
    internal Func<Task>? SettingsRenderPass { get; set; }

    private PosSettingsLive CreateSettingsLive(GarvoraWebSocketClient? ws, ICoreLog log)
    {
        var live = new PosSettingsLive(new PosSettingsLiveOptions
        {
            LocationId = () => Controller.Taking.Value.Location?.Id ?? CurrentLocation?.Id,
            Read = (loc, inm, ct) => _viewSettingsRepo.ReadLiveAsync(loc, inm, ct),
            Compose = (text, ct) => _viewSettingsRepo.ComposeLiveAsync(text, ct),
            Apply = (loc, v) => { Controller.ApplyLiveViewSettings(loc, FilterView(loc, v)); return Task.CompletedTask; },
            RenderPass = () => SettingsRenderPass?.Invoke() ?? Task.CompletedTask,
            PaymentOpen = () => SettingsPaymentOpen!(),
            Active = () => SettingsActive!(),
            Overrides = () => Prefs.ViewOverrides(),
            Log = m => log.Info("pos.settings", m),
        });
        Controller.ViewSettingsLoaded += (loc, v) => live.NoteShown(loc, v);
        if (ws != null)
        {
            ws.MessageReceived += m => live.OnMessage(m.Type, m.Data);
            ws.StateChanged += st =>
            {
                if (st == WsState.Connected) live.OnTrigger(FallbackTrigger.Reconnect);
            };
        }
        live.Start();
        return live;
    }
    public AuthServices Auth { get; }
    public PosPrefs Prefs { get; }
    public CacheScopeGuard Scopes { get; }
    /// <summary>Каталог текущего человека на этой кассе. Нет входа — <c>null</c>.</summary>
    public string? PersonDataDir()
    {
        var key = Auth.Sessions.CachePersonKey;
        return key == null ? null : Scopes.PersonDir(key);
    }

    /// <summary>Корень аккаунта: общее свойство тех, кто вошёл. Вне входа — <c>null</c>.</summary>
    public string? AccountDataDir()
    {
        var key = Auth.Sessions.CacheAccountKey;
        return key == null ? null : Scopes.AccountDir(key);
    }

    /// <summary>Доступна ли точка: ни набор сотрудника, ни набор оператора её не закрывают.
    /// Набор ещё не объявлен — ничего не скрывается.</summary>
    public bool PermitsLocation(string locationId)
        => Auth.StaffScope.Last?.Permits(locationId) != false
           && Operator.Value.Operator?.Access.Permits(locationId) != false;

    private void OnLanguageChanged(object? sender, EventArgs e)
    {
        var locale = Locale;
        Monitor.SetLocale(locale);
        Controller.SetLocale(locale);
    }

    // Объявленный набор сотрудника — граница доступа его каталога на этой кассе.
    private void OnStaffObserved(string? sub, string role, IReadOnlyList<string>? locations)
    {
        if (Auth.Sessions.CacheAccountKey is not { } account) return;
        Scopes.OnAccessObserved(CacheScopes.Person(account, sub), role, locations);
    }

    /// <summary>Состав точек у человека переменился — базы чеков точек, снятых с него, удаляются.</summary>
    private void OnPersonAccessChanged(string person, CacheAccessChange change)
    {
        var dir = Path.Combine(Scopes.PersonDir(person), "receipts-db");
        if (change.WipePerson || !Directory.Exists(dir)) return;
        foreach (var file in Directory.EnumerateFiles(dir, "*.db"))
        {
            if (!change.Drops(Path.GetFileNameWithoutExtension(file))) continue;
            try { File.Delete(file); }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                _log.Warn("cache-scopes", "база чеков снятой точки", ex);
            }
        }
    }

    /// <summary>Забыть меня на этой кассе — каталог человека уходит с диска.</summary>
    public void ForgetMeOnThisRegister()
    {
        if (Auth.Sessions.CachePersonKey is { } person) Scopes.ForgetPerson(person);
    }

    /// <summary>Окно покупателя; null — окна нет.</summary>
    public IPosCustomerScreen? CustomerScreen { get; set; }

    /// <summary>Отчёт об обновлении кассы.</summary>
    public Func<UpdateReport?>? UpdateReport { get; set; }
    public event Action? UpdateReportChanged;
    public void NotifyUpdateReport() => UpdateReportChanged?.Invoke();

    public PosBridge Bridge { get; }
    public IHardwareCommands? Hardware { get; }
    public FiscalSaleRecorder FiscalSales { get; }

    public ReceiptSendStamp ReceiptContact { get; } = new();

    /// <summary>Фискальные операции кассы — местный мост, сеть точки, затем удалённая команда.</summary>
    public PosFiscalOps FiscalOps =>
        new(Bridge.LocalOpAsync, Bridge.LanOpAsync, Hardware, () => Monitor.FeedState == WsState.Connected);

    public TrackedSlipPrinter SlipPrinter => new(new PrecheckPrinter(
        Bridge.PrintAsync, Hardware, () => Monitor.FeedState == WsState.Connected,
        Bridge.FiscalPrintDocAsync, _ => PosBillPrinters.LocalDevicesAsync(this, _)), PrintFailures);

    public PrintFailureLog PrintFailures { get; } = new();

    public KktCopier KktCopier => new(Bridge.FiscalPrintDocAsync, Hardware,
        () => Monitor.FeedState == WsState.Connected);

    /// <summary>Реквизиты бумажного чека и причин на языке интерфейса.</summary>
    public PrecheckText PrecheckText() => PrecheckText(GarvoraLanguage.Current);
    public PrecheckText PrecheckText(string lang)
    {
        string Pt(string key) => PosAppStrings.Table.Get(key, lang);
        return new(Pt("BillPaperTitle"), Pt("BillOrderLabel"),
            Pt("BillTableLabel"), Pt("BillPaperDate"), Pt("BillSubtotal"), Pt("BillDiscount"),
            Pt("BillServiceFee"), Pt("BillDeliveryFee"), Pt("BillTip"), Pt("BillTotal"),
            Pt("BillPaperNotFiscal"), Pt("BillReasonNoPrinter"),
            Pt("BillReasonRegisterNoText"), Pt("BillReasonNoBridge"), Pt("BillReasonOffline"),
            Pt("BillPackagingFee"),
            DravaTra.Taking.PosPrintRoutingTexts.For(lang).TargetMissing);
    }

    public SupplierPayablesClient SupplierPayables => new(Money);

    public PosText Text { get; }
    public IS3Storing Storage { get; }
    public SyncRuntime Sync { get; }
    public PosAutonomy Autonomy { get; }
    public PosLan Lan { get; }
    private LanRuntime? _kdsDraftLan;
    private readonly PosControllerServices _services;
    private HashSet<string>? _tableLocations;
    private PosDeviceReportModel? _deviceReport;

    private void BindLan()
    {
        Lan.Bind(CurrentLocation?.Id ?? Prefs.ShiftLocationId);
        if (Lan.Runtime is { } lan && !ReferenceEquals(lan, _kdsDraftLan))
        {
            _kdsDraftLan = lan;
            lan.Changed += Controller.KickKdsDraft;
            Controller.KickKdsDraft();
        }
    }
    public RpcHttpTransport ShiftRpc { get; }
    public ShiftJournal Shifts { get; }
    public ReceiptsJournal ReceiptCommands { get; }
    public PosNetworkMonitor Network { get; }
    public Garvora.Device.WifiSignalMonitor WifiSignal { get; }

    /// <summary>Журнал устройства берёт срок хранения из настроек точки текущего заказа.</summary>
    public void AttachDeviceLogs(DeviceLogs? logs)
    {
        if (logs == null) return;
        Controller.ViewSettingsLoaded += (locationId, v) =>
        {
            if (Controller.Taking.Value.Location?.Id == locationId)
                logs.Configure(v.DeviceLogsMinutes);
        };
    }
    public bool CloudReachable() => Network.IsOnline() && !StationMode.Value;
    public StaffApi StaffApi { get; }
    public MoneyPost Money { get; }
    public PosOrderController Controller { get; }

    /// <summary>Настройки живого KDS-черновика: сеть, без неё — локальная копия.</summary>
    private async Task<KdsDraftConfig?> LoadKdsDraftConfigAsync(AuthServices auth, CancellationToken ct)
    {
        var bucket = auth.Sessions.Brand.DataBucket;
        string? text;
        var owner = await auth.Sessions.CurrentOwnerIdAsync(ct).ConfigureAwait(false);
        var key = PosViewSettingsRepository.KdsPath(owner);
        try
        {
            text = await Storage.DownloadTextAsync(bucket, key, ct).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            text = Storage.PeekText(bucket, key);
        }
        return text == null ? null : PosKdsLiveDraft.ParseConfig(text);
    }

    public StaffCredentialsFlow StaffCredentials { get; }
    public OrdersRepository Orders { get; }
    public LocationsRepository Locations { get; }
    public OrderActionsRepository Actions { get; }
    public PosStationApi StationApi { get; }
    public PosStationHub Companions { get; }

    private string StationName => Prefs.RegisterName ?? ComputerName;

    public static string? ComputerName
    {
        get
        {
            try { return PosRegister.CleanName(Environment.MachineName); }
            // Имя ПК не получено: null — имя задаёт кассир.
            catch (InvalidOperationException) { return null; }
        }
    }

    /// <summary>Кассир переименовал кассу: регистратор и имя станции — новое имя.</summary>
    public void SetRegisterName(string name)
    {
        Prefs.RegisterName = name;
        var station = StationName;
        Actions.Register = PosRegister.Of(DeviceId, station);
        _services.StationName = station;
    }

    public StaffRepository Staff { get; }
    public OrdersLiveList OrdersLive { get; }
    public OrdersMonitorController Monitor { get; }
    public HallPanelController Hall { get; }
    public StateCell<bool> StationMode { get; }
    public StateCell<StaffIdentity?> Me { get; }
    public StateCell<WorkingSetSummary?> WorkingSet { get; }
    public CopyRead<PosPermissionsConfig>? PermissionsSource { get; private set; }
    public StateCell<OperatorUiState> Operator { get; }
    public StateCell<SyncStatus> SyncStatus { get; }
    public StateCell<IReadOnlyList<SyncQueueItem>> SyncItems { get; }
    public StateCell<PosSyncHealth.Snapshot> SyncHealth { get; }
    public StateCell<string?> Flash { get; }
    public TakingLocationSettings TakingSettings { get; }
    public TablesRepository Tables { get; }
    public string? TakingLocationId { get; set; }
    public event Action? LocationsChanged;
    public string Locale => GarvoraLanguage.Current;
    /// <summary>Приложение, от имени которого касса обращается к облаку.</summary>
    public string AppId => PosStationCompanion.App;
    public IReadOnlyList<LocationInfo> AllLocations
    {
        get
        {
            var access = Operator.Value.Operator?.Access;
            if (access is not { Restricted: true }) return Monitor.Orders.Locations;
            return access.Filter(Monitor.Orders.Locations, l => l.Id);
        }
    }
    public LocationInfo? Location(string id) => AllLocations.FirstOrDefault(l => l.Id == id);

    /// <summary>Подпись пустого списка точек по причине: точек нет или список не получен;
    /// иначе — подпись вызывающего.</summary>
    public string NoLocationText(string fallback) =>
        Locations.EmptyReason(Monitor.Orders.Locations.Count) switch
        {
            StaffLocationsEmpty.NoLocations => UiStrings.StaffNoLocations,
            StaffLocationsEmpty.ListFailed => UiStrings.StaffLocationsFailed,
            _ => fallback,
        };

    public ShiftLocationResolution ResolveLocation() =>
        ShiftLocationResolution.Resolve(TakingLocationId, Prefs.ShiftLocationId,
            Monitor.Orders.LocationFilter, AllLocations);

    public LocationInfo? CurrentLocation => (ResolveLocation() as ShiftLocationResolution.Resolved)?.Location;

    public string CurrencyOf(string locationId) => Location(locationId)?.Currency ?? "";

    /// <summary>Список точек для выбора под экраном заказа (null — выбора нет).</summary>
    public StateCell<IReadOnlyList<LocationInfo>?> LocationChoice { get; }

    /// <summary>Выбор точки есть, если доступно больше одной точки.</summary>
    public bool CanSwitchLocation => AllLocations.Count > 1;

    public bool OfferLocationSwitch()
    {
        var taking = Controller.Taking.Value;
        if (!CanSwitchLocation || taking.Lines.Count > 0 || taking.TargetOrder != null) return false;
        LocationChoice.Value = AllLocations;
        return true;
    }

    /// <summary>Выбор точки: черновик без строк и без заказа начинается заново в выбранной точке.</summary>
    public void ChooseLocation(string locationId)
    {
        if (Location(locationId) == null) return;
        Prefs.ShiftLocationId = locationId;
        LocationChoice.Value = null;
        var taking = Controller.Taking.Value;
        if (taking.Location?.Id != locationId && taking.Lines.Count == 0 && taking.TargetOrder == null)
            Controller.StartNewOrder(locationId: locationId);
        LocationsChanged?.Invoke();
        BindLan();
    }

    public void DismissLocationChoice() => LocationChoice.Value = null;

    /// <summary>Откуда взялся режим обслуживания точки: выбор на кассе — устройство, иначе — нет.</summary>
    private PosValueOrigin PointServiceModeOrigin()
    {
        var location = TakingLocationId ?? Prefs.ShiftLocationId;
        return location != null &&
               Controller.ViewFor(location)?.PointServiceModeSource is PosServiceModeSource.RegisterChoice
            ? PosValueOrigin.Device
            : PosValueOrigin.None;
    }

    /// <summary>Режим обслуживания из вида точки; по сходству выбранный зал у точки без столов — стойка.</summary>
    private PosServiceMode? PointServiceMode()
    {
        var location = TakingLocationId ?? Prefs.ShiftLocationId;
        var raw = location != null ? Controller.ViewFor(location) : null;
        if (raw?.PointServiceMode is not { } mode) return null;
        if (mode == PosServiceMode.Tables && raw.PointServiceModeSource == PosServiceModeSource.Similarity &&
            _tableLocations is { } known && !known.Contains(location!))
            return PosServiceMode.Counter;
        return mode;
    }

    /// <summary>Ревизия умолчаний точки: сохранённая, иначе по сменам (есть смены — 1, нет — текущая);
    /// без сети и без сохранённой — null.</summary>
    private async Task<int?> NewPointRevAsync(string locationId, CancellationToken ct)
    {
        if (Prefs.DefaultsRevOf(locationId) is { } cached) return cached;
        if (!CloudReachable()) return null;
        var shifts = new CashShiftClient(Money);
        var rev = (ShiftLedger?.OpenShifts(locationId).Count ?? 0) > 0 ||
                  (await shifts.ListOpenShiftsAsync(locationId, ct).ConfigureAwait(false)).Count > 0 ||
                  (await shifts.ListShiftsAsync(locationId, 1, ct: ct).ConfigureAwait(false)).Count > 0
            ? 1
            : PosVerticalDefaults.CurrentRev;
        Prefs.SetDefaultsRev(locationId, rev);
        return rev;
    }
    public PosPermissionsConfig? Permissions => _permissions;

    /// <summary>Кассир видит кнопку редактирования залов: владелец или менеджер.</summary>
    public bool CanHallAdmin
    {
        get
        {
            var role = Me.Value?.Role;
            return role is "owner" or "manager" ||
                   Operator.Value.Operator?.Role == "manager";
        }
    }

    public CancellationToken Life => _life.Token;
    public ICoreLog Log => _log;
    public string DataRoot { get; }
    public string DeviceId { get; }
    public PosDeviceReportModel DeviceReport => _deviceReport ??= new(this);

    /// <summary>Запуск: локальная фаза, затем сетевая.</summary>
    public async Task StartAsync()
    {
        await StartLocalAsync();
        await StartNetworkAsync();
    }

    private readonly List<Task> _localPending = new();
    private string? _person;

    /// <summary>Первый экран без ожидания сети: шаги, не уложившиеся в бюджет, дожимаются в сетевой фазе.</summary>
    public async Task StartLocalAsync()
    {
        var clock = Stopwatch.StartNew();
        var budget = PosStartBudget.LocalBudget;
        _person = Auth.Sessions.CachePersonKey;
        await Task.Run(Network.Start);
        WifiSignal.Start();
        var person = Auth.Sessions.CachePersonKey;
        if (person != null) await Task.Run(() => Scopes.OnSignedIn(person));
        await WithinBudgetAsync(_copyPort.BindCurrentAsync(), "");
        await WithinBudgetAsync(Sync.StartAsync(), "");
        await ApplyLocalIdentityAsync();
        await WithinBudgetAsync(Monitor.ShowSnapshotAsync(Locale), "снимок ленты заказов");
        // Проба моста — за кадром
        _ = Bridge.ProbeLocalAsync(_life.Token);
        Companions.Start();
        BindLan();
        _ = Lan.RefreshOverlayAsync();
        _ = StartTakingAsync();
        _log.Info("session", $"старт: локальная фаза {clock.ElapsedMilliseconds} мс" +
                             (_localPending.Count > 0 ? $", в фоне шагов: {_localPending.Count}" : ""));

        async Task WithinBudgetAsync(Task step, string what)
        {
            if (!await PosStartBudget.WithinAsync(step, clock, budget, _log, what, _life.Token))
                _localPending.Add(step);
        }
    }

    /// <summary>Сетевая фаза: дожатие отложенных шагов, личность, владелец, права, журнал и лента.</summary>
    public async Task StartNetworkAsync()
    {
        await PosStartBudget.DrainAsync(_localPending.ToArray());
        _localPending.Clear();
        _life.Token.ThrowIfCancellationRequested();
        if (!SamePerson("старт")) return;
        var monitor = Monitor.StartAsync(Locale);
        await RefreshIdentityAsync();
        await RememberOwnerAsync();
        await RefreshPermissionsAsync();
        _life.Token.ThrowIfCancellationRequested();
        await Sync.OnIdentityChangedAsync();
        Sync.Kick();
        Autonomy.KickRenew();
        Controller.KickRiskDrain();
        await PublishSyncAsync();
        await monitor;
        _life.Token.ThrowIfCancellationRequested();
        if (!SamePerson("досылка прерванных продаж")) return;
        _ = ResumeSalesAsync();
    }

    public async Task ResumeCloudAsync()
    {
        StationMode.Value = false;
        _person = Auth.Sessions.CachePersonKey;
        if (_person != null) Scopes.OnSignedIn(_person);
        await _copyPort.BindCurrentAsync();
        await RefreshIdentityAsync();
        await RememberOwnerAsync();
        await RefreshPermissionsAsync();
        await Sync.OnIdentityChangedAsync();
        Sync.Kick();
        Autonomy.KickRenew();
        Controller.KickRiskDrain();
        await PublishSyncAsync();
        Monitor.RefreshAsync();
        _ = Lan.RefreshOverlayAsync();
    }

    /// <summary>Продолжение адресовано человеку, который сейчас на кассе; иначе облачное чтение не применяется.</summary>
    private bool SamePerson(string what)
    {
        if (string.Equals(_person, Auth.Sessions.CachePersonKey, StringComparison.Ordinal)) return true;
        _log.Info("session", $"{what}: на кассе другой человек — облачное чтение старой сессии не применяется");
        return false;
    }

    /// <summary>Поколения чтений: ответ не последнего чтения не применяется.</summary>
    private int _identityGen;
    private int _permissionsGen;

    private async Task RefreshIdentityAsync()
    {
        var gen = Interlocked.Increment(ref _identityGen);
        var person = _person;
        if (!SamePerson("сотрудник")) return;
        try
        {
            var me = await Staff.IdentityAsync(_life.Token);
            if (!Current(gen, ref _identityGen, person, "сотрудник")) return;
            ApplyIdentity(me);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _log.Warn("session", "не удалось прочитать сотрудника", ex);
        }
    }

    /// <summary>Права ролей — настройка владельца; касса читает их сама.</summary>
    private async Task RefreshPermissionsAsync()
    {
        var gen = Interlocked.Increment(ref _permissionsGen);
        var person = _person;
        if (!SamePerson("права ролей")) return;
        var snapshot = await LoadPermissionsAsync(_life.Token,
            read => Current(gen, ref _permissionsGen, person, "права ролей"));
        if (!Current(gen, ref _permissionsGen, person, "права ролей")) return;
        _permissions = snapshot;
        RecomputePermissions();
    }

    private bool Current(int gen, ref int latest, string? person, string what)
    {
        if (_life.IsCancellationRequested) return false;
        if (gen == Volatile.Read(ref latest) &&
            string.Equals(person, Auth.Sessions.CachePersonKey, StringComparison.Ordinal)) return true;
        _log.Info("session", what + ": поздний ответ другой сессии или человека — не применён");
        return false;
    }

    private void ApplyIdentity(StaffIdentity me)
    {
        Me.Value = me;
        Monitor.SetMySub(me.Sub);
        Monitor.ActingStaff = PosOrderSigner.Canceller(me, Operator.Value.Operator);
    }

    /// <summary>Личность и права без сети — из локальной копии.</summary>
    private async Task ApplyLocalIdentityAsync()
    {
        try
        {
            if (LocalCacheIdentity() is not { } id) return;
            var bucket = Auth.Sessions.Brand.DataBucket;
            // Чтение копий — синхронный диск, поэтому в фоне.
            var token = Auth.Sessions.LastKnownIdToken;
            var readPermissions = _permissions == null;
            var (me, perms, failure) = await Task.Run(() =>
            {
                var emp = PeekLocalCopy(id, bucket + "/users/" + id.OwnerId + "/staff/employees.json");
                var me = PosStartBudget.LocalIdentity(token, emp?.Body);
                CopyRead<PosPermissionsConfig>? perms = null;
                Exception? failure = null;
                try
                {
                    if (readPermissions &&
                        PeekLocalCopy(id, bucket + "/" + PosPermissions.PathOf(id.OwnerId)) is { } file)
                        perms = new CopyRead<PosPermissionsConfig>(CopyState.Fresh,
                            PosPermissions.Parse(file.Body),
                            file.FetchedAtMs > 0 ? file.FetchedAtMs : null);
                }
                catch (Exception ex) when (ex is not OperationCanceledException) { failure = ex; }
                return (me, perms, failure);
            });
            // Сеть могла ответить раньше — её значения копия не перезаписывает.
            if (_life.IsCancellationRequested) return;
            if (me != null && Me.Value == null) ApplyIdentity(me);
            _ownerId ??= id.OwnerId;
            if (_permissions == null && perms?.Value is { } p)
            {
                _permissions = p;
                PermissionsSource = perms;
            }
            if (failure != null) _log.Warn("session", "старт: личность и права из копии", failure);
            else RecomputePermissions();
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _log.Warn("session", "старт: личность и права из копии", ex);
        }
    }

    /// <summary>Облако, владелец и сотрудник из сохранённого входа; вход не подтверждён сразу — <c>null</c>.</summary>
    private CacheIdentity? LocalCacheIdentity()
    {
        var signedIn = new PosSessionView(Auth.Sessions, () => StationMode.Value).IsSignedInAsync();
        if (!signedIn.IsCompletedSuccessfully || !signedIn.Result) return null;
        var idToken = Auth.Sessions.LastKnownIdToken;
        var sub = Jwt.Claim(idToken, "sub");
        var owner = SessionClaims.OwnerId(idToken) ?? sub;
        if (string.IsNullOrEmpty(sub) || string.IsNullOrEmpty(owner)) return null;
        var brand = Auth.Sessions.Brand;
        return new CacheIdentity(SyncRuntime.CloudOf(brand), brand.Domain, owner, sub);
    }

    /// <summary>Локальная копия без ожидания сети. Промах — <c>null</c>.</summary>
    private CopySnapshot? PeekLocalCopy(CacheIdentity id, string key)
    {
        var match = CopyDomains.Classify(key);
        if (match == null) return null;
        var scope = _copyPort.ScopeFor(id, match);
        return scope != null ? _copy.Peek(scope, match.Domain, key) : null;
    }

    private async Task ResumeSalesAsync()
    {
        try
        {
            var n = await Controller.ResumeSalesAsync(_life.Token);
            if (n > 0) _log.Info("sale", $"досланы чеки реестра прерванных продаж: {n}");
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _log.Warn("sale", "досылка чеков прерванных продаж", ex);
        }
        finally { _salesResumed.TrySetResult(); }
    }

    private readonly TaskCompletionSource _salesResumed =
        new(TaskCreationOptions.RunContinuationsAsynchronously);
    public Task SalesResumed => _salesResumed.Task;
    public ShiftLedger? ShiftLedger { get; }

    private async Task StartTakingAsync()
    {
        var clock = Stopwatch.StartNew();
        // Коды столов грузятся отдельно: первый чек их не ждёт.
        _ = LoadTableCodesAsync(clock);
        if (await PosFirstTaking.OpenAsync(
                () => AllLocations.Count > 0,
                () => Controller.Taking.Value.Active,
                () =>
                {
                    var location = (ResolveLocation() as ShiftLocationResolution.Resolved)?.Location.Id
                                   ?? Prefs.ShiftLocationId;
                    Controller.StartNewOrder(locationId: location);
                },
                _life.Token))
        {
            _log.Info("taking", $"taking-start: первый чек через {clock.ElapsedMilliseconds} мс (коды столов не ждём)");
        }
    }

    /// <summary>Коды столов из локальной копии до ответа сети; пусто или ошибка — ждём сеть.</summary>
    private async Task ApplyLocalTableCodesAsync(Stopwatch clock)
    {
        try
        {
            if (LocalCacheIdentity() is not { } id) return;
            var key = Auth.Sessions.Brand.DataBucket + "/users/" + id.OwnerId + "/codes.json";
            var codes = await Task.Run(() =>
            {
                if (PeekLocalCopy(id, key)?.Body is not { Length: > 0 } text) return null;
                var file = GarvoraJson.Deserialize<Dictionary<string, CodeEntry>>(text) ?? new();
                return TablesRepository.ParseTableCodes(file);
            });
            if (codes is not { Count: > 0 } || _life.IsCancellationRequested) return;
            Controller.SetTableCodes(codes);
            _tableLocations ??= codes.Select(c => c.LocationId).OfType<string>()
                .ToHashSet(StringComparer.Ordinal);
            Controller.Taking.Update(t => PosFirstTaking.WithLateTables(t, codes));
            _log.Info("taking", $"table-codes-local: {codes.Count} за {clock.ElapsedMilliseconds} мс");
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _log.Warn("taking", "коды столов из копии", ex);
        }
    }

    private async Task LoadTableCodesAsync(Stopwatch clock)
    {
        try
        {
            var fetch = Tables.FetchTableCodesAsync(ct: _life.Token);
            // Копия применяется до ответа сети, чтобы не перезаписать его
            await ApplyLocalTableCodesAsync(clock);
            var codes = await fetch;
            Controller.SetTableCodes(codes);
            _tableLocations = codes.Select(c => c.LocationId).OfType<string>().ToHashSet(StringComparer.Ordinal);
            Controller.Taking.Update(t => PosFirstTaking.WithLateTables(t, codes));
            _log.Info("taking", $"table-codes-done: {codes.Count} за {clock.ElapsedMilliseconds} мс");
        }
        catch (Exception ex) when (ex is not OperationCanceledException) { _log.Warn("taking", "коды столов", ex); }
        catch (OperationCanceledException) { }
    }

    private async Task<PosPermissionsConfig> LoadPermissionsAsync(
        CancellationToken ct, Func<CopyRead<PosPermissionsConfig>, bool>? current = null)
    {
        try
        {
            var ownerId = await Auth.Sessions.CurrentOwnerIdAsync(ct);
            var key = PosPermissions.PathOf(ownerId);
            var read = await DravaTra.Sync.PosCanonRead.ReadAsync(
                Storage, Auth.Sessions.Brand.DataBucket, key, PosPermissions.Parse(null), PosPermissions.Parse, ct: ct);
            // Поздний ответ не последнего чтения в состояние не пишется.
            if (current is not null && !current(read)) return _permissions ?? PosPermissions.Parse(null);
            PermissionsSource = read;
            if (read.Value is { } snapshot) return snapshot;
            _log.Warn("session", $"права ролей: ни сети, ни копии — {(_permissions is null ? "умолчания ролей" : "прежние права")}", read.Error);
            return _permissions ?? PosPermissions.Parse(null);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _log.Warn("session", "права ролей", ex);
            return _permissions ?? PosPermissions.Parse(null);
        }
        finally
        {
            await RefreshWorkingSetAsync();
        }
    }

    private async Task<string> ReadSettingsTextAsync(string key, CancellationToken ct)
    {
        var read = await CanonRead.ReadAsync(Storage,
            Auth.Sessions.Brand.DataBucket, key, ct: ct).ConfigureAwait(false);
        if (read.State == CopyState.Missing) throw new IOException("настройки точки: ни сети, ни копии");
        return read.Text!;
    }

    /// <summary>Сводка рабочего набора на этой кассе по локальной копии.</summary>
    public async Task RefreshWorkingSetAsync()
    {
        try
        {
            var identity = await CacheIdentity.CurrentAsync(
                new PosSessionView(Auth.Sessions, () => StationMode.Value));
            var summary = WorkingSetSummary.Of(await _copyPort.WorkingSetsAsync(), identity?.Key());
            if (summary?.Damaged == true && WorkingSet.Value?.Damaged != true)
                _log.Warn("local-copy", "рабочий набор точки повреждён — касса работает по предыдущему целому поколению");
            WorkingSet.Value = summary;
        }
        catch (Exception ex) when (ex is not OperationCanceledException) { _log.Warn("local-copy", "сводка рабочего набора", ex); }
    }

    public void RecomputePermissions()
    {
        var op = Operator.Value.Operator;
        var role = op?.Role ?? Me.Value?.Role;
        Operator.Update(o => o with { Permissions = string.IsNullOrWhiteSpace(role) ? null
            : PosPermissions.ForOperator(role, op?.Pos, _permissions) });
    }

    public void SetOperator(PinOperator? op)
    {
        var opChanged = Operator.Value.Operator?.Sub != op?.Sub;
        Operator.Update(o => o with { Operator = op });
        Controller.SetActiveOperator(op);
        if (Me.Value is { } me) Monitor.ActingStaff = PosOrderSigner.Canceller(me, op);
        RecomputePermissions();
        if (!opChanged) return;
        Prefs.ClearWorkspaceChoices();
        Controller.ReapplyViewSettings();
        LocationsChanged?.Invoke();
        BindLan();
    }

    private string? ActiveRoleId
    {
        get
        {
            var opRole = Operator.Value.Operator?.Role;
            var role = opRole is { Length: > 0 } ? opRole : Me.Value?.Role;
            return role is { Length: > 0 } ? role : null;
        }
    }

    public PosFormFactor FormFactor => _formFactor;

    /// <summary>Кассир выбирает рабочее место точки; вид точки применяется заново.</summary>
    public void SelectWorkspace(string locationId, string? workspaceId)
    {
        Prefs.SetWorkspaceChoice(locationId, workspaceId);
        Controller.ReapplyViewSettings(locationId);
    }

    /// <summary>Место, назначенное с телефона: точка переключается сразу, вид применяется заново.</summary>
    public void ExpectLaunchPlace(PosLaunchPlace place)
    {
        _launchPlace = place.WorkspaceId == null ? null : place;
        if (Location(place.LocationId) is not null && Controller.Taking.Value.Location?.Id != place.LocationId)
            ChooseLocation(place.LocationId);
        Controller.ReapplyViewSettings(place.LocationId);
    }

    /// <summary>Вид назначенной точки применён: расхождение с назначением — причина во флеше.</summary>
    private void OnLaunchPlaceView(string locationId, PosViewSettings view)
    {
        var expected = _launchPlace;
        if (expected == null || expected.LocationId != locationId) return;
        _launchPlace = null;
        var active = view.Workspace;
        _log.Info("pos.launch", $"экран кассы с телефона {expected.WorkspaceId} → {active.Workspace?.Id ?? "-"} ({PosWorkspaces.Wire(active.Source)})");
        if (expected.Verdict(active, Locale) is { } notice) ShowFlash(notice);
    }

    public void SetTouchScreen(bool? value)
    {
        Prefs.TouchScreen = value;
        _services.FormFactor = _formFactor = PosDeviceClass.Detect(value);
        RefreshScreenSize();
        Controller.ReapplyViewSettings();
    }
    private PosScreenProbe _screenProbe;
    private bool _screenTouch;
    private PosScreenDiagEntry? _manualDiag;
    private PosScreenSize _screenSize;
    private PosFormFactor _formFactor;
    private PosLaunchPlace? _launchPlace;

    public PosScreenSize ScreenSize => _screenSize;
    public double? ScreenPassportDiagIn => _screenProbe.DiagonalIn;
    public PosScreenProbe ScreenProbe => _screenProbe;

    /// <summary>Плотность экрана по источнику класса экрана.</summary>
    public double? ScreenDipPerMm => _screenSize.Source switch
    {
        PosScreenSizeSource.Measured => _screenProbe.DipPerMm,
        PosScreenSizeSource.PickedClass when _screenSize.DiagonalIn is { } diag =>
            DravaTra.Catalog.PosScreenSizeClass.DipPerMm(diag, _screenProbe.PxW, _screenProbe.PxH, _screenProbe.Scale),
        PosScreenSizeSource.Bound => DravaTra.Catalog.PosScreenSizeClass.DesktopTouchBoundDipPerMm(
            _screenProbe.LongDip, _screenProbe.ShortDip, _screenTouch),
        _ => null,
    };

    /// <summary>Ручная диагональ экрана. Новое значение или снятие пишется в журнал;
    /// повтор того же значения журнал не зашумляет.</summary>
    public PosScreenDiagEntry? ScreenManualDiag => _manualDiag;

    public void SetScreenManualDiag(PosScreenDiagEntry? diag)
    {
        if (_manualDiag?.In == diag?.In)
        {
            _manualDiag = diag;
            return;
        }
        _manualDiag = diag;
        Log.Info("pos.screen", diag is null
            ? "ручная диагональ снята"
            : $"ручная диагональ {PosScreenDiag.Format(diag.In)}″ ({diag.Via})");
        if (RefreshScreenSize()) Controller.ReapplyViewSettings();
    }

    /// <summary>Пересчитать класс экрана. True — класс изменился. Переменная окружения
    /// DRAVATRA_SCREEN_DIAG подменяет диагональ паспорта экрана.</summary>
    public bool RefreshScreenSize()
    {
        PosScreenProbe probe;
        try { probe = PosScreenPassport.Probe(); }
        catch (Exception ex) { _log.Warn("pos.screen", "паспорт экрана не прочитан", ex); probe = PosScreenProbe.Unknown; }
        if (double.TryParse(Environment.GetEnvironmentVariable("DRAVATRA_SCREEN_DIAG"),
                NumberStyles.Float, CultureInfo.InvariantCulture, out var diagEnv) &&
            PosScreenSizeClass.Of(diagEnv) != null)
            probe = probe with { DiagonalIn = diagEnv };
        var touchInput = PosFormFactors.TouchInput(Prefs.TouchScreen, PosDeviceClass.HasTouch);
        var size = PosScreenSizeClass.Resolve(
            _manualDiag?.In, probe.DiagonalIn, Prefs.ScreenSizeClass,
            PosScreenSizeClass.Estimate(probe.ShortDip, probe.LongDip, touchInput));
        var changed = size != _screenSize;
        _screenTouch = touchInput;
        _screenProbe = probe;
        _screenSize = size;
        if (changed) Log.Info("pos.screen", $"класс экрана {size.Id} ({size.SourceId}{(size.DiagonalIn is { } diag ? ", " + diag.ToString(CultureInfo.InvariantCulture) + "″" : "")})");
        return changed;
    }

    public void SetScreenSizeClass(string choice)
    {
        Prefs.ScreenSizeClass = choice;
        RefreshScreenSize();
        Controller.ReapplyViewSettings();
    }

    /// <summary>Адрес редактора экрана с id устройства; точка — параметром location.</summary>
    public string DesignerUrl(string platform)
    {
        var url = $"{Auth.Sessions.Brand.AdminWebBase.TrimEnd('/')}/{AdminLocale}/pos/?design=1&device={Uri.EscapeDataString(DeviceId)}&platform={platform}";
        var location = DesignerLocation();
        return location == null ? url : url + "&location=" + Uri.EscapeDataString(location);
    }

    /// <summary>Языковой сегмент кабинета: в керамическом контуре — русский, иначе язык кассы.</summary>
    private string AdminLocale => Auth.Sessions.Brand.Circuit != BrandCircuit.Ceramic ? Locale : "ru";

    /// <summary>Параметр точки для ссылки редактора; точки нет — null.</summary>
    private string? DesignerLocation()
        => (Controller.Taking.Value.Location?.Id ?? CurrentLocation?.Id) is { } location
            ? PosCabinetLink.LocParam(_ownerId, location)
            : null;

    /// <summary>Автовход в редактор: владелец или менеджер, а оператор, если выбран, — тот же человек.</summary>
    public bool DesignerAutoLogin =>
        Me.Value is { Role: "owner" or "manager" } me &&
        (Operator.Value.Operator is not { } operatorAccount ||
         string.Equals(operatorAccount.Sub, me.Sub, StringComparison.Ordinal));

    /// <summary>
    /// Адрес редактора с автовходом, когда кабинету выдан код обмена; иначе — обычная ссылка.
    /// Второй член — автовход не выдан.
    /// </summary>
    public async Task<(string Url, bool AutoLoginFailed)> DesignerLaunchAsync(string platform, CancellationToken ct = default)
    {
        var plain = DesignerUrl(platform);
        if (!DesignerAutoLogin) return (plain, false);
        try
        {
            var sessions = Auth.Sessions;
            if (await sessions.CurrentQrSessionAsync(ct).ConfigureAwait(false) != null)
                return (plain, false);
            var brand = sessions.Brand;
            var ownerToken = brand.Circuit == BrandCircuit.Ceramic
                ? await sessions.CurrentAccessTokenAsync(ct).ConfigureAwait(false)
                : await sessions.CurrentIdTokenAsync(ct).ConfigureAwait(false);
            var issue = await WebHandoff.IssueAsync(
                Auth.Http, brand.ApiBase, ownerToken, brand.AdminWebBase, ct).ConfigureAwait(false);
            if (!issue.Ok)
            {
                _log.Info("designer", "автовход в редактор экрана не выдан: " + issue.Error);
                return (plain, true);
            }
            return (WebHandoff.PosDesignUrl(brand.AdminWebBase, AdminLocale,
                issue.Code, DeviceId, platform, DesignerLocation()), false);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _log.Warn("designer", "автовход в редактор экрана", ex);
            return (plain, true);
        }
    }

    private string? _ownerId;

    private async Task RememberOwnerAsync()
    {
        try
        {
            _ownerId = await Auth.Sessions.CurrentOwnerIdAsync(_life.Token);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _log.Warn("session", "владелец аккаунта не прочитан — ссылки кабинета с сырым id точки", ex);
        }
    }

    private bool _designerOpened;

    /// <summary>Окно редактора открыто — значения экрана догружаются по возврату фокуса.</summary>
    public void MarkDesignerOpened() => _designerOpened = true;

    public void OnWindowActivated()
    {
        if (!_designerOpened) return;
        _designerOpened = false;
        _ = RefreshAfterDesignerAsync();
    }

    private async Task RefreshAfterDesignerAsync()
    {
        try { await Controller.RefreshDataAsync(Life); }
        catch (Exception ex) when (ex is not OperationCanceledException) { }
    }
    public void ShowFlash(string? text) => Flash.Value = text;

    private void OnJournalStatus(SyncStatus status)
    {
        PublishSyncStatus();
        _syncSummary.RequestAsync();
        _lanJournal.RequestAsync();
    }

    private void PublishSyncStatus()
    {
        var status = Sync.Status;
        if (status.Waiting < SyncStatus.Value.Waiting && !status.AuthRequired)
            _journalReplyAt = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        SyncStatus.Value = status;
        _drainProgress.Observe(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), status.Waiting);
    }

    /// <summary>Опубликовать статус журнала и запросить сводку.</summary>
    private Task PublishSyncAsync()
    {
        PublishSyncStatus();
        return _syncSummary.RequestAsync(urgent: true);
    }

    /// <summary>Пересчитать статус и сводку синхронизации.</summary>
    public Task RefreshSyncHealthAsync() => PublishSyncAsync();

    /// <summary>Сводка по снимку журнала; журнала нет — сводка без него.</summary>
    private async Task ReadSyncSummaryAsync()
    {
        var status = Sync.Status;
        var context = SyncHealthContext();
        if (Sync.Journal is not { } journal)
        {
            SyncHealth.Value = PosSyncSummaryReader.Unread(status, context);
            return;
        }
        var health = await _syncReader.ReadAsync(journal, status, context).ConfigureAwait(false);
        if (health.Error is { } failure) _log.Warn("sync", "снимок журнала", failure);
        if (health.Items is { } items && !items.SequenceEqual(SyncItems.Value)) SyncItems.Value = items;
        SyncHealth.Value = health.Health;
    }

    private PosSyncSummaryReader.HealthContext SyncHealthContext()
    {
        var connection = "none";
        var wanWindow = new PosSyncHealth.Window(connection);
        try
        {
            if (Autonomy.Station?.Readiness() is { } r)
                wanWindow = PosSyncHealth.WindowOf(
                    r is { Provisioned: true, DeviceRevoked: false }, r.BundleExp,
                    r.BundleSyncUntil, r.ClockUncertain.Length > 0);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _log.Warn("sync", "готовность автономии для сводки", ex);
        }
        long? free = null;
        try { free = new DriveInfo(Path.GetPathRoot(Path.GetFullPath(_dataRoot))!).AvailableFreeSpace; }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException)
        {
        }
        IReadOnlySet<string>? heldBridges = null;
        try { heldBridges = Lan.Runtime?.BridgeHeld(); }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _log.Warn("sync", "мост точки для сводки", ex);
        }
        var now = DateTimeOffset.UtcNow;
        var nowMs = now.ToUnixTimeMilliseconds();
        long? diskUsage = null;
        try
        {
            if (_storageForecast.Due(nowMs))
            {
                var measured = StorageForecast.DirectorySize(_dataRoot);
                if (measured is { } size && free is { } freeNow)
                {
                    diskUsage = size;
                    _storageForecast.Record(new StorageSample(nowMs, size, freeNow));
                }
            }
            _storageOutlook = _storageForecast.Outlook(nowMs, free, diskUsage);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _log.Warn("sync", "прогноз места", ex);
        }
        return new PosSyncSummaryReader.HealthContext(nowMs,
            CurrentLocation?.Id ?? Prefs.ShiftLocationId,
            DeviceId,
            "windows",
            heldBridges,
            _journalReplyAt,
            wanWindow,
            PosSyncHealth.StorageOf(free, _storageOutlook?.NeedBytes));
    }

    // Решения по записи журнала идут только через журнал.
    public Task SyncAcknowledgeAsync(SyncQueueItem item) => SyncActionAsync(j => item.Kind switch
    {
        SyncQueueKind.Rejected => j.AcknowledgeAsync(item.OperationId),
        SyncQueueKind.Conflict => j.ResolveConflictAsync(item.OperationId),
        _ => Task.FromResult(false),
    });

    public Task SyncRetryAsync(SyncQueueItem item) => SyncActionAsync(async j =>
    {
        var done = await j.RetryNowAsync(item.OperationId);
        Sync.Kick();
        return done;
    });

    public Task SyncDiscardAsync(SyncQueueItem item) =>
        SyncActionAsync(j => j.DiscardQuarantinedAsync(item.OperationId));

    private async Task SyncActionAsync(Func<CommandJournal, Task<bool>> action)
    {
        if (Sync.Journal is not { } j) return;
        try { await action(j); }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _log.Warn("sync", "действие с записью журнала", ex);
        }
        try { await j.RefreshAsync(); }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _log.Warn("sync", "обновление журнала", ex);
        }
        await PublishSyncAsync();
    }

    private static async Task<IReceiptsDb?> OpenReceiptsDbAsync(AuthServices auth, string? cacheDir, string locationId, CancellationToken ct)
    {
        var owner = await auth.Sessions.CurrentOwnerIdAsync(ct);
        if (string.IsNullOrWhiteSpace(owner) || cacheDir == null) return null;
        byte[] bytes;
        try
        {
            bytes = await auth.Sessions.Storage().GetBytesAsync("db.example", SqliteReceiptsDb.KeyOf(owner, locationId), ct);
        }
        catch (Exception ex) when (StorageErrors.IsNotFound(ex)) { return null; }
        return SqliteReceiptsDb.FromBytes(bytes, cacheDir, locationId);
    }

    /// <summary>Прямое чтение общей копии заказов в обход кэша и слоя синхронизации.</summary>
    private async Task<string> ReadAggregateDirectAsync(CancellationToken ct)
    {
        var brand = await Auth.Sessions.BrandAsync(ct);
        var owner = await Auth.Sessions.CurrentOwnerIdAsync(ct);
        return await Auth.Storage.DownloadTextAsync(brand.DataBucket, "users/" + owner + "/orders.user.json", ct);
    }

    /// <summary>Досылка очереди перед выходом: без сети не выполняется, ожидание — не больше 10 секунд.</summary>
    public async Task DrainBeforeSignOutAsync()
    {
        if (!Network.IsOnline() || Sync.Engine is not { } engine) return;
        try { await engine.DrainOnceAsync().WaitAsync(TimeSpan.FromSeconds(10)); }
        catch (Exception ex) when (ex is TimeoutException or IOException or InvalidOperationException)
        {
            _log.Warn("sync", "досылка перед выходом", ex);
        }
    }

    private void OnPrefsProblem(PosPrefsProblem problem)
    {
        _log.Warn("prefs", $"файл настроек кассы: {problem.Kind} {problem.Field} {problem.Detail} {problem.QuarantinedTo}".TrimEnd());
        ShowFlash(problem.Text(Locale));
    }

    private sealed class ViewFilterSource : IPosViewSettingsSource
    {
        private readonly IPosViewSettingsSource _inner;
        private readonly PosSession _owner;
        public ViewFilterSource(IPosViewSettingsSource inner, PosSession owner) { _inner = inner; _owner = owner; }
        public async Task<PosViewSettings?> PeekAsync(string locationId, CancellationToken ct = default)
            => await _inner.PeekAsync(locationId, ct).ConfigureAwait(false) is { } v ? _owner.FilterView(locationId, v) : null;
        public async Task<PosViewSettings?> FetchAsync(string locationId, CancellationToken ct = default)
            => await _inner.FetchAsync(locationId, ct).ConfigureAwait(false) is { } v ? _owner.FilterView(locationId, v) : null;
    }

    /// <summary>Счётчик офлайн-номеров из настроек кассы.</summary>
    private sealed class PrefsOfflineSeq : IOfflineSeqCounter
    {
        private readonly PosPrefs _prefs;
        public PrefsOfflineSeq(PosPrefs prefs) => _prefs = prefs;
        public Task<int> NextAsync() => Task.Run(_prefs.NextOfflineSeq);
    }

    public async ValueTask DisposeAsync()
    {
        Bridge.RouteUsed -= _routeUsed;
        try { Sync.Signals.OnJournaled = null; } catch (Exception) { }
        Auth.StaffScope.Observed -= OnStaffObserved;
        Auth.Sessions.SessionRevoked -= Scopes.OnRevoked;
        GarvoraLanguage.Changed -= OnLanguageChanged;
        Prefs.ProblemRaised -= OnPrefsProblem;
        await _life.CancelAsync();
        Diag.Dispose();
        Network.Dispose();
        WifiSignal.Dispose();
        SettingsLive?.Dispose();
        KitchenPrint?.Dispose();
        await Controller.DisposeAsync();
        await Monitor.DisposeAsync();
        await Lan.DisposeAsync();
        await Autonomy.DisposeAsync();
        await Companions.DisposeAsync();
        StationApi.Dispose();
        Sync.Dispose();
        (_journalStore.Store as IDisposable)?.Dispose();
        ShiftLedger?.Dispose();
        _copy.Dispose();
        _life.Dispose();
        Prefs.FlushPending(TimeSpan.FromSeconds(2));
    }
}
