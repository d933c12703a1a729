using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;
using DravaTra.Print;
using DravaTra.Taking;
using Garvora.UI.Automation;

namespace DravaTra.App.Session;

/// <summary>
/// The print-documents editor's state: the chosen document and level, the level's saved settings and the cashier's
/// draft over them, the settings in force with the level each comes from (<see cref="PosPrintDocResolver"/>), and
/// saving through the owner's ports (a change waits on this register until the cloud has it). Holds no WPF types.
/// </summary>
public sealed partial class PosPrintDocsModel
{
    private static readonly string[] Rank = ["default", "master", "workspace", "page", "station", "oneTime"];
    private readonly PosPrintDocsPorts _p;
    private JsonObject _file = [];
    private PrintDocResolved? _resolved;
    private JsonObject? _eff;
    private DateTimeOffset _bannerAt;

    public PosPrintDocsModel(PosPrintDocsPorts ports) => _p = ports;

    /// <summary>Raised whenever the state changes; may come off the UI thread.</summary>
    public event Action? Changed;

    public PrintDocsUiState Ui { get; private set; } = new();

    /// <summary>The editor's wording; the owner sets it from the session's text table.</summary>
    public PosPrintDocsTexts Texts { get; set; } = new(Garvora.Core.Support.PosText.En);

    /// <summary>Whether holding a print button opens its document's settings (kept on this register, on by default).</summary>
    public bool LongPressEnabled
    {
        get => Bool(ReadUi()["longPress"]) ?? true;
        set => WriteUi(o => o["longPress"] = value);
    }

    public string? WorkspaceName => _p.Workspace()?.Name;

    private string? Loc => _p.Location();

    private PrintDocDef? Doc => Ui.Kind is { } k ? Def(k) : null;

    public static PrintDocDef? Def(string kind) => PosPrintDocCatalog.Current.Def(kind);

    /// <summary>Whether the register prints the document on a printer of its own choosing; the stations print the rest.</summary>
    public static bool PrintedHere(string kind) => Def(kind) is { Routing: "document" };

    /// <summary>Three columns on a wide window, two on a middle one, one step at a time below.</summary>
    public static PrintDocsLayout LayoutFor(double windowWidth) =>
        windowWidth >= 1100 ? PrintDocsLayout.Trio : windowWidth >= 640 ? PrintDocsLayout.Duo : PrintDocsLayout.Steps;

    /// <summary>The document a command prints; null for a command that prints none.</summary>
    public static string? KindOfCommand(string commandId) => commandId switch
    {
        "precheck" => "pos.precheck",
        "sendKitchen" => "kitchen.ticket",
        "kitchenReprint" => "kitchen.reprint",
        "stopList" => "kitchen.stoplist",
        "giftCardSale" => "pos.voucher",
        "posWriteoff" => "money.writeoff",
        "xReport" => "money.day-summary",
        _ => null,
    };

    /// <summary>Opens the editor on <paramref name="kind"/> (a document or a label), or on the list.</summary>
    public void Open(string? kind)
    {
        Ui = new PrintDocsUiState { Unlocked = _p.CanEdit(), PreviewMm = Int(ReadUi()["previewMm"]) };
        if (kind is not null && (Def(kind) is not null || IsLabel(kind))) Select(kind);
        else { Load(false); Raise(); }
    }

    public void Select(string kind)
    {
        Ui = Ui with
        {
            Kind = kind, ListStep = false, Banner = null, Tab = "look",
            Level = Levels().Contains(Ui.Level) ? Ui.Level : PrintDocLevel.Master,
        };
        Load(false);
        WriteUi(o => o["recent"] = new JsonArray([.. new[] { kind }.Concat(Recent().Where(k => k != kind)).Take(5).Select(k => (JsonNode)k)]));
        Raise();
    }

    public void SelectLabel(string kind) => Select(kind);

    public void ShowList(bool list) => Set(Ui with { ListStep = list });

    public void SetSearch(string text) => Set(Ui with { Search = text });

    public void SetTab(string tab) => Set(Ui with { Tab = tab });

    public void SetMoreOpen(bool open) => Set(Ui with { MoreOpen = open });

    public void SetChannel(string? channel) => Set(Ui with { Channel = channel! });

    public void SetLevel(PrintDocLevel level)
    {
        Ui = Ui with { Level = level, Banner = null };
        Load(false);
        Raise();
    }

    public void SetPreviewMm(int mm)
    {
        WriteUi(o => o["previewMm"] = mm);
        Set(Ui with { PreviewMm = mm });
    }

    /// <summary>The documents last opened here, newest first.</summary>
    public IReadOnlyList<string> Recent() =>
        (ReadUi()["recent"] as JsonArray)?.Select(Str).OfType<string>().ToList() ?? [];

    /// <summary>The catalog's documents for the location's business that match the search, in catalog order (grouped).</summary>
    public IReadOnlyList<PrintDocDef> VisibleDocs()
    {
        var vertical = Loc is { } loc ? _p.Vertical(loc) : null;
        return PosPrintDocCatalog.Current.Docs
            .Where(d => d.AllVerticals || vertical is not null && d.Verticals.Contains(vertical, StringComparer.OrdinalIgnoreCase))
            .Where(d => Matches(d.Kind, Title(d.Title), Title(d.Hint)))
            .ToList();
    }

    private bool Matches(params string[] texts) =>
        Ui.Search.Trim() is not { Length: > 0 } q || texts.Any(t => t.Contains(q, StringComparison.OrdinalIgnoreCase));

    public string Title(PrintDocText text) => text.For(_p.Locale());

    /// <summary>The levels the cashier may edit here: the location, the register's workspace, the register itself.</summary>
    public IReadOnlyList<PrintDocLevel> Levels()
    {
        var list = new List<PrintDocLevel> { PrintDocLevel.Master };
        if (_p.Workspace() is not null) list.Add(PrintDocLevel.Workspace);
        if (_p.DeviceId() is not null) list.Add(PrintDocLevel.Station);
        return list;
    }

    /// <summary>Whether the document has its own settings on this register's workspace or the register itself.</summary>
    public bool OverriddenHere(string kind) =>
        PosPrintDocResolver.Overrides(kind, _file, _p.Workspace()?.Dir, _p.DeviceId()).Any(l => l != PrintDocLevel.Master);

    /// <summary>The workspaces and registers that keep their own settings for the open document.</summary>
    public IReadOnlyList<OwnLevel> OwnLevels()
    {
        if (Ui.Kind is not { } kind) return [];
        var ws = _p.Workspace();
        var dev = _p.DeviceId();
        var docs = _file["printDocs"];
        var own = new List<OwnLevel>();
        foreach (var (id, o) in docs?["workspaces"] as JsonObject ?? [])
            if (o?[kind] is JsonObject)
                own.Add(new OwnLevel(PrintDocLevel.Workspace, id, id == ws?.Dir ? ws.Value.Name : id, "workspace-" + id, id == ws?.Dir));
        foreach (var (id, o) in docs?["stations"] as JsonObject ?? [])
            if (o?[kind] is JsonObject)
                own.Add(new OwnLevel(PrintDocLevel.Station, id, id, "station-" + id, id == dev));
        return own;
    }

    /// <summary>Removes the open document's own settings at <paramref name="level"/>: it follows the wider levels again.</summary>
    public async Task ResetOwnAsync(OwnLevel level)
    {
        if (Ui.Kind is not { } kind || Ui.Busy || !await UnlockAsync()) return;
        var path = $"printDocs/{(level.Level == PrintDocLevel.Workspace ? "workspaces" : "stations")}/{level.Id}/{kind}";
        await PushAsync(new PrintDocsEdit(new JsonObject { [path] = null }, new JsonObject { [path] = PrintDocsEdit.At(_file, path)?.DeepClone() }), false);
    }

    /// <summary>The settings in force for the open document, the draft included; null with none open.</summary>
    public PrintDocEffective? Effective() => Resolved()?.Effective;

    /// <summary>The level a setting (dotted path) comes from; for an object, the narrowest level among its values.</summary>
    public string Source(string path)
    {
        if (Resolved()?.Provenance is not { } prov) return "default";
        if (prov.TryGetValue(path, out var s)) return s;
        return prov.Where(p => p.Key.StartsWith(path + ".", StringComparison.Ordinal))
            .Select(p => p.Value).OrderByDescending(v => Array.IndexOf(Rank, v)).FirstOrDefault() ?? "default";
    }

    public string SheetSource(string path) => Source(path);

    public string LabelSource(string path) => Source(path);

    public string SourceLabel(string source) => source switch
    {
        "master" => Texts.LevelPoint,
        "workspace" => WorkspaceName is { Length: > 0 } n ? Texts.ScopeWorkspace.Replace("{name}", n) : Texts.LevelWorkspace,
        "station" => Texts.LevelDevice,
        _ => W("source." + source),
    };

    /// <summary>Whether the edited level itself sets <paramref name="path"/> (draft included).</summary>
    public bool SetHere(string path) => At(IsSheet(path) ? Ui.SheetDraft : Ui.Draft.Json, path) is not null;

    /// <summary>Drops the edited level's own value: the setting follows the wider levels.</summary>
    public void ResetField(string path) => Put(path, null);

    /// <summary>Asks for the right to change documents when this register lacks it; a refusal shows the denial.</summary>
    public async Task<bool> UnlockAsync()
    {
        if (Ui.Unlocked) return true;
        var ok = _p.CanEdit();
        if (!ok)
        {
            Set(Ui with { Busy = true });
            try { ok = await _p.Approve(); }
            catch (Exception e) when (e is not OperationCanceledException) { ok = false; }
        }
        Banner(ok ? Ui.Banner : PrintDocsBanner.Denied, null, Ui with { Unlocked = ok, Busy = false });
        return ok;
    }

    /// <summary>Saves the draft of the open level (and the register's paper); asks for the right first when needed.</summary>
    public async Task SaveAsync()
    {
        if (Ui.Busy || Ui.Kind is null || !await UnlockAsync() || !Ui.Dirty) return;
        await PushAsync(DraftEdit(), false);
    }

    /// <summary>Returns the open document at the edited level to the wider levels' settings and saves that.</summary>
    public async Task ResetAsync()
    {
        if (Ui.Busy || Ui.Kind is null || !await UnlockAsync()) return;
        Set(Ui with { Draft = PrintDocSettings.Empty, SheetDraft = [] });
        if (Ui.Dirty) await PushAsync(DraftEdit(), false);
    }

    /// <summary>Drops this register's edits that have not reached the cloud; false when refused or impossible.</summary>
    public async Task<bool> DiscardLocalAsync()
    {
        if (_p.Discard is null || Loc is not { } loc || Ui.Busy || !await UnlockAsync()) return false;
        Set(Ui with { Busy = true });
        try { await _p.Discard(loc, CancellationToken.None); }
        finally
        {
            Load(false);
            Banner(null, null, Ui with { Busy = false });
        }
        return true;
    }

    /// <summary>Whether edits of this location wait for the cloud or clash with another device's.</summary>
    public PrintDocsCloudState? Notice() => Loc is { } loc
        ? _p.Status(loc) switch
        {
            PrintDocsCloudStatus.Pending => PrintDocsCloudState.Pending,
            PrintDocsCloudStatus.Conflict => PrintDocsCloudState.Conflict,
            _ => null,
        }
        : null;

    public string NoticeLabel(PrintDocsCloudState state) => W("notice." + state);

    public bool CanDiscardLocal => _p.Discard is not null && Notice() is not null;

    /// <summary>The banner to show; a success fades after a few seconds.</summary>
    public PrintDocsBanner? VisibleBanner() =>
        Ui.Banner is { } b && (b is not (PrintDocsBanner.Saved or PrintDocsBanner.TestOk) || _p.Now() - _bannerAt < TimeSpan.FromSeconds(6)) ? b : null;

    public string BannerLabel(PrintDocsBanner banner) => banner switch
    {
        PrintDocsBanner.Denied => Texts.Denied,
        PrintDocsBanner.ImageFailed => Texts.ImageFailed,
        _ => W("banner." + banner),
    };

    /// <summary>One save: the edit goes to the owner (kept on this register at once), the file is read again.</summary>
    private async Task<PrintDocsSave> PushAsync(PrintDocsEdit edit, bool keepDraft)
    {
        if (Loc is not { } loc)
        {
            Banner(PrintDocsBanner.NoFile, null, Ui);
            return new PrintDocsSave(PrintDocsSaveKind.NoSession, null, null);
        }
        Set(Ui with { Busy = true });
        PrintDocsSave r;
        try { r = await _p.Save(loc, edit, CancellationToken.None); }
        catch (Exception e) when (e is not OperationCanceledException) { r = new PrintDocsSave(PrintDocsSaveKind.Failed, e.Message, null); }
        if (r.Kind != PrintDocsSaveKind.NoSession) Load(keepDraft);
        var (banner, text) = r.Kind switch
        {
            PrintDocsSaveKind.Saved => (PrintDocsBanner.Saved, null),
            PrintDocsSaveKind.Conflict => (PrintDocsBanner.Failed, W("conflict")),
            PrintDocsSaveKind.NoSession => (PrintDocsBanner.NoFile, null),
            _ => (PrintDocsBanner.Pending, r.Detail),
        };
        Banner(banner, text, Ui with { Busy = false });
        return r;
    }

    /// <summary>The draft's changes against the level's saved settings, key by key, and the register's paper.</summary>
    private PrintDocsEdit DraftEdit()
    {
        JsonObject set = [], seen = [];
        if (Ui.Kind is { } kind && LevelPath(Ui.Level) is { } lp)
        {
            var (old, now) = (Whole(Ui.Base.Json, Ui.SheetBase), Whole(Ui.Draft.Json, Ui.SheetDraft));
            foreach (var key in old.Select(p => p.Key).Union(now.Select(p => p.Key)))
                if (!JsonNode.DeepEquals(old[key], now[key]))
                {
                    set[$"printDocs/{lp}/{kind}/{key}"] = now[key]?.DeepClone();
                    seen[$"printDocs/{lp}/{kind}/{key}"] = old[key]?.DeepClone();
                }
        }
        if (_p.DeviceId() is { } dev && Ui.PaperDraft != Ui.Paper)
        {
            set[$"printDocs/paper/{dev}"] = PaperJson(Ui.PaperDraft);
            seen[$"printDocs/paper/{dev}"] = PaperJson(Ui.Paper);
        }
        return new PrintDocsEdit(set, seen);
    }

    private static JsonObject? PaperJson(PrintDocsPaper? p) =>
        p is { Width: null, Columns: null } or null ? null : new JsonObject { ["width"] = p.Width, ["columns"] = p.Columns };

    private static JsonObject Whole(JsonObject settings, JsonObject sheet)
    {
        var o = (JsonObject)settings.DeepClone();
        foreach (var (k, v) in sheet) o[k] = v?.DeepClone();
        return o;
    }

    private string? LevelPath(PrintDocLevel level) => level switch
    {
        PrintDocLevel.Master => "master",
        PrintDocLevel.Workspace => _p.Workspace() is { } w ? "workspaces/" + w.Dir : null,
        PrintDocLevel.Station => _p.DeviceId() is { } d ? "stations/" + d : null,
        _ => null,
    };

    /// <summary>Reads the file again and the edited level's settings; the draft stays when <paramref name="keepDraft"/>.</summary>
    private void Load(bool keepDraft)
    {
        _file = Loc is { } loc ? _p.File(loc) : [];
        var own = Ui.Kind is { } kind && LevelPath(Ui.Level) is { } lp ? PrintDocsEdit.At(_file, $"printDocs/{lp}/{kind}") as JsonObject : null;
        JsonObject settings = [], sheet = [];
        foreach (var (k, v) in own ?? []) (IsSheet(k) ? sheet : settings)[k] = v?.DeepClone();
        var paper = _p.DeviceId() is { } dev ? _file["printDocs"]?["paper"]?[dev] : null;
        var saved = new PrintDocsPaper(Int(paper?["width"]), Int(paper?["columns"]));
        Ui = keepDraft
            ? Ui with { Base = new(settings), SheetBase = sheet, Paper = saved }
            : Ui with { Base = new(settings), Draft = new((JsonObject)settings.DeepClone()), SheetBase = sheet, SheetDraft = (JsonObject)sheet.DeepClone(), Paper = saved, PaperDraft = saved };
        _resolved = null;
        _eff = null;
    }

    /// <summary>The file as the draft would make it: the edited level's settings replaced by the draft.</summary>
    private JsonObject DraftFile()
    {
        var f = (JsonObject)_file.DeepClone();
        if (Ui.Kind is { } kind && LevelPath(Ui.Level) is { } lp)
            new PrintDocsEdit(new JsonObject { [$"printDocs/{lp}/{kind}"] = Whole(Ui.Draft.Json, Ui.SheetDraft) }, []).ApplyTo(f);
        return f;
    }

    private PrintDocResolved? Resolved() => _resolved ??= Ui.Kind is { } kind
        ? PosPrintDocResolver.Resolve(kind, DraftFile(), new PrintDocResolveContext(_p.Workspace()?.Dir, _p.DeviceId()))
        : null;

    /// <summary>The settings in force as JSON (empty with no document open).</summary>
    private JsonObject Eff => _eff ??= Resolved()?.Effective.ToJson() ?? [];

    private static bool IsSheet(string path) => path.Split('.')[0] is "paper" or "sheet";

    /// <summary>Sets (null: removes) a dotted setting of the edited level's draft.</summary>
    private void Put(string path, JsonNode? value)
    {
        var sheet = IsSheet(path);
        var o = sheet ? (JsonObject)Ui.SheetDraft.DeepClone() : Ui.Draft.ToJson();
        var segs = path.Split('.');
        var at = o;
        foreach (var seg in segs[..^1])
        {
            if (at[seg] is not JsonObject next)
            {
                if (value is null) { Set(Ui); return; }
                at[seg] = next = [];
            }
            at = next;
        }
        if (value is null) at.Remove(segs[^1]);
        else at[segs[^1]] = value;
        Set(sheet ? Ui with { SheetDraft = o, Banner = null } : Ui with { Draft = new(o), Banner = null });
    }

    private static JsonNode? At(JsonNode? node, string path)
    {
        foreach (var seg in path.Split('.')) node = (node as JsonObject)?[seg];
        return node;
    }

    private void Set(PrintDocsUiState ui)
    {
        Ui = ui;
        Raise();
    }

    private void Banner(PrintDocsBanner? banner, string? text, PrintDocsUiState ui)
    {
        _bannerAt = _p.Now();
        Set(ui with { Banner = banner, BannerText = text! });
    }

    private void Raise()
    {
        _resolved = null;
        _eff = null;
        Changed?.Invoke();
    }

    private JsonObject ReadUi()
    {
        try
        {
            return _p.UiFile is { } f && File.Exists(f) ? JsonNode.Parse(File.ReadAllText(f)) as JsonObject ?? [] : [];
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or JsonException) { return []; }
    }

    /// <summary>Changes the register's editor file (kept with the Wi-Fi entries), written through a temporary file.</summary>
    private void WriteUi(Action<JsonObject> change)
    {
        if (_p.UiFile is not { } f) return;
        try
        {
            var o = ReadUi();
            change(o);
            if (Path.GetDirectoryName(f) is { Length: > 0 } dir) Directory.CreateDirectory(dir);
            File.WriteAllText(f + ".tmp", o.ToJsonString());
            File.Move(f + ".tmp", f, true);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException) { }
    }

    private static string? Str(JsonNode? n) => n is JsonValue v && v.TryGetValue<string>(out var s) && s.Length > 0 ? s : null;

    private static bool? Bool(JsonNode? n) => n is JsonValue v && v.TryGetValue<bool>(out var b) ? b : null;

    private static double? Num(JsonNode? n) => n is not JsonValue v ? null
        : v.TryGetValue<double>(out var d) ? (double.IsFinite(d) ? d : null)
        : v.TryGetValue<int>(out var i) ? i : v.TryGetValue<long>(out var l) ? l : null;

    private static int? Int(JsonNode? n) => Num(n) is { } d ? (int)Math.Round(d) : null;
}
