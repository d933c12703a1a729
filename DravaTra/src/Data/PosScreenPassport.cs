using System.Runtime.InteropServices;
using Garvora.Core.Net.Probes;
using Microsoft.Win32;

namespace DravaTra.Data;

/// <summary>
/// The screen's passport on Windows: the primary screen's pixels and scale, and a monitor's
/// diagonal from its EDID (the image size in the registry). Elsewhere, or when Windows cannot tell,
/// nothing is known.
/// </summary>
public static class PosScreenPassport
{
    private const int EddGetDeviceInterfaceName = 1, PrimaryDevice = 4, SmCxScreen = 0, SmCyScreen = 1;

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct DisplayDevice
    {
        public int Cb;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string DeviceName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string DeviceString;
        public int StateFlags;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string DeviceId;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string DeviceKey;
    }

    [DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "EnumDisplayDevicesW")]
    private static extern bool EnumDisplayDevices(string? device, uint index, ref DisplayDevice info, uint flags);

    [DllImport("user32.dll")]
    private static extern int GetSystemMetrics(int index);

    [DllImport("user32.dll")]
    private static extern uint GetDpiForSystem();

    /// <summary>The primary screen: pixels, scale and diagonal; <see cref="PosScreenProbe.Unknown"/> off Windows.</summary>
    public static PosScreenProbe Probe()
    {
        if (!OperatingSystem.IsWindows()) return PosScreenProbe.Unknown;
        string? primary = null;
        var adapter = new DisplayDevice { Cb = Marshal.SizeOf<DisplayDevice>() };
        for (uint i = 0; EnumDisplayDevices(null, i, ref adapter, 0); i++)
        {
            if ((adapter.StateFlags & PrimaryDevice) != 0) { primary = adapter.DeviceName; break; }
            adapter.Cb = Marshal.SizeOf<DisplayDevice>();
        }
        var dpi = GetDpiForSystem();
        return new PosScreenProbe(GetSystemMetrics(SmCxScreen), GetSystemMetrics(SmCyScreen), dpi > 0 ? dpi / 96.0 : 1,
            primary is null ? null : DiagonalOf(primary));
    }

    /// <summary>The diagonal in inches of the monitor on display <paramref name="monitorDevice"/> (<c>\\.\DISPLAY1</c>); null when unknown.</summary>
    public static double? DiagonalOf(string? monitorDevice)
    {
        if (!OperatingSystem.IsWindows() || string.IsNullOrEmpty(monitorDevice)) return null;
        var mon = new DisplayDevice { Cb = Marshal.SizeOf<DisplayDevice>() };
        if (!EnumDisplayDevices(monitorDevice, 0, ref mon, EddGetDeviceInterfaceName)) return null;
        // "\\?\DISPLAY#GSM5B08#5&1a2b3c&0&UID4352#{e6f07b5f-…}" → DISPLAY\GSM5B08\5&1a2b3c&0&UID4352
        var parts = mon.DeviceId.Split('#');
        if (parts.Length < 3) return null;
        using var key = Registry.LocalMachine.OpenSubKey($@"SYSTEM\CurrentControlSet\Enum\DISPLAY\{parts[1]}\{parts[2]}\Device Parameters");
        return key?.GetValue("EDID") is byte[] edid ? DiagonalOfEdid(edid) : null;
    }

    /// <summary>
    /// The diagonal from an EDID block: the first detailed timing's image size in millimetres, else
    /// the basic maximum size in centimetres; null when the block gives no size.
    /// </summary>
    public static double? DiagonalOfEdid(byte[] edid)
    {
        if (edid.Length < 128) return null;
        double w = edid[66] | (edid[68] & 0xF0) << 4, h = edid[67] | (edid[68] & 0x0F) << 8;
        if (w == 0 || h == 0) (w, h) = (edid[21] * 10, edid[22] * 10);
        return w == 0 || h == 0 ? null : Math.Round(Math.Sqrt(w * w + h * h) / 25.4, 1);
    }
}
