using System;
using System.Windows;
using System.Windows.Controls;

namespace DravaTra.App.Screens;

/// <summary>
/// Measures and arranges a category menu and its search box. The search keeps
/// its natural width and the menu uses the remaining width.
/// </summary>
internal sealed class PosMenuToolbarPanel : Panel {
    /// <summary>Width held back from the search box when it is measured.</summary>
    public double SearchMin { get; init; } = 160;

    protected override Size MeasureOverride(Size available) {
        if (InternalChildren.Count < 2) { return Size.Empty; }

        UIElement menu = InternalChildren[0];
        UIElement search = InternalChildren[1];
        double width = available.Width;
        // The search is offered the width less SearchMin, so the menu keeps at least SearchMin
        // while measuring. With width 800 the search is offered 640; if it wants 240, the menu is
        // offered 560.
        search.Measure(new Size(double.IsInfinity(width)
            ? width : Math.Max(0, width - SearchMin), available.Height));
        double searchWidth = search.DesiredSize.Width;

        menu.Measure(new Size(double.IsInfinity(width)
            ? width : Math.Max(0, width - searchWidth), available.Height));
        double height = Math.Max(menu.DesiredSize.Height, search.DesiredSize.Height);
        // With unbounded width the panel asks for both children side by side; otherwise it takes
        // the whole width given.
        return new Size(
            double.IsInfinity(width) ? menu.DesiredSize.Width + searchWidth : width,
            height);
    }

    protected override Size ArrangeOverride(Size final) {
        if (InternalChildren.Count < 2) { return final; }

        UIElement menu = InternalChildren[0];
        UIElement search = InternalChildren[1];
        // Clamped so that a narrow arrange gives the menu zero width instead of a negative one.
        double searchWidth = Math.Min(search.DesiredSize.Width, final.Width);
        double menuWidth = Math.Max(0, final.Width - searchWidth);
        menu.Arrange(new Rect(0, 0, menuWidth, final.Height));
        search.Arrange(new Rect(menuWidth, 0, searchWidth, final.Height));
        return final;
    }
}
