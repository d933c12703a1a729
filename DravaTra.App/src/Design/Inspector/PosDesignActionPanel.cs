using System.Globalization;
using System.Text.Json.Nodes;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using DravaTra.App.Design.Blocks;
using DravaTra.App.Design.Commands;
using DravaTra.App.Design.Library;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Design.Texts;

namespace DravaTra.App.Design.Inspector;

/// <summary>
/// The per-selection action sheet: the selected element's actions laid out as wrapping rows (prev/next and move ·
/// size/icon/label/hide · the zone's choices · place/restore and the secondary actions), so controls are not
/// scattered across the toolbar.
/// <para>The actions arrive decided (label, enabled, refusal); this panel only lays them out and dispatches their
/// step, showing a refusal as the button's tooltip.</para>
/// </summary>
public sealed partial class PosDesignActionPanel : PosDesignPanelFrame
{
    /// <summary>
    /// SizeOpen, MoveOpen and PadSwapOpen are the disclosure states. SizeMm is keyed by size id. A
    /// null Small or Overflow means that flag is not shown.
    /// </summary>
    public sealed record View(bool SizeOpen, bool MoveOpen, bool PadSwapOpen,
        IReadOnlyDictionary<string, string> SizeMm, string? Small, string? Overflow);

    /// <summary>
    /// Holds buttons in creation order. The ✕ is added last, after every Act button, so Buttons can
    /// rotate this list without losing any entry.
    /// </summary>
    readonly List<Button> _buttons = new();

    public PosDesignActionPanel(PosDesignActions a, string name, View v, PosDesignEditor ed)
    {
        var names = ed.Names;
        var zoneName = names.ZoneName(a.Zone) ?? a.Zone;
        _where = zoneName;
        _name = name;
        var shell = new StackPanel { MaxWidth = 560 };
        var head = new DockPanel { Margin = new Thickness(0, 0, 0, 6) };
        // The top-right ✕ deselects the element.
        var close = Ux.Button("✕", "pos-dm-act-close", ed.Deselect, ButtonKind.Quiet, true);
        AutomationProperties.SetName(close, PosAppStrings.DesignModeActClose);
        close.ToolTip = PosAppStrings.DesignModeActClose;
        DockPanel.SetDock(close, Dock.Right);
        head.Children.Add(close);
        var title = Ux.Text($"{name} · {zoneName} · {a.Index.ToString(CultureInfo.InvariantCulture)}/{a.Count.ToString(CultureInfo.InvariantCulture)}", "Garvora.Text.Body", null, true, true);
        title.VerticalAlignment = VerticalAlignment.Center;
        AutomationProperties.SetAutomationId(title, "pos-dm-act-name");
        AutomationProperties.SetName(title, PosAppStrings.DesignModeA11yElement(name, zoneName, a.Index, a.Count));
        head.Children.Add(title);
        shell.Children.Add(head);
        // The directional pair leads, followed by the move disclosure.
        var primary = Act(a.Vertical ? $"▲ {PosAppStrings.DesignModeActUp}" : $"◀ {PosAppStrings.DesignModeActPrev}",
            "pos-dm-act-prev", a.Prev, names, () => ed.Apply(a.Prev!.Op, a.Id, true));
        var second = Act(a.Vertical ? $"▼ {PosAppStrings.DesignModeActDown}" : $"▶ {PosAppStrings.DesignModeActNext}",
            "pos-dm-act-next", a.Next, names, () => ed.Apply(a.Next!.Op, a.Id, true));
        // The ▾ disclosure is active when something offers itself to move to — enabled or pad-full (walking the
        // swap); a refusal is only carried when no target remains.
        var moveActive = a.Moves.Any(m => m.Step.Enabled || m.PadFull);
        // This step only decides enabled versus refused, because the click runs ed.ToggleMove. The
        // first non-null move refusal is shown, and with no moves there is no tooltip.
        var moveToggle = Act($"{PosAppStrings.DesignModeActMove}{(v.MoveOpen ? " ▴" : " ▾")}", "pos-dm-act-move",
            moveActive ? new PosDesignStep(new JsonObject(), null) : new PosDesignStep(null, a.Moves.Select(m => m.Step.Refuse).FirstOrDefault(r => r is not null)), names,
            ed.ToggleMove);
        shell.Children.Add(WrapOf(primary, second, moveToggle));
        if (v.MoveOpen) shell.Children.Add(MoveMenu(a, v, ed, names));
        var sizeActive = a.Sizes.Any(s => s.Step.Enabled);
        var sizeStep = sizeActive ? new PosDesignStep(new JsonObject(), null) : new PosDesignStep(null, a.SizeRefuse);
        // The size disclosure is active when some width is reachable; its refusal only shows when none is.
        var sizeToggle = Act($"{PosAppStrings.DesignModeActSize}{(sizeActive ? (v.SizeOpen ? " ▴" : " ▾") : "")}",
            "pos-dm-act-size", sizeStep, names, ed.ToggleSize);
        var icon = Act(PosAppStrings.DesignModeActIcon, "pos-dm-act-icon", a.Icon, names, () => ed.OpenIcon(a.Id));
        var label = Act(PosAppStrings.DesignModeActLabel, "pos-dm-act-label", a.Label, names, () => ed.OpenLabel(a.Id));
        var hide = Act(PosAppStrings.DesignModeActHide, "pos-dm-act-hide", a.Hide, names, () => ed.Hide(a.Id));
        shell.Children.Add(WrapOf(sizeToggle, icon, label, hide));
        // An open size row stays visible even when no size is reachable.
        if (sizeActive || v.SizeOpen) shell.Children.Add(SizeRow(a, v, ed, names));
        var choices = ChoiceRows(a, ed, names);
        if (choices is not null) shell.Children.Add(choices);
        var place = Act(PosAppStrings.DesignModeActPlace, "pos-dm-act-place",
            a.CanPlace ? new PosDesignStep(new JsonObject(), null) : PosDesignStep.None, names, () => ed.StartPlacing(a.Id));
        // secondary: restore, the span rule, the functionPad props, the block behaviour sheets, the category
        // order and the library button actions.
        var secondary = new List<FrameworkElement> { place, Act(PosAppStrings.DesignModeActRestore, "pos-dm-act-restore", a.Restore, names, () => ed.Apply(a.Restore.Op, a.Id, true)) };
        if (a.Span is { } span)
        {
            // Without rules the span label reads "1".
            var two = ed.Rules?.Design.PadSpan2(a.Id) ?? false;
            secondary.Add(Act($"{PosAppStrings.DesignModeActSpan} · {(two ? "2" : "1")}", "pos-dm-act-span", span, names, () => ed.Apply(span.Op, a.Id, false)));
        }
        if (a.Zone == "functionPad")
            secondary.Add(Act(PosAppStrings.DesignModeActProps, "pos-dm-act-props", new PosDesignStep(new JsonObject(), null), names, ed.OpenPad));
        foreach (var kind in PosDesignBlockRules.PropsOf(a.Id))
            secondary.Add(Act(PosDesignBlockSheets.ActText(kind, PosDesignBlockSheets.Strings(ed))!, PosDesignBlockRules.ActId(kind)!, new PosDesignStep(new JsonObject(), null), names, () => PosDesignBlockSheets.Open(ed, kind)));
        if (a.Id == "categoryStrip") // the category order editor
            secondary.Add(Act(PosAppStrings.DesignModeCoEntry + "…", "pos-dm-act-catorder", new PosDesignStep(new JsonObject(), null), names,
                () => PosDesignCategoryOrderSheet.Open(ed)));
        if (a.Remove is { } remove)
        {
            // Removable buttons: edit and remove go through the button library when there is one.
            var lib = PosDesignLibrary.Of(ed);
            // Without a library, edit is refused as "notSupported", so its run is never reached.
            secondary.Add(Act(PosAppStrings.DesignModeActEditButton, "pos-dm-act-edit-button",
                lib is null ? new PosDesignStep(null, "notSupported") : new PosDesignStep(new JsonObject(), null), names, () => lib?.EditButton(a.Id, false)));
            secondary.Add(Act(PosAppStrings.DesignModeActRemoveButton, "pos-dm-act-remove-button", remove, names, () =>
            {
                // Removal runs through the library when one exists, and only otherwise applies the
                // element's own remove op.
                if (lib is not null) lib.AskRemove(a.Id, null);   // library buttons → the shared library
                else ed.Apply(remove.Op, a.Id, false);            // otherwise the plain remove step
            }));
        }
        shell.Children.Add(WrapOf(secondary.ToArray()));
        // The layout flags of the selected element: overflowing, too small, required.
        if (v.Overflow is not null) shell.Children.Add(Flag(v.Overflow, $"pos-dm-flag-overflow-{PosDesignEditRules.Kebab(a.Id)}"));
        if (v.Small is not null) shell.Children.Add(Flag(v.Small, $"pos-dm-flag-small-{PosDesignEditRules.Kebab(a.Id)}"));
        if (a.Required) shell.Children.Add(Flag($"🔒 {PosAppStrings.DesignModeFlagRequired}", $"pos-dm-flag-required-{PosDesignEditRules.Kebab(a.Id)}"));
        // The refusal reasons as plain text under the buttons, not only as tooltips. De-duplicated: several
        // actions usually share one reason.
        var reasons = a.Reasons().Select(r => names.Refuse(r, zoneName, name)).Where(t => t is not null).Distinct().ToList();
        if (reasons.Count > 0)
        {
            // Each reason gets its own line in the banner.
            var banner = Ux.Banner(string.Join("\n", reasons), BannerTone.Info, "pos-dm-act-why");
            if (banner is FrameworkElement banner2) banner2.Margin = new Thickness(0, 6, 0, 0);
            shell.Children.Add(banner);
        }
        // The ✕ is tracked after every action, so it is the last entry in _buttons.
        Track(close);
        // The sheet can hold more controls than fit, so it scrolls inside its host instead of clipping.
        var scroll = new ScrollViewer { Content = shell, VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled, PanningMode = PanningMode.VerticalOnly,
            Focusable = false };
        // The scroller's height follows the host's measured height.
        void SetHeightFromHost()
        {
            if (Parent is FrameworkElement host && host.ActualHeight > 0)
                scroll.MaxHeight = Math.Max(120, host.ActualHeight - 12 - Padding.Top - Padding.Bottom - BorderThickness.Top - BorderThickness.Bottom);
        }
        // The height is taken once on Loaded and is not recalculated later.
        Loaded += (_, _) => SetHeightFromHost(); // the host's measured height (Parent) is valid only once it is laid out
        Child = scroll;
        // Frame the whole sheet as one bordered card.
        Padding = new Thickness(10, 8, 10, 10);
        CornerRadius = new CornerRadius(12);
        BorderThickness = new Thickness(1);
        SetResourceReference(BackgroundProperty, "Pos.BgPanel");
        SetResourceReference(BorderBrushProperty, "Pos.Accent");
        Effect = new DropShadowEffect { BlurRadius = 14, ShadowDepth = 2, Opacity = 0.25 };
        AutomationProperties.SetAutomationId(this, "pos-dm-actions");
        AutomationProperties.SetName(this, PosAppStrings.DesignModeA11yElement(name, zoneName, a.Index, a.Count));
    }

    /// <summary>
    /// The buttons in focus order: the button to focus first (the current size when the size row is open) leads,
    /// followed by the ones after it and then everything before it.
    /// </summary>
    public IReadOnlyList<Button> Buttons
    {
        get
        {
            var at = _focusFirst is null ? -1 : _buttons.IndexOf(_focusFirst);
            // The stored list is returned as is when there is no focus-first button, it is not
            // tracked (-1), or it already leads.
            if (at <= 0) return _buttons;
            var ordered = new List<Button>(_buttons.Count);
            // For example, with 5 buttons and at = 2 the order is 2, 3, 4, 0, 1.
            ordered.AddRange(_buttons.Skip(at));        // the first-focus button + the ones after it …
            ordered.AddRange(_buttons.Take(at));        // … then everything before (incl. the ✕)
            return ordered;
        }
    }
    /// <summary>
    /// Only SizeRow sets this, and only while the size row is open.
    /// </summary>
    Button? _focusFirst;

    T Track<T>(T b) where T : Button { _buttons.Add(b); return b; }
    readonly string _where;
    readonly string _name;

    /// <summary>One action button. A refused one carries its reason as a tooltip (shown also while disabled) and
    /// as help text for assistive technology.</summary>
    Button Act(string text, string id, PosDesignStep step, PosDesignModeNamesTexts names, Action run, ButtonKind kind = ButtonKind.Normal)
    {
        var b = Ux.Button(text, id, run, kind, step.Enabled);
        b.Margin = new Thickness(0, 0, 6, 6);
        // The refusal is worded with the selected element's zone and name.
        if (!step.Enabled && step.Refuse is { } r && names.Refuse(r, _where, _name) is { } why)
        {
            b.ToolTip = why;
            // WPF does not show tooltips on disabled controls unless this is set.
            ToolTipService.SetShowOnDisabled(b, true);
            // The tooltip paints only on mouse hover: keyboard and screen-reader users get the same reason as help text.
            AutomationProperties.SetHelpText(b, why);
        }
        return Track(b);
    }

    /// The actions as one wrapping row.
    static WrapPanel WrapOf(params FrameworkElement[] items)
    {
        var row = new WrapPanel();
        foreach (var item in items) row.Children.Add(item);
        return row;
    }

    static UIElement Flag(string text, string id)
    {
        var pill = Ux.Pill(text, BannerTone.Warning, id);
        pill.Margin = new Thickness(0, 4, 0, 0);
        pill.HorizontalAlignment = HorizontalAlignment.Left;
        return pill;
    }

    UIElement MoveMenu(PosDesignActions a, View v, PosDesignEditor ed, PosDesignModeNamesTexts names)
    {
        var panel = new StackPanel { Margin = new Thickness(12, 0, 0, 6) };
        foreach (var m in a.Moves)
        {
            var zoneName = names.ZoneName(m.Zone) ?? m.Zone;
            var step = m.Step;
            var b = Act("→ " + zoneName, "pos-dm-move-to-" + PosDesignEditRules.Kebab(m.Zone), step, names,
                m.PadFull ? ed.TogglePadSwap : () => ed.Apply(step.Op, a.Id, true));
            b.HorizontalContentAlignment = HorizontalAlignment.Left;
            panel.Children.Add(b);
            // Here the refusal is worded with the target zone, not the element's own zone.
            if (!step.Enabled && step.Refuse is { } r && names.Refuse(r, zoneName, _name) is { } why)
            {
                var refusal = Ux.Caption(why); // one caption line per refused target
                refusal.Margin = new Thickness(8, -4, 0, 6);
                panel.Children.Add(refusal);
            }
            // Moving into a full pad is a swap: the open swap list offers that pad's numbered slots, each with the
            // element it would displace.
            if (m.PadFull && v.PadSwapOpen && ed.Rules is { } rules)
            {
                var slots = new WrapPanel { Margin = new Thickness(12, 0, 0, 6) };
                foreach (var s in rules.PadSwaps(a.Id))
                {
                    // s.Index is zero-based and must fall inside the functionPad order. The label
                    // shows it one-based, so index 0 reads "1 · …".
                    var chip = rules.Order("functionPad")[s.Index];
                    var op = s.Op;
                    slots.Children.Add(Act((s.Index + 1).ToString(CultureInfo.InvariantCulture) + " · " + ed.NameOf(chip),
                        "pos-dm-slot-" + s.Tail, new PosDesignStep(op, null), names, () => ed.Apply(op, a.Id, true)));
                }
                panel.Children.Add(slots);
            }
        }
        return Ux.Group("pos-dm-move-menu", panel, PosAppStrings.DesignModeActMove)!;
    }

    /// <summary>The element's own look choices inline (the catalog grid's view: tiles, list, columns), or null when it
    /// has none or order taking is closed; the full set stays on its props sheet.</summary>
    static UIElement? ChoiceRows(PosDesignActions a, PosDesignEditor ed, PosDesignModeNamesTexts names)
    {
        if (a.Id != "catalogGrid" || ed.Shell.TakingView is not { } view) return null;
        var st = PosDesignBlockSheets.Strings(ed);
        return PosDesignBlockSheets.Choices(ed, PosDesignCatalogRules.Views(view.DesignCatalogNow().Item1), "pos-dm-act-view-", st.ViewName, st.ToastCatalog);
    }

    UIElement SizeRow(PosDesignActions a, View v, PosDesignEditor ed, PosDesignModeNamesTexts names)
    {
        var row = new WrapPanel();
        foreach (var choice in a.Sizes)
        {
            var size = choice.Size;
            var current = choice.Current;
            // Any size id other than icon, sm or lg is labelled as md.
            var name = size switch { "icon" => PosAppStrings.DesignModeSizeIcon, "sm" => PosAppStrings.DesignModeSizeSm, "lg" => PosAppStrings.DesignModeSizeLg, _ => PosAppStrings.DesignModeSizeMd };
            // A size with no entry in SizeMm gives null, and no mm is shown for it.
            var mm = v.SizeMm.GetValueOrDefault(size);
            // Each width carries its mm; the active size is marked and has the "current" item status.
            var step = current ? new PosDesignStep(new JsonObject(), null) : choice.Step;
            // The mm goes on a second line only while the row is open.
            var b = Act((current ? "✓ " : "") + name + (v.SizeOpen && mm is not null ? "\n" + mm : ""), "pos-dm-size-" + size,
                step, names, () => { if (!current) ed.Apply(step.Op, a.Id, false); },
                current ? ButtonKind.Tonal : ButtonKind.Normal);
            // A refusal tooltip set by Act takes precedence over the mm tooltip.
            if (mm is not null && b.ToolTip is null) b.ToolTip = name + " · " + mm;
            AutomationProperties.SetName(b, mm is null ? name : name + ", " + mm);
            if (current)
            {
                AutomationProperties.SetItemStatus(b, "current");
                // If more than one size is marked current, the last one becomes the first to
                // receive focus.
                if (v.SizeOpen) _focusFirst = b;
            }
            row.Children.Add(b);
        }
        return row;
    }
}
