using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Garvora.UI.Strings;

namespace Garvora.UI.Controls;

/// <summary>Showing dialogs over a screen, and the two standard ones (alert, irreversible confirm).</summary>
public static class GarvoraDialogs
{
    /// <summary>
    /// Shows <paramref name="dialog"/> in the dialog layer of the screen that holds
    /// <paramref name="owner"/> (or of the window's screen), and completes with true when it was
    /// closed through the primary action. Without any screen it opens in a small modal window.
    /// </summary>
    public static Task<bool> ShowAsync(DependencyObject? owner, GarvoraDialog dialog)
    {
        if (HostOf(owner) is { } host) return host.ShowAsync(dialog);
        var window = new Window
        {
            Content = dialog, SizeToContent = SizeToContent.WidthAndHeight, WindowStyle = WindowStyle.ToolWindow,
            ResizeMode = ResizeMode.NoResize, Title = dialog.Title, ShowInTaskbar = false,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            Owner = owner is null ? Application.Current?.MainWindow : owner as Window ?? Window.GetWindow(owner),
        };
        window.SetResourceReference(Control.BackgroundProperty, "Pos.BgApp");
        dialog.IsOpen = true;
        dialog.Closed += (_, _) => window.Close();
        window.Closed += (_, _) => dialog.RequestClose(dialog.Result);
        window.Show();
        return dialog.ResultTask;
    }

    /// <summary>A message with one dismiss button.</summary>
    public static Task AlertAsync(DependencyObject? owner, string title, string message, string? testId = null) =>
        ShowAsync(owner, new GarvoraDialog
        {
            Title = title, Content = Message(message), PrimaryText = UiStrings.Ok, ShowSecondary = false,
            PrimaryTestId = testId is null ? null : testId + "-ok",
        }.TestId(testId));

    /// <summary>Asks to confirm an action that cannot be undone; true when confirmed.</summary>
    public static Task<bool> ConfirmIrreversibleAsync(DependencyObject? owner, string title, string message, string confirmText,
        string? tid = null) =>
        ShowAsync(owner, new GarvoraDialog
        {
            Title = title, Content = Message(message), PrimaryText = confirmText, SecondaryText = UiStrings.Cancel,
            IsDestructive = true, DefaultButton = DialogDefaultButton.Secondary,
            PrimaryTestId = tid is null ? null : tid + "-confirm", SecondaryTestId = tid is null ? null : tid + "-cancel",
        }.TestId(tid));

    /// <summary>A wrapped body text for a dialog.</summary>
    public static TextBlock Message(string text)
    {
        var block = new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap };
        block.SetResourceReference(FrameworkElement.StyleProperty, "Pos.Text.Body");
        return block;
    }

    private static DialogHost? HostOf(DependencyObject? owner)
    {
        for (var node = owner; node is not null; node = node is Visual ? VisualTreeHelper.GetParent(node) ?? LogicalTreeHelper.GetParent(node) : LogicalTreeHelper.GetParent(node))
        {
            if (node is ScreenScaffold scaffold) return scaffold.Dialogs;
        }
        var window = owner is null ? Application.Current?.MainWindow : owner as Window ?? Window.GetWindow(owner);
        return FindScaffold(window)?.Dialogs;
    }

    private static ScreenScaffold? FindScaffold(DependencyObject? root)
    {
        if (root is null) return null;
        if (root is ScreenScaffold s) return s;
        for (var i = 0; i < VisualTreeHelper.GetChildrenCount(root); i++)
        {
            if (FindScaffold(VisualTreeHelper.GetChild(root, i)) is { } found) return found;
        }
        return null;
    }
}
