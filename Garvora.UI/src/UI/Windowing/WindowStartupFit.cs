using System.IO;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Windows;

namespace Garvora.UI.Windowing;

/// <summary>A monitor: its work area in physical pixels and its scale (1 = 96 dpi).</summary>
public sealed record StartupScreen(Int32Rect Work, double Scale);

/// <summary>Where the window starts: maximized or not, and on which monitor.</summary>
public sealed record WindowStart(bool Maximized, StartupScreen Screen);

/// <summary>
/// Places a window at start: the bounds saved in a file when they still fit a monitor's work area,
/// else the preferred size (clamped to the work area) centred on the primary monitor. The bounds
/// are saved back when the window closes.
/// </summary>
public static class WindowStartupFit
{
    private sealed record Saved(double Left, double Top, double Width, double Height, bool Maximized);

    /// <summary>Places <paramref name="window"/>; null when no monitor could be read (the window keeps WPF's placement).</summary>
    public static WindowStart? Apply(Window window, double width, double height, double minWidth, double minHeight, string boundsFile)
    {
        window.MinWidth = minWidth;
        window.MinHeight = minHeight;
        window.Closing += (_, _) => Save(window, boundsFile);
        var saved = Load(boundsFile);
        var screen = saved is null ? Primary() : At(saved.Left + saved.Width / 2, saved.Top + saved.Height / 2) ?? Primary();
        if (screen is null) return null;
        double s = screen.Scale, wx = screen.Work.X / s, wy = screen.Work.Y / s, ww = screen.Work.Width / s, wh = screen.Work.Height / s;
        window.WindowStartupLocation = WindowStartupLocation.Manual;
        window.Width = Math.Max(minWidth, Math.Min(saved?.Width ?? width, ww));
        window.Height = Math.Max(minHeight, Math.Min(saved?.Height ?? height, wh));
        var fits = saved is not null && saved.Left >= wx && saved.Top >= wy
                   && saved.Left + window.Width <= wx + ww && saved.Top + window.Height <= wy + wh;
        window.Left = fits ? saved!.Left : wx + (ww - window.Width) / 2;
        window.Top = fits ? saved!.Top : wy + (wh - window.Height) / 2;
        var maximized = saved?.Maximized == true;
        if (maximized) window.WindowState = WindowState.Maximized;
        return new WindowStart(maximized, screen);
    }

    private static Saved? Load(string file)
    {
        try
        {
            var saved = File.Exists(file) ? JsonSerializer.Deserialize<Saved>(File.ReadAllText(file)) : null;
            return saved is { Width: > 0, Height: > 0 } && double.IsFinite(saved.Left) && double.IsFinite(saved.Top) ? saved : null;
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or JsonException)
        {
            return null;
        }
    }

    private static void Save(Window window, string file)
    {
        var r = window.WindowState == WindowState.Normal ? new Rect(window.Left, window.Top, window.Width, window.Height) : window.RestoreBounds;
        if (r.IsEmpty || !double.IsFinite(r.Left)) return;
        try
        {
            File.WriteAllText(file, JsonSerializer.Serialize(new Saved(r.Left, r.Top, r.Width, r.Height, window.WindowState == WindowState.Maximized)));
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            // The next start simply uses the preferred size.
        }
    }

    private static StartupScreen? Primary() => Monitor(MonitorFromPoint(new Point32(0, 0), 1));

    // The point is in device-independent units of the primary monitor's scale.
    private static StartupScreen? At(double x, double y)
    {
        var scale = Primary()?.Scale ?? 1;
        var handle = MonitorFromPoint(new Point32((int)(x * scale), (int)(y * scale)), 0);
        return handle == IntPtr.Zero ? null : Monitor(handle);
    }

    private static StartupScreen? Monitor(IntPtr handle)
    {
        if (!OperatingSystem.IsWindows() || handle == IntPtr.Zero) return null;
        try
        {
            var info = new MonitorInfo { Size = Marshal.SizeOf<MonitorInfo>() };
            if (!GetMonitorInfo(handle, ref info)) return null;
            var dpi = GetDpiForMonitor(handle, 0, out var dx, out _) == 0 && dx > 0 ? dx : 96u;
            var w = info.Work;
            return new StartupScreen(new Int32Rect(w.Left, w.Top, w.Right - w.Left, w.Bottom - w.Top), dpi / 96.0);
        }
        catch (Exception e) when (e is DllNotFoundException or EntryPointNotFoundException)
        {
            return null;
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct Point32(int x, int y)
    {
        public int X = x, Y = y;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct Rect32
    {
        public int Left, Top, Right, Bottom;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct MonitorInfo
    {
        public int Size;
        public Rect32 Monitor, Work;
        public uint Flags;
    }

    [DllImport("user32.dll")]
    private static extern IntPtr MonitorFromPoint(Point32 pt, uint flags);

    [DllImport("user32.dll")]
    private static extern bool GetMonitorInfo(IntPtr monitor, ref MonitorInfo info);

    [DllImport("shcore.dll")]
    private static extern int GetDpiForMonitor(IntPtr monitor, int type, out uint dpiX, out uint dpiY);
}
