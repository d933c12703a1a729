using System.Globalization;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace DravaTra.App.Design.Fit;

/// <summary>
/// The measured half of the design-mode fit: reads the real layout and
/// writes the <c>design.fit ...</c> audit line.
/// </summary>
public static class PosDesignFitAudit
{
    /// <summary>Every visible button with a counted automation id, placed relative to the root.</summary>
    public static IReadOnlyList<PosDesignUiTarget> Targets(FrameworkElement root)
    {
        var list = new List<PosDesignUiTarget>();
        // Each entry carries whether any ancestor is a ScrollViewer.
        var stack = new Stack<(DependencyObject Node, bool Scrolled)>();
        stack.Push((root, false));
        while (stack.Count > 0)
        {
            var (node, scrolled) = stack.Pop();
            // A hidden element is not a problem: its subtree is skipped.
            if (node is not UIElement u || u.Visibility == Visibility.Visible)
            {
                // The ScrollViewer itself sets the flag, so all of its descendants inherit it.
                bool below = scrolled || node is ScrollViewer;
                // Only visible buttons with a counted automation id are measured.
                if (node is ButtonBase b && b.IsVisible)
                {
                    var id = AutomationProperties.GetAutomationId(b);
                    if (!string.IsNullOrEmpty(id) && Counts(id))
                    {
                        try
                        {
                            // This throws InvalidOperationException when the button is not under
                            // root. Such a button is skipped.
                            var at = b.TransformToAncestor(root).Transform(new Point(0, 0));
                            list.Add(new PosDesignUiTarget(id, at.X, at.Y,
                                b.ActualWidth, b.ActualHeight, below));
                        }
                        catch (InvalidOperationException) { /* detached */ }
                    }
                }
                // Children are pushed in reverse so they pop in visual order, which keeps the list
                // in tree order.
                for (int i = VisualTreeHelper.GetChildrenCount(node) - 1; i >= 0; i--)
                    stack.Push((VisualTreeHelper.GetChild(node, i), below));
            }
        }
        return list;
    }

    /// <summary>
    /// Whether an automation id belongs to the audited controls: the design-mode
    /// and screen-size ids, without the element ids.
    /// </summary>
    public static bool Counts(string id)
    {
        // The prefix match is ordinal, so it is case-sensitive.
        bool ours = id.StartsWith("pos-dm-", StringComparison.Ordinal)
            || id.StartsWith("pos-screen-size-choice",
                StringComparison.Ordinal);
        // Element ids share the "pos-dm-" prefix and are excluded explicitly.
        return ours && !id.StartsWith("pos-dm-el-", StringComparison.Ordinal);
    }

    /// <summary>The one-line audit detail for a step.</summary>
    public static string Line(PosDesignFitLayout l, PosDesignViewKind view,
        int targets, IReadOnlyList<PosDesignUiProblem> problems) =>
        string.Create(CultureInfo.InvariantCulture,
            $"design.fit mode={l.Code} view={PosDesignFit.ViewCode(view)} " +
            $"win={l.Width:0}x{l.Height:0} min={l.MinTargetDip:0} targets={targets} " +
            $"problems={problems.Count}") +
        (problems.Count == 0 ? "" : " " +
            string.Join(",", problems.Take(12).Select(p => p.AutomationId + ":" + p.Problem)));
}
