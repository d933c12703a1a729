/*
 * Backs part of the order-taking screen: the design panel's queries, the appointment-visit picker,
 * and the tile-arrange mode with its deferred tile-order saving. The design queries read the
 * current `_ui` snapshot (categories, quick tiles, location) and the session, and build reference
 * lists for the panel. The picker keeps its state in one `AppointmentPick` object, shows a dialog,
 * and hands the chosen reservation to `OpenVisitAsync`, which routes each visit outcome to a flash
 * message or a web checkout page. Arrange mode is exposed as one command handler made of four
 * callbacks. `TileOrderNow` reconciles a locally pending tile order with the screen's order, and
 * `Arranged` applies that order to the menu area.
 */
using Garvora.Core.Models;
using Garvora.Core.Support;
using Garvora.Orders.Bill;
using Garvora.Orders.Hall;
using Garvora.Orders.Taking;
using DravaTra.App.Design.Library;
using DravaTra.App.Session;
using DravaTra.App.Ui;
using DravaTra.Catalog;
using DravaTra.Controller;
using DravaTra.Design.Look;
using DravaTra.Design.Model;
using DravaTra.Hall.Waitlist;
using DravaTra.Host;
using DravaTra.Money;
using DravaTra.Money.PayLink;
using DravaTra.OrderKitchen;
using DravaTra.OrderLifecycle;
using DravaTra.Scan;
using DravaTra.Service.Arrange;
using DravaTra.Service.Appointments;
using DravaTra.Service.Keypad;
using DravaTra.Service.KitchenPause;
using DravaTra.Service.LastCaller;
using DravaTra.Service.Parcels;
using DravaTra.Service.QuickMenu;
using DravaTra.Service.Upsell;
using DravaTra.Service.WebLinks;
using DravaTra.ShiftTasks;
using DravaTra.Taking;
using DravaTra.TimeClock;
using Garvora.UI.Controls;
using Garvora.UI.Strings;
using System.Net.Http;
using Ux = DravaTra.App.Ui.Ux;
using Garvora.UI.Input;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace DravaTra.App.Screens;

public sealed partial class OrderTakingView : UserControl
{
    private const int TileOrderSaveDelayMs = 800;
    /// <summary>
    /// Arrange mode is on when true. It is set only by `ArrangeRun` and cleared only by
    /// `DisarmArrange`.
    /// </summary>
    private bool _arrangeOn;
    private string _arrangePicked;
    /// <summary>
    /// Location id paired with the tile order held locally for it. `TileOrderNow` ignores it when
    /// the id differs from the current location.
    /// </summary>
    private (string, IReadOnlyList<string>)? _tileLocal;
    /// <summary>
    /// Location whose pending entry was last read from `TilePending`, so the disk is read again
    /// only after the location changes.
    /// </summary>
    private string _tilePendingChecked;
    /// <summary>
    /// While this timer is enabled, `TileOrderNow` keeps the local order. `DisarmArrange` stops it
    /// and flushes the order immediately.
    /// </summary>
    private DispatcherTimer _tileOrderTimer;
    private PosTileOrderWriter _tileWriter;
    private PosTileOrderPending _tilePending;
    private bool _tileNetWired;
    /// <summary>
    /// While a save is in flight, `TileOrderNow` keeps the local order even if it matches the
    /// screen's order.
    /// </summary>
    private bool _tileSaving;
    private (string, Point)? _dragFrom;
    private string _dragBefore;
    private bool _dragDropped;
    private const double ArrangeDragSlop = 10;
    private const double ArrangeEdge = 48;
    private const double ArrangeEdgeStep = 16;
    private const int CategoryOrderSaveDelayMs = 600;
    private const string CategoryDragFormat = "garvora.pos.category";
    private string _catPicked;
    private string _catFocus;
    private PosCategoryOrderLocal _catLocal;
    private PosCategoryOrderSync _catSync;
    private DispatcherTimer _catTimer;
    private bool _catSaving;
    private bool _catNetWired;
    private string _catRetryChecked;
    private CategoryOrderSaveKind? _catLast;
    private (string, Point)? _catDragFrom;
    private string _catDragBefore;
    private bool _catDragDropped;
    private int _catRev;
    private (string, int, IReadOnlyList<CategoryOrderChange>, IReadOnlyDictionary<string, IReadOnlyList<string>>)? _catDisk;
    private (string, IReadOnlyDictionary<string, IReadOnlyList<string>>, IReadOnlyDictionary<string, IReadOnlyList<string>>)? _catHeld;
    private (TakingUi, string, TakingUi)? _catMemo;
    private const string GripTag = "pos-category-grip:";
    private bool _advanceBusy;
    private (string Loc, IReadOnlyList<string> Methods, DateTime At, bool Loading)? _bnpl;
    private PosGiftCardLoadModel _gcLoad;
    private (string, DateTime, bool)? _folioRead;
    private bool _hotelWired;
    private PosKeypadStore _keypadStore;
    private PosKeypadMatcher _keypadMatcher;
    private (PosKitchenSetup Setup, DateTime Loaded, bool Busy)? _kitchen;
    private PosLayawayModel _layModel;
    private bool _layOpen;
    private TaskCompletionSource<LayawayDepositDone> _layWait;
    private IReadOnlyDictionary<string, string> _lsNames;
    private int _lsPerformers;
    private string _lsRosterFor;
    private PosMembershipSaleModel _mbs;
    private bool _mbsOpen;
    private readonly HashSet<string> _orMarked = [];
    private (string Order, PayLinkView? View, DateTime At, bool Fetching)? _payLink;
    private string _payLinkWhy;
    private bool _itemInfoArmed;
    private (string, CustomerCredit, bool, DateTime, bool)? _credit;
    private PosQuickMenuWriter _qmWriter;
    private bool _stickyWatch;
    private PosSchoolPayModel _schoolPay;
    private bool _itemCardsWatch;
    private int _pqWaiting;
    private DateTime _pqPolledAt;
    private bool _pqPolling;
    private bool _adForbidden;
    private bool _serviceHooked;
    private PosTimeClockFlow _timeClock;
    private PosShiftTasksFlow _shiftTasks;
    private int? _shiftTasksShown;
    private PosTaxFreeModel _taxFree;
    private Action _trainingChanged;
    private bool _trainingBusy;
    private WaitlistSummary _waitlistShown;
    private bool _waitlistSubscribed;
    private (object, PosDesignHostState)? _designCache;
    private PosEqualSplitPay _equalPay;
    private KitchenPauseClient _kpClient;
    private DateTimeOffset _kpPolledAt;
    private bool _kpPolling;
    private string _lcNoJournalLocation;
    private LastCallerClient _lcClient;
    private bool _lcOutcomeSending;
    private bool _savingBill;
    private PosBirthdayGiftModel _bdayModel;
    private string _bdayOrderKey;
    private bool _chipTargetWired;
    private const string OtherKey = "\u0001other";
    private IReadOnlyList<PosCommandHandler> _commandHandlers;
    private bool _refreshing;
    private (bool, bool) _shiftCommandInputs;
    private OrdersInputs _ordersInputs;
    private const double TopMaxShare = 0.6;
    private const double TopMinHeight = 64;
    private const double ShortHeight = 560;
    private const double TopMaxShareShort = 0.45;
    private const double BarExtrasShareShort = 0.25;
    private readonly PosShell _shell;
    private readonly PosTaking _taking;
    private readonly ContentControl _head = new() { IsTabStop = false, Focusable = false };
    private FrameworkElement _headLine;
    private readonly ContentControl _top = new() { IsTabStop = false, Focusable = false };
    private readonly ContentControl _menu = new() { IsTabStop = false, Focusable = false };
    private readonly ContentControl _menuNumpad = new() { IsTabStop = false, Focusable = false };
    private readonly ContentControl _side = new() { IsTabStop = false, Focusable = false };
    private readonly ContentControl _bar = new() { IsTabStop = false, Focusable = false };
    private readonly Border _sideBorder;
    private readonly Grid _body = new();
    private readonly DockPanel _menuPane = new();
    private PosTakingLayout _lay;
    private ColumnDefinition _ticketColumn;
    private readonly DispatcherTimer _searchTimer = new() { Interval = TimeSpan.FromMilliseconds(250) };
    private readonly DispatcherTimer _scheduleTimer = new() { Interval = TimeSpan.FromSeconds(30) };
    private TakingUi _ui = new();
    private bool _renderQueued;
    private bool _wide;
    private const long SlowRenderMs = 120;
    private Func<TakingUi, TakingUi> _designView;
    private bool _printingBill;
    private string _foreignAsking;
    private (bool, bool, bool, bool)? _geomKey;
    private readonly PosQtyEntry _qtyEntry = new();
    private readonly PosQtyArm _qtyArm = new();
    private readonly ScanTonePlayer _scanTones = new(PlayScanWav);
    private bool _qtyApplying;
    private bool _keyTaken;
    private const string KeyboardGlyph = "\uE765";
    private string _lineMoreId;
    private readonly TextBox _search;
    private bool _searchOpen;
    private string _query = "";
    private string _activeCatId = "";
    private bool _subtree;
    private TakingMenuArea _area;
    private MenuKey _menuKey;
    private (IReadOnlyList<CdnCategory> Tree, IReadOnlyDictionary<string, string> Index)? _searchIndex;
    private ItemOptionsView _options;
    private readonly Dictionary<string, Action<double>> _qtySinks = [];
    private IReadOnlyDictionary<string, double> _shownQty;
    private ScrollViewer _menuScroll;
    private MenuKey _menuView;
    private IReadOnlyList<CdnCategory> _prefetched;
    private int _listCols;
    private double _tileW;
    private double _tileK;
    private bool _tileDark;
    private const double MenuScrollBarAllowance = 18;
    private Grid _searchBox;
    private bool _searchPadded;
    private int? _searchRefocus;
    private string _searchPick;
    private readonly Dictionary<string, List<Control>> _pickTargets = [];
    private long _menuGeneration;
    private List<(string, Action<double>)> _sinkScope;
    private readonly Dictionary<UIElement, List<(string, Action<double>)>> _rowSinks = [];
    private readonly Dictionary<string, double> _virtualShapes = [];
    internal const double TileNameLeading = 1.35;
    private TextBlock _clock;
    private DispatcherTimer _clockTimer;
    private TextBlock _searchHint;
    private DispatcherTimer _searchHintTimer;
    private bool _searchHintWired;
    private IReadOnlyList<TicketLine> _hintLines;
    private string _hintTicket;
    private TakingMenuPanel.LastAdded _lastAdded;
    private UIElement _searchLupa;
    private TextBox _numField;
    private DateTime? _numFieldLeft;
    private PosNumpadPad _numpadMenu;
    private PosNumpadPad _numpadTicket;
    private Popup _numpadPopup;
    private PosNumpadPad _numpadPopupPad;
    private TextBox _numpadDismissedFor;
    private int? _quickActive;
    private string _quickStartKey;
    private string _quickSig;
    private TextBox _tabName;
    private bool _syncingTab;
    private string _staleHiddenKey;
    private PosSharedSave.Plan _sharedPlan;
    private PosItemStopWriter _stopWriter;
    private (PosScreenView, double, bool, PosScreenView)? _scrFit;
    private (bool, bool, string)? _rowsFit;
    private PosStopListUi _stopUi;
    private PosStopListSheet _stopSheet;
    private readonly TextBox _orderNotes;
    private readonly DispatcherTimer _undoTimer = new() { Interval = TimeSpan.FromSeconds(5) };
    private bool _syncingNotes;
    private IReadOnlyDictionary<string, IReadOnlyList<string>> _allergyMatches;
    private (TicketLine, int)? _undo;
    private TicketSheetView _ticketSheet;
    private string _selectedLineId;
    private bool _sentExpanded;
    private DockPanel _ticketPane;
    private TextBlock _ticketTitle;
    private Border _ticketBodyFrame;
    private readonly ContentControl _ticketDock = new() { IsTabStop = false, Focusable = false };
    private TicketBodyParts _ticketParts;
    private TicketRowRecycler<TicketLine, TicketLineRowView> _lineRowsCache;
    private (TicketLine[], bool, bool, string, string, CoursingSettings, UIElement)? _sentCache;
    private string _renderSelectedId;
    private ScrollViewer _barExtras;
    private const double BarExtrasMin = 96;
    private StackPanel _orderNotesField;
    private string _orderNotesFieldLabel;
    private (object UiToken, PosListLook Look)? _linesLook;
    internal const double LineRemoveGap = 16;
    private DispatcherTimer _tableTimerTick;
    private TextBox _tipInput;
    private bool _headerMore;
    private bool _compositionOpen;
    private bool _extrasOpen;
    private bool _upsellOpen;
    private int _upsellFoldCount;
    private const double Gap = 8;
    private const double DockGap = 8;
    private PosStockSnapshotRepository _stockRepo;
    private PosStockSnapshotRepository.Result _stock;
    private InventoryIndex _stockIndex;
    private string _stockLoc;
    private DispatcherTimer _stockTimer;
    private bool _stockLoading;
    private IReadOnlyList<UpsellSuggestion> _upsell;
    private UpsellAnchor _upsellAnchor;
    private IReadOnlyDictionary<string, double> _upsellSeen;
    private CopurchaseClient _copurchase;
    private string _upsellTicket;
    private (string, IReadOnlyList<string>, DateTime, bool)? _qrProviders;

    /// <summary>
    /// The design panel labels elements with the same text as the screen's command buttons.
    /// </summary>
    internal string DesignLabel(string id) => CommandLabel(id);

    internal bool DesignDrawable(string id)
    {
        // Ids missing from the sale catalog are never drawable. Commands also need support and a
        // non-null state in the current command context.
        var e = PosDesignCatalog.SaleElement(id);
        if (e is null) return false;
        if (e.Kind == "command") return PosScreenCommands.IsSupported(id) && PosScreenCommands.State(id, CommandContext()) is not null;
        // Non-command elements must be drawn blocks. A label equal to the raw id makes them not
        // drawable.
        return PosDesignLibraryRules.DrawnBlocks.Contains(id) && CommandLabel(id) != id;
    }

    /// <summary>
    /// Lists every category. Items are deduplicated by id in category order, so an item in
    /// categories A and B appears once with group A. Quick tiles are titled from the tile and its
    /// product name; an empty title falls back to the tile id.
    /// </summary>
    internal PosDesignCbRefs DesignButtonRefs()
    {
        var items = new List<PosDesignCbRef>();
        var cats = new List<PosDesignCbRef>();
        var seen = new HashSet<string>(StringComparer.Ordinal);
        foreach (var c in _ui.Categories)
        {
            cats.Add(new PosDesignCbRef(c.Id, c.Name, null));
            foreach (var i in c.Items)
                if (seen.Add(i.Id)) items.Add(new PosDesignCbRef(i.Id, i.Name, c.Name));
        }
        var pinned = new List<PosDesignCbRef>();
        foreach (var (tid, t) in _ui.View.QuickTiles)
        {
            // A tile whose item is not on the menu gets an empty product name, which
            // `PosQuickTiles.Title` receives as is.
            var product = MenuItemById(t.ItemId);
            var name = PosQuickTiles.Title(t, product?.Name ?? "", Ctl.QuickTileNames);
            pinned.Add(new PosDesignCbRef(tid, string.IsNullOrEmpty(name) ? tid : name, null));
        }
        return new PosDesignCbRefs(items, cats, pinned, null, false);
    }

    // Ссылки веб-страниц точки для панели конструктора: без точки — пустой список, при отмене или
    // ошибке чтения — null.
    internal async Task<IReadOnlyList<PosDesignCbRef>> DesignLinksAsync()
    {
        // Prefers the location of the rendered screen and falls back to the session's current
        // location.
        var locId = _ui.Location?.Id ?? Session.CurrentLocation?.Id;
        if (locId is null) return Array.Empty<PosDesignCbRef>();
        try
        {
            // Builds a new repository on each call and reads with the session lifetime token, so
            // ending the session cancels the read.
            var set = await new PosWebLinksRepository(Session.Storage, Session.Auth.Sessions, null).ReadAsync(locId, Session.Life);
            // подпись ссылки, без неё — сам адрес; адрес идёт и третьим полем
            return [.. set.Links.Select(l => new PosDesignCbRef(l.Id, string.IsNullOrWhiteSpace(l.Label) ? l.Url : l.Label, l.Url))];
        }
        catch (OperationCanceledException)
        {
            return null;
        }
        catch (Exception e) when (e is HttpRequestException or IOException or GarvoraCoreException)
        {
            // Only HTTP, IO and core exceptions are turned into null; any other exception
            // propagates to the caller.
            return null;
        }
    }

    /// <summary>
    /// Null when the screen has no location yet.
    /// </summary>
    internal string DesignBusinessType => _ui.Location?.BusinessType;

    /// <summary>
    /// Rebuilt on every access, so a locale change takes effect on the next call.
    /// </summary>
    private PosAppointmentTexts ApptTexts => PosAppointmentTexts.ForLocale(Session.Locale);

    private async Task AppointmentPickAsync()
    {
        // The location comes from the screen or the session; with neither, the picker does not
        // open.
        var pick = new AppointmentPick
        {
            Owner = this,
            Texts = PosPaymentCommandsTexts.ForLocale(Session.Locale),
            Location = _ui.Location ?? Session.CurrentLocation,
        };
        if (pick.Location is null) return;
        // The zone comes from the point's timezone rule, which may be null when the point has no
        // rules.
        pick.Zone = PosAppointmentCheckout.Zone(pick.Location.PointRules?.Timezone);
        pick.Categories = _ui.Categories;
        // Resets the results, selection and dialog so this picker session starts empty.
        pick.Visits = null;
        pick.Staff = Array.Empty<EmployeeEntry>();
        pick.Failed = false;
        pick.Picked = null;
        pick.Dialog = null;
        pick.Search = Ux.Input(Ux.Id("pos-appointment-search"), pick.Texts.VisitSearch, "", false, false, 80, null);
        pick.Body = new ContentControl { IsTabStop = false, Focusable = false };
        pick.Search.TextChanged += pick.SearchChanged;
        // `Render` and `Load` run before `Dialog` is assigned, so they see `Dialog` as null.
        pick.Render();
        pick.Load();
        pick.Dialog = new GarvoraDialog
        {
            Title = "🕑 " + pick.Texts.VisitTitle,
            Content = Ux.Column(8, pick.Search, pick.Body),
            ShowSecondary = false,
            PrimaryText = UiStrings.Close,
            PrimaryTestId = "pos-appointment-close",
        };
        // The dialog has only a Close button. The visit opens only when `ShowAsync` returns true
        // and `Picked` is non-null.
        if (!await GarvoraDialogs.ShowAsync(this, pick.Dialog.TestId("pos-appointment-picker")) || pick.Picked is null) return;
        await OpenVisitAsync(pick.Picked, pick.Location, pick.CatalogHit, pick.Staff);
    }

    private sealed partial class AppointmentPick
    {
        internal OrderTakingView Owner;
        internal PosPaymentCommandsTexts Texts;
        internal LocationInfo Location;
        internal TimeZoneInfo Zone;
        internal IReadOnlyList<CdnCategory> Categories;
        internal IReadOnlyList<Reservation> Visits;
        internal IReadOnlyList<EmployeeEntry> Staff;
        internal bool Failed;
        internal Reservation Picked;
        internal GarvoraDialog Dialog;
        internal TextBox Search;
        internal ContentControl Body;
    }

    private async Task OpenVisitAsync(Reservation r, LocationInfo loc, Func<string, VisitCatalogHit> catalog, IReadOnlyList<EmployeeEntry> staff)
    {
        var t = ApptTexts;
        // The staff member whose `Sub` equals the reservation's resource id supplies the
        // offerings. An empty resource id matches no one, so `Offerings` gets null.
        var offerings = PosAppointmentCheckout.Offerings(staff.FirstOrDefault(e => !string.IsNullOrEmpty(r.ResourceId) && e.Sub == r.ResourceId));
        VisitOpenResult res;
        try
        {
            // Cancellation is not caught and propagates. Any other failure is logged, flashed as a
            // load error, and ends the method.
            res = await Ctl.OpenAppointmentVisitAsync(r, loc.Id, catalog, offerings, Session.Life);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            Session.Log.Warn("appointment-visit", "открыть визит", ex);
            Session.ShowFlash(t.VisitLoadError);
            return;
        }
        // Outcomes not listed here get no message from this method.
        switch (res.Outcome)
        {
            case VisitOpenOutcome.NotBillable:
                Session.ShowFlash(t.VisitNotBillable);
                break;
            case VisitOpenOutcome.AlreadyPaid:
                Session.ShowFlash(t.VisitAlreadyPaid);
                break;
            case VisitOpenOutcome.NotFound:
            case VisitOpenOutcome.Failed:
                Session.ShowFlash(t.VisitLoadError);
                break;
            case VisitOpenOutcome.NeedsDeposit:
                // This URL request sits outside the try block, so its exceptions reach the caller.
                var url = await Ctl.VisitWebCheckoutUrlAsync(r.Id, loc.Id, Session.Auth.Sessions.Brand.AdminWebBase, Session.Locale, Session.Life);
                // The deposit is stored in minor units and divided by 100, so 2550 is shown as
                // 25.50 in the location currency.
                Session.ShowFlash($"{t.DepositLine}: {BillMoney.Format(res.DepositMinor / 100d, loc.Currency)} · {t.CheckoutHint}");
                OpenVisitPage(url);
                break;
        }
    }

    /// <summary>
    /// Created on first use. The pending tile order lives in `tile-order-pending.json` under the
    /// session data root.
    /// </summary>
    private PosTileOrderPending TilePending =>
        _tilePending ??= new PosTileOrderPending(Path.Combine(Session.DataRoot, "tile-order-pending.json"));

    /// <summary>
    /// The bucket is read through a lambda at write time, so a brand change after creation is still
    /// picked up.
    /// </summary>
    private PosTileOrderWriter TileWriter =>
        _tileWriter ??= new PosTileOrderWriter(Session.Storage, () => Session.Auth.Sessions.Brand.DataBucket, Session.SendCloudFrame, null, null);

    /// <summary>
    /// Bundles facts, label, run and hint for the `arrange` command into one handler.
    /// </summary>
    private PosCommandHandler ArrangeCommands() => new PosCommandHandler(ArrangeFacts, ArrangeLabel, ArrangeRun, ArrangeHint);

    /// <summary>
    /// `arrange.screen` is always true. `arrange.tiles` follows the tile layout, and
    /// `arrange.armed` follows the mode flag.
    /// </summary>
    private PosCommandContext ArrangeFacts(PosCommandContext c) =>
        c.With("arrange.screen", true).With("arrange.tiles", Layout == PosLayout.Tiles).With("arrange.armed", _arrangeOn);

    private string ArrangeLabel(string id)
    {
        // Returns null for any other id, so this handler labels only `arrange`.
        if (id != "arrange") return null;
        return _arrangeOn ? "✓ " + Kp.Done : "✥ " + Kp.ArrangeTiles;
    }

    private string ArrangeHint(string id)
    {
        // No hint while armed. Otherwise the missing hall-admin right is reported first, then a
        // non-tile layout.
        if (id != "arrange" || _arrangeOn) return null;
        if (!Session.CanHallAdmin) return Kp.NeedRight;
        return Layout == PosLayout.Tiles ? null : Kp.ArrangeTilesOnly;
    }

    private bool ArrangeRun(string id)
    {
        // Returns false for other ids and true for `arrange` in both directions, since that
        // command is always handled here.
        if (id != "arrange") return false;
        if (_arrangeOn) DisarmArrange();
        else
        {
            // Arming closes the ticket sheet, drops the armed item-info mode and any tile pick,
            // resets category arranging with `false`, and queues a render.
            CloseTicketSheet();
            _itemInfoArmed = false;
            _arrangeOn = true;
            _arrangePicked = null;
            ResetCategoryArrange(false);
            QueueRender();
        }
        return true;
    }

    private bool DisarmArrange()
    {
        // Returns false when not armed, so callers can tell whether anything was undone.
        if (!_arrangeOn) return false;
        _arrangeOn = false;
        _arrangePicked = null;
        // Category arranging is reset with `true` here, unlike `false` when arming.
        ResetCategoryArrange(true);
        // A running timer means a tile-order change is still unsaved. Stopping the timer first
        // keeps it from firing after the immediate flush.
        if (_tileOrderTimer is { IsEnabled: true } t)
        {
            t.Stop();
            // Started without awaiting, so the render is queued before the save completes.
            FlushTileOrderAsync();
        }
        QueueRender();
        return true;
    }

    // Текущий порядок плашек: локальный (из отложенной записи) держится, пока сохраняется или
    // расходится с порядком экрана; совпал и записан — сбрасывается на порядок экрана. Сброс порядка
    // плашек на диске без локального порядка даёт пустой порядок.
    private IReadOnlyList<string> TileOrderNow()
    {
        var home = _ui.View.TileOrder;
        var loc = _ui.Location?.Id;
        // Without a location there is no pending store to consult, so the screen's order is used.
        if (loc is null) return home;
        if (_tilePendingChecked != loc)
        {
            _tilePendingChecked = loc;
            _tileLocal = TilePending.Get(loc) is { } p ? (loc, p) : null;
            // When the stored entry is flagged for retry, retry wiring is switched on once, at
            // load time.
            if (_tileLocal.HasValue && TilePending.Retry(loc)) WireTileRetry(true);
        }
        if (_tileLocal is null && CatDisk(loc).Pending.Any(c => c.Reset && c.TileOrder)) return [];
        // The local order belongs to another location or is absent.
        if (_tileLocal is not (var scope, var order) || scope != loc) return home;
        // Example: local [a,b,c], screen [a,b,c], no timer, not saving, nothing pending on disk:
        // the local order is dropped and the screen order returned. If the timer is running, the
        // local order stays even though it is equal.
        if (!_tileSaving && _tileOrderTimer is not { IsEnabled: true }
            && order.SequenceEqual(home) && TilePending.Get(loc) is null)
        {
            _tileLocal = null;
            return home;
        }
        return order;
    }

    // Холст плашек всегда с порядком, когда есть что двигать; строка-поиск ничего не переливает.
    private DravaTra.Host.TakingMenuArea Arranged(DravaTra.Host.TakingMenuArea area) =>
        _query.Trim().Length > 0
        || TileOrderNow() is not { Count: > 0 } order
        ? area
        : area with { Shown = PosTileOrder.Apply(area.Shown, order) };

    /// <summary>
    /// Changes whenever the arm flag, the picked tile, the effective tile order or the category
    /// arrange state changes. For example, armed with no pick and order a,b gives `True||a,b|`
    /// followed by the category key.
    /// </summary>
    private string ArrangeKey() => $"{_arrangeOn}|{_arrangePicked}|{string.Join(",", TileOrderNow())}|{CategoryArrangeKey()}";
}
