using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;

namespace Garvora.UI.Controls;

/// <summary>A centred indeterminate progress bar standing in for content that is still loading.</summary>
public sealed class LoadingBox : ContentControl
{
    public LoadingBox()
    {
        var bar = new ProgressBar { IsIndeterminate = true, Width = 160, Height = 4, BorderThickness = new Thickness(0) };
        bar.SetResourceReference(Control.ForegroundProperty, "Pos.Accent");
        bar.SetResourceReference(Control.BackgroundProperty, "Pos.AccentSoft");
        Content = bar;
        Margin = new Thickness(0, 24, 0, 24);
        HorizontalContentAlignment = HorizontalAlignment.Center;
        VerticalContentAlignment = VerticalAlignment.Center;
        // Only a placeholder, so Tab skips it.
        Focusable = false;
        IsTabStop = false;
        // Exposes the busy state to screen readers, which cannot read an indeterminate bar's
        // progress.
        AutomationProperties.SetItemStatus(this, "busy");
    }
}
