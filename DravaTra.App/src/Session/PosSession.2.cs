/*
 * Runs one point-of-sale session in a single process. The constructor builds the shared pieces and
 * wires them together: a local copy layer under Storage, a sync runtime with an RPC transport for
 * shift and receipt commands, order monitoring, LAN peers, offline autonomy and the order
 * controller. StartAsync must run after construction. It starts the monitors and sync, reads the
 * staff identity and role permissions, kicks sync and autonomy renewal, binds the LAN to the
 * resolved location and begins order taking. Journal status events and order or taking-location
 * changes come back through handlers that republish sync state into StateCell properties and
 * rebind the LAN. DisposeAsync cancels the shared Life token before tearing the parts down.
 */
using Garvora.Auth;
using Garvora.Auth.Orders;
using Garvora.Auth.Storage;
using Garvora.Core.Models;
using Garvora.Core.Net;
using Garvora.Core.Platform;
using Garvora.Core.Staff;
using Garvora.Core.Storage;
using Garvora.Core.Support;
using Garvora.Core.Telemetry;
using Garvora.Device;
using Garvora.Orders.Bill;
using Garvora.Orders.Data;
using Garvora.Orders.Logic;
using Garvora.Orders.Pay;
using Garvora.Orders.Signals;
using Garvora.Orders.State;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Catalog;
using DravaTra.Controller;
using DravaTra.Data;
using DravaTra.Hall;
using DravaTra.Host;
using DravaTra.Money;
using DravaTra.Offline;
using DravaTra.Sync;
using Garvora.Sync;
using Garvora.UI.Localization;
using Garvora.UI.Strings;
using System.Text.Json.Nodes;

namespace DravaTra.App.Session;

/// <summary>
/// Сессия кассы: авторизация + архитектура Offline v2 в одном процессе, без разделения на отдельные сервисы.
/// </summary>
public sealed class PosSession : IAsyncDisposable
{
    private readonly ICoreLog _log;
    /// <summary>
    /// Cancelled first in DisposeAsync. Its token, exposed as Life, goes to staff, permission,
    /// table, sale and credential work so that work stops with the session.
    /// </summary>
    private readonly CancellationTokenSource _life = new();
    /// <summary>
    /// Opened from the data layout and disposed in DisposeAsync. The session only reaches it
    /// through _copyPort.
    /// </summary>
    private readonly LocalCopy _copy;
    /// <summary>
    /// Port over the local copy that CopyingStorage, the working-set summary and services.Copy all
    /// share.
    /// </summary>
    private readonly SessionLocalCopy _copyPort;
    /// <summary>
    /// Stays null until the first permissions load. LoadPermissionsAsync falls back to it when
    /// neither network nor copy has the file, so a session keeps its previous rights instead of
    /// dropping to role defaults.
    /// </summary>
    private PosPermissionsConfig? _permissions;
    private readonly string _dataRoot;
    /// <summary>
    /// Its samples are persisted in storage-forecast.json under the data root. Due decides when a
    /// new directory-size sample is taken.
    /// </summary>
    private readonly StorageForecast _storageForecast;
    /// <summary>
    /// Fed the waiting-command count on every PublishSyncAsync. Autonomy.Drain reads a view of it
    /// together with the current online state.
    /// </summary>
    private readonly DrainProgress _drainProgress = new DrainProgress();
    /// <summary>
    /// Holds the last computed outlook. PublishSyncHealth recomputes it, and Autonomy.Storage reads
    /// it.
    /// </summary>
    private StorageOutlook? _storageOutlook;
    /// <summary>
    /// Unix milliseconds of the last publish at which the waiting count fell while no sign-in was
    /// required. It is passed into the health snapshot.
    /// </summary>
    private long? _journalReplyAt;
    /// <summary>
    /// Remembers the LAN runtime already subscribed to, so BindLan attaches its Changed handler
    /// once per runtime instance.
    /// </summary>
    private LanRuntime? _kdsDraftLan;
    /// <summary>
    /// Kept so SetRegisterName can change the station name the controller services see after
    /// construction.
    /// </summary>
    private readonly PosControllerServices _services;

    /// <summary>
    /// Construction order matters for direct uses: Sync must exist before Shifts, Actions and
    /// Autonomy, and services before Controller. Lambdas that mention Lan, Me, Controller or
    /// StationMode read them only when called, so they may name members assigned further down.
    /// </summary>
    public PosSession(AuthServices auth, AppDataLayout layout, PosPrefs prefs, PosBridge bridge, ICoreLog log)
    {
        Auth = auth;
        _log = log;
        _dataRoot = layout.Root;
        Prefs = prefs;
        Bridge = bridge;
        Text = new PosText(k => PosAppStrings.Table[k]);
        DeviceId = SyncRuntime.LoadInstallationId(layout);
        DataRoot = layout.Root;
        _copy = LocalCopyRuntime.Open(layout, null, log);
        // The view reads StationMode.Value at call time, so the copy port follows later
        // station-mode switches.
        _copyPort = LocalCopyRuntime.Port(_copy, new PosSessionView(auth.Sessions, () => StationMode.Value), log);
        // Every repository below takes this Storage, so their reads and writes pass through the
        // local copy port rather than straight to auth storage.
        Storage = new CopyingStorage(auth.Storage, _copyPort);
        // Maps only the names "cash-shift" and "receipts" to endpoints under the brand's ApiBase;
        // any other name maps to null. A trailing slash is trimmed first, so a base ending in "/"
        // does not produce "//cash-shift". The ID token is fetched on every call.
        ShiftRpc = new RpcHttpTransport(
            name => name switch
            {
                "cash-shift" => auth.Sessions.Brand.ApiBase.TrimEnd('/') + "/cash-shift",
                "receipts" => auth.Sessions.Brand.ApiBase.TrimEnd('/') + "/receipts",
                _ => null,
            },
            async () => await auth.Sessions.CurrentIdTokenAsync(CancellationToken.None),
            new OpsReceiptHttp(new SessionReceiptAuth(auth.Sessions), null, null),
            ShiftJournal.Ids,
            null,
            null);
        // The RPC transport is registered under the "rpc:" prefix. Unlike the copy port's view,
        // this session view's mode delegate always returns true instead of reading StationMode.
        Sync = new SyncRuntime("pos", layout, Storage, new PosSessionView(auth.Sessions, () => true), Program.Version,
            null, null, null, null, null,
            [("rpc:", ShiftRpc)],
            null, 6000, null);
        // Both journals reach Sync.Engine through a delegate, so they see the engine at call time.
        // Both take their replies from the shared ShiftRpc.
        Shifts = new ShiftJournal(() => Sync.Engine, ShiftRpc.TakeResponse, 4000, null);
        ReceiptCommands = new ReceiptsJournal(() => Sync.Engine, ShiftRpc.TakeResponse, 4000, null);
        Network = new PosNetworkMonitor(null);
        WifiSignal = new WifiSignalMonitor(null, null);
        StaffApi = new StaffApi(auth.Http,
            async ct => (await auth.Sessions.BrandAsync(ct)).ApiBase,
            ct => auth.Sessions.CurrentIdTokenAsync(ct));
        Money = MoneyApi.Of(StaffApi);
        // The live list's direct reader is ReadAggregateDirectAsync, which bypasses the copying
        // Storage.
        var live = new OrdersLiveList(new SessionOrdersListAuth(auth.Sessions), new SwrOrdersStore(auth.Cache), ReadAggregateDirectAsync, auth.Http, log);
        // Lan is only assigned further down. Until then the aggregate comes from the cloud list
        // alone; afterwards Lan.FetchAggregateAsync is used and is given the cloud fetch as a
        // delegate.
        Orders = new OrdersRepository(Storage, auth.Sessions,
            ct => Lan is null ? live.FetchAggregateTextAsync(ct) : Lan.FetchAggregateAsync(live.FetchAggregateTextAsync, ct),
            live.PeekAggregateTextAgedAsync);
        Locations = new LocationsRepository(Storage, auth.Sessions, auth.StaffScope);
        // The register identity combines DeviceId with the station name. SetRegisterName replaces
        // it when the name changes.
        Actions = new OrderActionsRepository(Storage, () => auth.Sessions.Brand.OrdersBucket, Sync.Signals, null)
        {
            Register = PosRegister.Of(DeviceId, StationName),
        };
        Staff = new StaffRepository(Storage, auth.Sessions);
        // The socket exists only if cloud WebSocket was enabled at construction. Without it,
        // Hardware stays null, the monitor gets no live feed and KDS drafts can travel only over
        // the LAN.
        GarvoraWebSocketClient? ws = auth.Sessions.CloudWsEnabled
            ? new GarvoraWebSocketClient(auth.Sessions, () => auth.Sessions.WsUrl, null, null, log)
            : null;
        if (ws is not null)
        {
            // Hardware commands go out as text frames on the socket, and incoming raw frames are
            // handed to the relay.
            var relay = new WsHardwareRelay((text, ct) => ws.SendTextAsync(text, ct), null);
            ws.RawMessageReceived += relay.OnFrame;
            Hardware = relay;
        }
        Monitor = new OrdersMonitorController(Orders, Locations, new MenuNamesRepository(Storage, auth.Sessions), Actions,
            new OrdersText(k => OrdersStrings.Table[k]),
            new OrdersMonitorOptions(false, true, true, true, false),
            ws is not null ? new WebSocketLiveFeed(ws) : null,
            (refresh, ct) => auth.Sessions.WriterTrustAsync(refresh, ct),
            () => auth.Sessions.CloudWsEnabled,
            null, null, log);
        // Autonomy callbacks read network state, the storage outlook and drain progress when
        // invoked, not at wiring time. Each switch of the network to online triggers a renewal.
        Autonomy = PosAutonomy.Create(auth, DeviceId, log);
        // When the sync runtime has a journal, its entries are signed with the autonomy station
        // signer.
        if (Sync.Journal is { } journal) journal.StationSigner = Autonomy.Signer();
        _storageForecast = new StorageForecast(Path.Combine(layout.Root, "storage-forecast.json"));
        Autonomy.Online = () => Network.IsOnline();
        Autonomy.Storage = () => _storageOutlook;
        Autonomy.Drain = () => _drainProgress.View(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), Network.IsOnline());
        Network.Online.Changed += online =>
        {
            if (online) Autonomy.KickRenew();
        };
        Autonomy.StartAutoRenew();
        // The LAN layer gets Autonomy.Active as a delegate, so it sees the current autonomy state
        // on each check.
        Lan = new PosLan(auth, layout, Sync, Monitor, log, () => Autonomy.Active);
        Orders.DocReader = Lan.ReadOrderDocAsync;
        Hall = HallPanelController.For(Monitor,
            new HallPanelData(
                new TablesRepository(Storage, auth.Sessions, null),
                new FloorPlanRepository(Storage, auth.Sessions, null),
                new ReservationsRepository(Storage, auth.Sessions, Sync.Signals, null),
                new TableStatusRepository(Storage, auth.Sessions, null)),
            m => log.Info("hall", m));
        // Shared by the receipts database and the guest directory as their on-disk cache location.
        var cacheDir = Path.Combine(layout.Root, "cache");
        // Settings text comes from ReadSettingsTextAsync, which throws IOException when neither
        // network nor local copy has the key. Failures are reported through the warning callback.
        TakingSettings = new TakingLocationSettings(
            async ct => await auth.Sessions.CurrentOwnerIdAsync(ct),
            async (key, ct) => await ReadSettingsTextAsync(key, ct),
            e => log.Warn("taking", "настройки точки", e),
            null);
        // This TablesRepository is a separate instance from the one handed to the hall panel. It
        // is used for table codes at startup.
        Tables = new TablesRepository(Storage, auth.Sessions, null);
        // If the ledger fails to open, ShiftLedger stays null, and every later use goes through a
        // null check, so the session runs without shift recording. Cancellation is not caught and
        // aborts construction.
        try { ShiftLedger = ShiftLedger.CreateDefault(layout.Root, null); }
        catch (Exception e) when (e is not OperationCanceledException) { log.Error("shift", "журнал смен не открылся", e); }
        // Only ShiftLedgerException is caught and logged. Any other exception from recording
        // escapes into the sync signal callback.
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
            Fiscal = new PosFiscalChannel(bridge.FiscalSaleAsync, bridge.FiscalStatusAsync, Hardware),
            ViewSettings = new ViewSettingsRepositorySource(new PosViewSettingsRepository(Storage, auth.Sessions)),
        };
        // A draft is first published to the LAN runtime, if one is bound, then sent on the socket,
        // if one exists. The channel counts as online when the socket is open or the LAN runtime
        // has peers.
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
        services.FormFactor = PosDeviceClass.Detect();
        services.PaymentUnreconciled = PosJournalPorts.PaymentUncertainOf(() => Sync.Engine);
        services.ShiftJournal = () => new ShiftJournalCommands(Shifts);
        services.ReceiptsJournal = () => Sync.Engine is not null ? ReceiptCommands : null;
        services.RefundSagas = RefundSagaStore.CreateDefault(layout.Root);
        services.SaleSagas = SaleSagaStore.CreateDefault(layout.Root);
        services.PaymentQueued = PosJournalPorts.PaymentQueuedOf(() => Sync.Engine);
        services.ShiftLedger = ShiftLedger;
        // Passes CloudReachable, so the controller treats station mode as offline even when the
        // network is up.
        services.IsOnline = CloudReachable;
        services.Copy = _copyPort;
        // Opens a receipts database per location on demand. It yields null when there is no owner
        // or no stored database.
        services.ReceiptsDb = (loc, ct) => OpenReceiptsDbAsync(auth, cacheDir, loc, ct);
        services.Guests = new GuestDirectory(
            ct => Task.FromResult(auth.Sessions.CloudWsEnabled),
            async ct => await auth.Sessions.CurrentOwnerIdAsync(ct),
            (bucket, key, ct) => auth.Sessions.Storage().GetBytesAsync(bucket, key, ct),
            Money,
            cacheDir);
        // Returns the cached permissions once StartAsync has loaded them. Before that it performs
        // a load, which also refreshes the working-set summary.
        services.Permissions = async ct => _permissions ?? await LoadPermissionsAsync(ct);
        // Offline references combine a device-derived prefix with a counter that persists in
        // prefs, so numbering continues across restarts on the same device.
        services.OfflineRefs = new OfflineRefIssuer(OfflineNumbering.DevicePrefix(DeviceId), new PrefsOfflineSeq(prefs));
        services.VoidPolicyOf = TakingSettings.PolicyOf;
        services.StationId = DeviceId;
        services.StationName = StationName;
        services.ReturnReasonsOf = TakingSettings.ReasonsOf;
        // Evaluated on each call. It uses the resolved current location and falls back to the
        // saved shift location.
        services.HomeLocationId = () => CurrentLocation?.Id ?? Prefs.ShiftLocationId;
        _services = services;
        Controller = new PosOrderController(services, new PosControllerOptions
        {
            Locale = Locale,
            Text = Text,
            OnError = (e, m) => log.Warn("pos", m, e),
        });
        // Each socket state change re-sends the KDS draft, since the channel's Online result
        // depends on the socket state.
        if (ws is not null) ws.StateChanged += _ => Controller.KickKdsDraft();
        StaffCredentials = new StaffCredentialsFlow(
            pin => Controller.VerifyPinAsync(pin, Life),
            badge => Controller.VerifyBadgeAsync(badge, Life),
            (t, p, tk) => Controller.SetStaffPinAsync(t, p, tk, Life),
            (t, b, tk) => Controller.SetStaffBadgeAsync(t, b, tk, Life),
            () => Staff.EmployeesAsync(Life));
        // The resolved location depends on the location list in Monitor.Orders, so a change raises
        // LocationsChanged and rebinds the LAN.
        Monitor.OrdersChanged += _ =>
        {
            LocationsChanged?.Invoke();
            BindLan();
        };
        // TakingLocationId feeds ResolveLocation. Settings for the new location are warmed without
        // awaiting, and then the LAN is rebound to the possibly changed location.
        Controller.Taking.Changed += t =>
        {
            TakingLocationId = t.Location?.Id;
            if (t.Location?.Id is { } locationId) TakingSettings.WarmAsync(locationId, CancellationToken.None);
            BindLan();
        };
        if (Sync.Journal is { } j) j.StatusChanged += OnJournalStatus;
    }

    public AuthServices Auth { get; }
    public PosPrefs Prefs { get; }
    public PosBridge Bridge { get; }
    public IHardwareCommands Hardware { get; }
    /// <summary>
    /// A new printer is built on each access. The predicate reports whether the monitor's WebSocket
    /// feed is currently open.
    /// </summary>
    public PrecheckPrinter SlipPrinter => new(Bridge.PrintAsync, Hardware,
        () => Monitor.FeedState == WsState.Open);
    public KktCopier KktCopier => new(Bridge.FiscalPrintDocAsync, Hardware,
        () => Monitor.FeedState == WsState.Open);

    public PrecheckText PrecheckText() => PrecheckText(GarvoraLanguage.Current);

    /// <summary>
    /// Strings are passed by position, so their order must match the PrecheckText constructor. The
    /// parameterless overload uses the current UI language.
    /// </summary>
    public PrecheckText PrecheckText(string lang)
    {
        string T(string key) => PosAppStrings.Table.Get(key, lang);
        return new PrecheckText(
            T("BillPaperTitle"), T("BillOrderLabel"), T("BillTableLabel"), T("BillPaperDate"),
            T("BillSubtotal"), T("BillDiscount"), T("BillServiceFee"), T("BillDeliveryFee"),
            T("BillTip"), T("BillTotal"), T("BillPaperNotFiscal"),
            T("BillReasonNoPrinter"), T("BillReasonRegisterNoText"), T("BillReasonNoBridge"),
            T("BillReasonOffline"), T("BillPackagingFee"));
    }
    public SupplierPayablesClient SupplierPayables => new(Money);
    public PosText Text { get; }
    public IS3Storing Storage { get; }
    public SyncRuntime Sync { get; }
    public PosAutonomy Autonomy { get; }
    public PosLan Lan { get; }
    /// <summary>
    /// Binds the LAN to the current location, or to the saved shift location. When Lan.Runtime is
    /// an instance not seen before, the controller's KDS kick is subscribed to its Changed event
    /// and fired once immediately.
    /// </summary>
    private void BindLan()
    {
        Lan.Bind(CurrentLocation?.Id ?? Prefs.ShiftLocationId);
        if (Lan.Runtime is { } k && !ReferenceEquals(k, _kdsDraftLan)) { _kdsDraftLan = k; k.Changed += Controller.KickKdsDraft; Controller.KickKdsDraft(); }
    }
    public RpcHttpTransport ShiftRpc { get; }
    public ShiftJournal Shifts { get; }
    public ReceiptsJournal ReceiptCommands { get; }
    public PosNetworkMonitor Network { get; }

    public WifiSignalMonitor WifiSignal { get; }

    /// <summary>
    /// Null is ignored. Only view settings for the location currently taking orders set the device
    /// log window, so settings loaded for other locations leave it unchanged.
    /// </summary>
    public void AttachDeviceLogs(DeviceLogs logs)
    {
        if (logs is null) return;
        Controller.ViewSettingsLoaded += (locationId, v) =>
        {
            if (Controller.Taking.Value.Location?.Id == locationId) logs.Configure(v.DeviceLogsMinutes);
        };
    }

    /// <summary>
    /// True only when the network is up and the session is not in station mode.
    /// </summary>
    public bool CloudReachable() => Network.IsOnline() && !StationMode.Value;

    public StaffApi StaffApi { get; }
    public MoneyPost Money { get; }
    public PosOrderController Controller { get; }

    /// <summary>
    /// Downloads the KDS settings for the current owner. On any failure other than cancellation it
    /// falls back to the locally held copy, and when neither has text the result is null.
    /// </summary>
    private async Task<KdsDraftConfig?> LoadKdsDraftConfigAsync(AuthServices auth, CancellationToken ct)
    {
        var bucket = auth.Sessions.Brand.DataBucket;
        var owner = await auth.Sessions.CurrentOwnerIdAsync(ct).ConfigureAwait(false);
        var key = PosViewSettingsRepository.KdsPath(owner);
        string? text;
        try { text = await Storage.DownloadTextAsync(bucket, key, ct).ConfigureAwait(false); }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            text = Storage.PeekText(bucket, key);
        }
        return text is null ? null : PosKdsLiveDraft.ParseConfig(text);
    }
    public StaffCredentialsFlow StaffCredentials { get; }
    public OrdersRepository Orders { get; }
    public LocationsRepository Locations { get; }
    public OrderActionsRepository Actions { get; }

    /// <summary>
    /// The configured register name wins. Otherwise it is the cleaned machine name, which may be
    /// null.
    /// </summary>
    private string? StationName => Prefs.RegisterName ?? ComputerName;

    public static string? ComputerName
    {
        get
        {
            // Yields null instead of throwing when the machine name cannot be read.
            try { return PosRegister.CleanName(Environment.MachineName); }
            catch (InvalidOperationException) { return null; }
        }
    }

    /// <summary>
    /// Saves the name and pushes the resulting station name to both the order actions register and
    /// the controller services. Passing null reverts to the machine name.
    /// </summary>
    public void SetRegisterName(string? name)
    {
        Prefs.RegisterName = name;
        var reg = StationName;
        Actions.Register = PosRegister.Of(DeviceId, reg);
        _services.StationName = reg;
    }

    public StaffRepository Staff { get; }
    public OrdersMonitorController Monitor { get; }

    public HallPanelController Hall { get; }
    /// <summary>
    /// True while in station mode. The copy port's view and CloudReachable read it, and
    /// ResumeCloudAsync clears it.
    /// </summary>
    public StateCell<bool> StationMode { get; } = new(false);

    public StateCell<StaffIdentity?> Me { get; } = new(null);
    public StateCell<WorkingSetSummary?> WorkingSet { get; } = new(null);
    /// <summary>
    /// Holds the last canonical read of the permissions file, set on each load that reaches the
    /// read.
    /// </summary>
    public CopyRead<PosPermissionsConfig?>? PermissionsSource { get; private set; }
    public StateCell<OperatorUiState> Operator { get; } = new(new OperatorUiState(null, null));
    public StateCell<SyncStatus> SyncStatus { get; } = new(new SyncStatus());
    public StateCell<IReadOnlyList<SyncQueueItem>> SyncItems { get; } = new(Array.Empty<SyncQueueItem>());
    public StateCell<PosSyncHealth.Snapshot?> SyncHealth { get; } = new(null);

    public StateCell<string?> Flash { get; } = new(null);

    public TakingLocationSettings TakingSettings { get; }
    public TablesRepository Tables { get; }

    public string? TakingLocationId { get; set; }

    public event Action? LocationsChanged;

    public string Locale => GarvoraLanguage.Current;

    public IReadOnlyList<LocationInfo> AllLocations => Monitor.Orders.Locations;

    public LocationInfo? Location(string id) => AllLocations.FirstOrDefault(l => l.Id == id);

    public string NoLocationText(string fallback) => Locations.EmptyReason(Monitor.Orders.Locations.Count) switch
    {
        StaffLocationsEmpty.NoLocations => UiStrings.StaffNoLocations,
        StaffLocationsEmpty.Failed => UiStrings.StaffLocationsFailed,
        _ => fallback,
    };

    /// <summary>
    /// Combines the taking location, the saved shift location, the monitor's filter and the known
    /// locations. CurrentLocation keeps only the Resolved case and is null for any other outcome.
    /// </summary>
    public ShiftLocationResolution ResolveLocation() =>
        ShiftLocationResolution.Resolve(TakingLocationId, Prefs.ShiftLocationId, Monitor.Orders.LocationFilter, AllLocations);

    public LocationInfo? CurrentLocation => (ResolveLocation() as ShiftLocationResolution.Resolved)?.Location;

    /// <summary>
    /// Yields an empty string when the id is not among the known locations.
    /// </summary>
    public string CurrencyOf(string locationId) => Location(locationId)?.Currency ?? "";

    public PosPermissionsConfig? Permissions => _permissions;

    /// <summary>
    /// True for a signed-in owner or manager, or when the PIN operator's role is manager.
    /// </summary>
    public bool CanHallAdmin => Me.Value?.Role is "owner" or "manager" || Operator.Value.Operator?.Role == "manager";

    public CancellationToken Life => _life.Token;

    public ICoreLog Log => _log;

    public string DataRoot { get; }

    public string DeviceId { get; }

    public ShiftLedger? ShiftLedger { get; }

    /// <summary>
    /// A failed identity read is logged and startup continues with Me left null. Permissions are
    /// then loaded and applied before sync is told the identity changed. Table codes and
    /// first-order setup run in StartTakingAsync, and StartAsync does not wait for it.
    /// </summary>
    public async Task StartAsync()
    {
        Network.Start();
        WifiSignal.Start();
        await _copyPort.BindCurrentAsync();
        await Sync.StartAsync();
        await Monitor.StartAsync(Locale);
        try
        {
            var me = await Staff.IdentityAsync(_life.Token);
            Me.Value = me;
            Monitor.SetMySub(me.Sub);
            Monitor.ActingStaff = new CancelledBy(me.Sub, me.Name);
        }
        catch (Exception e) when (e is not OperationCanceledException) { _log.Warn("session", "не удалось прочитать сотрудника", e); }
        _permissions = await LoadPermissionsAsync(_life.Token);
        RecomputePermissions();
        await Sync.OnIdentityChangedAsync();
        Sync.Kick();
        Autonomy.KickRenew();
        await PublishSyncAsync();
        Bridge.ProbeLocalAsync(_life.Token);
        BindLan();
        Lan.RefreshOverlayAsync();
        _ = StartTakingAsync();
        // Not awaited, so resuming interrupted sales runs alongside the rest of the session. Its
        // own errors are logged inside it.
        ResumeSalesAsync();                 // прерванные продажи из реестра
    }

    /// <summary>
    /// Leaves station mode and repeats StartAsync's identity, permission and sync steps against the
    /// cloud. It refreshes the monitor and LAN overlay instead of starting them again.
    /// </summary>
    public async Task ResumeCloudAsync()
    {
        StationMode.Value = false;
        await _copyPort.BindCurrentAsync();
        try
        {
            var me = await Staff.IdentityAsync(_life.Token);
            Me.Value = me;
            Monitor.SetMySub(me.Sub);
            Monitor.ActingStaff = new CancelledBy(me.Sub, me.Name);
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            _log.Warn("session", "не удалось прочитать сотрудника", e);
        }
        _permissions = await LoadPermissionsAsync(_life.Token);
        RecomputePermissions();
        await Sync.OnIdentityChangedAsync();
        Sync.Kick();
        Autonomy.KickRenew();
        await PublishSyncAsync();
        Monitor.RefreshAsync();
        Lan.RefreshOverlayAsync();
    }

    private async Task ResumeSalesAsync()
    {
        try
        {
            // Logs only when at least one receipt was resent. Errors other than cancellation are
            // logged, not rethrown.
            var n = await Controller.ResumeSalesAsync(_life.Token);
            if (n > 0) _log.Info("sale", $"досланы чеки реестра прерванных продаж: {n}");
        }
        catch (Exception e) when (e is not OperationCanceledException) { _log.Warn("sale", "досылка чеков прерванных продаж", e); }
    }

    private async Task StartTakingAsync()
    {
        try
        {
            // A failure to fetch table codes is logged, and order taking still starts below.
            var codes = await Tables.FetchTableCodesAsync(null, _life.Token);
            Controller.SetTableCodes(codes);
        }
        catch (Exception e) when (e is not OperationCanceledException) { _log.Warn("taking", "коды столов", e); }

        // Waits up to 40 × 200 ms, about 8 seconds, for the location list to fill. If the session
        // is cancelled during the wait, it returns without starting an order.
        try { for (var i = 0; i < 40 && AllLocations.Count == 0; i++) await Task.Delay(200, _life.Token); }
        catch (OperationCanceledException) { return; }
        // An order already in progress is left as is. Otherwise a new order starts at the resolved
        // location, or at the saved shift location if none resolves.
        if (Controller.Taking.Value.Active) return;
        var rl = ResolveLocation() as ShiftLocationResolution.Resolved;
        var locId = rl?.Location.Id ?? Prefs.ShiftLocationId;
        Controller.StartNewOrder(null, locId);
    }

    /// <summary>
    /// When the read yields no value, or any non-cancellation error occurs, the previously loaded
    /// permissions are kept, or role defaults from Parse(null) on the first load. The finally block
    /// refreshes the working-set summary even on cancellation.
    /// </summary>
    private async Task<PosPermissionsConfig?> LoadPermissionsAsync(CancellationToken ct)
    {
        try
        {
            var owner = await Auth.Sessions.CurrentOwnerIdAsync(ct).ConfigureAwait(false);
            var read = await PosCanonRead.ReadAsync(
                Storage, Auth.Sessions.Brand.DataBucket, PosPermissions.PathOf(owner),
                empty: PosPermissions.Parse(null),
                parse: PosPermissions.Parse,
                ct: ct).ConfigureAwait(false);
            PermissionsSource = read;
            var value = read.Value;
            if (value is null)
            {
                _log.Warn("session", $"права ролей: ни сети, ни копии — {(_permissions is null ? "умолчания ролей" : "прежние права")}", read.Error);
                value = _permissions ?? PosPermissions.Parse(null);
            }
            return value;
        }
        catch (Exception e) when (e is not OperationCanceledException) { _log.Warn("session", "права ролей", e); return _permissions ?? PosPermissions.Parse(null); }
        finally
        {
            await RefreshWorkingSetAsync();
        }
    }

    private async Task<string?> ReadSettingsTextAsync(string key, CancellationToken ct)
    {
        var read = await CanonRead.ReadAsync(Storage, Auth.Sessions.Brand.DataBucket, key, null, ct);
        // A missing key becomes an IOException so that the taking-settings warning callback
        // reports it.
        if (read.State == CopyState.Missing) throw new IOException("настройки точки: ни сети, ни копии");
        return read.Text;
    }

    /// <summary>
    /// Logs damage only when the summary turns damaged, so repeated refreshes of an already damaged
    /// set stay quiet. Errors leave the previous summary in place.
    /// </summary>
    public async Task RefreshWorkingSetAsync()
    {
        try
        {
            var identity = await CacheIdentity.CurrentAsync(new PosSessionView(Auth.Sessions, () => StationMode.Value));
            var summary = WorkingSetSummary.Of(await _copyPort.WorkingSetsAsync(), identity?.Key());
            if (summary?.Damaged == true && WorkingSet.Value?.Damaged != true)
                _log.Warn("local-copy", "рабочий набор точки повреждён — касса работает по предыдущему целому поколению");
            WorkingSet.Value = summary;
        }
        catch (Exception e) when (e is not OperationCanceledException) { _log.Warn("local-copy", "сводка рабочего набора", e); }
    }

    public void RecomputePermissions()
    {
        // The PIN operator's role takes precedence over the signed-in staff role. A blank or
        // absent role clears the permissions.
        var role = Operator.Value.Operator?.Role ?? Me.Value?.Role;
        Operator.Update(o => o with
        {
            Permissions = string.IsNullOrWhiteSpace(role) ? null : PosPermissions.Of(role!, _permissions),
        });
    }

    /// <summary>
    /// The controller learns the operator before permissions are recomputed from that operator's
    /// role.
    /// </summary>
    public void SetOperator(PinOperator op)
    {
        Operator.Update(o => o with { Operator = op });
        Controller.SetActiveOperator(op);
        RecomputePermissions();
    }

    public void ShowFlash(string text) => Flash.Value = text;

    /// <summary>
    /// The status argument is unused; PublishSyncAsync reads Sync.Status itself. Neither call is
    /// awaited.
    /// </summary>
    private void OnJournalStatus(SyncStatus status)
    {
        PublishSyncAsync();
        Lan.OnJournalChangedAsync();
    }

    private async Task PublishSyncAsync()
    {
        var st = Sync.Status;
        // Example: if Waiting drops from 5 to 3 and no sign-in is required, the reply time is
        // stamped. Equal or higher counts leave it unchanged.
        if (st.Waiting < SyncStatus.Value.Waiting && !st.AuthRequired) _journalReplyAt = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        SyncStatus.Value = st;
        _drainProgress.Observe(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), st.Waiting);
        IReadOnlyList<CommandRecord>? records = null;
        if (Sync.Journal is { } j)
        {
            try
            {
                // If the snapshot fails, SyncItems keeps its last value and the health summary
                // gets null records.
                records = await j.SnapshotAsync();
                SyncItems.Value = SyncQueueView.Items(records);
            }
            catch (Exception e) when (e is not OperationCanceledException) { _log.Warn("sync", "снимок журнала", e); }
        }
        PublishSyncHealth(records, st);
    }

    public Task RefreshSyncHealthAsync() => PublishSyncAsync();

    private void PublishSyncHealth(IReadOnlyList<CommandRecord>? records, SyncStatus status)
    {
        // Each input is gathered in its own guard, so one failing source only blanks its part of
        // the summary. The runtime window stays at "none" when autonomy has no station readiness.
        var mode = "none"; PosSyncHealth.Window runtimeWindow = new(mode, null, null);
        try
        {
            var rd = Autonomy.Station?.Readiness();
            if (rd is not null)
                runtimeWindow = PosSyncHealth.WindowOf(rd.Provisioned && !rd.DeviceRevoked, rd.BundleExp, rd.BundleSyncUntil, rd.ClockUncertain.Length > 0);
        }
        catch (Exception e) when (e is not OperationCanceledException) { _log.Warn("sync", "готовность автономии для сводки", e); }
        long? free = null;
        // Free space is measured on the drive holding the data root. Path or access errors leave
        // it null without logging.
        try { free = new DriveInfo(Path.GetPathRoot(Path.GetFullPath(_dataRoot))!).AvailableFreeSpace; }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or ArgumentException) { }
        IReadOnlySet<string>? bridgeHeld = null;
        try { bridgeHeld = Lan.Runtime?.BridgeHeld(); } catch (Exception e) when (e is not OperationCanceledException) { _log.Warn("sync", "мост точки для сводки", e); }
        var now = DateTimeOffset.UtcNow; var nowMs = now.ToUnixTimeMilliseconds();
        long? storage = null;
        // A new sample is recorded only when the forecast is due and both the directory size and
        // the free space are known. Otherwise storage stays null. The outlook is recomputed on
        // every publish either way.
        try { if (_storageForecast.Due(nowMs)) { var data = StorageForecast.DirectorySize(_dataRoot); if (data is { } d && free is { } f) { storage = d; _storageForecast.Record(new StorageSample(nowMs, d, f)); } }
              _storageOutlook = _storageForecast.Outlook(nowMs, free, storage); } catch (Exception e) when (e is not OperationCanceledException) { _log.Warn("sync", "прогноз места", e); }
        SyncHealth.Value = PosSyncHealth.FromJournal(
            records,
            status,
            now.ToUnixTimeMilliseconds(),
            CurrentLocation?.Id ?? Prefs.ShiftLocationId,
            DeviceId,
            "windows",
            bridgeHeld,
            _journalReplyAt,
            runtimeWindow,
            PosSyncHealth.StorageOf(free, _storageOutlook?.NeedBytes));
    }

    /// <summary>
    /// Quarantined items are acknowledged and conflicts resolved. Any other kind is a no-op that
    /// reports false.
    /// </summary>
    public Task SyncAcknowledgeAsync(SyncQueueItem item) => SyncActionAsync(j => item.Kind switch
    {
        SyncQueueKind.Quarantined => j.AcknowledgeAsync(item.OperationId),
        SyncQueueKind.Conflict => j.ResolveConflictAsync(item.OperationId),
        _ => Task.FromResult(false),
    });
    /// <summary>
    /// After the retry, sync is kicked so the entry is attempted right away instead of at the next
    /// scheduled pass.
    /// </summary>
    public Task SyncRetryAsync(SyncQueueItem item) => SyncActionAsync(async j =>
    {
        var ok = await j.RetryNowAsync(item.OperationId);
        Sync.Kick();
        return ok;
    });

    public Task SyncDiscardAsync(SyncQueueItem item) => SyncActionAsync(j => j.DiscardQuarantinedAsync(item.OperationId));

    /// <summary>
    /// Does nothing when there is no journal. Failures of the action and of the refresh are logged
    /// separately, and the sync state is republished afterwards in every case except cancellation.
    /// </summary>
    private async Task SyncActionAsync(Func<CommandJournal, Task<bool>> action)
    {
        if (Sync.Journal is not { } j) return;
        try { await action(j); } catch (Exception e) when (e is not OperationCanceledException) { _log.Warn("sync", "действие с записью журнала", e); }
        try { await j.RefreshAsync(); } catch (Exception e) when (e is not OperationCanceledException) { _log.Warn("sync", "обновление журнала", e); }
        await PublishSyncAsync();
    }

    /// <summary>
    /// A blank owner or a not-found error gives null, meaning no receipts database. Other storage
    /// errors propagate to the caller.
    /// </summary>
    private static async Task<IReceiptsDb?> OpenReceiptsDbAsync(
        AuthServices auth, string cacheDir, string locationId, CancellationToken ct)
    {
        var owner = await auth.Sessions.CurrentOwnerIdAsync(ct);
        if (string.IsNullOrWhiteSpace(owner)) return null;
        byte[]? bytes;
        try { bytes = await auth.Sessions.Storage().GetBytesAsync("db.receipts.example",
                SqliteReceiptsDb.KeyOf(owner, locationId), ct); }
        catch (Exception e) when (StorageErrors.IsNotFound(e)) { return null; }
        return SqliteReceiptsDb.FromBytes(bytes, cacheDir, locationId);
    }

    /// <summary>
    /// Reads the per-owner orders aggregate straight from auth storage in the brand's data bucket,
    /// skipping the copying Storage.
    /// </summary>
    private async Task<string?> ReadAggregateDirectAsync(CancellationToken ct)
    {
        var brand = await Auth.Sessions.BrandAsync(ct);
        var owner = await Auth.Sessions.CurrentOwnerIdAsync(ct);
        return await Auth.Storage.DownloadTextAsync(
            brand.DataBucket, "users/" + owner + "/orders.user.json", ct);
    }

    /// <summary>
    /// Skipped when offline or when there is no sync engine. The drain is capped at 10 seconds;
    /// WaitAsync's timeout stops the waiting, not the drain itself. Timeout, IO and
    /// invalid-operation errors are logged, and others propagate.
    /// </summary>
    public async Task DrainBeforeSignOutAsync()
    {
        if (!Network.IsOnline() || Sync.Engine is not { } e) return;
        try { await e.DrainOnceAsync().WaitAsync(TimeSpan.FromSeconds(10)); }
        catch (Exception x) when (x is TimeoutException or IOException or System.InvalidOperationException)
        { _log.Warn("sync", "досылка перед выходом", x); }
    }

    /// <summary>
    /// The token is cancelled first so in-flight work sees cancellation before its owners are
    /// disposed. The token source itself is disposed last.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        await _life.CancelAsync();
        Network.Dispose();
        WifiSignal.Dispose();
        await Controller.DisposeAsync();
        await Monitor.DisposeAsync();
        await Lan.DisposeAsync();
        await Autonomy.DisposeAsync();
        Sync.Dispose();
        ShiftLedger?.Dispose();
        _copy.Dispose();
        _life.Dispose();
    }

    /// <summary>
    /// Adapts the prefs counter to IOfflineSeqCounter, returning each next number synchronously as
    /// a completed task.
    /// </summary>
    private sealed class PrefsOfflineSeq : IOfflineSeqCounter
    {
        private readonly PosPrefs _prefs;
        public PrefsOfflineSeq(PosPrefs prefs) => _prefs = prefs;
        public Task<int> NextAsync() => Task.FromResult(_prefs.NextOfflineSeq());
    }

}
