using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using Garvora.UI.Input;

namespace Garvora.UI.Controls;

/// <summary>
/// The on-screen keyboard. A field's scope picks the layout the Windows touch keyboard shows
/// (through WPF's <c>InputScope</c>); <see cref="Show"/> opens that keyboard unless it is missing or
/// blocked (kiosk, locked screen), where the app's own keyboard (<see cref="Fallback"/>) stands in.
/// A keyboard drawn inside a window reports its height, and tracked frames keep room for it.
/// </summary>
public static class TouchKeyboard
{
    /// <summary>A keyboard drawn by the app inside its window.</summary>
    public interface ITouchKeyboardFallback
    {
        bool IsVisible { get; }
        /// <summary>Shows the keyboard for <paramref name="target"/>; false when it could not.</summary>
        bool Show(IInputElement target);
        void Hide();
    }

    private static readonly string TabTip = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles), "microsoft shared", "ink", "TabTip.exe");

    private static readonly ConditionalWeakTable<Window, StrongBox<double>> Overlays = new();
    private static event Action<Window, double>? OverlayChanged;

    /// <summary>The app's own keyboard, used when the system one cannot open.</summary>
    public static ITouchKeyboardFallback? Fallback { get; set; }

    /// <summary>When it answers true, the system keyboard is never opened.</summary>
    public static Func<bool>? SystemBlocked { get; set; }

    /// <summary>Whether Windows' touch keyboard is installed on this machine.</summary>
    public static bool IsSystemInstalled => OperatingSystem.IsWindows() && File.Exists(TabTip);

    /// <summary>Sets the keyboard layout <paramref name="field"/> asks for.</summary>
    public static void SetScope(FrameworkElement field, TextEntryKind kind)
    {
        var name = kind switch
        {
            TextEntryKind.Numeric => InputScopeNameValue.Number,
            TextEntryKind.Phone => InputScopeNameValue.TelephoneNumber,
            TextEntryKind.Email => InputScopeNameValue.EmailSmtpAddress,
            TextEntryKind.PosCode => InputScopeNameValue.Digits,
            _ => InputScopeNameValue.Default,
        };
        field.InputScope = new InputScope { Names = { new InputScopeName(name) } };
    }

    /// <summary>Opens the system touch keyboard for <paramref name="target"/>; false when it is blocked, missing or failed to start.</summary>
    public static bool Show(IInputElement target)
    {
        if (SystemBlocked?.Invoke() == true || !IsSystemInstalled) return false;
        try
        {
            Keyboard.Focus(target);
            Fallback?.Hide();
            using var _ = Process.Start(new ProcessStartInfo(TabTip) { UseShellExecute = true });
            return true;
        }
        catch (Exception e) when (e is System.ComponentModel.Win32Exception or InvalidOperationException or IOException)
        {
            return false;
        }
    }

    /// <summary>A keyboard inside <paramref name="window"/> now covers <paramref name="height"/> pixels of its bottom (0: none).</summary>
    public static void ReportOverlay(Window window, double height)
    {
        var box = Overlays.GetValue(window, _ => new StrongBox<double>());
        if (box.Value == height) return;
        box.Value = height;
        OverlayChanged?.Invoke(window, height);
    }

    /// <summary>Calls <paramref name="inset"/> with the keyboard height whenever it changes in <paramref name="frame"/>'s window, while the frame is loaded.</summary>
    public static void TrackInset(FrameworkElement frame, Action<double> inset)
    {
        void Changed(Window window, double height)
        {
            if (ReferenceEquals(Window.GetWindow(frame), window)) inset(height);
        }
        frame.Loaded += (_, _) =>
        {
            OverlayChanged -= Changed;
            OverlayChanged += Changed;
            if (Window.GetWindow(frame) is { } w && Overlays.TryGetValue(w, out var box)) inset(box.Value);
        };
        frame.Unloaded += (_, _) => OverlayChanged -= Changed;
    }
}
