/*
 * Builds the bottom bar of design mode from parts it does not create, choosing what to show from
 * the layout mode in the per-mode view state. Arrange styles and wires the Screen/List pair,
 * builds the optional warnings and "more" buttons, and picks a left group and a right row per
 * layout mode. It then inserts the externally supplied Add and Window buttons after Redo, enforces
 * minimum touch sizes, and moves every part into fresh panels. Parts are detached from earlier
 * parents first, so the same parts can be arranged again. Plate and TooSmall build standalone
 * notice and fallback views with the same minimum target size.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Automation;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.App.Session;
using DravaTra.Design.Session;
using DravaTra.App.Design.Shell;
using DravaTra.App.Design.ListMode;
using static DravaTra.App.Ui.Ux;

namespace DravaTra.App.Design.Fit;

/// <summary>
/// Barra inferior del modo diseñar. Coloca sus partes según el tamaño de la pantalla:
/// en ancho va todo (título, muestra, avisos, ayuda, diferir); en medio y estrecho lo que
/// no cabe pasa a ⋯, y Añadir / Ventana se insertan tras Rehacer.
/// </summary>
public static class PosDesignFitBar
{
    /// <summary>Botón Añadir; no se construye aquí.</summary>
    public static Func<PosDesignMode, Button?>? Add { get; set; }

    /// <summary>Botón Ventana; no se construye aquí.</summary>
    public static Func<PosDesignMode, Button?>? Window { get; set; }

    /// <summary>Coloca las partes en el sitio que toca ese tamaño.</summary>
    public static FrameworkElement Arrange(PosDesignMode mode, PosDesignBarParts p)
    {
        // Without a view state the bar uses a fixed default layout and the Screen view, and it
        // builds neither the "more" button nor the warnings button.
        var vs = PosDesignViewState.For(mode);
        var layout = vs?.Layout ?? PosDesignFit.Of(1366, 768, null, false, null);
        var view = vs?.View ?? PosDesignViewKind.Screen;
        var min = layout.MinTargetDip;
        // Los dos lados como parte del estado: iluminado el puesto + estado para lector de
        // pantalla. Los comandos siguen siendo los del estado (ListMode).
        Style(p.ViewScreen, view == PosDesignViewKind.Screen);
        Style(p.ViewList, view == PosDesignViewKind.List);
        if (vs is not null)
        {
            // Both Click subscriptions pass true to SetView. The view state, not this bar, owns
            // switching views.
            p.ViewScreen.IsEnabled = p.ViewList.IsEnabled = true;
            p.ViewScreen.Click += (_, _) => vs.SetView(PosDesignViewKind.Screen, true);
            p.ViewList.Click += (_, _) => vs.SetView(PosDesignViewKind.List, true);
        }
        p.ViewScreen.ToolTip = PosAppStrings.DesignModeViewScreen + " (Ctrl+1)";
        p.ViewList.ToolTip = PosAppStrings.DesignModeViewList + " (Ctrl+2)";
        // The selected side gets the status "selected" and the other gets an empty status, so
        // screen readers hear which view is active.
        AutomationProperties.SetItemStatus(p.ViewScreen, view == PosDesignViewKind.Screen ? "selected" : "");
        AutomationProperties.SetItemStatus(p.ViewList, view == PosDesignViewKind.List ? "selected" : "");
        var warnings = vs?.Warnings() ?? [];
        Button? warn = null;
        // A standalone warnings button appears only in Wide mode with at least one warning. In the
        // other modes the count moves onto the "more" button.
        if (layout.Mode == PosDesignLayoutMode.Wide && warnings.Count > 0 && vs is not null)
        {
            warn = Ux.Button(
                "⚠ " + warnings.Count.ToString(System.Globalization.CultureInfo.InvariantCulture),
                "pos-dm-warnings", vs.OpenWarnings, ButtonKind.Tonal, true);
            AutomationProperties.SetName(warn, PosAppStrings.DesignModeWarnings(warnings.Count));
            warn.ToolTip = PosAppStrings.DesignModeWarnings(warnings.Count);
        }
        var more = vs is null
            ? null
            : Ux.Button("⋯", "pos-dm-more", () => OpenMore(mode, vs, layout), ButtonKind.Quiet, true);
        if (more is not null)
        {
            AutomationProperties.SetName(more, PosAppStrings.DesignModeMore);
            more.ToolTip = PosAppStrings.DesignModeMore;
            // For example, three warnings in Medium mode make the label "⋯ ⚠3".
            if (warnings.Count > 0 && layout.Mode != PosDesignLayoutMode.Wide)
                more.Content = "⋯ ⚠" + warnings.Count.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
        // Head holds the left-hand elements and row holds the right-hand action strip. Each case
        // fills both in its own order.
        List<FrameworkElement> head, row;
        switch (layout.Mode)
        {
            case PosDesignLayoutMode.TooSmall:
            // Narrow and TooSmall turn Cancel and both view buttons into glyphs. TooSmall then
            // replaces the whole row with Save alone.
            case PosDesignLayoutMode.Narrow:
                Icon(p.Cancel, "✕", PosAppStrings.DesignModeCancel);
                Icon(p.ViewScreen, "▦", PosAppStrings.DesignModeViewScreen);
                Icon(p.ViewList, "☰", PosAppStrings.DesignModeViewList);
                head = [p.Cancel];
                row = [Group(p), p.Undo, p.Redo, .. Opt(more), p.Save];
                if (layout.Mode == PosDesignLayoutMode.TooSmall) row = [p.Save];
                break;
            // Medium shortens only the view buttons to glyphs. Cancel keeps its text, and Defer
            // stays in the bar, which is why the more sheet leaves it out in this mode.
            case PosDesignLayoutMode.Medium:
                Icon(p.ViewScreen, "▦", PosAppStrings.DesignModeViewScreen);
                Icon(p.ViewList, "☰", PosAppStrings.DesignModeViewList);
                head = [p.Cancel];
                row = [Group(p), p.Undo, p.Redo, .. Opt(more), p.Defer, p.Save];
                break;
            // Wide and any other layout mode show title and sample on the left. They also show
            // warnings, help and defer directly in the row.
            default:
                head = [p.Cancel, p.Title, p.Sample];
                row = [Group(p), p.Undo, p.Redo, .. Opt(warn), p.Help, .. Opt(more), p.Defer, p.Save];
                break;
        }
        // TooSmall is skipped because its row has no Redo. IndexOf would return -1, and the insert
        // would put Add at position 0.
        if (layout.Mode != PosDesignLayoutMode.TooSmall)
        {
            var a = Add?.Invoke(mode);
            if (a is not null)
            {
                if (layout.Mode == PosDesignLayoutMode.Narrow) Icon(a, "＋", PosAppStrings.DesignModeAdd);
                // Add goes directly after Redo and gets a "＋" glyph in Narrow mode.
                row.Insert(row.IndexOf(p.Redo) + 1, a);
            }
        }
        if (layout.Mode != PosDesignLayoutMode.TooSmall)
        {
            var w = Window?.Invoke(mode);
            if (w is not null)
            {
                if (layout.Mode == PosDesignLayoutMode.Narrow) Icon(w, "▤", PosAppStrings.DesignModeWindow);
                var at = row.IndexOf(p.Redo) + 1;
                // Window goes after Redo, or one slot further when Add sits there with automation
                // id "pos-dm-add". That yields Redo, Add, Window.
                if (at < row.Count && row[at] is Button next
                    && AutomationProperties.GetAutomationId(next) == "pos-dm-add") at++;
                row.Insert(at, w);
            }
        }
        // The view buttons are listed separately because they sit inside the group element, so
        // OfType<Button> over head and row does not reach them.
        foreach (var b in head.Concat(row).OfType<Button>().Concat([p.ViewScreen, p.ViewList]))
        {
            b.MinHeight = Math.Max(b.MinHeight, min);
            // Width is forced only for non-text content or text of up to three characters, so
            // glyph buttons become square targets. For example "✕" (1 char) becomes min×min, while
            // "⋯ ⚠3" (4 chars) keeps its natural width.
            if (b.Content is not string t || t.Length <= 3) b.MinWidth = Math.Max(b.MinWidth, min);
        }
        var start = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
        // Wide uses an 8-unit gap between row items and the other modes use 4. The first item gets
        // no left margin.
        var gap = layout.Mode == PosDesignLayoutMode.Wide ? 8.0 : 4.0;
        for (var i = 0; i < row.Count; i++)
        {
            row[i].Margin = new Thickness(i == 0 ? 0 : gap, 0, 0, 0);
            // Each part is detached before it is added, because WPF refuses a child that still has
            // a parent from an earlier arrangement.
            Detach(row[i]);
            start.Children.Add(row[i]);
        }
        var end = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
        foreach (var h in head)
        {
            Detach(h);
            end.Children.Add(h);
        }
        var bar = new DockPanel { LastChildFill = true };
        // The row is docked right and the head is added last, so with LastChildFill it takes the
        // remaining space on the left.
        DockPanel.SetDock(start, Dock.Right);
        bar.Children.Add(start);
        bar.Children.Add(end);
        // The bar's item status combines the layout code and the view code, separated by a space.
        AutomationProperties.SetItemStatus(bar, layout.Code + " " + PosDesignFit.ViewCode(view));
        return bar;
    }

    /// <summary>
    /// Turns an optional button into a zero- or one-element array so it can be spread into a list
    /// literal.
    /// </summary>
    private static Button[] Opt(Button? b) => b is null ? [] : [b];

    /// <summary>Resalta el lado elegido.</summary>
    private static void Style(Button b, bool selected)
        => b.SetResourceReference(FrameworkElement.StyleProperty, RoleStyle(
            selected ? ButtonKind.Primary : ButtonKind.Normal));

    /// <summary>Botón de solo glifo con tooltip y nombre.</summary>
    private static void Icon(Button b, string glyph, string name)
    {
        // The content becomes the glyph, and the name keeps the full text for screen readers.
        b.Content = glyph;
        AutomationProperties.SetName(b, name);
        // ??= keeps any tooltip already set, such as the view buttons' tooltips with the Ctrl+1
        // and Ctrl+2 hints.
        b.ToolTip ??= name;
        // Zero padding lets the glyph fit inside the square minimum size set in Arrange.
        b.Padding = new Thickness(0);
    }

    /// <summary>Los dos lados de pantalla como un solo grupo: Pantalla / Lista.</summary>
    private static FrameworkElement Group(PosDesignBarParts p)
    {
        // The view buttons may still be inside a group from an earlier call, so they are freed
        // before a new group is built each time.
        Detach(p.ViewScreen);
        Detach(p.ViewList);
        p.ViewList.Margin = new Thickness(4, 0, 0, 0);
        p.ViewScreen.Margin = new Thickness(0);
        return Ux.Group("pos-dm-view",
            Row(p.ViewScreen, p.ViewList),
            PosAppStrings.DesignModeViewScreen + " / " + PosAppStrings.DesignModeViewList);
    }

    /// <summary>Quita el elemento de su padre sin destruirlo.</summary>
    private static void Detach(FrameworkElement e)
    {
        // Only Panel, ContentControl and Decorator parents are handled. An element under any other
        // kind of parent is left where it is.
        switch (e.Parent)
        {
            case Panel p: p.Children.Remove(e); break;
            case ContentControl c: c.Content = null; break;
            case Decorator d: d.Child = null; break;
        }
    }

    /// <summary>Abre la hoja «más» a la derecha.</summary>
    private static void OpenMore(PosDesignMode mode, PosDesignViewState vs, PosDesignFitLayout layout)
        => mode.Shell.Open(new PosDesignMoreSheet(mode, vs, layout), "design-more",
            SheetPlacement.Right, 360);

    /// <summary>
    /// Plato de aviso: texto, acción y botón cerrar sobre fondo de aviso suave.
    /// </summary>
    public static UIElement Plate(string text, string id, Button action, Action close, double min)
    {
        // The action and the square close button both get at least the minimum target height.
        action.MinHeight = Math.Max(action.MinHeight, min);
        var cerrar = Ux.Button("✕", id + "-close", close, ButtonKind.Quiet);
        AutomationProperties.SetName(cerrar, PosAppStrings.DesignModeActClose);
        cerrar.MinWidth = cerrar.MinHeight = min;
        cerrar.Padding = new Thickness(0);
        var bar = new DockPanel();
        var actions = Row(action, cerrar);
        action.Margin = new Thickness(8, 0, 4, 0);
        // The action and close buttons are docked right, and the label is added last so it fills
        // the rest of the width.
        DockPanel.SetDock(actions, Dock.Right);
        bar.Children.Add(actions);
        var label = Text(text, "Garvora.Text.Body", null, false, true);
        label.VerticalAlignment = VerticalAlignment.Center;
        bar.Children.Add(label);
        var row = new Border
        {
            Child = bar,
            Padding = new Thickness(12, 4, 4, 4),
            CornerRadius = new CornerRadius(10),
            Margin = new Thickness(0, 0, 0, 6)
        };
        row.SetResourceReference(Border.BackgroundProperty, "Pos.WarningSoft");
        // The notice text doubles as the group's accessible name.
        return Ux.Group(id, row, text);
    }

    /// <summary>Pantalla demasiado pequeña: entrar en el sitio o salir.</summary>
    public static UIElement TooSmall(Action site, Action exit, double min)
    {
        // Only the enter button gets an automation id. Cancel is built with a null id.
        var enter = Ux.Button(PosAppStrings.DesignModeEntrySite, "pos-dm-entry-site", site,
            ButtonKind.Primary);
        var cancel = Ux.Button(PosAppStrings.DesignModeCancel, null, exit);
        enter.MinHeight = cancel.MinHeight = min;
        enter.Margin = new Thickness(0, 12, 0, 0);
        cancel.Margin = new Thickness(0, 8, 0, 0);
        // The column is centered and limited to 440 units wide, with the hint text above the two
        // stacked buttons.
        var body = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center,
            Margin = new Thickness(16),
            MaxWidth = 440
        };
        var hint = Text(PosAppStrings.DesignModeTooSmall, "Garvora.Text.Body", null, true, true);
        hint.TextAlignment = TextAlignment.Center;
        body.Children.Add(hint);
        body.Children.Add(enter);
        body.Children.Add(cancel);
        var host = new Border { Child = body };
        host.SetResourceReference(Border.BackgroundProperty, "Pos.BgApp");
        return Ux.Group("pos-dm-too-small", host, PosAppStrings.DesignModeTooSmall);
    }
}
