using System.Windows;
using System.Windows.Controls;
using DravaTra.Catalog;

namespace DravaTra.App.Ui;

/// <summary>
/// A row that wraps its children into up to <see cref="MaxLines"/> lines. Children are
/// measured at their own widths; <see cref="PosAdaptiveFit"/> decides which of them fit,
/// and the rest leave the layout entirely (no footprint, no hit test, no focus).
/// <see cref="More"/> is shown when anything overflowed, or always with <see cref="AlwaysMore"/>.
/// </summary>
public sealed class PosFitRow : Panel
{
    private const string MoreKey = "\u0001more";

    /// <summary>The attached <c>Key</c>: the id an entry is kept or dropped by.</summary>
    public static readonly DependencyProperty KeyProperty = DependencyProperty.RegisterAttached(
        "Key", typeof(string), typeof(PosFitRow));

    public static void SetKey(UIElement e, string key) => e.SetValue(KeyProperty, key);
    public static string? GetKey(UIElement e) => e.GetValue(KeyProperty) as string;

    /// <summary>How many lines the row may wrap to before its tail leaves. Default 1.</summary>
    public int MaxLines { get; init; } = 1;

    /// <summary>The overflow child, shown when anything else had to leave.</summary>
    public UIElement? More { get; init; }

    /// <summary>
    /// Keeps <see cref="More"/> always shown; it then enters the fit as a kept entry of the row.
    /// </summary>
    public bool AlwaysMore { get; init; }

    /// <summary>Ids whose children the fit must keep in the row.</summary>
    public IReadOnlySet<string>? KeepIds { get; init; }

    /// <summary>Centres each child vertically within its line.</summary>
    public bool CenterLines { get; init; }

    /// <summary>Puts <see cref="More"/> at the front of the row instead of the end.</summary>
    public bool MoreFirst { get; set; }

    /// <summary>The ids left out at the last measure.</summary>
    public IReadOnlyList<string> Overflow { get; private set; } = [];

    /// <summary>The top of the last laid line.</summary>
    public double LastLineTop { get; private set; }

    /// <summary>The last line's height, next to <see cref="LastLineTop"/>.</summary>
    public double LastLineHeight { get; private set; }

    /// <summary>The right edge of the last line as it is laid.</summary>
    public double LastLineEnd { get; private set; }

    /// <summary>
    /// More is excluded by reference, so it never counts as an ordinary item.
    /// </summary>
    private List<UIElement> Items() => InternalChildren.Cast<UIElement>().Where(c => !ReferenceEquals(c, More)).ToList();
    private readonly HashSet<UIElement> _hidden = [];

    /// <summary>The callers' local values of hidden children, put back when they are shown.</summary>
    private readonly Dictionary<UIElement, (object o, object h, object f)> _saved = new();

    private static void Restore(UIElement e, DependencyProperty p, object v)
    {
        if (v == DependencyProperty.UnsetValue) e.ClearValue(p);
        else e.SetValue(p, v);
    }

    /// <summary>Whether the More button is on at this measure (set during Fit, read by Lay).</summary>
    private bool _showMore;

    protected override Size MeasureOverride(Size available)
    {
        var inf = new Size(double.PositiveInfinity, double.PositiveInfinity);
        // Every child, hidden ones and More included, is measured unconstrained, so DesiredSize is
        // its natural size for both the fit and Lay.
        foreach (UIElement child in InternalChildren) child.Measure(inf);
        var items = Items();
        var moreWidth = More?.DesiredSize.Width ?? 0;
        // An unkeyed child gets a positional id among the non-More items; for example, the third
        // becomes "#2".
        var fitItems = items.Select((c, i) => new PosFitItem(GetKey(c) ?? $"#{i}", c.DesiredSize.Width)).ToList();
        // Kept children need distinct keys, because ToDictionary throws on a duplicate.
        var keepWidths = fitItems.Where(f => KeepIds?.Contains(f.Id) == true).ToDictionary(f => f.Id, f => f.Width, StringComparer.Ordinal);
        // An always-shown More is fitted as a kept item, so its width takes room in the lines
        // instead of being reserved as the overflow allowance.
        if (AlwaysMore && More is not null)
        {
            fitItems.Add(new PosFitItem(MoreKey, moreWidth));
            keepWidths[MoreKey] = moreWidth;
            moreWidth = 0; // budgeted once, measured above
        }
        var fit = PosAdaptiveFit.FitRow(fitItems, available.Width, moreWidth, MaxLines,
            keepWidths: keepWidths);
        var shown = fit.Overflow.ToHashSet(StringComparer.Ordinal);
        _hidden.Clear();
        for (var i = 0; i < items.Count; i++)
            if (shown.Contains(GetKey(items[i]) ?? $"#{i}")) _hidden.Add(items[i]);
        Overflow = fit.Overflow;
        _showMore = More is not null && (AlwaysMore || fit.Overflow.Count > 0);
        var laid = Lay(available.Width, arrange: false); // measuring pass only
        // Never reports more width than offered, even when a single child is wider than the row.
        return new Size(double.IsInfinity(available.Width)
            ? laid.Width : Math.Min(laid.Width, available.Width), laid.Height);
    }

    protected override Size ArrangeOverride(Size final)
    {
        // Wrapping is redone at the final width, but the hidden set and More's state stay as the
        // last measure left them.
        Lay(final.Width, arrange: true);
        return final;
    }

    /// <summary>The entered set in arrangement order: a front More sits first.</summary>
    private IEnumerable<UIElement> Shown()
    {
        if (MoreFirst && _showMore && More is not null) yield return More;
        foreach (var it in Items()) if (!_hidden.Contains(it)) yield return it;
        if (!MoreFirst && _showMore && More is not null) yield return More;
    }

    /// <summary>Wrapping layout shared by both passes; arranges when asked to.</summary>
    private Size Lay(double width, bool arrange)
    {
        double x = 0, y = 0, lineH = 0, used = 0;
        var line = new List<(UIElement e, double x)>();
        void Flush()
        {
            if (arrange)
                foreach (var (e, bx) in line)
                {
                    var s = e.DesiredSize;
                    // The centring offset is floored; for example, a 20-high child in a 31-high
                    // line sits 5 below the line top.
                    e.Arrange(new Rect(bx, CenterLines ? y + Math.Floor((lineH - s.Height) / 2d) : y, s.Width, s.Height));
                }
            line.Clear();
        }
        foreach (var it in Shown())
        {
            var s = it.DesiredSize;
            // A line always takes its first child, even one wider than the row. The 0.5 tolerance
            // keeps fractional widths from forcing a wrap.
            if (x > 0 && x + s.Width > width + 0.5)
            {
                Flush();
                y += lineH;
                x = 0;
                lineH = 0;
            }
            line.Add((it, x));
            x += s.Width;
            lineH = Math.Max(lineH, s.Height);
            used = Math.Max(used, x);
        }
        Flush();
        // These values reflect whichever pass ran last, measure or arrange.
        LastLineTop = y;
        LastLineHeight = lineH;
        LastLineEnd = x;
        if (arrange)
            // Everything left out gets an empty rect at (0,0) and is made invisible,
            // untouchable and unfocusable; everything shown gets those values back.
            foreach (UIElement child in InternalChildren)
            {
                var gone = _hidden.Contains(child) || (ReferenceEquals(child, More) && !_showMore);
                // An empty rect, not Visibility, takes the child out, so the Visibility callers
                // set is left alone.
                if (gone) child.Arrange(new Rect(0, 0, 0, 0));
                if (gone)
                {
                    if (!_saved.ContainsKey(child))
                        _saved[child] = (child.ReadLocalValue(OpacityProperty), child.ReadLocalValue(IsHitTestVisibleProperty), child.ReadLocalValue(FocusableProperty));
                    child.Opacity = 0; child.IsHitTestVisible = false; child.Focusable = false;
                }
                else if (_saved.Remove(child, out var v))
                { Restore(child, OpacityProperty, v.o); Restore(child, IsHitTestVisibleProperty, v.h); Restore(child, FocusableProperty, v.f); }
            }
        // The height is the last line's top plus its height, and the width is the widest line.
        return new Size(used, y + lineH);
    }
}
