/*
 * Three side sheets for design mode, each built once in its constructor and wrapped by
 * PosSheet.Frame with a close action that asks the mode's shell to close this instance. Every
 * action button closes its sheet before it acts, so the follow-up action runs with the sheet gone.
 * The more sheet holds what the bottom bar moved out. The warnings sheet lists one entry per
 * warning and jumps to it. The size sheet lets the user pick a screen-size class or leave it
 * automatic.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Automation;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.App.Design.Shell;
using DravaTra.App.Design.ListMode;
using DravaTra.App.Session;
using DravaTra.Design.Session;
using DravaTra.Catalog;
using static DravaTra.App.Ui.Ux;

namespace DravaTra.App.Design.Fit;

/// <summary>
/// El «más» del modo diseñar: título, muestra, avisos, diferir, ayuda y los botones extra
/// que aporte el hueco.
/// </summary>
public sealed class PosDesignMoreSheet : UserControl, IPosSheet
{
    /// <summary>Botones extra para la hoja; reciben la acción que la cierra.</summary>
    public static Func<PosDesignMode, Action, IEnumerable<Button>>? Extra { get; set; }

    public PosDesignMoreSheet(PosDesignMode mode, PosDesignViewState vs, PosDesignFitLayout layout)
    {
        var body = new StackPanel();
        var min = layout.MinTargetDip;
        // The title and sample come first because the bar shows them only in Wide mode.
        var title = Text(mode.Title(), "Garvora.Text.Body", null, true, true);
        AutomationProperties.SetAutomationId(title, "pos-dm-title");
        body.Children.Add(title);
        // Muestra: etiqueta informativa y estática a la izquierda.
        var sample = Pill(PosAppStrings.DesignModeSample, BannerTone.Info, "pos-dm-sample");
        sample.ToolTip = PosAppStrings.DesignModeSampleHint;
        sample.HorizontalAlignment = HorizontalAlignment.Left;
        sample.Margin = new Thickness(0, 6, 0, 0);
        body.Children.Add(sample);
        body.Children.Add(Muted(PosAppStrings.DesignModeSampleHint));
        var warnings = vs.Warnings();
        // The warnings button is always present, and its final flag is true only when there is at
        // least one warning.
        var actions = new List<Button>
        {
            Ux.Button(PosAppStrings.DesignModeWarnings(warnings.Count), "pos-dm-warnings", () =>
            {
                mode.Shell.Close(this);
                vs.OpenWarnings();
            }, ButtonKind.Normal, warnings.Count > 0)
        };
        // Medio: Diferir ya está en la barra, no se repite aquí.
        if (layout.Mode != PosDesignLayoutMode.Medium)
            actions.Add(Ux.Button(PosAppStrings.DesignModeDefer, "pos-dm-defer", () =>
            {
                mode.Shell.Close(this);
                mode.Exit(PosDesignExitKind.DeferForNow, false);
            }));
        actions.Add(Ux.Button(PosAppStrings.DesignModeKeys, "pos-dm-help", () =>
        {
            mode.Shell.Close(this);
            mode.OpenHelp();
        }));
        var extra = Extra?.Invoke(mode, () => mode.Shell.Close(this));
        if (extra is not null)
            actions.AddRange(extra);
        // All actions, including any extras, are stretched to full width, stacked 8 units apart
        // and held to the layout's minimum target height.
        foreach (var b in actions)
        {
            b.MinHeight = Math.Max(b.MinHeight, min);
            b.HorizontalAlignment = HorizontalAlignment.Stretch;
            b.Margin = new Thickness(0, 8, 0, 0);
            body.Children.Add(b);
        }
        Content = PosSheet.Frame(PosAppStrings.DesignModeMore, body,
            () => mode.Shell.Close(this));
    }
}

/// <summary>
/// Hoja de avisos del diseñador: un elemento por aviso; tocarlo cierra la hoja y lleva a ese aviso.
/// </summary>
public sealed class PosDesignWarningsSheet : UserControl, IPosSheet
{
    public PosDesignWarningsSheet(PosDesignViewState vs)
    {
        var col = new StackPanel();
        var min = vs.Layout.MinTargetDip;
        // Each warning becomes one list row whose automation id ends with the warning's Tail
        // value.
        foreach (var w in vs.Warnings())
        {
            var label = vs.WarningText(w);
            var row = ListItem(
                "⚠ " + label,
                "pos-dm-warning-" + w.Tail,
                () =>
                {
                    vs.Mode.Shell.Close(this);
                    // The sheet closes first and then Pick moves to that warning.
                    vs.Pick(w);
                },
                false);
            row.MinHeight = Math.Max(row.MinHeight, min);
            AutomationProperties.SetName(row, label);
            col.Children.Add(row);
        }
        Content = PosSheet.Frame(
            PosAppStrings.DesignModeWarnings(vs.Warnings().Count),
            col,
            () => vs.Mode.Shell.Close(this),
            "pos-dm-warnings-sheet");
    }
}

/// <summary>
/// Hoja del tamaño de pantalla: selector de la clase de tamaño (según la pantalla o forzada)
/// y el estado actual debajo.
/// </summary>
public sealed class PosDesignSizeSheet : UserControl, IPosSheet
{
    public PosDesignSizeSheet(PosDesignViewState vs)
    {
        var s = vs.Mode.Shell.Session;
        // A null preference counts as "auto", so the matching choice shows as selected.
        var choice = s.Prefs.ScreenSizeClass ?? "auto";
        var body = new StackPanel();
        body.Children.Add(Muted(PosAppStrings.DesignModeWarnSizeUnknown));
        var seg = Segmented(
            "pos-screen-size-choice",
            PosAppStrings.WinScreenSizeTitle,
            [.. PosScreenSizeClass.Choices.Select(id => (
                PosScreenSizeTexts.Choice(id), id == choice, new Action(() =>
                {
                    vs.Mode.Shell.Close(this);
                    // Picking a size closes the sheet and then passes the chosen id to
                    // SetSizeClass.
                    vs.SetSizeClass(id);
                })))]);
        seg.Margin = new Thickness(0, 8, 0, 0);
        // Tab heights are raised only when the segmented control's content is a Panel. Otherwise
        // the tabs keep their own height.
        if (seg.Content is Panel panel)
            foreach (var tab in panel.Children.OfType<FrameworkElement>())
                tab.MinHeight = Math.Max(tab.MinHeight, vs.Layout.MinTargetDip);
        body.Children.Add(seg);
        // The caption under the selector reports the session's current screen size.
        body.Children.Add(Caption(PosScreenSizeTexts.Status(s.ScreenSize)));
        Content = PosSheet.Frame(PosAppStrings.WinScreenSizeTitle, body,
            () => vs.Mode.Shell.Close(this));
    }
}
