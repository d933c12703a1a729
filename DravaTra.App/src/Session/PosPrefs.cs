/*
 * Keeps this register's local preferences as one in-memory JsonObject that is loaded from a JSON
 * file, exposes each preference as a typed property, and writes every change back to disk. Reads
 * and edits of the tree happen under _lock. Most setters call Save, which marks the document dirty
 * and starts at most one background WriterLoop. The screen lock, workstation lock, card terminal
 * flag, bridge and offline counter are instead written on the calling thread under _ioLock. Each
 * write goes to a .tmp file that is moved over the main file, followed by a best-effort .bak copy.
 * LoadDoc recovers a missing or broken file from the backup or from salvaged fields, and sets
 * _blocked when the file must not be overwritten; problems surface through Problem and
 * ProblemRaised.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using Garvora.Core.Cache;
using Garvora.Core.Platform;
using Garvora.Device.App;
using Garvora.Orders.Bill;
using Garvora.Orders.Pay;
using Garvora.Platform;
using DravaTra.Card;
using DravaTra.Catalog;
using DravaTra.Display;
using Garvora.ScreenLock.Wpf;
using PosFeedbackSound = DravaTra.Catalog.PosFeedbackSound;

namespace DravaTra.App.Session;

/// <summary>
/// Local preferences of this register (JSON in the app-data root). A user's choice wins over the
/// site default. A missing choice (<see langword="null"/> in the settings window) removes the key
/// so the site default applies again.
/// </summary>
public sealed partial class PosPrefs
{
    /// <summary>
    /// Used by Serialize for every write, so the file on disk is always indented.
    /// </summary>
    private static readonly JsonSerializerOptions Indented = new() { WriteIndented = true };

    // The offline-order counter, read leniently — a half-salvageable file still gives it.
    private static readonly System.Text.RegularExpressions.Regex SeqRx = new(
        "\"offlineSeq\"\\s*:\\s*(\\d{1,9})", System.Text.RegularExpressions.RegexOptions.CultureInvariant);

    /// <summary>
    /// Matches a literal true for cardTerminalKnown anywhere in the text, so Salvage can keep that
    /// flag from a file the JSON parser rejects.
    /// </summary>
    private static readonly System.Text.RegularExpressions.Regex TerminalRx = new(
        "\"cardTerminalKnown\"\\s*:\\s*true", System.Text.RegularExpressions.RegexOptions.CultureInvariant);

    /// <summary>The one file: JSON in the app-data root.</summary>
    public const string FileName = "pos-prefs.json";

    /// <summary>
    /// Name under which the bridge token is kept in the ISecretStore, outside the JSON file;
    /// ReadToken and WriteToken are the only users.
    /// </summary>
    private const string TokenSecret = "lan-bridge-token";

    /// <summary>Ревизия формы файла, записываемая в <c>prefsRev</c>.</summary>
    private const int PrefsRev = 2;

    private readonly string _path;
    private readonly ISecretStore _secrets;
    private readonly IPosPrefsDisk _disk;
    /// <summary>
    /// Guards _doc. Every getter copies a value out of the tree, or clones it, while holding this
    /// lock, and every setter edits the tree under it.
    /// </summary>
    private readonly Lock _lock = new();

    // Serializes the disk writes.
    private readonly Lock _ioLock = new();

    // Guards only the background writer handoff below — never held across file I/O.
    private readonly object _gate = new();
    /// <summary>
    /// Set by Save and cleared by WriterLoop before each snapshot, so a Save that arrives during a
    /// write makes the loop run one more pass.
    /// </summary>
    private bool _dirty;
    /// <summary>
    /// True while a WriterLoop task exists; FlushPending waits on _gate until it drops back to
    /// false.
    /// </summary>
    private bool _writerRunning;

    // Set once a background write fails, so the problem is raised once per failure streak;
    // any successful write clears it.
    private bool _writeFailing;
    private bool _blocked; // the file existed but couldn't be read and wasn't set aside — never overwrite
    /// <summary>
    /// The whole file as a tree; the background writer serializes this same object under _lock.
    /// </summary>
    private JsonObject _doc;

    /// <summary>
    /// Puts the prefs file in layout.Root and keeps the bridge token in a DPAPI secret store under
    /// the "bridge" folder of that root.
    /// </summary>
    public PosPrefs(AppDataLayout layout) : this(
        Path.Combine(layout.Root, FileName),
        new DpapiSecretStore(Path.Combine(layout.Root, "bridge"), "Pos.Bridge"))
    {
    }

    /// <summary>
    /// Uses the shared PosPrefsFileDisk.Instance for all file access.
    /// </summary>
    public PosPrefs(string path, ISecretStore secrets)
        : this(path, secrets, PosPrefsFileDisk.Instance)
    {
    }

    public PosPrefs(string path, ISecretStore secrets, IPosPrefsDisk disk)
    {
        _path = path;
        _secrets = secrets;
        _disk = disk;
        var loaded = LoadDoc();
        _doc = loaded.Doc;
        Problem = loaded.Problem;
        // When LoadDoc restored or reset the document and the file is not blocked, a background
        // Save writes the recovered tree back. A blocked file is left untouched.
        if (loaded.Problem is not null && !_blocked) Save();

        // A document without prefsRev is either brand new or written before the revision marker
        // existed.
        if (_doc["prefsRev"] is null)
        {
            // An older file, or a broken one that was replaced, gets serviceMode pinned to
            // "counter" so it does not start following a site default. A fresh empty document gets
            // only prefsRev, held in memory and not saved until another setter saves.
            var existing = _doc.Count > 0 || loaded.ExistedBroken;
            if (existing && _doc["serviceMode"] is null) _doc["serviceMode"] = "counter";
            _doc["prefsRev"] = PrefsRev;
            if (existing) Save();
        }
    }

    /// <summary>
    /// The getter returns the resolved value (local choice over site), while the setter writes only
    /// the local choice.
    /// </summary>
    public PosLayout Layout
    {
        get => CatalogViewChoice.Value;
        set => LayoutChoice = value;
    }

    /// <summary>Путь A: локальный выбор вида. <see langword="null"/> — выбора нет, действует сайт.</summary>
    public PosLayout? LayoutChoice
    {
        // Unknown or missing strings read as null, so a hand-edited value falls back to the site.
        get => Str("layout") switch { "list" => PosLayout.List, "tiles" => PosLayout.Tiles, _ => null };
        // Null, or any enum value other than List and Tiles, removes the key.
        set => Put("layout", value == PosLayout.List ? "list" : value == PosLayout.Tiles ? "tiles" : null);
    }

    /// <summary>Путь B: вид каталога — выбор пользователя поверх сайта.</summary>
    public PosChoice<PosLayout> CatalogViewChoice => PosCatalogChoice.CatalogView(Site(), LayoutChoice);

    /// <summary>Путь B: навигация по категориям — выбор пользователя поверх сайта.</summary>
    public PosChoice<PosCategoryNavMode> CategoryNavChoiceResolved => PosCatalogChoice.CategoryNav(Site(), CategoryNavChoice);

    /// <summary>Настройки вида с сайта. <see langword="null"/> — их ещё нет.</summary>
    public System.Func<PosViewSettings>? SiteView { get; set; }

    /// <summary>Ключи настроек, для которых действует выбор пользователя, а не сайт.</summary>
    public IReadOnlyList<string> ViewOverrides()
    {
        // The capacity is only a hint; up to seven names can be added. These are setting names,
        // which differ from the JSON keys for layout ("layout" vs "catalogView") and category
        // navigation ("categoryNav" vs "categoryNavMode").
        var names = new List<string>(2);
        if (LayoutChoice is not null) names.Add("catalogView");
        if (CategoryNavChoice is not null) names.Add("categoryNavMode");
        if (KeyboardShortcutsChoice is not null) names.Add("keyboardShortcuts");
        if (FeedbackSoundChoice is not null) names.Add("feedbackSound");
        if (AutoLockChoice is not null) names.Add("autoLockMinutes");
        if (UiScaleChoice is not null) names.Add("uiScale");
        if (TicketSideChoice is not null) names.Add("ticketSide");
        return names;
    }

    /// <summary>Путь B для режима работы: горячие клавиши, звук и автоблокировка — выбор пользователя поверх сайта.</summary>
    public PosWorkChoice WorkChoice => PosWorkChoice.Resolve(
        Site()?.Work, KeyboardShortcutsChoice, FeedbackSoundChoice, AutoLockChoice);

    /// <summary>Переход к следующему заказу после оплаты — по настройке сайта.</summary>
    public bool AutoNextAfterPay => Site()?.Work.AutoNextAfterPay ?? false;

    /// <summary>Путь A для горячих клавиш, tri-state: тот же стиль, что у <see cref="LayoutChoice"/> /
    /// <see cref="ServiceModeChoice"/>. <see langword="null"/> — выбора нет, действует сайт.</summary>
    public bool? KeyboardShortcutsChoice
    {
        get => Str("keyboardShortcuts") switch { "on" => true, "off" => false, _ => null };
        set => Put("keyboardShortcuts", value == true ? "on" : value == false ? "off" : null);
    }

    /// <summary>Путь A звука: какие события слышны. <see langword="null"/> — выбора нет, действует сайт.</summary>
    public PosFeedbackSound? FeedbackSoundChoice
    {
        // The node is cloned under the lock and parsed by PosWorkPrefs.SoundOf outside it. The
        // setter removes the key for null or any value other than Off, Errors or Scans.
        get => PosWorkPrefs.SoundOf(LockedGet(() => _doc["feedbackSound"]?.DeepClone()));
        set => Put("feedbackSound", value == PosFeedbackSound.Off ? "off" : value == PosFeedbackSound.Errors ? "errors" : value == PosFeedbackSound.Scans ? "scans" : null);
    }

    /// <summary>Путь A автоблокировки в минутах (0–120): <see langword="null"/> — выбора нет,
    /// действует сайт.</summary>
    public int? AutoLockChoice
    {
        // Non-integer values read as null. Stored numbers are clamped on read as well, so 500 in a
        // hand-edited file reads as 120.
        get => LockedGet(() => _doc["autoLockMinutes"] is JsonValue v && v.TryGetValue<int>(out var m)
            ? Math.Clamp(m, 0, 120)
            : (int?)null);
        set
        {
            using (_lock.EnterScope())
            {
                // The setter also clamps before storing, e.g. -5 is stored as 0.
                if (value is null) _doc.Remove("autoLockMinutes");
                else _doc["autoLockMinutes"] = Math.Clamp(value.Value, 0, 120);
                Save();
            }
        }
    }

    // ── Внешний вид этого устройства ─────────────────────

    /// <summary>Путь A — размер интерфейса: <see langword="null"/> — выбора нет, действует сайт.</summary>
    public PosUiScale? UiScaleChoice
    {
        // Encoding and parsing are delegated to PosLookChoice; Put removes the key whenever Code
        // yields null.
        get => PosLookChoice.ParseScale(Str("uiScale"));
        set => Put("uiScale", PosLookChoice.Code(value));
    }

    /// <summary>Путь A — сторона кассового чека: <see langword="null"/> — выбора нет, действует сайт.</summary>
    public PosTicketSide? TicketSideChoice
    {
        get => PosLookChoice.ParseSide(Str("ticketSide"));
        set => Put("ticketSide", PosLookChoice.Code(value));
    }

    /// <summary>Путь B: размер интерфейса — по этой кассе сайт либо действующий выбор, либо умолчание.</summary>
    public PosChoice<PosUiScale> UiScaleChoiceResolved => PosLookChoice.Scale(Site()?.Geometry, UiScaleChoice);

    /// <summary>Путь B: сторона чека — по этой кассе сайт либо действующий выбор, либо умолчание.</summary>
    public PosChoice<PosTicketSide> TicketSideChoiceResolved => PosLookChoice.Side(Site()?.Geometry, TicketSideChoice);

    /// <summary>Геометрия сайта с выбором этого устройства: размер интерфейса и сторона чека.</summary>
    public PosTakingGeometry TakingGeometry(PosTakingGeometry site)
        => site.WithDevice(UiScaleChoice, TicketSideChoice);

    /// <summary>
    /// Returns null both when no provider is set and when it throws. Every resolved choice then
    /// falls back to its defaults instead of the getter throwing.
    /// </summary>
    private PosViewSettings? Site()
    {
        try { return SiteView?.Invoke(); }
        catch { return null; } // провайдер упал — действуют умолчания
    }

    /// <summary>Путь B: режим работы — по этой кассе сайт либо действующий выбор, либо умолчание.</summary>
    public PosChoice<PosServiceMode> ServiceModeResolved
        => PosCatalogChoice.ServiceMode(SiteServiceMode(), SiteServiceModeOrigin(), ServiceModeChoice);

    /// <summary>
    /// Reading never gives null: the local choice wins, else the site default, else Counter. The
    /// setter writes only the local choice.
    /// </summary>
    public PosServiceMode ServiceMode
    {
        get => ServiceModeChoice ?? SiteServiceMode();
        set => ServiceModeChoice = value;
    }

    /// <summary>Путь A: tri-state, как <see cref="LayoutChoice"/>. <see langword="null"/> — выбора нет, действует сайт.</summary>
    public PosServiceMode? ServiceModeChoice
    {
        get => Str("serviceMode") switch { "table" => PosServiceMode.Table, "counter" => PosServiceMode.Counter, _ => null };
        set => Put("serviceMode", value == PosServiceMode.Table ? "table" : value == PosServiceMode.Counter ? "counter" : null);
    }

    /// <summary>Умолчание режима работы с сайта — в цепочке ниже выбора оператора
    /// (<see cref="ServiceModeResolved"/>).</summary>
    public System.Func<PosServiceMode?>? ServiceModeDefault { get; set; }

    /// <summary>Происхождение умолчания режима работы (путь B).</summary>
    public System.Func<PosValueOrigin>? ServiceModeDefaultOrigin { get; set; }

    /// <summary>Умолчание сайта; без него или при сбое провайдера — стойка.</summary>
    private PosServiceMode SiteServiceMode()
    {
        // A null result or any exception from the provider gives Counter.
        try { return ServiceModeDefault?.Invoke() ?? PosServiceMode.Counter; }
        catch { return PosServiceMode.Counter; }
    }

    /// <summary>Происхождение умолчания; без провайдера или при его сбое — значение по умолчанию.</summary>
    private PosValueOrigin SiteServiceModeOrigin()
    {
        // A missing provider, a null result or a provider exception all give NoPickRoom.
        try { return ServiceModeDefaultOrigin?.Invoke() ?? PosValueOrigin.NoPickRoom; }
        catch { return PosValueOrigin.NoPickRoom; }
    }

    /// <summary>Ревизия организационного умолчания, уже сохранённая под заведением
    /// (<see langword="null"/> — не сохранена ни разу).</summary>
    public int? DefaultsRevOf(string locationId) => LockedGet<int?>(() =>
    {
        // defaultsRev is an object keyed by location id; a missing map, missing entry or
        // non-integer entry reads as null.
        if (_doc["defaultsRev"] is JsonObject m
            && m[locationId] is JsonValue v && v.TryGetValue<int>(out var rev))
            return rev;
        return null;
    });

    public void SetDefaultsRev(string locationId, int rev)
    {
        using (_lock.EnterScope())
        {
            // The map is created on first use; the collection expression makes an empty JsonObject
            // here.
            if (_doc["defaultsRev"] is not JsonObject m) _doc["defaultsRev"] = m = [];
            m[locationId] = rev;
            Save();
        }
    }

    /// <summary>Снимок под замком: фоновый писатель сериализует то же дерево.</summary>
    private T LockedGet<T>(System.Func<T> read)
    {
        using (_lock.EnterScope()) return read();
    }

    public PosCategoryNavMode CategoryNav
    {
        get => CategoryNavChoiceResolved.Value;
        set => CategoryNavChoice = value;
    }

    /// <summary>Путь A для навигации по категориям. <see langword="null"/> — выбора нет, действует сайт.</summary>
    public PosCategoryNavMode? CategoryNavChoice
    {
        // The JSON key is "categoryNav", not the "categoryNavMode" name reported by ViewOverrides.
        get => Str("categoryNav") switch { "drilldown" => PosCategoryNavMode.Drilldown, "strip" => PosCategoryNavMode.Strip, _ => null };
        set => Put("categoryNav", value == PosCategoryNavMode.Strip ? "strip" : value == PosCategoryNavMode.Drilldown ? "drilldown" : null);
    }

    public string? RegisterName
    {
        // PosRegister.CleanName is applied on both read and write, so a hand-edited value is
        // cleaned before use too.
        get => PosRegister.CleanName(Str("registerName"));
        set => Put("registerName", PosRegister.CleanName(value));
    }

    /// <summary>
    /// Per-location map under workspaceChoice; non-string entries read as null.
    /// </summary>
    public string? WorkspaceChoice(string locationId) => LockedGet<string?>(() =>
        _doc["workspaceChoice"] is JsonObject m
        && m[locationId] is JsonValue v && v.TryGetValue<string>(out var id)
            ? id
            : null);

    public void SetWorkspaceChoice(string locationId, string? workspaceId)
    {
        using (_lock.EnterScope())
        {
            if (_doc["workspaceChoice"] is not JsonObject m)
            {
                // Clearing a choice when no map exists returns without saving. Clearing the last
                // entry leaves an empty map in the file.
                if (workspaceId is null) return;
                _doc["workspaceChoice"] = m = new JsonObject();
            }
            if (workspaceId is null) m.Remove(locationId);
            else m[locationId] = workspaceId;
            Save();
        }
    }

    /// <summary>
    /// Returns a clone, so callers can edit the result without changing _doc outside the lock.
    /// </summary>
    public JsonNode? GiftReceiptPrefs(string locationId) => LockedGet<JsonNode?>(() =>
        _doc["giftReceipt"] is JsonObject m && m[locationId] is JsonObject prefs
            ? prefs.DeepClone()
            : null);

    public void SetGiftReceiptPrefs(string locationId, JsonObject prefs)
    {
        using (_lock.EnterScope())
        {
            if (_doc["giftReceipt"] is not JsonObject m) _doc["giftReceipt"] = m = new JsonObject();
            // Stores a clone, so later edits to the caller's object do not reach the document.
            m[locationId] = prefs.DeepClone();
            Save();
        }
    }

    public void ClearWorkspaceChoices()
    {
        using (_lock.EnterScope())
        {
            // Saves only when the key was actually present.
            if (_doc.Remove("workspaceChoice")) Save();
        }
    }

    public string? ScreenSizeClass
    {
        // Only ids that PosScreenSizeClass.ById recognizes count; an unknown stored id reads as
        // null.
        get => LockedGet<string?>(() =>
            _doc["screenSizeClass"] is JsonValue v && v.TryGetValue<string>(out var id) && PosScreenSizeClass.ById(id) is not null
                ? id
                : null);
        set
        {
            using (_lock.EnterScope())
            {
                // Writing an id that ById does not recognize removes the key instead of storing
                // it.
                if (PosScreenSizeClass.ById(value) is null) _doc.Remove("screenSizeClass");
                else _doc["screenSizeClass"] = value;
                Save();
            }
        }
    }

    public string? DesignView
    {
        get => LockedGet<string?>(() =>
            _doc["designView"] is JsonValue v && v.TryGetValue<string>(out var view) && view is "screen" or "list"
                ? view
                : null);
        set
        {
            using (_lock.EnterScope())
            {
                if (value is not ("screen" or "list"))
                {
                    _doc.Remove("designView");
                }
                else
                {
                    // Writing the value already stored returns without a save; a removal always
                    // saves.
                    if (DesignViewRaw() == value) return;
                    _doc["designView"] = value;
                }
                Save();
            }
        }
    }

    private string? DesignViewRaw()
        => _doc["designView"] is JsonValue v && v.TryGetValue<string>(out var view) ? view : null;

    public string? ChoiceMemory
    {
        get => Str("choiceMemory");
        set
        {
            // An unchanged value skips the write. An empty string removes the key, so it reads
            // back as null.
            if (Str("choiceMemory") == value) return;
            Put("choiceMemory", string.IsNullOrEmpty(value) ? null : value);
        }
    }

    public bool? TouchScreen
    {
        // Tri-state: a missing or non-boolean value reads as null, meaning no local answer.
        get => LockedGet(() => _doc["touchScreen"] is JsonValue v && v.TryGetValue<bool>(out var touch)
            ? touch
            : (bool?)null);
        set
        {
            using (_lock.EnterScope())
            {
                if (value is null) _doc.Remove("touchScreen");
                else _doc["touchScreen"] = value.Value;
                Save();
            }
        }
    }

    public bool CustomerScreenEnabled
    {
        // Resolved through CustomerScreenPictures.Enabled from the local choice and the site
        // default. The setter always stores an explicit bool, so once set the site default no
        // longer applies through this property.
        get => CustomerScreenPictures.Enabled(CustomerScreenChoice, CustomerScreenSiteDefault?.Invoke());
        set
        {
            using (_lock.EnterScope())
            {
                _doc["customerScreen"] = value;
                Save();
            }
        }
    }

    public bool? CustomerScreenChoice
        => LockedGet(() => _doc["customerScreen"] is JsonValue v && v.TryGetValue<bool>(out var on)
            ? on
            : (bool?)null);

    public System.Func<bool?>? CustomerScreenSiteDefault { get; set; }

    public string? ScreenLockedBy
    {
        get => Str("screenLockedBy");
        set
        {
            using (_lock.EnterScope())
            {
                // Blank or whitespace removes the key.
                if (string.IsNullOrWhiteSpace(value)) _doc.Remove("screenLockedBy");
                else _doc["screenLockedBy"] = value;
            }
            // Written on the calling thread after _lock is released. A failure is reported through
            // Raise with this field name; the setter neither throws nor returns a status.
            SaveDurable("screenLockedBy");
        }
    }

    public bool WorkstationLock
    {
        get => LockedGet(() => _doc["workstationLock"] is JsonValue v && v.TryGetValue<bool>(out var on) && on);
        set
        {
            using (_lock.EnterScope())
            {
                // False removes the key rather than storing false; the getter treats absence as
                // false.
                if (value) _doc["workstationLock"] = true;
                else _doc.Remove("workstationLock");
            }
            SaveDurable("workstationLock");
        }
    }

    public string? CustomerScreenMonitor
    {
        get => Str("customerScreenMonitor");
        // Whitespace-only monitor names clear the key.
        set => Put("customerScreenMonitor", string.IsNullOrWhiteSpace(value) ? null : value);
    }

    public string? PosMonitor
    {
        get => Str("posMonitor");
        set => Put("posMonitor", string.IsNullOrWhiteSpace(value) ? null : value);
    }

    public bool CustomerScreenHintShown
    {
        get => LockedGet(() => _doc["customerScreenHint"] is JsonValue v && v.TryGetValue<bool>(out var shown) && shown);
        set
        {
            using (_lock.EnterScope())
            {
                if (value) _doc["customerScreenHint"] = true;
                else _doc.Remove("customerScreenHint");
                Save();
            }
        }
    }

    public bool CardTerminalKnown
    {
        // Reads true only for a stored boolean true.
        get => LockedGet(() => _doc["cardTerminalKnown"] is JsonValue v && v.TryGetValue<bool>(out var known) && known);
        set => TrySetCardTerminalKnown(value);
    }

    /// <summary>
    /// Returns true without writing when the stored state already matches. Otherwise it returns the
    /// result of SaveDurable, where false means memory changed but disk did not.
    /// </summary>
    public bool TrySetCardTerminalKnown(bool value)
    {
        using (_lock.EnterScope())
        {
            // The presence of the key, not its value, is taken as the current state here.
            var known = _doc["cardTerminalKnown"] is not null;
            if (value == known) return true;
            if (value) _doc["cardTerminalKnown"] = true;
            else _doc.Remove("cardTerminalKnown");
        }
        return SaveDurable("cardTerminalKnown");
    }

    /// <summary>
    /// Supplies the signed-in account name; per-account maps are keyed by CacheScopes.Hash of that
    /// name.
    /// </summary>
    public System.Func<string?>? Account { get; set; }

    /// <summary>
    /// With no Account provider, the single flat key shiftLocation is used. With a provider, the
    /// value lives under the hashed account name in shiftLocations.
    /// </summary>
    public string? ShiftLocationId
    {
        get
        {
            var account = Account;
            if (account is null) return Str("shiftLocation");
            var name = account();
            // A provider that returns null reads as no location.
            if (name is null) return null;
            var key = CacheScopes.Hash(name);
            using (_lock.EnterScope())
            {
                if (_doc["shiftLocations"] is JsonObject m
                    && m[key] is JsonValue v && v.TryGetValue<string>(out var id))
                    return id;
                // Migration of the flat key: the first read under an account moves the old value
                // into that account's entry and removes the flat key, so the account that reads
                // first takes it.
                if (_doc["shiftLocation"] is not JsonValue legacy || !legacy.TryGetValue<string>(out var old))
                    return null;
                _doc.Remove("shiftLocation");
                PutShift(key, old);
                return old;
            }
        }
        set
        {
            var account = Account;
            if (account is null)
            {
                Put("shiftLocation", string.IsNullOrWhiteSpace(value) ? null : value);
                return;
            }
            var name = account();
            // With a provider but a null name, writes fall back to the flat key.
            if (name is null)
            {
                Put("shiftLocation", string.IsNullOrWhiteSpace(value) ? null : value);
                return;
            }
            using (_lock.EnterScope())
            {
                PutShift(CacheScopes.Hash(name), string.IsNullOrWhiteSpace(value) ? null : value);
            }
        }
    }

    /// <summary>
    /// Caller holds _lock. Clearing when no map exists is a no-op with no save.
    /// </summary>
    private void PutShift(string key, string? value)
    {
        if (_doc["shiftLocations"] is not JsonObject m)
        {
            if (value is null) return;
            _doc["shiftLocations"] = m = new JsonObject();
        }
        if (value is null) m.Remove(key);
        else m[key] = value;
        Save();
    }

    public void ForgetAccount(string account)
    {
        using (_lock.EnterScope())
        {
            var key = CacheScopes.Hash(account);
            var shifts = _doc["shiftLocations"] is JsonObject s && s.Remove(key);
            // The non-short-circuit | makes sure the printer map is cleaned even when a shift
            // entry was removed. Save runs if either removal happened.
            if (shifts | (_doc["devicePrinters"] is JsonObject p && p.Remove(key))) Save();
        }
    }

    public DevicePrinterPref DevicePrinter(string locationId)
    {
        // A blank location, or a provider that yields a null name, gives Empty. With no provider
        // at all, entries sit under the "-" bucket.
        if (string.IsNullOrWhiteSpace(locationId) || DevicePrinterAccount() is not { } account)
            return DevicePrinterPref.Empty;
        using (_lock.EnterScope())
        {
            return _doc["devicePrinters"] is JsonObject all && all[account] is JsonObject mine
                ? PrinterGroups.SanitizePref(mine[locationId])
                : DevicePrinterPref.Empty;
        }
    }

    /// <summary>
    /// Returns false only for a blank location or a null account name. Clearing a preference that
    /// is not stored returns true without saving.
    /// </summary>
    public bool SetDevicePrinter(string locationId, DevicePrinterPref pref)
    {
        if (string.IsNullOrWhiteSpace(locationId) || DevicePrinterAccount() is not { } account)
            return false;
        // Sanitized through a JSON round trip, so only what SanitizePref keeps is stored.
        var clean = PrinterGroups.SanitizePref(pref.ToJson());
        using (_lock.EnterScope())
        {
            if (_doc["devicePrinters"] is not JsonObject all)
            {
                if (clean.IsEmpty) return true;
                _doc["devicePrinters"] = all = new JsonObject();
            }
            if (all[account] is not JsonObject mine)
            {
                if (clean.IsEmpty) return true;
                all[account] = mine = new JsonObject();
            }
            if (clean.IsEmpty)
            {
                mine.Remove(locationId);
                // An account map is removed once its last location goes, so empty accounts do not
                // linger in the file.
                if (mine.Count == 0) all.Remove(account);
            }
            else
            {
                mine[locationId] = clean.ToJson();
            }
            Save();
        }
        return true;
    }

    /// <summary>
    /// "-" is the bucket used when no Account provider is set; a provider returning null gives
    /// null, which blocks printer prefs.
    /// </summary>
    private string? DevicePrinterAccount()
    {
        var account = Account;
        if (account is null) return "-";
        var name = account();
        return name is null ? null : CacheScopes.Hash(name);
    }

    public CacheScopeLimits CacheLimits
    {
        get
        {
            using (_lock.EnterScope())
            {
                var defaults = CacheScopeLimits.Default;
                // Each limit falls back on its own when missing, non-integer or not positive. For
                // example, cacheMaxPeople 0 with cacheMaxDays 30 gives the default people count
                // and 30 days.
                var people = _doc["cacheMaxPeople"] is JsonValue p && p.TryGetValue<int>(out var maxPeople) && maxPeople > 0
                    ? maxPeople
                    : defaults.MaxPeople;
                var days = _doc["cacheMaxDays"] is JsonValue d && d.TryGetValue<int>(out var maxDays) && maxDays > 0
                    ? maxDays
                    : defaults.MaxAgeDays;
                return new CacheScopeLimits(people, days);
            }
        }
    }

    /// <summary>
    /// Holds _ioLock across the increment and the write, so no background write interleaves and
    /// each number is returned only after it is on disk.
    /// </summary>
    public int NextOfflineSeq()
    {
        using (_ioLock.EnterScope())
        {
            int previous, next;
            string text;
            using (_lock.EnterScope())
            {
                // A missing counter reads as 0, so the first call returns 1.
                previous = SeqOf(_doc);
                next = previous + 1;
                _doc["offlineSeq"] = next;
                text = Serialize(_doc);
            }
            try
            {
                WriteDocLocked(text);
            }
            catch (PosPrefsWriteException ex)
            {
                using (_lock.EnterScope())
                {
                    // On failure the in-memory counter is rolled back, if nothing changed it, and
                    // the exception is rethrown so the caller never uses an unsaved number.
                    if (SeqOf(_doc) == next) _doc["offlineSeq"] = previous;
                }
                Raise(new PosPrefsProblem(PosPrefsProblemKind.OperationalNotSaved, "offlineSeq", ex.InnerException?.Message ?? ex.Message, null));
                throw;
            }
            NoteWriteOk();
            return next;
        }
    }

    private static int SeqOf(JsonObject doc)
        => doc["offlineSeq"] is JsonValue v && v.TryGetValue<int>(out var seq) ? seq : 0;

    /// <summary>
    /// Host, port, fingerprint and scopes live in the JSON; the token lives in the secret store.
    /// Both the host and the token must be non-blank for a pairing to be returned.
    /// </summary>
    public LanTerminalPair? Bridge
    {
        get
        {
            JsonObject? bridge;
            using (_lock.EnterScope()) bridge = _doc["bridge"] as JsonObject;
            if (bridge is null) return null;
            var host = (string?)bridge["host"];
            // A token that cannot be read gives null, so the pairing reads as absent.
            var token = ReadToken();
            if (string.IsNullOrWhiteSpace(host) || string.IsNullOrWhiteSpace(token)) return null;
            var scopes = (bridge["scopes"] as JsonArray)?.Select(n => (string?)n).OfType<string>().ToHashSet()
                ?? new HashSet<string>();
            // Port defaults to 9101 when missing, and missing scopes give an empty set.
            return new LanTerminalPair(host, (int?)bridge["port"] ?? 9101, token, (string?)bridge["fingerprint"], scopes);
        }
        set
        {
            using (_lock.EnterScope())
            {
                if (value is null)
                {
                    _doc.Remove("bridge");
                    // WriteToken swallows store failures, so the JSON part is still changed when
                    // the token write fails.
                    WriteToken(null);
                }
                else
                {
                    var scopes = new JsonArray();
                    foreach (var scope in value.Scopes ?? new HashSet<string>()) scopes.Add(scope);
                    _doc["bridge"] = new JsonObject
                    {
                        ["host"] = value.Host,
                        ["port"] = value.Port,
                        ["fingerprint"] = value.Fingerprint,
                        ["scopes"] = scopes,
                    };
                    WriteToken(value.Token);
                }
            }
            // The JSON part is saved on the calling thread; a failure is raised as a problem, not
            // returned.
            SaveDurable("bridge");
        }
    }

    private string? ReadToken()
    {
        try
        {
            // Only I/O, access and cryptographic failures become null; other exceptions propagate
            // to the caller.
            return _secrets.Read(TokenSecret);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or System.Security.Cryptography.CryptographicException)
        {
            return null;
        }
    }

    private void WriteToken(string? token)
    {
        try
        {
            _secrets.Write(TokenSecret, token);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or System.Security.Cryptography.CryptographicException)
        {
            // the pairing stays without a stored token
        }
    }

    private string? Str(string key)
    {
        // Non-string values read as null.
        using (_lock.EnterScope())
            return _doc[key] is JsonValue v && v.TryGetValue<string>(out var s) ? s : null;
    }

    private void Put(string key, string? value)
    {
        using (_lock.EnterScope())
        {
            // Null removes the key. Save only queues the write, so the setter returns before the
            // file changes.
            if (value is null) _doc.Remove(key);
            else _doc[key] = value;
            Save();
        }
    }

    private static string Serialize(JsonObject doc) => doc.ToJsonString(Indented);

    /// <summary>
    /// The temporary file is moved over the main file, so the main file is replaced in one step.
    /// </summary>
    private string TmpPath => _path + ".tmp";

    private string BakPath => _path + ".bak";

    /// <summary>
    /// The backup gets its own temporary file, so a failed backup never touches the previous .bak.
    /// </summary>
    private string BakTmpPath => _path + ".bak.tmp";

    /// <summary>
    /// Starts as the problem found while loading and is replaced by each later Raise.
    /// </summary>
    public PosPrefsProblem? Problem { get; private set; }

    public event Action<PosPrefsProblem>? ProblemRaised;

    private void Raise(PosPrefsProblem problem)
    {
        // Problem is set before subscribers run, so they see the new value.
        Problem = problem;
        try { ProblemRaised?.Invoke(problem); }
        catch { } // a subscriber's failure must not break the write path
    }

    private void NoteWriteOk()
    {
        // Clears the failure streak, so the next background failure is raised again.
        lock (_gate) _writeFailing = false;
    }

    private void Save()
    {
        // Callers usually hold _lock. Only _gate is taken here and no I/O happens, so Save returns
        // immediately and at most one writer task runs at a time.
        lock (_gate)
        {
            _dirty = true;
            if (_writerRunning) return;
            _writerRunning = true;
        }
        Task.Run(WriterLoop);
    }

    private void WriterLoop()
    {
        while (true)
        {
            lock (_gate)
            {
                if (!_dirty)
                {
                    _writerRunning = false;
                    // Wakes any FlushPending waiting for the writer to finish.
                    Monitor.PulseAll(_gate);
                    return;
                }
                // Cleared before the snapshot, so any Save after this point triggers another pass.
                _dirty = false;
            }
            try
            {
                using (_ioLock.EnterScope())
                {
                    string text;
                    // The snapshot is serialized under _lock but written outside it, so readers
                    // are not held up by the disk.
                    using (_lock.EnterScope()) text = Serialize(_doc);
                    WriteDocLocked(text);
                }
                NoteWriteOk();
            }
            catch (PosPrefsWriteException ex)
            {
                bool first;
                lock (_gate)
                {
                    // Only the first failure of a streak is raised; repeats stay quiet until
                    // NoteWriteOk runs.
                    first = !_writeFailing;
                    _writeFailing = true;
                }
                if (first)
                    Raise(new PosPrefsProblem(PosPrefsProblemKind.Unwritable, null, ex.InnerException?.Message ?? ex.Message, null));
            }
            catch
            {
                // the writer must keep running
            }
        }
    }

    /// <summary>
    /// Returns true once no writer is running within the timeout; it does not report whether the
    /// writes succeeded. For example, with a 2 s timeout and the writer still busy, Monitor.Wait
    /// times out and the method returns false.
    /// </summary>
    public bool FlushPending(TimeSpan timeout)
    {
        var deadline = DateTime.UtcNow + timeout;
        lock (_gate)
        {
            while (_writerRunning)
            {
                var left = deadline - DateTime.UtcNow;
                // Monitor.Wait releases _gate while waiting, so the writer can take it to finish.
                if (left <= TimeSpan.Zero || !Monitor.Wait(_gate, left)) return !_writerRunning;
            }
            return true;
        }
    }

    /// <summary>
    /// Serializes and writes on the calling thread under _ioLock, waiting behind any background
    /// write in progress. On failure it raises OperationalNotSaved with the field name and returns
    /// false, and the in-memory change stays.
    /// </summary>
    private bool SaveDurable(string field)
    {
        using (_ioLock.EnterScope())
        {
            string text;
            using (_lock.EnterScope()) text = Serialize(_doc);
            try
            {
                WriteDocLocked(text);
            }
            catch (PosPrefsWriteException ex)
            {
                Raise(new PosPrefsProblem(PosPrefsProblemKind.OperationalNotSaved, field, ex.InnerException?.Message ?? ex.Message, null));
                return false;
            }
        }
        NoteWriteOk();
        return true;
    }

    /// <summary>
    /// Caller holds _ioLock.
    /// </summary>
    private void WriteDocLocked(string text)
    {
        // A blocked file is never written, and the disk is not touched at all.
        if (_blocked)
            throw new PosPrefsWriteException(
                "Файл настроек кассы не читается и не убран в карантин — запись поверх него запрещена.",
                new IOException(_path));
        try
        {
            var dir = Path.GetDirectoryName(_path);
            if (!string.IsNullOrEmpty(dir)) _disk.EnsureDirectory(dir);
            // Written and flushed to the .tmp file, then moved over the main file, so the main
            // file only ever holds a complete document.
            _disk.WriteFlushed(TmpPath, text);
            _disk.Move(TmpPath, _path);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            throw new PosPrefsWriteException("Файл настроек кассы не записан.", ex);
        }
        try
        {
            // The backup is written only after the main file succeeded, and its failures are
            // ignored, so .bak can lag behind.
            _disk.WriteFlushed(BakTmpPath, text);
            _disk.Move(BakTmpPath, BakPath);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // the backup copy is best effort
        }
    }

    /// <summary>
    /// Retries I/O and access failures up to the given number of attempts, 30 ms apart; with 3
    /// attempts that is three reads and two pauses. A null text means Missing; a parse error or a
    /// non-object root means Broken.
    /// </summary>
    private (ReadState State, JsonObject? Doc, string? Text, string? Error) TryRead(string path, int attempts)
    {
        for (var attempt = 1; ; attempt++)
        {
            string? text;
            try
            {
                text = _disk.ReadText(path);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                if (attempt >= attempts) return (ReadState.Unreadable, null, null, ex.Message);
                Thread.Sleep(30);
                continue;
            }
            if (text is null) return (ReadState.Missing, null, null, null);
            try
            {
                return JsonNode.Parse(text) is JsonObject doc
                    ? (ReadState.Ok, doc, text, null)
                    : (ReadState.Broken, null, text, "не объект JSON");
            }
            catch (JsonException ex)
            {
                return (ReadState.Broken, null, text, ex.Message);
            }
        }
    }

    /// <summary>
    /// Reads the prefs file. A missing one starts empty, or from the backup copy when there is one. A broken one is
    /// set aside as <c>.broken-{time}</c> and replaced by the backup, else by what can be salvaged from its text; a file
    /// that cannot be set aside, or cannot be read at all, blocks every later write so it is never overwritten.
    /// </summary>
    private Loaded LoadDoc()
    {
        // Order: main file, then backup. A readable main file wins outright, and any other state
        // consults the backup.
        var main = TryRead(_path, 3);
        if (main.State == ReadState.Ok) return new Loaded(main.Doc!, null, false);
        var bak = TryRead(BakPath, 3);
        var fromBak = bak.State == ReadState.Ok ? bak.Doc : null;
        // A missing main file with a readable backup is reported as RestoredFromBackup; with no
        // backup the document starts empty and silent.
        if (main.State == ReadState.Missing)
            return fromBak is null ? new Loaded(new JsonObject(), null, false)
                : new Loaded(fromBak, new PosPrefsProblem(PosPrefsProblemKind.RestoredFromBackup, null, "missing", null), false);
        if (main.State == ReadState.Unreadable)
        {
            // A file that exists but cannot be read is never overwritten. Memory still uses the
            // backup or an empty document, and ExistedBroken is true.
            _blocked = true;
            return new Loaded(fromBak ?? new JsonObject(), new PosPrefsProblem(PosPrefsProblemKind.Unreadable, null, main.Error ?? "", null), true);
        }
        // The broken file is moved aside under a name with Unix milliseconds, so earlier broken
        // copies are kept.
        string? aside = _path + ".broken-" + DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString(System.Globalization.CultureInfo.InvariantCulture);
        try { _disk.Move(_path, aside); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { _blocked = true; aside = null; }
        if (fromBak is not null)
            return new Loaded(fromBak, new PosPrefsProblem(PosPrefsProblemKind.RestoredFromBackup, null, main.Error ?? "", aside), true);
        // With no backup, only what Salvage can recover survives, and the problem is reported as
        // Lost.
        var salvaged = new JsonObject();
        Salvage(main.Text ?? "", salvaged);
        return new Loaded(salvaged, new PosPrefsProblem(PosPrefsProblemKind.Lost, null, main.Error ?? "", aside), true);
    }

    private static void Salvage(string broken, JsonObject doc)
    {
        // Only the offline counter and the card terminal flag are recovered. The counter is
        // limited to nine digits, so it always fits in an int, and it is taken only when it is
        // above the current value (0 in a new document).
        var match = SeqRx.Match(broken);
        if (match.Success && int.TryParse(match.Groups[1].Value, out var seq) && seq > SeqOf(doc))
            doc["offlineSeq"] = seq;
        if (TerminalRx.IsMatch(broken)) doc["cardTerminalKnown"] = true;
    }

    /// <summary>
    /// ExistedBroken is true when a file was present but was not read cleanly, so the constructor
    /// treats it as an existing file.
    /// </summary>
    private readonly record struct Loaded(JsonObject Doc, PosPrefsProblem? Problem, bool ExistedBroken);

    /// <summary>
    /// Result of one TryRead. Missing and Unreadable differ in that an unreadable file blocks later
    /// writes.
    /// </summary>
    private enum ReadState
    {
        Missing,
        Ok,
        Broken,
        Unreadable,
    }
}
