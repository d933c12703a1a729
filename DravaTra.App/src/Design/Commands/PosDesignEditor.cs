using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using DravaTra.App.Design.Blocks;
using DravaTra.App.Design.Fit;
using DravaTra.App.Design.Inspector;
using DravaTra.App.Design.Library;
using DravaTra.App.Design.ListMode;
using DravaTra.App.Design.ServiceWindows;
using DravaTra.App.Design.Shell;
using DravaTra.App.Screens;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Design.Look;
using DravaTra.Design.Model;
using DravaTra.Design.Session;
using DravaTra.Design.Texts;
using Brushes = System.Windows.Media.Brushes;
using Canvas = System.Windows.Controls.Canvas;
using KeyEventHandler = System.Windows.Input.KeyEventHandler;
using TouchEventArgs = System.Windows.Input.TouchEventArgs;

namespace DravaTra.App.Design.Commands;

/// <summary>Design mode's editing layer, on the POS window itself. The editable set comes from the
/// views and their buttons' automation ids, not a device list: the overlay canvas carries the
/// selection frame and the drag, a panel beside the frame carries the actions, and both vanish
/// the moment the mode closes. Every gesture here is only a second way of issuing the same
/// command the actions panel issues.</summary>
public sealed class PosDesignEditor
{
    public const double MouseDragThreshold = 10;

    readonly PosDesignMode _mode;
    readonly PosDesignOverlay _overlay;
    readonly Canvas _layer;
    PosDesignEditRules? _rules;
    PosDesignActionPanel? _panel;
    bool _sizeOpen, _moveOpen, _padSwapOpen;
    /// <summary>"I chose with the keyboard": arrow keys and Tab move between the panel's own
    /// buttons. Reset the moment a pointer gesture starts.</summary>
    bool _panelKeys;
    /// <summary>A library item out for a place is this editor's whole state while it lasts.</summary>
    string? _placing;
    readonly List<(PosDesignSlot Slot, PosDesignBox Box)> _slots = [];
    int _slotFocus = -1;

    // More lists the user shut, and those shut because they would overlap another list; the one
    // opened last is laid out first.
    readonly HashSet<string> _collapsed = new(StringComparer.Ordinal);
    readonly HashSet<string> _autoHidden = new(StringComparer.Ordinal);
    string? _lastExpanded;
    // Each chip of an open More list with its zone, box and name; the lists' frames; the More
    // buttons found on screen.
    readonly List<(string Id, string Zone, PosDesignBox Box, string Name)> _extraItems = [];
    readonly List<(string Zone, PosDesignBox Box)> _extraZones = [];
    readonly List<(string Zone, PosDesignBox Box)> _moreButtons = [];
    string _extraSig = "";
    int? _emptyKey;
    bool _renderQueued;
    Point? _downAt;
    string? _downId;
    string? _dragId;
    PosDesignSlot? _hot;
    TouchDevice? _touch;
    DispatcherTimer? _hold;
    Border? _ghost;

    /// <summary>Button templates with a transparent background, without and with content.</summary>
    static readonly System.Windows.Controls.ControlTemplate TransparentTemplate = BuildTemplate(content: false);
    static readonly System.Windows.Controls.ControlTemplate HostTemplate = BuildTemplate(content: true);

    static System.Windows.Controls.ControlTemplate BuildTemplate(bool content)
    {
        var template = new System.Windows.Controls.ControlTemplate(typeof(System.Windows.Controls.Button));
        var border = new FrameworkElementFactory(typeof(Border));
        // A Transparent brush, unlike no brush, makes the whole box take the pointer.
        border.SetValue(Border.BackgroundProperty, Brushes.Transparent);
        if (content) border.AppendChild(new FrameworkElementFactory(typeof(System.Windows.Controls.ContentPresenter)));
        template.VisualTree = border;
        return template;
    }

    /// <summary>A row with an automation peer that exposes no children and is neither a control
    /// nor a content element, so the More list's lines stay out of the automation tree.</summary>
    sealed class SilentRow : Border
    {
        protected override AutomationPeer OnCreateAutomationPeer() => new Peer(this);

        sealed class Peer : FrameworkElementAutomationPeer
        {
            public Peer(SilentRow owner) : base(owner) { }
            /// <summary>
            /// No children and no point lookup keep the row's content out of the automation tree
            /// too.
            /// </summary>
            protected override List<AutomationPeer>? GetChildrenCore() => null;
            protected override AutomationPeer? GetPeerFromPointCore(Point point) => null;
            protected override bool IsControlElementCore() => false;
            protected override bool IsContentElementCore() => false;
        }
    }

    PosDesignEditor(PosDesignMode mode, PosDesignOverlay overlay)
    {
        _mode = mode;
        _overlay = overlay;
        // Clipping keeps the ghost and panels from drawing past the layer.
        _layer = new Canvas { ClipToBounds = true };
        _overlay.AddLayer(_layer);
        // The overlay hit-tests and scans the More lists' chips as extra items.
        overlay.ExtraItems = () => _extraItems;
        overlay.ExtraZones = () => _extraZones;
        _mode.KeyHook = TryKey;
        overlay.Scanned += QueueRender;
        _mode.Changed += OnChanged;
        _layer.SizeChanged += (_, _) => QueueRender();

        var surface = overlay.Surface;
        surface.PreviewMouseLeftButtonDown += OnMouseDown;
        surface.PreviewMouseMove += OnMouseMove;
        surface.PreviewMouseRightButtonDown += OnRightDown;
        surface.PreviewTouchDown += OnTouchDown;
        surface.PreviewTouchMove += OnTouchMove;
        surface.PreviewTouchUp += OnTouchUpEarly;
        // Mouse events on the layer are ignored while a touch drag owns it.
        _layer.MouseMove += (_, e) => { if (_dragId != null && _touch == null) DragTo(e.GetPosition(_layer)); };
        _layer.MouseLeftButtonUp += (_, e) =>
        {
            if (_dragId == null || _touch != null) return;
            Drop(e.GetPosition(_layer));
            e.Handled = true;
        };
        // Losing mouse capture mid-drag, for example to another window, cancels the drag without a
        // drop.
        _layer.LostMouseCapture += (_, _) => { if (_dragId != null && _touch == null) CancelDrag(); };
        _layer.TouchMove += (_, e) =>
        {
            if (_dragId != null && e.TouchDevice == _touch) DragTo(e.GetTouchPoint(_layer).Position);
        };
        _layer.TouchUp += (_, e) =>
        {
            if (_dragId == null || e.TouchDevice != _touch) return;
            Drop(e.GetTouchPoint(_layer).Position);
            e.Handled = true;
        };
        overlay.Unloaded += (_, _) => Detach();
        PosDesignLibrary.Attach(mode, this);
        PosServiceWindowDesign.Attach();
    }

    public static PosDesignEditor Attach(PosDesignMode mode, PosDesignOverlay overlay) => new(mode, overlay);

    void Detach()
    {
        _overlay.Scanned -= QueueRender;
        _mode.Changed -= OnChanged;
        // The hook is cleared only while it is still this editor's. A later editor's hook is left
        // alone.
        if (_mode.KeyHook == (Func<string, Key, bool>)TryKey) _mode.KeyHook = null;
        _hold?.Stop();
    }

    internal PosShell Shell => _mode.Shell;
    internal PosDesignModeNamesTexts Names => _mode.Names;
    /// <summary>Design mode's working tree: null before the file has loaded and after it closes.
    /// Read-only by convention, same as <see cref="Rules"/>'s own.</summary>
    internal System.Text.Json.Nodes.JsonNode? DraftCategoryOrder =>
        _mode.Session is { Closed: false } session ? session.Current["design"]?["categoryOrder"] : null;

    /// <summary>The rules over the session's leaves — the only place the full tree, the chosen
    /// parts, the named scopes and the live look are in hand at once.</summary>
    internal PosDesignEditRules? Rules
    {
        get
        {
            // The rules are built once per change and reset by OnChanged and Apply. There are none
            // while no open session exists.
            if (_rules != null) return _rules;
            if (_mode.Session is not { Closed: false } session) return null;
            var r = _rules = new PosDesignEditRules(session.Current, session.Start.Part,
                session.Start.File["appearance"] as System.Text.Json.Nodes.JsonObject,
                session.Start.Context, session.Resolve(), session.Start.View);
            return r;
        }
    }

    /// <summary>The same inputs the pad's own stylesheet reads: what the app resolves and screen
    /// height, never a platform assumption.</summary>
    PosLookInput LookInput => new(Shell.Window.AppTheme.Touch,
        Shell.Session.ScreenDipPerMm, Shell.Session.ScreenSize.Class, Shell.Window.AppTheme.Large);

    /// <summary>One touch target — 9 mm as physical pad space, 36 when the screen's density is
    /// unknown: the tag slot's placing mode, the More toggle's grown box and its column.</summary>
    double MinTarget => Shell.Session.ScreenDipPerMm is > 0 and var dpmm
        ? Math.Ceiling(9 * dpmm)
        : 36;

    // ---------- naming/state ----------

    /// <summary>Visible label, the action label, the custom id, else the id itself — never a
    /// positional name.</summary>
    internal string NameOf(string id)
    {
        var label = _overlay.NameOf(id);
        if (label is { Length: > 0 }) return label;
        var mine = Rules?.Design.Button(id);
        if (mine != null) return mine.Label ?? PosDesignLibraryRules.RefName(Shell.TakingView?.DesignButtonRefs(), mine) ?? id;
        var home = Shell.TakingView?.DesignLabel(id);
        // A label that only echoes the id is skipped in favour of the names below.
        if (home is { } && home != id) return home;
        return PosWindowNames.Of(id, Shell, Names)
            ?? Names.ListName(id) ?? PosDesignBlockSheets.Strings(this).BlockName(id) ?? id;
    }

    /// <summary>
    /// The cached rules are built from the session's tree, so any change drops them.
    /// </summary>
    void OnChanged() { _rules = null; QueueRender(); }

    /// <summary>
    /// Any number of triggers in one dispatcher turn produce a single Render at Background
    /// priority.
    /// </summary>
    void QueueRender()
    {
        if (_renderQueued) return;
        _renderQueued = true;
        _layer.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => { _renderQueued = false; Render(); }));
    }

    internal void Deselect() { _panelKeys = false; _emptyKey = null; _mode.Select(null); }
    internal void ToggleSize() { _sizeOpen = !_sizeOpen; Render(); }
    internal void ToggleMove() { _moveOpen = !_moveOpen; _padSwapOpen = false; Render(); }
    internal void TogglePadSwap() { _padSwapOpen = !_padSwapOpen; Render(); }

    /// <summary>Apply through the mode, then reflect it in the selection and the snackbar.</summary>
    internal void Apply(System.Text.Json.Nodes.JsonObject op, string? id, bool moved = false)
    {
        // The name is read before the op, so the toast names the item as it was, even after a
        // relabel.
        var name = id is null ? null : NameOf(id);
        // A non-null result means the op was not applied. The open rows, cached rules and
        // selection are then left as they were, and no toast is shown.
        if (_mode.Apply(op, null) is not null) return;
        _rules = null;
        _moveOpen = _padSwapOpen = false;
        if (id is null) return;
        if (moved && Rules?.ZoneOf(id) is { } zone)
        {
            // The position is 1-based, so the first place reads 1.
            var pos = Rules.Order(zone).ToList().IndexOf(id) + 1;
            _overlay.Toast(PosAppStrings.DesignModeToastMoved(name, Names.ZoneName(zone) ?? zone, pos), true);
        }
        else _overlay.Toast((name ?? id) + " · " + OpText(op), true);
    }

    static string OpText(System.Text.Json.Nodes.JsonObject op) => PosDesignJson.Str(op["op"]) switch
    {
        "resize" => PosAppStrings.DesignModeActSize + ": " + (PosDesignJson.Str(op["size"]) switch
        { "icon" => PosAppStrings.DesignModeSizeIcon, "sm" => PosAppStrings.DesignModeSizeSm,
            "lg" => PosAppStrings.DesignModeSizeLg, _ => PosAppStrings.DesignModeSizeMd }),
        "setIcon" => PosAppStrings.DesignModeActIcon,
        "setLabel" => PosAppStrings.DesignModeActLabel,
        "setPadSpan" => PosAppStrings.DesignModeActSpan,
        "removeButton" => PosAppStrings.DesignModeActRemoveButton,
        _ => "✓",
    };

    /// <summary>
    /// HideSelected acts on the selection, so the item is selected first when it is not already.
    /// </summary>
    internal void Hide(string id) { if (_mode.Session?.Selected != id) _mode.Select(id); _mode.HideSelected(); }
    internal void OpenIcon(string id)
    {
        if (Rules is not { } r || r.ZoneOf(id) is not { } zone) return;
        Shell.Open(new PosDesignIconSheet(this, id, NameOf(id), r.CurrentLook(id, zone).Icon), "design-icon", SheetPlacement.Right, 440);
    }
    internal void OpenLabel(string id)
    {
        if (Rules is not { } r || r.ZoneOf(id) is not { } zone) return;
        if (r.Inspect(id) is not { Label.Enabled: true } actions) { Refusal(r.Inspect(id)?.Label.Refuse); return; }
        var current = Shell.TakingView?.DesignLabel(id) ?? NameOf(id);
        Shell.Open(new PosDesignLabelSheet(this, id, current, r.CurrentLook(id, zone).Label, iconOnly: actions.CurrentSize == "icon"),
            "design-label", SheetPlacement.Right, 440);
    }
    internal void OpenPad() =>
        Shell.Open(new PosDesignPadSheet(this), "design-pad", SheetPlacement.Right, 420);

    /// <summary>Shows a refusal as a toast, in the names' words where they know it.</summary>
    void Refusal(string? refusal)
    {
        if (refusal is null) return;
        _overlay.Toast(Names.Refuse(refusal, null, null) ?? refusal, false);
    }

    // ---------- one author at a time, at the point of use ----------

    internal void StartPlacing(string id)
    {
        if (PosDesignViewState.For(_mode) is { ListActive: true } view)
        {
            // Places are picked on the screen, so list mode switches back to it first and keeps
            // the item selected.
            view.SetView(PosDesignViewKind.Screen, false);
            _mode.Select(id, true);
        }
        _placing = id; _slotFocus = -1; _panelKeys = false; Render();
    }
    void StopPlacing() { _placing = null; _slots.Clear(); Render(); }
    void Place(PosDesignSlot slot)
    {
        // A keyboard placement and a drag both end here, so whichever item is out is the one
        // placed.
        var id = _placing ?? _dragId;
        _placing = null;
        _slots.Clear();
        if (id != null) Apply(slot.Op, id, moved: true);
        Render();
    }

    /// <summary>
    /// Zones with a More list frame count as well as registered ones. Only command zones are kept,
    /// once each.
    /// </summary>
    IEnumerable<string> ZonesOnScreen() => _overlay.Registry.Zones.Keys.Concat(_extraZones.Select(z => z.Zone))
        .Where(z => PosDesignEditRules.CommandZones.Contains(z)).Distinct();
    void BuildSlots(string id)
    {
        _slots.Clear();
        if (Rules is not { } r) return;
        foreach (var slot in r.Slots(id, ZonesOnScreen()))
            if (SlotBox(r, slot) is { } b) _slots.Add((slot, b));
        // Slot boxes that touch are pulled apart so neighbouring slots read as separate targets.
        var boxes = new List<PosDesignBox>();
        boxes.AddRange(_slots.Select(x => x.Box));
        // The loop relies on Separate returning one box per input, in the same order.
        var spaced = PosDesignMoreList.Separate(boxes);
        for (var i = 0; i < _slots.Count; i++) _slots[i] = (_slots[i].Slot, spaced[i]);
    }

    PosDesignBox? BoxOfItem(string id)
    {
        if (_overlay.Registry.Find(id) is { } s) return s.Box;
        var extra = _extraItems.FirstOrDefault(i => i.Id == id);
        // A null Id is the default tuple FirstOrDefault returns when no chip matches.
        return extra.Id is null ? null : extra.Box;
    }

    /// <summary>A slot's own geometry. Pad slots are the key's own box, or the first empty key
    /// past the last one; a More list slot is a touch-high seam at the top of the chip it lands
    /// before, or below the last chip; a bar slot is a touch-wide seam at its button's left edge,
    /// or right after the last button on screen. A slot with no box on screen gets none.</summary>
    PosDesignBox? SlotBox(PosDesignEditRules r, PosDesignSlot slot)
    {
        var order = r.Order(slot.Zone);
        var t = MinTarget;
        if (slot.Zone == "functionPad")
            return slot.Index < order.Count ? BoxOfItem(order[slot.Index]) : EmptyKeyBoxes().FirstOrDefault().Box;
        if (PosDesignEditRules.IsVertical(slot.Zone))
        {
            var chips = _extraItems.Where(i => i.Zone == slot.Zone && order.Contains(i.Id)).ToList();
            // A default tuple has a null zone, so this test tells "no frame for this list" apart
            // from a real frame.
            var column = _extraZones.FirstOrDefault(z => z.Zone == slot.Zone) is { Item1: not null } z ? (PosDesignBox?)z.Box : null;
            // A list with no chips places at the bottom of its frame, and nowhere without one.
            if (chips.Count == 0) return column is { } only ? new PosDesignBox(only.X, only.Bottom - t / 2, only.W, t) : null;
            // The seam sits at the top of the chip it lands before, else below the last chip,
            // clipped to the list's frame.
            var me = slot.Index < order.Count ? BoxOfItem(order[slot.Index]) : null;
            var anchor = me ?? chips[^1].Box;
            var row = me is { } ? anchor.Y : anchor.Bottom;
            var top = row - t / 2;
            var bottom = row + t / 2;
            // The seam is clipped to the list's frame, and the next line keeps it at least 1 unit
            // high.
            if (column is { } c) { top = Math.Max(c.Y, top); bottom = Math.Min(c.Bottom, bottom); }
            return new PosDesignBox(anchor.X, top, anchor.W, Math.Max(1, bottom - top));
        }
        // A bar slot sits on its button's left edge, or right after the last button on screen.
        PosDesignBox? center = null;
        double x;
        if (slot.Index < order.Count && _overlay.Registry.Find(order[slot.Index]) is { } here)
        {
            center = here.Box;
            x = here.Box.X;
        }
        else
        {
            // Only the slot right after the last on-screen button gets a box. With a, b on screen
            // and c, d off, slot 2 sits at b's right edge and slot 3 gets none.
            var before = order.Select((id, i) => (id, i)).LastOrDefault(t => _overlay.Registry.Find(t.id) is not null);
            if (before.id is null || slot.Index != before.i + 1) return null;
            center = _overlay.Registry.Find(before.id)!.Box;
            x = center.Value.Right;
        }
        var c0 = center.Value;
        // The seam is one target wide, centred on x, and at least one target high.
        return new PosDesignBox(x - t / 2, c0.Y, t, Math.Max(c0.H, t));
    }

    // ---------- keyboard ----------

    bool TryKey(string chord, Key key)
    {
        if (_mode.Session is not { Closed: false } session) return false;
        if (_placing != null)
        {
            switch (chord)
            {
                case "Escape": StopPlacing(); return true;
                case "ArrowLeft" or "Shift+Tab" or "ArrowUp": FocusSlot(-1); return true;
                case "ArrowDown" or "ArrowRight" or "Tab": FocusSlot(1); return true;
                case "Enter" or "Space":
                    // Enter or Space with no slot focused does nothing but is still consumed.
                    if (_slotFocus is >= 0 and var f && f < _slots.Count) Place(_slots[f].Slot);
                    return true;
            }
            // While placing, every key is consumed, so no shortcut acts on the selection
            // underneath.
            return true;
        }
        // In panel-key mode only these chords are taken. Any other chord falls through to the
        // shortcuts below.
        if (_panelKeys && _panel != null)
            switch (chord)
            {
                case "Tab" or "ArrowRight" or "ArrowDown": FocusPanel(1); return true;
                case "Shift+Tab" or "ArrowLeft" or "ArrowUp": FocusPanel(-1); return true;
                case "Enter" or "Space":
                    if (Keyboard.FocusedElement is Button b && b.IsEnabled && _panel.Buttons.Contains(b))
                        b.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent, b));
                    return true;
                // Escape leaves panel-key mode and gives focus back to the window.
                case "Escape": _panelKeys = false; Keyboard.Focus(Shell.Window); Render(); return true;
            }
        var action = chord is null ? null : PosDesignShellRules.KeyAction(chord);
        var selected = session.Selected;
        // With nothing selected the key is not handled, so it reaches the window.
        if (selected is null) return false;
        switch (action)
        {
            case "moveEarlier" or "moveLater":
                // A missing rules object still consumes the key.
                if (Rules?.Inspect(selected) is not { } actions) return true;
                var step = action == "moveEarlier" ? actions.Prev : actions.Next;
                if (step.Enabled) Apply(step.Op, selected, moved: true);
                else Refusal(step.Refuse);
                return true;
            case "properties":
                _sizeOpen = true; _panelKeys = true; Render(); FocusPanel(0); return true;
            case "actions":
                FocusPanel(0); return true;
            case "rename":
                OpenLabel(selected); return true;
        }
        return false;
    }

    void FocusPanel(int step)
    {
        _panelKeys = true;
        // A render builds the panel when there is none yet. If there is still none after that,
        // there is nothing to focus.
        if (_panel == null) Render();
        if (_panel == null) return;
        var buttons = _panel.Buttons.Where(b => b.IsEnabled).ToList();
        if (buttons.Count == 0) return;
        var at = Keyboard.FocusedElement is Button b ? buttons.IndexOf(b) : -1;
        // The index wraps both ways. With 4 buttons, at 0 and a step of −1, ((−1 % 4) + 4) % 4
        // gives 3. A step of 0 or an unfocused panel goes to the first button.
        var next = step == 0 || at < 0 ? 0 : ((at + step) % buttons.Count + buttons.Count) % buttons.Count;
        buttons[next].Focus();
    }

    void FocusSlot(int step)
    {
        if (_slots.Count == 0) return;
        // The first press picks the first slot going forward or the last going back. After that
        // the index wraps.
        _slotFocus = _slotFocus < 0 ? (step > 0 ? 0 : _slots.Count - 1)
            : ((_slotFocus + step) % _slots.Count + _slots.Count) % _slots.Count;
        Render();
    }

    // ---------- pointer ----------

    /// <summary>The element at a point: a More-list chip first, then the overlay's registry.</summary>
    string? ElementAt(Point p)
    {
        foreach (var i in _extraItems) if (i.Box.Contains(p.X, p.Y)) return i.Id;
        return _overlay.Registry.HitTest(p.X, p.Y).Surface?.Id;
    }

    /// <summary>A selectable element or More-list chip at a point — the target of a pick or a
    /// drag — carrying its own zone whichever registry owns it.</summary>
    (string Id, string Zone, PosDesignBox Box)? TargetAt(Point p)
    {
        foreach (var i in _extraItems) if (i.Box.Contains(p.X, p.Y)) return (i.Id, i.Zone, i.Box);
        var s = _overlay.Registry.HitTest(p.X, p.Y).Surface;
        return s is null ? null : (s.Id, s.Zone, s.Box);
    }

    // A mouse press moves nothing until it travels past the threshold, which picks the element
    // up; a double click selects it and opens the size row. Touch keeps the hold gesture below.
    void OnMouseDown(object sender, MouseButtonEventArgs e)
    {
        // A mouse event with a StylusDevice was promoted from touch or pen. It is ignored so touch
        // goes through the hold gesture only.
        if (e.StylusDevice != null || _placing != null) return;
        var p = e.GetPosition(_overlay.Surface);
        _downId = ElementAt(p);
        _downAt = _downId != null ? p : null;
        if (e.ClickCount == 2 && _downId != null)
        {
            _mode.Select(_downId);
            _sizeOpen = true;
            Render();
            e.Handled = true;
        }
    }
    void OnMouseMove(object sender, MouseEventArgs e)
    {
        if (e.StylusDevice != null || _dragId != null || _downAt is not { } at || _downId is not { } id) return;
        // A press released without reaching the threshold is forgotten, so the next move cannot
        // start a stale drag.
        if (e.LeftButton != MouseButtonState.Pressed) { _downAt = null; return; }
        var now = e.GetPosition(_overlay.Surface);
        // Both axes must stay under the threshold. A move of 9 across and 9 down is still a press,
        // while 10 on either axis starts the drag.
        if (Math.Abs(now.X - at.X) < MouseDragThreshold && Math.Abs(now.Y - at.Y) < MouseDragThreshold) return;
        _downAt = null;
        BeginDrag(id, now);
        // Capture goes to the layer so its MouseMove and MouseLeftButtonUp keep arriving after the
        // pointer leaves the element.
        Mouse.Capture(_layer);
    }
    void OnRightDown(object sender, MouseButtonEventArgs e)
    {
        if (_placing != null) return;
        if (ElementAt(e.GetPosition(_overlay.Surface)) is not { } id) return;
        _mode.Select(id);
        // Focus is deferred to Background, so the selection change is handled first. FocusPanel
        // renders itself when the panel is missing.
        _layer.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => FocusPanel(0)));
        e.Handled = true;
    }

    void OnTouchDown(object sender, TouchEventArgs e)
    {
        if (_placing != null || _dragId != null) return;
        var p = e.GetTouchPoint(_overlay.Surface).Position;
        if (ElementAt(p) is not { } id) return;
        _touch = e.TouchDevice;
        _hold?.Stop();
        var start = p;
        // A touch held for 550 ms on an element starts the drag at the point first touched.
        _hold = new DispatcherTimer(DispatcherPriority.Input) { Interval = TimeSpan.FromMilliseconds(550) };
        _hold.Tick += (_, _) =>
        {
            _hold?.Stop();
            // A null device means the touch moved off or lifted before the hold fired, so no drag
            // starts.
            if (_touch is not { } d) return;
            BeginDrag(id, start);
            d.Capture(_layer);
        };
        // The start point rides on the timer so OnTouchMove can measure the slop against it.
        _hold.Tag = start;
        _hold.Start();
    }
    void OnTouchMove(object sender, TouchEventArgs e)
    {
        if (_dragId != null || _hold is not { IsEnabled: true } hold) return;
        if (e.TouchDevice != _touch || hold.Tag is not Point start) return;
        var now = e.GetTouchPoint(_overlay.Surface).Position;
        // Touch allows 12 units of slop on either axis, strictly more than 12 to cancel. The mouse
        // uses a threshold of 10.
        if (Math.Abs(now.X - start.X) > 12 || Math.Abs(now.Y - start.Y) > 12) { hold.Stop(); _touch = null; }
    }
    void OnTouchUpEarly(object sender, TouchEventArgs e)
    {
        // Lifting before the hold fires cancels it. Once a drag runs, the layer's TouchUp handler
        // drops instead.
        if (_dragId != null || e.TouchDevice != _touch) return;
        _hold?.Stop();
        _touch = null;
    }

    void BeginDrag(string id, Point p)
    {
        _mode.Select(id);
        _dragId = id;
        _hot = null;
        BuildSlots(id);
        _ghost = new Border
        {
            Child = Ux.Text(NameOf(id), "Garvora.Text.Body", bold: true),
            Padding = new Thickness(10, 6, 10, 6), CornerRadius = new CornerRadius(8),
            Opacity = 0.85, IsHitTestVisible = false,
        };
        _ghost.SetResourceReference(Border.BackgroundProperty, "Pos.BgPanel");
        _ghost.SetResourceReference(Border.BorderBrushProperty, "Pos.Accent");
        _ghost.BorderThickness = new Thickness(2);
        Render();
        DragTo(p);
    }
    void DragTo(Point p)
    {
        // The hot slot is the nearest one under the pointer, with a little slack; failing that,
        // the drop target picks one from the element under the pointer.
        PosDesignSlot? found = null;
        var best = double.MaxValue;
        foreach (var (slot, box) in _slots)
        {
            // Slots take the pointer within 12 units around their box. Among several, the nearest
            // by centre distance across plus down wins. At (100, 50), a centre at (104, 53) scores
            // 7.
            if (!box.Inflate(12).Contains(p.X, p.Y)) continue;
            var d = Math.Abs(p.X - box.CenterX) + Math.Abs(p.Y - box.CenterY);
            if (d < best) { best = d; found = slot; }
        }
        // If no slot is near, the element under the pointer picks one. The dragged item itself is
        // never a target.
        if (found is null && _dragId is { } drag && TargetAt(p) is { } over && over.Id != drag)
        {
            var pick = PosDesignDropTarget.Pick(_slots.Select(x => (x.Slot.Zone, x.Box)).ToList(), over.Zone, over.Box,
                _overlay.Registry.Find(drag)?.Zone ?? _extraItems.FirstOrDefault(i => i.Id == drag).Zone,
                BoxOfItem(drag));
            if (pick >= 0) found = _slots[pick].Slot;
        }
        // Only a change of hot slot re-renders. The ghost is moved on every move without a render.
        if (!Equals(found, _hot)) { _hot = found; Render(); }
        if (_ghost != null)
        {
            Canvas.SetLeft(_ghost, p.X + 12);
            Canvas.SetTop(_ghost, p.Y + 12);
        }
    }
    void Drop(Point p)
    {
        // The final point is run through DragTo first, so the drop uses the slot under the release
        // point.
        DragTo(p);
        var hot = _hot;
        var dragged = _dragId;
        // The hot slot and dragged id are kept before EndDrag clears them. The op is applied only
        // after the drag state is gone.
        EndDrag();
        if (hot != null && dragged != null) Apply(hot.Op, dragged, moved: true);
    }
    void CancelDrag() => EndDrag();
    void EndDrag()
    {
        _dragId = null;
        _hot = null;
        _ghost = null;
        // Touch capture is released before the device is forgotten.
        _touch?.Capture(null);
        _touch = null;
        if (Mouse.Captured == _layer) Mouse.Capture(null);
        _slots.Clear();
        Render();
    }

    // ---------- rendering ----------

    void Render()
    {
        // Each render rebuilds the layer from scratch. The panel reference is null until it is
        // rebuilt.
        _layer.Children.Clear();
        _panel = null;
        // A layer narrower than one unit is not laid out yet. SizeChanged queues a render once it
        // is.
        if (_mode.Session is not { Closed: false } || Rules is not { } r || _layer.ActualWidth < 1) return;
        // In list mode the list is one unit: no More lists, empty keys or drag slots, only the
        // actions panel for the selection.
        if (PosDesignViewState.For(_mode) is { ListActive: true } view)
        {
            _extraItems.Clear();
            _extraZones.Clear();
            if (_mode.Session.Selected is { } listSelected && r.Inspect(listSelected) is { } listActions)
                RenderPanel(r, listActions);
            return;
        }
        BuildMoreLists(r);
        foreach (var (zone, box) in _moreButtons) _layer.Children.Add(MoreToggle(zone, box));
        RenderMoreLists(r, _mode.Session.Selected);
        // Selecting an element leaves the empty key.
        if (_mode.Session.Selected is not null) _emptyKey = null;
        RenderEmptyKeys(r);
        if (_placing != null || _dragId != null)
        {
            // StartPlacing builds no slots. They are built here once, while the list is empty.
            if (_placing is { } seam && _slots.Count == 0) BuildSlots(seam);
            RenderSlots();
            if (_placing is { } placing) RenderPlaceHint(placing);
            // The ghost is added last so it draws over the slots.
            if (_ghost != null) _layer.Children.Add(_ghost);
            return;
        }
        // An empty key's panel takes precedence over the selection's panel.
        if (_emptyKey is { } key) { RenderEmptyKeyPanel(key); return; }
        if (_mode.Session.Selected is not { } selected || r.Inspect(selected) is not { } actions) return;
        RenderPanel(r, actions);
    }

    /// <summary>Finds each bar's More button and lays the bar's buttons that are not on screen,
    /// plus the More zone's own, out as chips beside it. A list that would overlap another list
    /// or another More button is shut; the overlay rescans whenever the layout changed.</summary>
    void BuildMoreLists(PosDesignEditRules r)
    {
        _extraItems.Clear();
        _extraZones.Clear();
        _moreButtons.Clear();
        var orderTaking = Shell.TakingView;
        if (orderTaking == null) return;
        // The auto-hidden set is rebuilt on each pass, but only when the order-taking view exists.
        _autoHidden.Clear();
        // List rows never go below 36, even where 9 mm is fewer units.
        var rowMin = Math.Max(MinTarget, 36);
        (string Zone, string More, string Fault)[] listed =
        [
            ("menuBar", "menuMore", "pos-cmd-menu-more"),
            ("ticketBar", "ticketMore", "pos-cmd-ticket-more"),
        ];
        var moreFits = new List<(string Zone, PosDesignBox Box)>();
        foreach (var (_, more, fault) in listed)
            if (Find(orderTaking, fault) is { } fe && BoxOf(fe) is { } b) moreFits.Add((more, b));
        _moreButtons.AddRange(moreFits);

        // The list opened last is laid out first. It claims its space before the overlap check, so
        // the other list is the one auto-hidden.
        foreach (var (zone, more, _) in listed.OrderBy(l => l.Item2 == _lastExpanded ? 0 : 1))
        {
            // FirstOrDefault on a tuple list yields a default tuple with a null Zone, so a null
            // Zone means this bar's More button is not on screen.
            if (moreFits.FirstOrDefault(m => m.Zone == more) is not { Zone: not null } mf) continue;
            var button = mf.Box;
            if (_collapsed.Contains(more)) continue;
            // Hidden means the bar's buttons with no real control on screen, plus the More zone's
            // own buttons, each listed once.
            var hidden = r.Order(zone).Where(id => !OnScreenReal(id)).Concat(r.Order(more)).Distinct().ToList();
            if (hidden.Count == 0) continue;
            var placement = PosDesignMoreList.Placement(button, hidden.Count, 260, rowMin, _layer.ActualWidth, _layer.ActualHeight);
            var (left, top, rows, cols) = placement;
            // The frame spans every column and only the rows in use. For example, 5 hidden items
            // in 3 rows give 2 columns: 520 wide and 3 × rowMin high.
            var box = new PosDesignBox(left, top, cols * 260, Math.Min(hidden.Count, rows) * rowMin);
            // A list that would overlap another list or another More button is not drawn.
            if (_extraZones.Any(z => Overlap(z.Box, box)) || _moreButtons.Any(m => m.Zone != more && Overlap(m.Box, box)))
            {
                _autoHidden.Add(more);
                continue;
            }
            for (var index = 0; index < hidden.Count; index++)
                _extraItems.Add((hidden[index], more,
                    new PosDesignBox(left + index / rows * 260, top + index % rows * rowMin, 260, rowMin),
                    NameOf(hidden[index])));
            _extraZones.Add((more, box));
        }
        // Boxes are rounded to whole units, so the overlay rescans only when a chip or frame
        // really moved. Sub-unit jitter from one render to the next does not count as a change.
        var signature = string.Join(";", _extraItems.Select(e => e.Id + "@" + Sig(e.Box)))
            + "|" + string.Join(";", _extraZones.Select(z => z.Zone + Sig(z.Box)));
        // An unchanged signature ends here. This stops a rescan from setting off another render
        // and rescan.
        if (signature == _extraSig) return;
        _extraSig = signature;
        _overlay.Rescan();
    }

    /// <summary>Whether the element is a real control on screen rather than a More-list chip.</summary>
    bool OnScreenReal(string id)
    {
        var surface = _overlay.Registry.Find(id);
        // A surface whose automation id is the extra id for this item is a chip the overlay
        // scanned, not a real control.
        return surface != null && surface.AutomationId != PosDesignOverlay.ExtraAutomationId(id);
    }

    static string Sig(PosDesignBox b) =>
        string.Create(System.Globalization.CultureInfo.InvariantCulture, $"{b.X:0},{b.Y:0},{b.W:0},{b.H:0}");

    static bool Overlap(PosDesignBox a, PosDesignBox b) =>
        a.X < b.Right && b.X < a.Right && a.Y < b.Bottom && b.Y < a.Bottom;

    UIElement MoreToggle(string zone, PosDesignBox box)
    {
        var toggle = new Button
        {
            Background = Brushes.Transparent, BorderThickness = new Thickness(0),
            Focusable = false, IsTabStop = false,
            Cursor = System.Windows.Input.Cursors.Hand, Template = TransparentTemplate,
        };
        // One touch target at minimum, and never below the More button's own box.
        var floor = PosDesignViewState.For(_mode)?.Layout.MinTargetDip ?? MinTarget;
        var w = Math.Max(box.W, floor);
        var h = Math.Max(box.H, floor);
        // The box grows evenly about its centre. A 24 × 24 button with a floor of 36 becomes 36 ×
        // 36, shifted 6 left and 6 up.
        box = new PosDesignBox(box.X - (w - box.W) / 2, box.Y - (h - box.H) / 2, w, h);
        AutomationProperties.SetName(toggle, Names.ZoneName(zone) ?? zone);
        AutomationProperties.SetAutomationId(toggle, "pos-dm-more-toggle-" + PosDesignEditRules.Kebab(zone));
        // A shut list opens — also one that was shut for overlapping — and an open one shuts.
        toggle.Click += (_, _) =>
        {
            // Remove runs first, so a user-shut list is always taken out of the shut set. A list
            // that was user-shut or auto-hidden opens and becomes the one laid out first on the
            // next render. Any other list is shut by the user.
            if (_collapsed.Remove(zone) | _autoHidden.Contains(zone)) _lastExpanded = zone;
            else _collapsed.Add(zone);
            Render();
        };
        Place(toggle, box);
        return toggle;
    }

    /// <summary>Frames first, the chips' lines over them.</summary>
    void RenderMoreLists(PosDesignEditRules r, string? selected)
    {
        foreach (var (_, box) in _extraZones)
        {
            var frame = new Border { CornerRadius = new CornerRadius(8), BorderThickness = new Thickness(1), IsHitTestVisible = false };
            frame.SetResourceReference(Border.BackgroundProperty, "Pos.BgPanel");
            frame.SetResourceReference(Border.BorderBrushProperty, "Pos.Divider");
            Place(frame, box);
            _layer.Children.Add(frame);
        }
        foreach (var (id, zone, box, name) in _extraItems)
        {
            var current = r.ZoneOf(id);
            // A chip whose item now belongs to another zone is marked with a warning sign.
            var moved = current != null && current != zone;
            var label = Ux.Text((moved ? "⚠ " : "") + name, "Garvora.Text.Body", bold: id == selected);
            label.VerticalAlignment = VerticalAlignment.Center;
            label.TextTrimming = TextTrimming.CharacterEllipsis;
            // Rows do not take the pointer. Picks go through the overlay surface, which hit-tests
            // the chips as extra items.
            var line = new SilentRow { Child = label, Padding = new Thickness(10, 0, 8, 0), IsHitTestVisible = false };
            if (moved) line.ToolTip = PosAppStrings.DesignModeWarnOverflow;
            Place(line, box);
            _layer.Children.Add(line);
        }
    }

    /// <summary>One empty key per free cell of the pad, packed after the last real key at the
    /// narrowest key's width and the tallest key's height, wrapping at the pad's right edge; each
    /// carries its cell number.</summary>
    IReadOnlyList<(int Cell, PosDesignBox Box)> EmptyKeyBoxes()
    {
        if (Rules is not { } r) return [];
        if (!_overlay.Registry.Zones.TryGetValue("functionPad", out var pad)) return [];
        var holes = r.Pad().Free;
        if (holes <= 0) return [];
        var real = r.Order("functionPad").Select(id => _overlay.Registry.Find(id)?.Box).OfType<PosDesignBox>().ToList();
        if (real.Count == 0) return [];
        var cellW = real.Min(k => k.W);
        var cellH = real.Max(k => k.H);
        // Packing continues after the last key in reading order: lowest row, then rightmost.
        var last = real.OrderBy(k => k.Y).ThenBy(k => k.X).Last();
        var x = last.Right + 4;
        var y = last.Y;
        // Empty cells are numbered after those the pad's keys already span.
        var filled = r.Pad().Item3.Sum(c => c.Span);
        var boxes = new List<(int, PosDesignBox)>();
        for (var i = 0; i < holes; i++)
        {
            // A key that would end more than 2 units past the pad's right edge wraps to a new row,
            // one cell height plus 4 lower.
            if (x + cellW > pad.Right + 2)
            {
                x = pad.X;
                y += cellH + 4;
            }
            boxes.Add((filled + i + 1, new PosDesignBox(x, y, cellW, cellH)));
            x += cellW + 4;
        }
        return boxes;
    }

    void RenderEmptyKeys(PosDesignEditRules r)
    {
        foreach (var (cell, box) in EmptyKeyBoxes())
        {
            var key = new Button
            {
                Content = "＋", Opacity = 0.7, Focusable = false, IsTabStop = false,
            };
            key.SetResourceReference(FrameworkElement.StyleProperty, Ux.RoleStyle(_emptyKey == cell ? ButtonKind.Tonal : ButtonKind.Normal));
            AutomationProperties.SetAutomationId(key, "pos-dm-pad-key-empty-" + cell.ToString(System.Globalization.CultureInfo.InvariantCulture));
            AutomationProperties.SetName(key, PosAppStrings.DesignModePadEmpty);
            key.Click += (_, _) => { _mode.Select(null); _emptyKey = cell; Render(); };
            Place(key, box);
            _layer.Children.Add(key);
        }
    }

    void RenderEmptyKeyPanel(int cell)
    {
        var stack = new StackPanel();
        var head = new DockPanel { Margin = new Thickness(0, 0, 0, 6) };
        var close = Ux.Button("✕", "pos-dm-act-close", Deselect, ButtonKind.Quiet);
        AutomationProperties.SetName(close, PosAppStrings.DesignModeActClose);
        DockPanel.SetDock(close, Dock.Right);
        head.Children.Add(close);
        head.Children.Add(Ux.Text(PosAppStrings.DesignModePadEmpty + " · " + cell.ToString(System.Globalization.CultureInfo.InvariantCulture), "Garvora.Text.Body", bold: true));
        stack.Children.Add(head);
        // Assignment appends to the pad, at the current key count read when the panel is built.
        var slot = Rules?.Order("functionPad").Count ?? 0;
        var assign = Ux.Button(PosAppStrings.DesignModePadAssign, "pos-dm-pad-assign", () =>
        {
            // The empty key is cleared before the library or sheet opens, so its panel does not
            // return.
            _emptyKey = null;
            if (PosDesignLibrary.Of(this) is { } library) library.Open(slot);
            else Shell.Open(new PosDesignAssignSheet(this, slot), "design-assign", SheetPlacement.Right, 420);
        });
        var props = Ux.Button(PosAppStrings.DesignModeActProps, "pos-dm-act-props", OpenPad);
        assign.Margin = props.Margin = new Thickness(0, 0, 6, 0);
        stack.Children.Add(Ux.Row(assign, props));
        var card = new PosDesignPanelFrame
        {
            Child = stack, Padding = new Thickness(10, 8, 10, 10),
            CornerRadius = new CornerRadius(12), BorderThickness = new Thickness(1),
        };
        card.SetResourceReference(Border.BackgroundProperty, "Pos.BgPanel");
        card.SetResourceReference(Border.BorderBrushProperty, "Pos.Accent");
        AutomationProperties.SetAutomationId(card, "pos-dm-actions");
        var box = EmptyKeyBoxes().FirstOrDefault(e => e.Cell == cell).Box;
        // FirstOrDefault yields an empty box when the cell is no longer shown. The panel then goes
        // across the bottom.
        PlaceNear(card, box.Empty ? null : box);
    }

    void RenderPanel(PosDesignEditRules r, PosDesignActions a)
    {
        var name = NameOf(a.Id);
        // Each size choice is named in millimetres where the look can tell.
        var look = LookInput;
        var dpmm = Shell.Session.ScreenDipPerMm;
        var labels = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var c in a.Sizes)
            labels[c.Size] = PosDesignEditRules.SizeMm(c.Size, a.Money, look, dpmm) is { } mm
                ? PosAppStrings.DesignModeSizeMm(mm.ToString("0.#")) : null;
        // The small-size warning uses the real control's box only. A chip gets no warning.
        PosDesignBox? box = OnScreenReal(a.Id) ? _overlay.Registry.Find(a.Id)!.Box : null;
        string? warn = null;
        if (box is { } b && PosDesignEditRules.SmallMm(look.Touch, dpmm, b.W, b.H, a.Money) is { } smallMm)
        {
            var t = smallMm.ToString("0.#");
            warn = a.Money ? PosAppStrings.DesignModeWarnSmallMoney(t) : PosAppStrings.DesignModeWarnSmall(t);
        }
        // A bar button that only shows in its More list is flagged as overflowing.
        string? compact = a.Zone is "menuBar" or "ticketBar" && box == null && _extraItems.Any(e => e.Id == a.Id)
            ? PosAppStrings.DesignModeWarnOverflow : null;
        // Keep the keyboard focus on the same panel button across the re-render.
        var focusedId = _panelKeys && Keyboard.FocusedElement is Button b2
            ? AutomationProperties.GetAutomationId(b2) : null;
        _panel = new PosDesignActionPanel(a, name,
            new PosDesignActionPanel.View(_sizeOpen, _moveOpen, _padSwapOpen, labels, warn, compact), this);
        PlaceNear(_panel, BoxOfItem(a.Id));
        if (_panelKeys) _layer.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
            (_panel?.Buttons.FirstOrDefault(b => b.IsEnabled && AutomationProperties.GetAutomationId(b) == focusedId)
                ?? _panel?.Buttons.FirstOrDefault(b => b.IsEnabled))?.Focus()));
    }

    /// <summary>Above the element when there is room, else below it, else beside it; on a narrow
    /// layer, or without an anchor, across the bottom. In list mode the fit layout decides: the
    /// side column at the right, or the bottom.</summary>
    void PlaceNear(FrameworkElement panel, PosDesignBox? anchor)
    {
        var w = _layer.ActualWidth;
        var h = _layer.ActualHeight;
        // Under 760 units wide, the panel spans the layer's width across the bottom.
        var narrow = w < 760;
        if (PosDesignViewState.For(_mode) is { ListActive: true, Layout: { } listLayout })
            narrow = listLayout.ListPanel == PosDesignPanelPlacement.Bottom;
        panel.MaxWidth = narrow ? w - 16 : Math.Min(560, w - 16);
        if (PosDesignViewState.For(_mode) is { ListActive: true, Layout: { } layout }
            && layout.ListPanel == PosDesignPanelPlacement.Side)
        {
            panel.Width = Math.Min(layout.SidePanelWidth, w - 16);
            panel.MaxHeight = Math.Max(120, h - 16);
            Canvas.SetLeft(panel, Math.Max(8, w - panel.Width - 8));
            Canvas.SetTop(panel, 8);
            _layer.Children.Add(panel);
            return;
        }
        panel.Measure(new Size(panel.MaxWidth, double.PositiveInfinity));
        double left, top;
        if (!narrow && anchor is { } a)
        {
            left = Math.Max(8, Math.Min(a.X, w - panel.DesiredSize.Width - 8));
            // The panel goes above when it fits with 8 units of gap. A panel 120 high over an
            // element at Y = 100 does not fit and tries below.
            if (a.Y - panel.DesiredSize.Height - 8 >= 0) top = a.Y - panel.DesiredSize.Height - 8;
            else if (a.Bottom + 8 + panel.DesiredSize.Height <= h) top = a.Bottom + 8;
            else
            {
                top = Math.Max(4, Math.Min(a.Y, h - panel.DesiredSize.Height - 8));
                left = a.Right + 8 + panel.DesiredSize.Width <= w ? a.Right + 8 : Math.Max(8, a.X - panel.DesiredSize.Width - 8);
            }
        }
        else
        {
            // NaN lets a wide layer size the panel to its content.
            panel.Width = narrow ? w - 16 : double.NaN;
            left = 8;
            top = Math.Max(4, h - panel.DesiredSize.Height - 8);
        }
        Canvas.SetLeft(panel, left);
        Canvas.SetTop(panel, top);
        _layer.Children.Add(panel);
    }

    void RenderSlots()
    {
        var names = Names;
        for (var i = 0; i < _slots.Count; i++)
        {
            var (slot, box) = _slots[i];
            // A slot shows as hot under the dragged pointer or under keyboard focus.
            var hot = Equals(_hot, slot) || i == _slotFocus;
            var line = new Border { CornerRadius = new CornerRadius(6), BorderThickness = new Thickness(2) };
            line.SetResourceReference(Border.BorderBrushProperty, "Pos.Accent");
            line.Background = hot ? (System.Windows.Media.Brush)Shell.FindResource("Pos.Accent") : Brushes.Transparent;
            line.Opacity = hot ? 0.55 : 0.9;
            // While placing, every slot is its own clickable, named button.
            var slotName = (names.ZoneName(slot.Zone) ?? slot.Zone) + " · " + (slot.Index + 1).ToString(System.Globalization.CultureInfo.InvariantCulture);
            if (_placing != null)
            {
                var host = new Button
                {
                    Content = line, Background = Brushes.Transparent, BorderThickness = new Thickness(0),
                    Cursor = System.Windows.Input.Cursors.Hand, Template = HostTemplate, MinWidth = 0, MinHeight = 0,
                };
                AutomationProperties.SetAutomationId(host, "pos-dm-slot-" + slot.Tail);
                AutomationProperties.SetName(host, slotName);
                var s = slot;
                host.Click += (_, _) => Place(s);
                Place(host, box);
                _layer.Children.Add(host);
                // The keyboard-focused slot takes real focus so Enter and screen readers follow
                // it.
                if (i == _slotFocus) host.Focus();
            }
            else
            {
                line.IsHitTestVisible = false;
                Place(line, box);
                _layer.Children.Add(line);
            }
        }
    }

    void RenderPlaceHint(string id)
    {
        var cancel = Ux.Button(PosAppStrings.DesignModePlaceCancel, "pos-dm-place-cancel", StopPlacing);
        cancel.Margin = new Thickness(12, 0, 0, 0);
        var text = Ux.Text(PosAppStrings.DesignModePlaceHint(NameOf(id)), "Garvora.Text.Body", bold: true);
        text.VerticalAlignment = VerticalAlignment.Center;
        var text1 = Ux.Row(text, cancel);
        var bar = new Border { Child = text1, Padding = new Thickness(14, 8, 8, 8), CornerRadius = new CornerRadius(10) };
        bar.SetResourceReference(Border.BackgroundProperty, "Pos.WarningSoft");
        var group = Ux.Group("pos-dm-place-hint", bar, PosAppStrings.DesignModePlaceHint(NameOf(id)));
        // The hint is measured first so it can be centred at the top.
        group.Measure(new Size(_layer.ActualWidth, double.PositiveInfinity));
        Canvas.SetLeft(group, Math.Max(8, (_layer.ActualWidth - group.DesiredSize.Width) / 2));
        Canvas.SetTop(group, 8);
        _layer.Children.Add(group);
        if (BoxOfItem(id) is { } src)
        {
            // A transparent dismiss over the item being placed sits first in the stacking, under
            // the slots and the hint bar, and takes the pointer only.
            var scrim = new Button
            {
                Background = Brushes.Transparent, BorderThickness = new Thickness(0), Template = TransparentTemplate,
                Focusable = false,
            };
            AutomationProperties.SetName(scrim, PosAppStrings.DesignModePlaceCancel);
            scrim.Click += (_, _) => StopPlacing();
            Place(scrim, src);
            // Index 0 puts the dismiss under the slots and the hint bar, so they keep their
            // clicks.
            _layer.Children.Insert(0, scrim);
        }
    }

    void Place(FrameworkElement el, PosDesignBox box)
    {
        Canvas.SetLeft(el, box.X);
        Canvas.SetTop(el, box.Y);
        // Negative sizes are clamped to 0, since WPF rejects a negative Width or Height.
        el.Width = Math.Max(0, box.W);
        el.Height = Math.Max(0, box.H);
    }

    static FrameworkElement? Find(DependencyObject root, string automationId)
    {
        var stack = new Stack<DependencyObject>();
        stack.Push(root);
        while (stack.Count > 0)
        {
            var node = stack.Pop();
            // A match must be visible. A collapsed or hidden subtree is skipped without searching
            // it.
            if (node is FrameworkElement fe && fe.IsVisible && AutomationProperties.GetAutomationId(fe) == automationId) return fe;
            if (node is UIElement ui && ui.Visibility != Visibility.Visible) continue;
            // Children are pushed in reverse, so the search runs depth-first in visual order and
            // returns the first match.
            for (var i = System.Windows.Media.VisualTreeHelper.GetChildrenCount(node) - 1; i >= 0; i--)
                stack.Push(System.Windows.Media.VisualTreeHelper.GetChild(node, i));
        }
        return null;
    }

    PosDesignBox? BoxOf(FrameworkElement fe)
    {
        try
        {
            // TransformToVisual throws when the element shares no ancestor with the layer. That
            // element then has no box.
            var p = fe.TransformToVisual(_layer).Transform(new Point(0, 0));
            return new PosDesignBox(p.X, p.Y, fe.ActualWidth, fe.ActualHeight);
        }
        catch (InvalidOperationException) { return null; }
    }
}
