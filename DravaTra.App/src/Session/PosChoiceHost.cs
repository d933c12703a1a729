/*
 * Resolves how each choice control (order type, service mode, table and others) looks on Windows
 * and keeps the per-controller choice memory in step with the cash shift and the signed-in scope.
 * The static helpers read looks from the workspace design JSON and combine them with the fixed
 * claim map. One host is attached per controller. It follows shift transitions, rebuilds the
 * memory book when the account or installation changes, and replays any pending shift event into a
 * newly built book. After init, ApplyToFreshTicket can apply a remembered order type to a
 * still-untouched ticket.
 */
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Text.Json.Nodes;
using Garvora.Device;
using Garvora.Core.Cache;
using Garvora.Core.Models;
using DravaTra.Money;
using DravaTra.Controller;
using DravaTra.Catalog;
using DravaTra.Design.Look;

namespace DravaTra.App.Session;

/// <summary>
/// Вид выбора под текущую поверхность Windows: клиент знает свои поверхности, оттуда и карта
/// claim. Id, которого в карте нет, получает пустой набор поддерживаемых видов.
/// </summary>
public sealed class PosChoiceHost
{
    private readonly PosOrderController _ctl;
    private readonly IPosChoiceMemoryStore _store;
    private readonly object _gate = new();
    private string? _openShift;
    private bool _closedSeen;
    private bool _fresh;

    /// <summary>Ключ appearance.parts: id формы, если она есть в раскладке, иначе base.</summary>
    public static string PartKey(PosWorkspace ws, PosFormFactor? ff) =>
        ws != null && ff is { } f && ws.Layout.Forms.ContainsKey(f) ? PosFormFactors.Id(f) : "base";

    /// <summary>Оформление живёт в design, корень на части. Ключ СТРОГО как PosFormFactors.Id:
    /// регистр form.cash живёт под parts.cash.looks.orderType.</summary>
    public static JsonNode? RawLook(PosWorkspace ws, PosFormFactor? ff, string id)
    {
        // Any missing or non-object level along design.parts.<part>.looks gives null rather than
        // throwing; for example, with no "looks" object under the chosen part, every id resolves
        // to null.
        return ws?.Design is { } d
            && d["parts"] is JsonObject parts
            && parts[PartKey(ws, ff)] is JsonObject part
            && part["looks"] is JsonObject looks
            ? looks[id] : null;
    }

    /// <summary>ЕДИНСТВЕННАЯ точка сборки вида — и для модели, и для диалога стиля.</summary>
    public static PosChoiceView View(PosWorkspace? ws, PosFormFactor? ff, string id, string zoneRender = "row", bool? fitsSplit = null,
                                      IReadOnlyDictionary<string, IReadOnlyCollection<string>>? claim = null, bool? fitsPinned = null)
    {
        // A caller-supplied claim replaces WindowsClaim completely rather than merging with it; an
        // id missing from whichever map is used gets an empty Supports list.
        var opts = PosChoiceStyles.View(new PosChoiceViewInput(id)
        {
            Look = RawLook(ws, ff, id),
            Supports = (claim ?? WindowsClaim).GetValueOrDefault(id) ?? Array.Empty<string>(),
            ZoneRender = zoneRender, FitsSplit = fitsSplit, FitsPinned = fitsPinned,
        });
        return opts;
    }

    /// <summary>Цель автовыбора стола по стилю вида orderType.</summary>
    public static string? AutoTableTarget(PosWorkspace? ws, PosFormFactor? ff)
    {
        return PosChoiceStep2.AutoTableTarget("orderType", RawLook(ws, ff, "orderType"));
    }

    /// <summary>То, что модель ПОКАЗАЛА последним, — для диалога стиля.</summary>
    public static void Record(string id, PosChoiceView view) => LastShown[id] = view;
    /// <summary>
    /// LastShown is static, so every host and controller in the process shares it, and a later
    /// Record for the same id overwrites the earlier view.
    /// </summary>
    public static PosChoiceView? Shown(string id) => LastShown.TryGetValue(id, out var v) ? v : null;
    static readonly ConcurrentDictionary<string, PosChoiceView> LastShown = new(StringComparer.Ordinal);
    /// <summary>
    /// Lists, per choice id, the kinds of control this client can render; ids are matched
    /// case-sensitively.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, IReadOnlyCollection<string>> WindowsClaim =
        new Dictionary<string, IReadOnlyCollection<string>>(StringComparer.Ordinal)
        {
            ["orderType"] = new[] { "segments", "split", "sheet", "pinned" },
            ["serviceMode"] = new[] { "segments", "split", "sheet" },
            ["table"] = new[] { "segments", "sheet" },
            ["qtyMultiplier"] = new[] { "button", "split" },
            ["stickyVariant"] = new[] { "button", "split" },
        };
    public static readonly IReadOnlyCollection<string> AutoTableClaim = new[] { "orderType" };

    /// <summary>
    /// A weak table keeps one host per controller for as long as that controller stays alive.
    /// </summary>
    static readonly ConditionalWeakTable<PosOrderController, PosChoiceHost> Hosts = new();

    /// <summary>Подключение ОДНО на контроллер.</summary>
    public static PosChoiceHost Attach(PosOrderController ctl, IPosChoiceMemoryStore store, StateCell<CashShiftUiState>? shift)
    {
        // The factory runs only on the first call for a controller; later calls return the
        // existing host and ignore their store and shift arguments.
        return Hosts.GetValue(ctl, c => new PosChoiceHost(c, store, shift));
    }
    internal PosChoiceHost(PosOrderController ctl, IPosChoiceMemoryStore store, StateCell<CashShiftUiState>? shift)
    {
        _ctl = ctl;
        _store = store;
        // With no shift cell the host never subscribes, so _openShift stays null and no shift
        // events are emitted.
        if (shift is null) return;
        _openShift = OpenId(shift.Value);
        shift.Changed += OnShift;
    }

    static string? OpenId(CashShiftUiState s) => s.HasOpenShift ? s.Current.Id : null;

    /// <summary>Состояние смены: событие — только ПЕРЕХОД. Потеря смены во время Loading ничего
    /// не стирает.</summary>
    internal void OnShift(CashShiftUiState s)
    {
        PosChoiceMemoryEvent? ev = null;
        lock (_gate)
        {
            // The event is decided under the lock but emitted after it is released, so the
            // controller callback never runs while _gate is held.
            var open = OpenId(s);
            // Opening a different shift counts as a transition: going from open A to open B emits
            // ShiftOpen(B) without an intervening close. Seeing the same open id again emits
            // nothing.
            if (open is not null && open != _openShift)
            {
                _openShift = open; _closedSeen = false;
                ev = PosChoiceMemoryEvent.ShiftOpen(open);
            }
            else if (open is null && _openShift is not null && !s.Loading && s.Report?.Kind == ReportKind.Maximum)
            {
                // ТОЛЬКО факт закрытия смены (Z) — память дня чиста.
                _openShift = null; _closedSeen = true;
                ev = PosChoiceMemoryEvent.ShiftClose();
            }
        }
        if (ev is null) return;
        if (_ctl.ChoiceMemory is not null) Emit(ev);
        // Без памяти хранить нечего: остаток дня должен исчезнуть.
        else if (ev.Type == "shiftClose") QtyLast = null;
    }
    public int? QtyLast { get; set; }
    void Emit(PosChoiceMemoryEvent ev)
    {
        var before = _ctl.ChoiceMemory?.State.Scope;
        _ctl.OnChoiceMemoryEvent(ev);
        // Only close and operator, location or workspace events clear QtyLast, and those three
        // only when they actually changed the scope captured before; shift-open never clears it.
        bool interscope = ev.Type == "shiftClose"
            || (ev.Type is "operator" or "location" or "workspace"
                && _ctl.ChoiceMemory?.State.Scope != before);
        if (interscope) QtyLast = null;
    }

    /// <summary>Сборка памяти: не та учётка / установка — пересборка.</summary>
    public PosChoiceMemoryBook? Sync(string? account, string locationId, string? installationId,
                                     string? workspaceId, string? operatorId)
    {
        // Without both an account and a location, the current book is returned unchanged and no
        // events are sent.
        if (string.IsNullOrEmpty(account) || string.IsNullOrEmpty(locationId)) return _ctl.ChoiceMemory;
        var aid = account is null ? null : CacheScopes.Hash(account);
        var have = _ctl.ChoiceMemory;
        // Only an account hash or installation mismatch forces a rebuild; location, workspace and
        // operator differences are handled below as events on the existing book.
        if (have is null || have.State.Scope.AccountId != aid || have.State.Scope.InstallationId != installationId)
        {
            var doc = PosChoiceMemory.FromJson(SafeLoad());
            // The stored scope is reused only when it belongs to the same account hash and
            // installation; otherwise a new scope is built from the arguments.
            var scope = doc is not null && doc.Scope.AccountId == aid
                && doc.Scope.InstallationId == installationId
                ? doc.Scope
                : new PosChoiceScope(aid!, locationId, installationId,
                                     workspaceId, operatorId);
            have = new PosChoiceMemoryBook(_store, scope);
            _ctl.ChoiceMemory = have;
            _fresh = true;
            bool closedSeen; string? current;
            // The shift state seen before the book existed is replayed so the new book starts in
            // step: a pending close takes precedence over the open shift id.
            lock (_gate) { closedSeen = _closedSeen; current = _openShift; }
            if (closedSeen) Emit(PosChoiceMemoryEvent.ShiftClose());
            else if (current is not null && have.State.ShiftId != current) Emit(PosChoiceMemoryEvent.ShiftOpen(current));
        }
        if (have.State.Scope.LocationId != locationId)
            Emit(PosChoiceMemoryEvent.Location(locationId));
        if (have.State.Scope.WorkspaceId != workspaceId)
            Emit(PosChoiceMemoryEvent.Workspace(workspaceId));
        // A null operator id is ignored rather than treated as a change, unlike the workspace id,
        // where null is compared like any other value.
        if (operatorId is not null && have.State.Scope.OperatorId != operatorId)
            Emit(PosChoiceMemoryEvent.Operator(operatorId));
        return have;
    }

    /// <summary>
    /// Read-and-reset: returns true once after Sync has built a new book, then false until the next
    /// rebuild.
    /// </summary>
    public bool TakeFresh() { var f = _fresh; _fresh = false; return f; }

    /// <summary>Post-init: если память приехала после init и чек ещё свежий, применить запомненный тип заказа. НЕ делать dine-in.</summary>
    public bool ApplyToFreshTicket()
    {
        var mem = _ctl.ChoiceMemory;
        if (mem is null || DravaTra.Design.Session.PosWriteGate.Current.Frozen) return false;
        if (_ctl.ChoiceRemember("orderType") != "shift") return false;
        var taking = _ctl.Taking.Value;
        var loc = taking.Location;
        // Applies only to an untouched dine-in ticket: it must have a location and no target
        // order, lines, table, preorder or delivery flag.
        if (loc is null || taking.TargetOrder is not null || taking.Lines.Count > 0
            || taking.Table is not null || taking.Preorder is not null || taking.IsDeliveryTicket
            || DravaTra.Host.TakingScreen.OrderTypeValue(taking) != PosOrderTypes.DineIn)
        {
            return false;
        }
        var saved = mem.RecallForNewTicket("orderType", PosOrderController.OrderTypeChoices(loc));
        // A recalled dine-in value is skipped as well as a missing one, so this path only ever
        // switches away from dine-in.
        if (saved is null or PosOrderTypes.DineIn) return false;
        return _ctl.SelectOrderType(saved) == PosOrderTypeSelect.Changed;
    }

    string? SafeLoad()
    {
        // Access and IO failures during loading give null instead of throwing; any other exception
        // propagates to Sync.
        try { return _store.Load(); } catch (IOException) { return null; } catch (UnauthorizedAccessException) { return null; }
    }
}
