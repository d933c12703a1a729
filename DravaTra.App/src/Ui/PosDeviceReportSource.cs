using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using DravaTra.App.Session;
using DravaTra.Catalog;
using DravaTra.Data;
using DravaTra.Hardware;
using Microsoft.Win32;

namespace DravaTra.App.Ui;

/// <summary>
/// The machine's monitors, gathered the two ways the report ever needed: this thread's
/// per-monitor DPI awareness for the modes, and the raw Win32 mode list for the clone check.
/// WPF's own screen type is left out on purpose — a WPF window's <c>PointToScreen</c> is in
/// the Windows display settings' DPI-virtualized coordinates and <c>SystemParameters</c> reports
/// only the primary, so everything here is read from Win32 and mixing the two views would lie.
/// </summary>
internal static class PosDeviceReportSource
{
    /// <summary>
    /// Per-monitor awareness — but not through the framework attribute, which sets it once for
    /// the whole process: it is switched on for this thread only while the monitors are read.
    /// </summary>
    private static readonly nint PerMonitorAwareV2 = new(-4);
    /// <summary>
    /// Never cleared, so only the first callback passed to Watch is ever subscribed; later calls
    /// with a different callback are ignored.
    /// </summary>
    private static bool _watching;

    private const uint MonitorDefaultToNearest = 2, MonitorInfoPrimary = 1;
    private const int MdtEffectiveDpi = 0, PointerDeviceTypeTouch = 3, SmDigitizer = 94;

    [DllImport("user32.dll")] private static extern bool EnumDisplayMonitors(nint hdc, nint clip, MonitorEnumProc proc, nint data);
    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern bool GetMonitorInfo(nint monitor, ref MonitorInfoEx info);
    [DllImport("user32.dll")] private static extern nint MonitorFromWindow(nint hwnd, uint flags);
    [DllImport("user32.dll")] private static extern nint SetThreadDpiAwarenessContext(nint context);
    [DllImport("shcore.dll")] private static extern int GetDpiForMonitor(nint monitor, int dpiType, out uint dpiX, out uint dpiY);
    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool GetPointerDevices(ref uint count, [Out] PointerDeviceInfo[]? devices);
    [DllImport("user32.dll")] private static extern int GetSystemMetrics(int index);

    /// <summary>Fires whenever the machine's monitors change (a screen unplugged, replugged or re-set).</summary>
    public static void Watch(Action changed)
    {
        if (_watching) return;   // subscribe once — the report may be opened any number of times
        _watching = true;
        SystemEvents.DisplaySettingsChanged += (_, _) => changed();
    }

    /// <summary>
    /// Runs on the application's dispatcher when there is one; with no Application the
    /// call is made on the caller's thread.
    /// </summary>
    public static void Post(Action action)
    {
        var dispatcher = Application.Current?.Dispatcher;
        // BeginInvoke queues the action and returns at once, so it has not run when Post returns;
        // the fallback runs it inline before returning.
        if (dispatcher is not null) dispatcher.BeginInvoke(action);
        else action();
    }

    /// <summary>
    /// The Device tab's whole job, run on the application's dispatcher (the per-thread DPI
    /// toggle and the window handle need it); with no Application it runs on the caller's thread.
    /// </summary>
    public static Task<PosDeviceSnapshot?> CollectAsync(PosSession session)
    {
        var dispatcher = Application.Current?.Dispatcher;
        // With no dispatcher the work runs synchronously and the returned task is already
        // complete.
        if (dispatcher is null) return Task.FromResult(Collect(session));
        // Blocking on this task from the dispatcher thread would deadlock, because the queued
        // Collect could never run; await it instead.
        return dispatcher.InvokeAsync(() => Collect(session)).Task;
    }

    private static PosDeviceSnapshot? Collect(PosSession session)
    {
        var window = Application.Current?.MainWindow;
        // With no main window the handle is zero, no monitor matches, and the primary becomes the
        // cashier's.
        var (mons, windowMonitor) = Monitors(window is null ? nint.Zero
            : new WindowInteropHelper(window).Handle);
        // No enumerated monitors yields no report at all, not an empty one.
        if (mons.Count == 0) return null;

        var (touch, touchKnown) = TouchMonitors();
        var digitizer = Digitizer();
        var customerId = session.CustomerScreen is PosCustomerScreen cs ? cs.Status.Monitor?.Id : null;

        var windowIdx = mons.FindIndex(m => m.Handle == windowMonitor);
        // If no monitor is flagged primary, FindIndex gives -1 and Math.Max clamps it to index 0.
        if (windowIdx < 0) windowIdx = Math.Max(0, mons.FindIndex(m => m.Primary)); // possibly a window being closed
        var pref = session.Prefs.TouchScreen;
        var screens = new List<PosScreenInfo>();
        for (var i = 0; i < mons.Count; i++)
        {
            var m = mons[i];
            // This window's own monitor is the cashier's, the one the customer screen
            // names is the customer's, any other is free.
            var role = i == windowIdx ? "cashier" : string.Equals(m.Id, customerId, StringComparison.OrdinalIgnoreCase) ? "customer" : "free";
            // When the pointer-device list answered, it decides. Otherwise only the primary gets
            // the digitizer guess, and other monitors stay null (unknown) rather than false.
            bool? onTouch = touchKnown ? touch.Contains(m.Handle) : m.Primary ? digitizer.Touch : null;
            if (i == windowIdx && pref is not null) onTouch = pref.Value; // the pref is this window's answer
            // The DPI is scale times 96; for example, a scale of 1.25 gives 120. No scale gives no
            // DPI.
            screens.Add(new PosScreenInfo(m.W, m.H, m.Scale, m.Scale is { } s ? Math.Round(s * 96) : null, onTouch,
                Primary: m.Primary, Role: role, Diagonal: PosScreenPassport.DiagonalOf(m.Id)));
        }

        // Before the first layout ActualWidth is 0, so Window stays null. Full screen means
        // borderless and maximized together.
        var windowInfo = window is { ActualWidth: > 0, ActualHeight: > 0 } w
            ? new PosWindowInfo((int)Math.Round(w.ActualWidth), (int)Math.Round(w.ActualHeight),
                windowIdx, w.WindowStyle == WindowStyle.None && w.WindowState == WindowState.Maximized)
            : null;

        // A built-in touch screen makes the machine a terminal; anything else is a PC.
        var deviceClass = digitizer.Builtin ? "posTerminal" : "pc";
        var (os, osVer) = Os();
        var (manufacturer, model) = Bios();
        var cloned = false;
        try { cloned = Win32Displays.IsCloned(); }
        catch (Exception) { } // unknown counts as not cloned.
        // Snapshot fields stay null when the host could not answer.
        return new PosDeviceSnapshot("windows", screens, "pos", deviceClass, PosWorkspaces.Wire(PosDeviceClass.Detect(pref)),
            os, osVer, manufacturer, model, Program.Version,
            Count: mons.Count, Extended: !cloned, Window: windowInfo);
    }

    /// <summary>
    /// Every monitor with its Win32 pixel rectangle and effective DPI — no WPF
    /// screen type anywhere (see the class remark). Called on the window's own
    /// dispatcher, pinned to per-monitor awareness per the call.
    /// </summary>
    private static (List<Mon> Monitors, nint WindowMonitor) Monitors(nint hwnd)
    {
        var prevCtx = nint.Zero;
        var switched = false;
        try
        {
            // A zero return means the switch failed. The context is restored only when switched is
            // true, and a missing export leaves switched false.
            prevCtx = SetThreadDpiAwarenessContext(PerMonitorAwareV2);
            switched = prevCtx != nint.Zero;
        }
        catch (EntryPointNotFoundException) { }
        catch (DllNotFoundException) { }
        try
        {
            var handles = new List<nint>();
            // Handles are collected first and queried afterwards. Returning true continues the
            // enumeration.
            EnumDisplayMonitors(nint.Zero, nint.Zero, (nint h, nint _, ref Rect _, nint _) => { handles.Add(h); return true; }, nint.Zero);
            var mons = new List<Mon>();
            foreach (var h in handles)
            {
                // Size must be set before the call. The Unicode layout with the 32-char Device
                // name selects the extended struct.
                var mi = new MonitorInfoEx { Size = Marshal.SizeOf<MonitorInfoEx>() };
                // A monitor that GetMonitorInfo can't describe is skipped rather than failing the
                // whole report.
                if (!GetMonitorInfo(h, ref mi)) continue;
                // The scale is the effective DPI over 96.
                double? scale = null;
                // The DPI is only read under the per-monitor context this thread switched to;
                // otherwise the scale stays null.
                if (switched)
                {
                    try
                    {
                        // Zero is success, and readings under 48 are discarded. For example, 144
                        // gives 1.5, and 100 gives 1.042 after rounding to three places.
                        if (GetDpiForMonitor(h, MdtEffectiveDpi, out var dx, out _) == 0 && dx >= 48)
                            scale = Math.Round(dx / 96.0, 3);
                    }
                    catch (EntryPointNotFoundException) { }
                    catch (DllNotFoundException) { }
                }
                var r = mi.Monitor;
                // Sizes come from the monitor rectangle; for example, Left -1920 and Right 0 give
                // a width of 1920.
                mons.Add(new Mon(h, mi.Device, r.Right - r.Left, r.Bottom - r.Top, (mi.Flags & MonitorInfoPrimary) != 0, scale));
            }
            // This lookup also runs under the switched context. "Nearest" maps a window that is
            // off every screen to some monitor.
            var monitor = hwnd == nint.Zero ? nint.Zero : MonitorFromWindow(hwnd, MonitorDefaultToNearest);
            return (mons, monitor);
        }
        finally
        {
            // The context is restored even on a throw, so the dispatcher thread keeps its previous
            // awareness afterwards.
            if (switched) SetThreadDpiAwarenessContext(prevCtx);
        }
    }

    /// <summary>
    /// The monitors with a touch digitizer across them — the system's own answer.
    /// A machine too old to have pointer devices answers "unknown".
    /// </summary>
    private static (HashSet<nint> Monitors, bool Known) TouchMonitors()
    {
        var set = new HashSet<nint>();
        try
        {
            uint n = 0;
            // The first call passes no array and asks only for the count. A failure here means
            // unknown.
            if (!GetPointerDevices(ref n, null)) return (set, false);
            // Zero devices is a known answer: no monitor has touch.
            if (n == 0) return (set, true);
            var devices = new PointerDeviceInfo[n];
            if (!GetPointerDevices(ref n, devices)) return (set, false);
            // The loop bound is n as the second call left it.
            for (var i = 0; i < n; i++)
                if (devices[i].PointerDeviceType == PointerDeviceTypeTouch && devices[i].Monitor != nint.Zero)
                    set.Add(devices[i].Monitor);
            return (set, true);
        }
        catch (Exception ex) when (ex is EntryPointNotFoundException or DllNotFoundException or MarshalDirectiveException)
        { return (set, false); } // unknown, not "no"
    }

    /// <summary>
    /// Whether a ready digitizer offers touch, and whether that touch is built into the machine;
    /// both false when the system can't say.
    /// </summary>
    private static (bool Touch, bool Builtin) Digitizer()
    {
        try
        {
            var flags = GetSystemMetrics(SmDigitizer);
            var ready = (flags & 0x80) != 0;
            // Touch needs the 0x80 bit and either low bit; built-in needs 0x80 and bit 0, so
            // built-in implies touch.
            return (ready && (flags & 3) != 0, ready && (flags & 1) != 0);
        }
        catch (Exception ex) when (ex is DllNotFoundException or EntryPointNotFoundException) { return default; }
    }

    /// <summary>One registry value, or nothing — closed keys, never a throw.</summary>
    private static string? Reg(string key, string name)
    {
        try
        {
            using var k = Registry.LocalMachine.OpenSubKey(key);
            // Non-string values and blank strings both count as absent.
            return k?.GetValue(name) is string s && !string.IsNullOrWhiteSpace(s) ? s.Trim() : null;
        }
        catch (Exception ex) when (ex is System.Security.SecurityException or UnauthorizedAccessException or IOException)
        { return null; }
    }

    /// <summary>
    /// <c>Windows 11 23H2</c>: the major version from the build number (22000 is Windows 11's
    /// first build, everything below it is 10) and the release name from the registry.
    /// </summary>
    private static (string? Os, string? Version) Os()
    {
        var v = Environment.OSVersion.Version; // the real build
        // For example, build 22631 reports "11" and build 19045 reports "10"; the invariant
        // culture keeps the digits ASCII.
        var major = v.Major == 10 && v.Build >= 22000 ? "11" : v.Major.ToString(System.Globalization.CultureInfo.InvariantCulture);
        var release = Reg(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "DisplayVersion")
            ?? Reg(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ReleaseId"); // 1607-1909 have no DisplayVersion
        // With no release value the version is just the major, such as "10".
        return ("Windows", release is null ? major : $"{major} {release}");
    }

    /// <summary>Vendors' placeholder strings, which say nothing about the machine.</summary>
    private static readonly string[] Junk = ["to be filled by o.e.m.", "system manufacturer", "system product name", "default string", "not applicable", "none", "o.e.m.", "oem"];

    /// <summary>
    /// Matching uses trimmed, lower-cased text, so " OEM " is cleared.
    /// </summary>
    private static string? Clean(string? s) => s is not null && Junk.Contains(s.Trim().ToLowerInvariant()) ? null : s;

    /// <summary>Manufacturer and product from the firmware table, placeholders cleared.</summary>
    private static (string? Manufacturer, string? Model) Bios() =>
        (Clean(Reg(@"HARDWARE\DESCRIPTION\System\BIOS", "SystemManufacturer")),
         Clean(Reg(@"HARDWARE\DESCRIPTION\System\BIOS", "SystemProductName")));

    /// <summary>One monitor, as the OS speaks of it.</summary>
    private sealed record Mon(nint Handle, string Id, int W, int H, bool Primary, double? Scale);

    /// <summary>
    /// The signature must match the native callback, or the enumeration passes garbage.
    /// </summary>
    private delegate bool MonitorEnumProc(nint monitor, nint hdc, ref Rect rect, nint data);

    /// <summary>
    /// Field order and sizes must match the native struct, since Size is taken from this layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct MonitorInfoEx
    {
        public int Size;
        public Rect Monitor;
        public Rect Work;
        public uint Flags;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string Device;
    }

    /// <summary>
    /// This mirrors the native layout, and the second call fills an array of it. Changing one field
    /// shifts every later field.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct PointerDeviceInfo
    {
        public uint DisplayOrientation;
        public nint Device;
        public int PointerDeviceType;
        public nint Monitor;
        public uint StartingCursorId;
        public ushort MaxActiveContacts;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 520)]
        public string ProductString;
    }

    private struct Rect
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }
}
