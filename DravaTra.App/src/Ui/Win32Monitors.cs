using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using DravaTra.Display;

namespace DravaTra.App.Ui;

/// <summary>File-local Win32 boundary for monitor enumeration and exact secondary placement.
/// HMONITOR values never leave this file; only the device name ("\\.\DISPLAY2") crosses the
/// boundary. Monitor positions come through GetMonitorInfo's RECT in physical pixels, and the
/// window is positioned in the same raw desktop coordinate space.</summary>
internal static class Win32Monitors {
    /// <summary>
    /// MONITORINFOF_PRIMARY, tested against MonitorInfoEx.Flags in Info to set the primary marker.
    /// </summary>
    private const uint MonitorInfoPrimary = 0x00000001u;
    /// <summary>MonitorFromWindow/MonitorFromPoint fallback: nearest monitor when the window or
    /// point lies outside every one.</summary>
    private const uint MonitorDefaultToNearest = 0x00000002u;
    /// <summary>SetWindowPos: do not activate the window or take focus - the customer screen must
    /// not steal the main window's keyboard focus when we place it on the customer monitor.</summary>
    private const uint SwpNoActivate = 0x0010u;
    /// <summary>SetWindowPos: show the window if it is hidden.</summary>
    private const uint SwpShowWindow = 0x0040u;
    /// <summary>SetWindowPos: re-syncs the window's non-client frame after a window style change
    /// such as adding WS_EX_TOOLWINDOW.</summary>
    private const uint SwpFrameChanged = 0x0020u;
    /// <summary>GetWindowLongPtr/SetWindowLongPtr index for a window's extended style bits
    /// (WS_EX_*).</summary>
    private const int GwlExStyle = -20;
    /// <summary>WS_EX_NOACTIVATE: the window is shown without being activated, so it can sit on
    /// the customer monitor without stealing focus from the main window.</summary>
    private const long WsExNoActivate = 0x08000000L;
    /// <summary>WS_EX_TOOLWINDOW: an auxiliary window that never appears in the taskbar nor the
    /// alt-tab switcher.</summary>
    private const long WsExToolWindow = 0x00000080L;
    /// <summary>GetPointerDevices' POINTER_DEVICE_TYPE_TOUCH - see GetPointerDevices below.</summary>
    private const int PointerDeviceTypeTouch = 3;
    /// <summary>SetWindowPos: retain the current z-order.</summary>
    private const uint SwpNoZOrder = 0x0004u;
    /// <summary>EnumDisplayMonitors's monitor-enumeration callback. Private delegate, file-local:
    /// this RECT/HMONITOR signature is specific to this enumeration.</summary>
    private delegate bool MonitorEnumProc(nint monitor, nint hdc, ref Rect rect, nint data);

    /// <summary>Win32 RECT (left/top/right/bottom, int32).</summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct Rect {
        /// <summary>Left edge, pixels.</summary>
        public int Left;
        /// <summary>Top edge, pixels.</summary>
        public int Top;
        /// <summary>Right edge (exclusive), pixels.</summary>
        public int Right;
        /// <summary>Bottom edge (exclusive), pixels.</summary>
        public int Bottom;
    }

    /// <summary>POINT (x, y int32) - the argument shape MonitorFromPoint expects.</summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct PointStruct {
        /// <summary>X coordinate, pixels.</summary>
        public int X;
        /// <summary>Y coordinate, pixels.</summary>
        public int Y;
    }

    /// <summary>MONITORINFOEXW - GetMonitorInfoW's out-struct, with the monitor's device name.</summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct MonitorInfoEx {
        /// <summary>Size in bytes - must be set to <c>Marshal.SizeOf(typeof(MonitorInfoEx))</c>
        /// before the call, same requirement Windows' own GetMonitorInfoW documentation spells out.</summary>
        public int Size;
        /// <summary>The monitor's full RECT.</summary>
        public Rect Monitor;
        /// <summary>The monitor's work area (monitor minus taskbar).</summary>
        public Rect Work;
        /// <summary><see cref="MonitorInfoPrimary"/> or 0.</summary>
        public uint Flags;
        /// <summary>Sized string - the monitor's <c>\\.\DISPLAY&lt;n&gt;</c> device name
        /// (CCHDEVICENAME = 32). Every other member of this struct is fixed-size, so this is the
        /// only marshalling this binding needs.</summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string Device;
    }

    /// <summary>POINTER_DEVICE_INFO (GetPointerDevices, user32) - the fields this file reads:
    /// pointerDeviceType (POINTER_DEVICE_TYPE) and monitor (the attached HMONITOR). device and
    /// startingCursorId are declared to keep the struct's memory layout byte-correct for the
    /// marshaller's SizeConst stride; maxActiveContacts and productString are unread.</summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct PointerDeviceInfo {
        /// <summary>DISPLAY_ORIENTATION, unread.</summary>
        public uint DisplayOrientation;
        /// <summary>HANDLE to the pointer device, unread.</summary>
        public nint Device;
        /// <summary>POINTER_DEVICE_TYPE - compared against <see cref="PointerDeviceTypeTouch"/>.</summary>
        public int PointerDeviceType;
        /// <summary>HMONITOR the device is mapped onto - nint.Zero when the device is not assigned to
        /// a monitor; TouchMonitors skips such entries.</summary>
        public nint Monitor;
        /// <summary>Device cursor id, unread.</summary>
        public uint StartingCursorId;
        /// <summary>Maximum concurrent contacts, unread.</summary>
        public ushort MaxActiveContacts;
        /// <summary>Human-readable device name, unread.</summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 520)]
        public string ProductString;
    }

    /// <summary>
    /// The enumeration is synchronous, so the delegate passed to it only has to stay alive for the
    /// length of this call.
    /// </summary>
    [DllImport("user32.dll", SetLastError = false)]
    private static extern bool EnumDisplayMonitors(nint hdc, nint clip, MonitorEnumProc proc, nint data);

    /// <summary>
    /// CharSet.Unicode binds the W entry point, whose MONITORINFOEXW layout is what MonitorInfoEx
    /// mirrors with its 32-character device name.
    /// </summary>
    [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = false)]
    private static extern bool GetMonitorInfo(nint monitor, ref MonitorInfoEx info);

    [DllImport("user32.dll", SetLastError = false)]
    private static extern nint MonitorFromWindow(nint hwnd, uint flags);

    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool SetWindowPos(
        nint hWnd, nint after, int x, int y, int cx, int cy, uint flags);

    [DllImport("user32.dll", EntryPoint = "GetWindowLongPtrW")]
    private static extern nint GetWindowLongPtr(nint hWnd, int index);

    [DllImport("user32.dll", EntryPoint = "SetWindowLongPtrW")]
    private static extern nint SetWindowLongPtr(nint hWnd, int index, nint value);

    /// <summary>
    /// Called twice: first with a null array to learn the device count, then with an array of that
    /// length to fill it.
    /// </summary>
    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool GetPointerDevices(ref uint count,
        [Out] PointerDeviceInfo[] devices);

    /// <summary>
    /// POINT is passed by value, matching the struct argument MonitorFromPoint takes.
    /// </summary>
    [DllImport("user32.dll", SetLastError = false)]
    private static extern nint MonitorFromPoint(PointStruct pt, uint flags);

    /// <summary>Every active monitor, in enumeration order. Monitor.Id is the Win32 device name
    /// ("\\.\DISPLAY2") - the identifier crossing the Win32 boundary is a string, never an
    /// HMONITOR.</summary>
    public static IReadOnlyList<PosMonitor> All() {
        var list = new List<PosMonitor>();
        // Every monitor physically backed by a touch/pen digitizer, enumerated once up front:
        // EnumDisplayMonitors cannot tell us it - only the rect - so the answer is joined in by
        // handle (the enumerated HMONITOR vs. GetPointerDevices' attached monitor).
        var touch = TouchMonitors();
        // The callback returns true for every monitor so the enumeration never stops early; a
        // false return would truncate the list.
        EnumDisplayMonitors(nint.Zero, nint.Zero, (h, _, ref _, _) => {
            // Monitors whose info cannot be read are dropped rather than listed with empty data.
            // Touch is matched by the same HMONITOR the callback received.
            if (Info(h) is { } m) list.Add(touch.Contains(h) ? m with { Touch = true } : m);
            return true;
        }, nint.Zero);
        return list;
    }

    /// <summary>Every distinct HMONITOR a touch digitizer is attached to. Best-effort: a platform
    /// lacking this API reports nothing, and every monitor degrades to not-a-touch-display -
    /// never an error.</summary>
    private static HashSet<nint> TouchMonitors() {
        var touch = new HashSet<nint>();
        try {
            var count = 0u;
            // The probe fails or reports zero devices on machines with no pointer digitizer; both
            // end with an empty set.
            if (!GetPointerDevices(ref count, null) || count == 0) return touch; // probe
            var devices = new PointerDeviceInfo[count];
            // The device list can change between the two calls, and a failure here also ends with
            // an empty set. The loop bound uses the count this second call writes back.
            if (!GetPointerDevices(ref count, devices)) return touch;
            for (var i = 0; i < count; i++)
                if (devices[i].PointerDeviceType == PointerDeviceTypeTouch &&
                    devices[i].Monitor != nint.Zero) touch.Add(devices[i].Monitor);
        } catch (Exception ex) when (ex is EntryPointNotFoundException
                                      or DllNotFoundException
                                      or MarshalDirectiveException) {
            // GetPointerDevices missing or the struct could not be marshalled on this build -
            // Touch stays false for every monitor.
        }
        return touch;
    }

    /// <summary><paramref name="w"/>'s monitor device name, or null when the window has no handle
    /// yet. MonitorDefaultToNearest is a defensive convenience: a normal window is always mapped
    /// onto a real monitor, but nearest is the better fallback than MONITOR_DEFAULTTONULL for
    /// anything that does slip through.</summary>
    public static string? Of(Window w) {
        // Handle stays zero until the window's native window exists; unlike EnsureHandle it does
        // not create one, so a window not yet shown gives null.
        var handle = new WindowInteropHelper(w).Handle;
        return handle == nint.Zero ? null : Info(MonitorFromWindow(handle, MonitorDefaultToNearest))?.Id;
    }

    /// <summary>Not a touch surface here - <see cref="All"/> overlays the device-attachment answer
    /// onto GetMonitorInfo's rect, because rcMonitor cannot say it.</summary>
    private static PosMonitor? Info(nint h) {
        // Size must be set before the call. A zero handle is rejected before it reaches
        // GetMonitorInfo.
        var info = new MonitorInfoEx { Size = Marshal.SizeOf<MonitorInfoEx>() };
        if (h == nint.Zero || !GetMonitorInfo(h, ref info)) return null;
        var r = info.Monitor;
        // Because right and bottom are exclusive, width and height are plain differences: a rect
        // from 1920,0 to 3840,1080 gives a 1920x1080 monitor at x 1920.
        return new PosMonitor(info.Device, r.Left, r.Top,
            r.Right - r.Left, r.Bottom - r.Top, (info.Flags & MonitorInfoPrimary) != 0, false);
    }

    /// <summary>Gives <paramref name="w"/> the no-activate and tool-window extended styles, so it
    /// never takes focus and never shows in the taskbar or alt-tab.</summary>
    public static void MakeNoActivate(Window w) {
        var handle = new WindowInteropHelper(w).Handle;
        // The current extended bits are read first and ORed with the new ones, so any style
        // already set is kept.
        var ex = GetWindowLongPtr(handle, GwlExStyle).ToInt64();
        SetWindowLongPtr(handle, GwlExStyle, new nint(ex | WsExNoActivate | WsExToolWindow));
    }

    /// <summary>Centres <paramref name="w"/> inside the work area of the monitor under
    /// <paramref name="m"/>'s centre, at three quarters of that area (at least 800x600, never
    /// larger than the area itself), without activating it or changing its z-order.</summary>
    public static void MoveInside(Window w, PosMonitor m) {
        // EnsureHandle creates the native window if needed, so the window can be placed before it
        // is first shown.
        var handle = new WindowInteropHelper(w).EnsureHandle();
        // The work area of the monitor under m's centre; m's full rect when that lookup fails.
        var info = new MonitorInfoEx { Size = Marshal.SizeOf<MonitorInfoEx>() };
        // The monitor is looked up again from m's centre because PosMonitor carries no HMONITOR.
        // Nearest still yields a monitor if that point no longer lies on one.
        var across = GetMonitorInfo(MonitorFromPoint(new PointStruct { X = m.CenterX, Y = m.CenterY }, MonitorDefaultToNearest), ref info);
        var work = across ? info.Work : new Rect { Left = m.X, Top = m.Y,
            Right = m.X + m.Width, Bottom = m.Y + m.Height };
        // Three quarters of the area, raised to at least 800x600, then capped at the area. A
        // 1920x1040 work area gives 1440x780, a 1024x728 area gives 800x600, and a 700-pixel-wide
        // area gives width 700.
        var width = Math.Min(work.Right - work.Left, Math.Max(800, (work.Right - work.Left) * 3 / 4));
        var height = Math.Min(work.Bottom - work.Top, Math.Max(600, (work.Bottom - work.Top) * 3 / 4));
        // Integer halving of the leftover space centres the window: in a 1920-wide area at left 0,
        // a 1440-wide window gets x 240.
        SetWindowPos(handle, nint.Zero,
            work.Left + (work.Right - work.Left - width) / 2,
            work.Top + (work.Bottom - work.Top - height) / 2,
            width, height, SwpNoActivate | SwpNoZOrder);
    }

    /// <summary>Fills <paramref name="m"/> exactly (its rect in physical pixels) and pins the window
    /// above everything else, showing it without activation and re-syncing its frame.</summary>
    public static void PlaceTopmost(Window w, PosMonitor m) {
        var handle = new WindowInteropHelper(w).EnsureHandle();
        // SwpNoZOrder is left out here so that HwndTopMost takes effect. SwpShowWindow shows a
        // hidden window, and SwpNoActivate keeps it from being activated.
        SetWindowPos(handle, HwndTopMost, m.X, m.Y, m.Width, m.Height, SwpNoActivate | SwpFrameChanged | SwpShowWindow);
    }

    /// <summary>
    /// -1 is the HWND_TOPMOST insert-after value, which places the window above all non-topmost
    /// windows.
    /// </summary>
    private static readonly nint HwndTopMost = new(-1); // HWND_TOPMOST
}
