using System.Text.Json.Nodes;
using DravaTra.Catalog;
using DravaTra.Design.Model;
using DravaTra.Design.Sample;

namespace DravaTra.Design.Session;

/// <summary>
/// One design-mode session on a register: the workspace being edited (a copy of the one in the location's file), the
/// ops applied in order with undo and redo, the selected element, and a frozen <see cref="PosWriteGate"/> that holds
/// the register's outside writes until the session ends.
/// </summary>
public sealed class PosDesignSession : IDisposable
{
    private readonly JsonObject _origin;
    private readonly List<JsonObject> _ops = [];
    private readonly Stack<JsonObject> _redo = new();
    private readonly IDisposable _freeze;
    private PosScreenDesign? _resolved;

    private PosDesignSession(PosDesignStart start, JsonObject workspace)
    {
        Start = start;
        _origin = workspace;
        Current = (JsonObject)workspace.DeepClone();
        _freeze = PosWriteGate.Freeze(out var gate);
        Gate = gate;
    }

    public PosDesignStart Start { get; }

    /// <summary>The workspace as edited so far.</summary>
    public JsonObject Current { get; private set; }

    /// <summary>The ops applied, oldest first (undone ones are not counted).</summary>
    public IReadOnlyList<JsonObject> Ops => _ops;

    /// <summary>The gate holding outside writes while the session is open.</summary>
    public PosWriteGate Gate { get; }

    public string? Selected { get; private set; }
    public bool Closed { get; private set; }
    public PosDesignExitKind? ExitKind { get; private set; }

    /// <summary>Whether the edits change the workspace at all.</summary>
    public bool Dirty => _ops.Count > 0 && !PosDesignJson.Same(Current, _origin);

    public bool CanUndo => _ops.Count > 0;

    public bool CanRedo => _redo.Count > 0;

    /// <summary>The part a device edits: its form's own part when the workspace's layout has one, else <c>base</c>.</summary>
    public static string PartFor(JsonObject? workspace, string formFactor) =>
        workspace?["layout"]?["forms"]?[formFactor] is JsonObject ? formFactor : "base";

    /// <summary>
    /// Opens a session on <paramref name="start"/>'s workspace. Refused while a payment is open or the device is busy,
    /// and without the right to publish unless approved. A <paramref name="resume"/>d draft of the same workspace and
    /// part is replayed; its ops that no longer apply are dropped.
    /// </summary>
    public static PosDesignSession Open(PosDesignStart start, PosDesignEntryState state, PosDesignDraft? resume)
    {
        if (state.PaymentOpen || state.DeviceBusy) throw new InvalidOperationException("A payment or a device is busy.");
        if (!state.CanPublish && !state.Approved) throw new UnauthorizedAccessException("Design mode needs a manager.");
        if (start.File["workspaces"]?[start.Workspace] is not JsonObject workspace)
            throw new InvalidOperationException("The workspace " + start.Workspace + " is not in the file.");
        var session = new PosDesignSession(start, workspace);
        if (resume is not null && resume.Workspace == start.Workspace && resume.Part == start.Part)
            foreach (var op in resume.Ops) session.Apply(op);
        return session;
    }

    /// <summary>Applies one op; null when it took (an op that changes nothing is not recorded), else the refusal.</summary>
    public PosDesignOpError? Apply(JsonObject op)
    {
        if (Closed) throw new ObjectDisposedException(nameof(PosDesignSession));
        var result = PosDesignOps.Apply(Current, Start.Part, [op], Appearance, Start.Context);
        if (result.Error is not null) return result.Error;
        if (PosDesignJson.Same(result.Workspace, Current)) return null;
        _ops.Add((JsonObject)op.DeepClone());
        _redo.Clear();
        SetCurrent(result.Workspace);
        return null;
    }

    public bool Undo()
    {
        if (Closed || _ops.Count == 0) return false;
        _redo.Push(_ops[^1]);
        _ops.RemoveAt(_ops.Count - 1);
        SetCurrent(Replay(_ops));
        return true;
    }

    public bool Redo()
    {
        if (Closed || _redo.Count == 0) return false;
        var op = _redo.Pop();
        var result = PosDesignOps.Apply(Current, Start.Part, [op], Appearance, Start.Context);
        if (result.Error is not null) { _redo.Clear(); return false; }
        _ops.Add(op);
        SetCurrent(result.Workspace);
        return true;
    }

    /// <summary>Drops every edit: the workspace is as it started.</summary>
    public void RevertAll()
    {
        _ops.Clear();
        _redo.Clear();
        SetCurrent((JsonObject)_origin.DeepClone());
    }

    /// <summary>The edited workspace resolved for this screen.</summary>
    public PosScreenDesign Resolve() => _resolved ??= PosScreenDesigns.Resolve(Current, Appearance, Start.View);

    /// <summary>The elements that can be selected, zone by zone in the catalogue's order of the sale screen.</summary>
    public IEnumerable<(string Zone, string Id)> Selectable()
    {
        var design = Resolve();
        var zones = PosDesignCatalog.SaleZones.Select(z => z.Id).Concat(design.Zones.Keys.Where(k => PosDesignCatalog.Zone(k) is null));
        return zones.Distinct(StringComparer.Ordinal).SelectMany(z => design.Order(z).Select(id => (z, id))).ToList();
    }

    /// <summary>Selects an element (null clears); false when nothing changes or the id is neither placed nor hidden.</summary>
    public bool Select(string? id)
    {
        if (Closed || id == Selected) return false;
        if (id is not null && !Resolve().Hidden.Contains(id) && !Resolve().Zones.Values.Any(z => z.Contains(id))) return false;
        Selected = id;
        return true;
    }

    /// <summary>The edits as a draft, going to <paramref name="target"/> when saved.</summary>
    public PosDesignDraft ToDraft(string? target = null) =>
        new(Start.LocationId, Start.Workspace, Start.Part, [.. _ops.Select(o => (JsonObject)o.DeepClone())], Start.Context.Now,
            Start.Context.DeviceId, PosDesignJson.Int(_origin["rev"])) { SavedTarget = target };

    /// <summary>The location's view settings with the edited workspace in force on this device.</summary>
    public PosViewSettings PreviewSettings(PosViewSettings raw)
    {
        var file = (JsonObject)(raw.File ?? Start.File).DeepClone();
        PosDesignOps.Obj(file, "workspaces")[Start.Workspace] = Current.DeepClone();
        return Preview(raw, file, Start.Workspace, Start.Part, Start.Context);
    }

    /// <summary>Ends the session; the kind and target are kept for whoever reads the end.</summary>
    public void Exit(PosDesignExitKind kind, string target)
    {
        if (Closed) return;
        ExitKind = kind;
        ExitTarget = target;
        Dispose();
    }

    /// <summary>Where an exit sent the edits (<c>device</c>, <c>workspace</c>).</summary>
    public string? ExitTarget { get; private set; }

    public void Dispose()
    {
        Closed = true;
        _freeze.Dispose();
    }

    /// <summary>
    /// The view settings a file gives this device with <paramref name="workspace"/> chosen, the catalogue look the
    /// part sets (view, columns, tiles) laid over them.
    /// </summary>
    internal static PosViewSettings Preview(PosViewSettings raw, JsonObject file, string workspace, string part, PosDesignContext ctx)
    {
        var view = (raw with { File = file, Workspaces = PosWorkspaces.Read(file) })
            .ForDevice(PosFormFactors.Parse(ctx.FormFactor), ctx.DeviceId, [], workspace);
        if (file["workspaces"]?[workspace]?["design"]?["parts"]?[part]?["catalog"] is not JsonObject look) return view;
        var tiles = view.TileLook;
        if (PosDesignJson.Str(look["tileSize"]) is { } size)
            tiles = tiles with { Size = size switch { "sm" => PosTileSize.Small, "lg" => PosTileSize.Large, _ => PosTileSize.Medium } };
        if (look["tileColumns"] is { } tc) tiles = tiles with { Columns = PosDesignJson.Int(tc) ?? 0 };
        if (look["showImages"] is JsonValue si && si.TryGetValue(out bool images)) tiles = tiles with { ShowImages = images };
        if (look["showPrices"] is JsonValue sp && sp.TryGetValue(out bool prices)) tiles = tiles with { ShowPrices = prices };
        if (PosDesignJson.Int(look["nameLines"]) is { } lines) tiles = tiles with { NameLines = lines };
        return view with
        {
            TileLook = tiles,
            CatalogView = PosDesignJson.Str(look["catalogView"]) switch { "list" => PosLayout.List, "grid" => PosLayout.Tiles, _ => view.CatalogView },
            CatalogListColumns = look["catalogListColumns"] is { } lc ? PosDesignJson.Int(lc) ?? 1 : view.CatalogListColumns,
        };
    }

    private JsonObject? Appearance => Start.File["appearance"] as JsonObject;

    private JsonObject Replay(IEnumerable<JsonObject> ops) =>
        PosDesignOps.Apply(_origin, Start.Part, [.. ops], Appearance, Start.Context).Workspace;

    private void SetCurrent(JsonObject workspace)
    {
        Current = workspace;
        _resolved = null;
    }
}
