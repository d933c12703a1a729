using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;
using Garvora.Core.Support;

namespace DravaTra.App.Design.CustomerScreen;

/// <summary>
/// Prüft, ob die Bedienungsflächen auf dem Blatt ins Fenster passen — <see cref="PosCsSheetRules"/>
/// auf der Blatt-Größe gegen jede Bedienungsfläche, samt ihrer umschließenden ScrollViewer.
/// Gerechnet wird, sobald die Oberfläche ruht; gemeldet wird nur, wenn das Ergebnis von dem abweicht,
/// was zuletzt gemeldet wurde.
/// </summary>
internal sealed class PosCsSheetFit(FrameworkElement sheet, ICoreLog log)
{
    private readonly FrameworkElement _sheet = sheet;
    private readonly ICoreLog _log = log;

    private bool _queued;
    private string? _last;

    public void Queue(string layout, double target)
    {
        // Only one pass is pending at a time; calls made meanwhile are dropped, so the pass uses
        // the layout and target of the first call.
        if (_queued) return;
        _queued = true;
        _sheet.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
        {
            // Cleared before the early return, so a later call can queue again even if the sheet
            // was not ready.
            _queued = false;
            // Liegt das Blatt noch nicht im Fenster, entfällt die Rechnung.
            if (!_sheet.IsLoaded || _sheet.ActualWidth < 1) return;

            var report = PosCsSheetRules.FitLine(layout, _sheet.ActualWidth, _sheet.ActualHeight, target, Targets(_sheet));
            // Only a report that differs from the last logged one is written.
            if (report == _last) return;
            _last = report;
            _log.Info("pos.design", report);
        }));
    }

    /// <summary>
    /// Jede Bedienungsfläche im Baum (AutomationId mit <c>pos-dm-</c>-Kennung) samt den ScrollViewern, deren
    /// Anzeigebereich sie umschließen: als sichtbar zählt nur, wer zugleich dort hineinpasst.
    /// </summary>
    internal static IReadOnlyList<(string Name, double X, double Y, double W, double H, bool Visible, bool Enabled)> Targets(FrameworkElement sheet)
    {
        var result = new List<(string, double, double, double, double, bool, bool)>();
        var stack = new Stack<(DependencyObject Node, IReadOnlyList<ScrollViewer> Views)>();
        stack.Push((sheet, Array.Empty<ScrollViewer>()));
        while (stack.Count > 0)
        {
            var (node, views) = stack.Pop();
            // A collapsed or hidden element is skipped together with its whole subtree.
            if (node is UIElement ui && ui.Visibility != Visibility.Visible) continue;

            if (node is FrameworkElement f && f.IsVisible)
            {
                var id = AutomationProperties.GetAutomationId(f);
                if (id is { Length: > 0 } && id.StartsWith("pos-dm-", StringComparison.Ordinal)
                    && (f is ButtonBase || id == "pos-dm-cs-preview-board"))
                {
                    try
                    {
                        // Ein Pixel Spielraum am Rand.
                        var p = f.TransformToAncestor(sheet).Transform(new Point(0, 0));
                        // Vertical fit only. Example: sheet height 600, top 580, height 21 gives
                        // 601, still in view; height 22 is out.
                        var inView = p.Y >= -1 && p.Y + f.ActualHeight <= sheet.ActualHeight + 1;
                        foreach (var v in views)
                        {
                            // Each enclosing ScrollViewer must also hold it, so a target scrolled
                            // out of any of them counts as not visible.
                            var w = f.TransformToAncestor(v).Transform(new Point(0, 0));
                            if (w.Y < -1 || w.Y + f.ActualHeight > v.ActualHeight + 1) inView = false;
                        }
                        result.Add((id, p.X, p.Y, f.ActualWidth, f.ActualHeight, inView, f.IsEnabled));
                    }
                    catch (InvalidOperationException) { /* noch nicht angelegt: bleibt bis zum nächsten Rechnen stehen */ }
                }
            }

            var childViews = views;
            if (node is ScrollViewer sv)
            {
                // A copy, so siblings of this viewer keep the outer list.
                var more = new List<ScrollViewer>(views) { sv };
                childViews = more;
            }
            // Pushed in reverse so they pop in tree order, keeping the result in visual-tree
            // order.
            for (var i = VisualTreeHelper.GetChildrenCount(node) - 1; i >= 0; i--)
                stack.Push((VisualTreeHelper.GetChild(node, i), childViews));
        }
        return result;
    }
}
