using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Garvora.UI.Controls;

/// <summary>
/// The layer over a screen where dialogs open: each dialog gets a dimmed backdrop and sits centred
/// on top of the previous one. Focus moves into the newest dialog and comes back to where it was
/// when that dialog closes.
/// </summary>
public sealed class DialogHost : Grid
{
    private readonly List<(GarvoraDialog Dialog, Grid Layer, IInputElement? Focused)> _open = [];

    public DialogHost()
    {
        Visibility = Visibility.Collapsed;
    }

    /// <summary>The dialog on top, or null.</summary>
    public GarvoraDialog? Current => _open.Count == 0 ? null : _open[^1].Dialog;

    /// <summary>True while any dialog is shown.</summary>
    public bool IsOpen => _open.Count > 0;

    /// <summary>Shows the dialog and completes with its result when it closes.</summary>
    public Task<bool> ShowAsync(GarvoraDialog dialog)
    {
        if (dialog.IsOpen) return dialog.ResultTask;
        var layer = new Grid();
        layer.SetResourceReference(BackgroundProperty, "Pos.BgOverlay");
        // A press on the backdrop must not reach the screen underneath.
        layer.MouseDown += (_, e) => e.Handled = true;
        layer.TouchDown += (_, e) => e.Handled = true;
        (dialog.Parent as Panel)?.Children.Remove(dialog);
        layer.Children.Add(dialog);
        _open.Add((dialog, layer, Keyboard.FocusedElement));
        Children.Add(layer);
        Visibility = Visibility.Visible;
        dialog.IsOpen = true;
        dialog.Closed += OnClosed;
        dialog.Dispatcher.BeginInvoke(() => FocusInto(dialog), System.Windows.Threading.DispatcherPriority.Loaded);
        return dialog.ResultTask;
    }

    private void OnClosed(object? sender, bool result)
    {
        var at = _open.FindIndex(o => ReferenceEquals(o.Dialog, sender));
        if (at < 0) return;
        var (dialog, layer, focused) = _open[at];
        dialog.Closed -= OnClosed;
        _open.RemoveAt(at);
        layer.Children.Remove(dialog);
        Children.Remove(layer);
        if (_open.Count == 0) Visibility = Visibility.Collapsed;
        if (focused is UIElement { IsVisible: true } back) back.Focus();
        else if (Current is { } next) FocusInto(next);
    }

    private static void FocusInto(GarvoraDialog dialog)
    {
        if (!dialog.IsOpen) return;
        var target = dialog.StartupFocus switch
        {
            StartupFocusKind.None => null,
            StartupFocusKind.Primary => dialog.PrimaryButton,
            _ => FirstTextField(dialog) ?? (UIElement?)dialog.PrimaryButton,
        };
        if (target is not { IsVisible: true, IsEnabled: true } || !target.Focus()) dialog.Focus();
    }

    private static UIElement? FirstTextField(DependencyObject root)
    {
        for (var i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(root); i++)
        {
            var child = System.Windows.Media.VisualTreeHelper.GetChild(root, i);
            if (child is TextBox { IsVisible: true, IsEnabled: true, IsReadOnly: false } or PasswordBox { IsVisible: true, IsEnabled: true })
                return (UIElement)child;
            if (FirstTextField(child) is { } found) return found;
        }
        return null;
    }
}
