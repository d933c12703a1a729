using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using DravaTra.App.Design.Commands;
using DravaTra.App.Design.Fit;
using DravaTra.App.Design.ListMode;
using DravaTra.App.Design.Shell;
using DravaTra.App.Screens;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Design.Model;
using DravaTra.Design.Session;

namespace DravaTra.App.Design.Library;

/// <summary>Asks before discarding the unsaved design changes.</summary>
public sealed class PosDesignDiscardConfirm : UserControl, IPosSheet
{
    private readonly PosDesignLibrary _lib;
    private readonly Action _closed;

    public PosDesignDiscardConfirm(PosDesignLibrary lib, int changes, Action discard, Action closed)
    {
        _lib = lib;
        _closed = closed;

        var body = Ux.Text(PosAppStrings.DesignModeDiscardTitle(changes), "Garvora.Text.Body");
        body.TextWrapping = System.Windows.TextWrapping.Wrap;
        var stay = Ux.Button(PosAppStrings.DesignModeExitStay, "pos-dm-cb-discard-stay", () => lib.Shell.Close(this), ButtonKind.Primary);
        var go = Ux.Button(PosAppStrings.DesignModeDiscardOk, "pos-dm-cb-discard-ok", () =>
        {
            // Close before discarding, so the discard runs with no confirmation sheet left open
            // over the screen.
            lib.Shell.Close(this);
            discard();
        }, ButtonKind.Danger);
        // The destructive answer gets the larger target, which keeps it apart from the safe one.
        stay.MinHeight = lib.MinTarget;
        go.MinHeight = lib.DangerTarget;
        Content = PosSheet.Frame(PosAppStrings.DesignModeCbTitle,
            body, () => lib.Shell.Close(this), "pos-dm-cb-discard",
            PosSheet.Actions(go, stay));
    }

    public bool OnEnter()
    {
        // Enter reads as the keep-editing answer.
        _lib.Shell.Close(this);
        return true;
    }

    public void OnClosed() => _closed();
}

/// <summary>Asks before removing a button from the screen.</summary>
public sealed class PosDesignRemoveConfirm : UserControl, IPosSheet
{
    private readonly Action _remove;
    private readonly PosDesignLibrary _lib;

    public PosDesignRemoveConfirm(PosDesignLibrary lib, string label, Action remove)
    {
        _lib = lib;
        _remove = remove;

        var body = Ux.Text(PosAppStrings.DesignModeCbRemoveConfirm(label), "Garvora.Text.Body");
        var cancel = Ux.Button(PosAppStrings.DesignModeCancel, "pos-dm-cb-cancel", () => lib.Shell.Close(this), ButtonKind.Normal);
        var go = Ux.Button(PosAppStrings.DesignModeActRemoveButton, "pos-dm-cb-remove-ok", Confirm, ButtonKind.Danger);
        cancel.MinHeight = lib.MinTarget;
        go.MinHeight = lib.DangerTarget;
        Content = PosSheet.Frame(PosAppStrings.DesignModeActRemoveButton,
            body, () => lib.Shell.Close(this), "pos-dm-cb-remove-confirm",
            PosSheet.Actions(cancel, go));
    }

    private void Confirm()
    {
        // Close first, so the removal runs with this sheet gone.
        _lib.Shell.Close(this);
        _remove();
    }

    // Enter confirms.
    public bool OnEnter() { Confirm(); return true; }
}

/// <summary>
/// The mode's command surface for the drawer, the own-button wizard and removal. It detaches itself
/// when the mode turns off.
/// </summary>
public sealed class PosDesignLibrary
{
    // One per mode, reachable from the command path: the chapter's commands open this sheet
    // instead of building another, so Insert, Ctrl+L and the palette always agree.
    private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<PosDesignMode, PosDesignLibrary> ByMode = new();
    private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<PosDesignEditor, PosDesignLibrary> ByEditor = new();
    private readonly PosDesignMode _mode;
    private readonly PosDesignEditor _editor;

    private IReadOnlyList<PosDesignCbRef>? _links;
    private bool _linksLoading, _linksFailed;

    private PosDesignLibrary(PosDesignMode mode, PosDesignEditor editor)
    {
        _mode = mode;
        _editor = editor;
        _mode.ActionRequested += OnAction;
        // Mode off detaches this library.
        _mode.Changed += OnChanged;
    }

    /// <summary>Wired once by the editable-screen chapter (the palette entries are its vocabulary).</summary>
    public static PosDesignLibrary Attach(PosDesignMode mode, PosDesignEditor editor)
    {
        var lib = new PosDesignLibrary(mode, editor);
        // Set once and shared by every library: the factory looks up the mode's library each time
        // it runs, so a later Attach needs no new factory. It yields no Add button while the mode
        // has no library or is inactive.
        PosDesignFitBar.Add ??= m =>
        {
            var l = ByMode.TryGetValue(m, out var owner) ? owner : null;
            return l != null && m.Active ? l.AddButton() : null;
        };
        ByMode.AddOrUpdate(mode, lib);
        ByEditor.AddOrUpdate(editor, lib); // the commands reach this surface through their editor (R01-CMD-009).
        return lib;
    }

    /// <summary>The render commands' library (R01-CMD-009): one place typing a button owns.</summary>
    public static PosDesignLibrary? Of(PosDesignEditor editor)
        => ByEditor.TryGetValue(editor, out var lib) ? lib : null;

    /// <summary>The one library instance a mode owns.</summary>
    public static PosDesignLibrary? For(PosDesignMode mode) => ByMode.TryGetValue(mode, out var lib) ? lib : null;

    // A deliberate widening: the chapter's vocabulary stays inside App.Design; this is the
    // one sanctioned door from this surface to the screen it edits.
    internal PosShell Shell => _mode.Shell;
    internal DravaTra.Design.Texts.PosDesignModeNamesTexts Names => _mode.Names;

    // Raised when the mode changes while it stays active.
    internal event Action? Changed;

    private void OnChanged()
    {
        if (!_mode.Active)
        {
            // Drawer open when a guard quit the mode: leaving without closing strands the
            // modal surface over a screen nobody can edit.
            Shell.CloseAll<PosDesignLibrarySheet>();
            Shell.CloseAll<PosDesignButtonWizard>();
            Shell.CloseAll<PosDesignRemoveConfirm>();
            // Unhooked so the mode's events no longer reach this instance after the mode goes off.
            _mode.ActionRequested -= OnAction;
            _mode.Changed -= OnChanged;
            // Remove the entry only while it still points at this instance; a later Attach for the
            // same mode replaces it through AddOrUpdate, and removing that newer entry would cut
            // off its commands.
            if (ByMode.TryGetValue(_mode, out var owner) && ReferenceEquals(owner, this)) ByMode.Remove(_mode);
            return;
        }
        Changed?.Invoke();
    }

    private void OnAction(string action)
    {
        if (action == "library") Open();
    }

    /// <summary>The mode's current editability; the drawer reads it at open time.</summary>
    internal PosDesignEditRules? Rules => _editor.Rules;

    /// <summary>The screen's regulation label, for palette and commands (R01-CMD-001).</summary>
    internal string WindowName => Names.WindowName("sale") ?? "";

    /// <summary>The gallery/order the screen is showing, for the wizard's modifier location.</summary>
    internal string? BusinessType => Shell.TakingView?.DesignBusinessType;

    /// <summary>The screen's own minimum touch target (R03-DEC-HID-003: never a literal).</summary>
    internal double MinTarget => PosDesignViewState.For(_mode)?.Layout.MinTargetDip ?? 36d;

    /// <summary>The kinetic spacing floor: 12 mm on this screen, never below its own target (R03-DEC-HID-003).</summary>
    internal double DangerTarget
        => PosDesignViewState.For(_mode)?.Layout.MmPerDip is { } mm && mm > 0
            ? Math.Max(MinTarget, Math.Ceiling(12d / mm))
            : MinTarget;

    /// <summary>This screen's measured layout regime, or the default before the first placement.</summary>
    internal bool Narrow => PosDesignViewState.For(_mode)?.Layout.Mode
        is PosDesignLayoutMode.Narrow or PosDesignLayoutMode.TooSmall;

    /// <summary>A phone-band screen (&lt;560): its row buttons and their confirmations too
    /// narrow to sit beside the text they confirm, so they take the line below instead.</summary>
    internal bool RowButtonsUnder
    {
        get
        {
            if (!Narrow) return false;
            var w = Shell.ActualWidth;
            // A width of 0 means the shell is not measured yet, and that counts as not phone-band.
            return w > 0 && w < 560;
        }
    }

    /// <summary>The own-button ceiling is reached: new buttons are one at a time (R03-DEC-022).</summary>
    internal bool AtLimit => Rules is { } rl && PosDesignLibraryRules.AtLimit(rl);

    internal string? LastZone { get; set; }
    /// <summary>Items for the current drawer state (R01-CMD-013). A padSlot drawer is the
    /// chapter's own; the general one hides what the ACT-040 gate would refuse.</summary>
    internal IReadOnlyList<PosDesignLibItem> Items(int? padSlot)
    {
        var rules = Rules;
        // An empty list while there are no rules or the session is closed.
        if (rules == null || _mode.Session is not { Closed: false } s) return Array.Empty<PosDesignLibItem>();
        var view = Shell.TakingView;
        return PosDesignLibraryRules.Build(rules,
            id => view?.DesignDrawable(id) == true, _editor.NameOf, s.Current, padSlot, BusinessType);
    }

    /// <summary>The drawer's overflow entries, mirrored for onscreen fly-outs.</summary>
    internal PosDesignLibOrder? Order { get; set; }

    /// <summary>The strip's own Add: Insert's gate and action (spec: "＋ Button … Insert").</summary>
    private Button AddButton()
    {
        var b = Ux.Button("＋ " + PosAppStrings.DesignModeAdd, "pos-dm-add", () => Open(), ButtonKind.Normal);
        AutomationProperties.SetName(b, PosAppStrings.DesignModeAdd);
        b.ToolTip = PosAppStrings.DesignModeLibTitle + " (Insert, Ctrl+L)";
        return b;
    }

    /// <summary>Opens the library drawer, or the assign drawer for a pad slot.</summary>
    public void Open(int? padSlot = null)
    {
        // Only one sheet at a time: while any sheet is open, Insert, Ctrl+L and the strip's Add do
        // nothing.
        if (!_mode.Active || Shell.HasSheets) return;
        var (place, wide) = SheetSize(400);
        Shell.Open(new PosDesignLibrarySheet(this, padSlot),
            padSlot == null ? "design-library" : "design-assign", place, wide);
    }

    /// <summary>Right-anchored: the whole stage on a narrow screen, two-thirds of it on a
    /// medium one, otherwise the given width.</summary>
    private (SheetPlacement, double) SheetSize(double wide)
    {
        var layout = PosDesignViewState.For(_mode)?.Layout;
        var mode = layout?.Mode ?? PosDesignLayoutMode.Wide;
        // ActualWidth is 0 before the first layout pass, so this falls back to 1024.
        var stage = Shell.ActualWidth > 0 ? Shell.ActualWidth : 1024;
        return mode switch
        {
            PosDesignLayoutMode.Narrow or PosDesignLayoutMode.TooSmall => (SheetPlacement.Right, stage),
            PosDesignLayoutMode.Medium => (SheetPlacement.Right, Math.Max(wide, Math.Round(stage * 2 / 3))),
            _ => (SheetPlacement.Right, wide),
        };
    }

    internal void Put(PosDesignLibItem item, System.Text.Json.Nodes.JsonObject op)
    {
        var compact = PosDesignViewState.For(_mode)?.Layout.Mode
            is PosDesignLayoutMode.Narrow or PosDesignLayoutMode.TooSmall;
        // Read before Apply, from the op itself.
        var padAssign = DravaTra.Design.Model.PosDesignJson.Str(op["op"]) == "padAssign";
        _editor.Apply(op, item.Id, true);
        // Apply reports no result here, so a refusal shows up as the item having no zone
        // afterwards.
        if (_editor.Rules?.ZoneOf(item.Id) == null) return; // refused: the drawer stays open
        // Land the caterer on what they made; on a compact screen or a pad assignment the
        // drawer closes first.
        if (compact || padAssign) this.Shell.CloseAll<PosDesignLibrarySheet>();
        _mode.Select(item.Id);
    }

    /// <summary>The clean names the drawer invokes, re-derived per render. The links come
    /// from resolvable sources only (R01-CMD-010); when they are not yet loaded the drawer
    /// opens regardless and the modifier tile waits its turn (R01-STA-015).</summary>
    internal PosDesignCbRefs Refs(Action? loaded)
    {
        var refs = Shell.TakingView?.DesignButtonRefs() ?? PosDesignCbRefs.Empty;
        // At most one load runs at a time, and only a caller that passes a callback starts one;
        // Refs(null) never triggers a fetch.
        if (_links == null && !_linksFailed && !_linksLoading
            && Shell.TakingView is { } v && loaded != null)
        {
            _linksLoading = true;
            // The library takes what resolves: a catalogue that never answers must not
            // keep the drawer waiting with no way left to press (R01-CMD-010).
            _ = LoadLinks(v, loaded);
        }
        // While loading, Link stays null. After a failure it is an empty list flagged LinkFailed,
        // so the drawer can offer a retry.
        return _linksFailed ? refs with { Link = Array.Empty<PosDesignCbRef>(), LinkFailed = true }
                            : refs with { Link = _links };
    }

    /// <summary>Clears a failed fetch and asks for the links again (R01-CMD-010).</summary>
    internal PosDesignCbRefs RetryLinks(Action loaded)
    {
        // Both flags must clear for Refs to start a new fetch. If a fetch is still running, the
        // loading flag keeps Refs from starting a second one.
        _linksFailed = false;
        _links = null;
        return Refs(loaded);
    }

    private async System.Threading.Tasks.Task LoadLinks(OrderTakingView view, Action loaded)
    {
        // A throwing fetch leaves this null, so the finally marks it failed. Loaded runs on every
        // outcome, so the drawer can re-render instead of waiting.
        IReadOnlyList<PosDesignCbRef>? got = null;
        try { got = await view.DesignLinksAsync(); }
        finally
        {
            _linksLoading = false;
            // Null means failed, while an empty list is a successful answer with no links.
            _links = got;      // yes-set, which may be empty
            _linksFailed = got == null;
            loaded();
        }
    }

    /// <summary>Open the wizard on its first step (no sheets stacking: the drawer closes).</summary>
    internal void OpenWizard(int? padSlot = null)
    {
        Shell.CloseAll<PosDesignLibrarySheet>();
        var (place, wide) = SheetSize(480);
        // Passing null starts no fetch, so the draft uses whatever links are already loaded.
        var draft = PosDesignLibraryRules.StartDraft(Refs(null), AtLimit);
        Shell.Open(new PosDesignButtonWizard(this, draft, step: 1, padSlot: padSlot),
            "design-own-button", place, Math.Min(wide, Math.Max(480, wide)));
    }

    /// <summary>The editable definition behind one of the caterer's own buttons: the rules'
    /// own, or the session's raw definition sanitized (R01-CMD-013).</summary>
    internal PosCustomButton? EditableButton(string id)
    {
        if (_mode.Session is not { Closed: false } s) return null;
        var raw = s.Current["design"]?["buttons"]?[id] as System.Text.Json.Nodes.JsonObject;
        // The rules' definition wins. The raw session entry is sanitized only when the rules have
        // none.
        var b = Rules?.Design.Button(id) ?? (raw == null ? null : PosCustomButtons.Sanitize(raw));
        return b == null ? null : b;
    }

    /// <summary>Edit one of the caterer's own buttons: the same wizard, prefilled from its
    /// definition and its catalogue link, at the short "Edit button" step list (R01-GAL-009).</summary>
    public void EditButton(string id, bool fromStart = false)
    {
        if (_mode.Session is not { Closed: false }) return;
        if (EditableButton(id) is not { } b) return;
        var refs = Refs(null).Of(b.Kind);
        // Null when no loaded link matches the button's ref, for example while links are still
        // loading.
        var name = refs?.FirstOrDefault(x => x.Id == b.Ref)?.Name;
        Shell.CloseAll<PosDesignLibrarySheet>();
        var (place, wide) = SheetSize(480);
        var draft = PosDesignLibraryRules.EditDraft(id, b, name);
        // Starting over drops the chosen link, so step 1 is entered with nothing picked.
        if (fromStart) draft = draft with { Ref = null, RefName = null };
        // Editing opens at step 2 unless it starts over, skipping the first step that a new button
        // begins with.
        Shell.Open(new PosDesignButtonWizard(this, draft, step: fromStart ? 1 : 2, before: b),
            "design-own-button", place, wide);
    }

    /// <summary>Asks before removing a button; without a label the editor's name for it
    /// is shown (R01-CMD-010).</summary>
    public void AskRemove(string id, string? label = null)
    {
        var name = label ?? _editor.NameOf(id);
        Shell.Open(new PosDesignRemoveConfirm(this, name, () =>
        {
            _editor.Apply(PosDesignOp.RemoveButton(id), id);
            // Clear a selection that points at the removed button, so nothing stays selected by an
            // id that no longer exists.
            if (_mode.Session?.Selected == id) _mode.Select(null);
        }), "design-remove-button", SheetPlacement.Center, 440);
    }

    internal bool FinishWizard(PosDesignCbDraft d, System.Text.Json.Nodes.JsonObject op)
    {
        // Returning true lets the wizard close, since the mode is already gone.
        if (_mode.Session is not { Closed: false }) return true; // mode already closed: nothing to close either
        if (d.EditId is { } editId)
        {
            // Edit: the wizard closes and the op applies to this button (R01-CMD-004).
            Shell.CloseAll<PosDesignButtonWizard>();
            _editor.Apply(op, editId);
            return true;
        }
        // Snapshot the ids before applying, so the new button can be found as the one id that was
        // not there before.
        var before = PosCustomButtons.Raw(_mode.Session!.Current["design"]).Select(kv => kv.Key).ToList();
        var name = PosDesignLibraryRules.LabelFor(d) ?? d.RefName ?? d.Ref ?? "";
        // A non-null result from Apply is a refusal, so the wizard stays open. The history label
        // reads like "＋ name · zone", and it falls back to the raw zone id when the zone has no
        // name.
        if (_mode.Apply(op, "＋ " + name + " · " + (Names.ZoneName(d.Zone ?? "") ?? d.Zone)) != null) return false;
        Shell.CloseAll<PosDesignButtonWizard>();
        var newId = PosDesignLibraryRules.NewButtonId(before, PosCustomButtons.Raw(_mode.Session?.Current["design"]).Select(kv => kv.Key));
        // If no single new id is found, the selection is left as it is.
        if (newId != null) _mode.Select(newId);
        return true;
    }
}

/// <summary>Every state an <see cref="Library.PosDesignLibrarySheet"/> listing row can carry
/// (R01-CMD-013, R01-STA-015).</summary>
public sealed record PosDesignLibItem(
    string Id, string Group, string Name, bool Own, bool New,
    PosDesignStep Put, IReadOnlyList<PosDesignMoveTarget> PutTo,
    /// <summary>The place in the screen this drawing sits now (R03-DEC-B005); null: no
    /// drawing yet.</summary>
    string? OnScreenZone = null, string? Problem = null)
{
    /// <summary>The dimmed tail: the id in its kebab form.</summary>
    public string Tail => PosDesignEditRules.Kebab(Id);
    /// <summary>Some placement is insertable right now.</summary>
    public bool CanPutTo => PutTo.Any(m => m.Step.Enabled);
}
