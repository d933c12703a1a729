/*
 * Reads total and available physical memory, the runtime's effective memory limit and a low-memory
 * flag from the OS. Create opens the Windows low-memory notification handle once. Read queries it
 * and GlobalMemoryStatusEx on each call, and on other systems parses /proc/meminfo. Dispose closes
 * the handle; after that, Read still works but reports the flag as false. Any value the OS does
 * not supply stays null.
 */
using System.Globalization;
using System.Runtime.InteropServices;

namespace Garvora.Platform.Resources;

/// <summary>The machine's memory now: physical, available, the process's effective limit and the system's low-memory signal.</summary>
public sealed record WindowsMemoryFacts(long? PhysicalBytes, long? AvailableBytes, long? EffectiveLimitBytes, bool LowMemorySignal);

/// <summary>
/// Reads memory facts from the operating system: on Windows <c>GlobalMemoryStatusEx</c> and the
/// low-memory resource notification (held open until <see cref="Dispose"/>), elsewhere
/// <c>/proc/meminfo</c>. The effective limit is the runtime's view of available memory, which
/// honours job-object and container limits.
/// </summary>
public sealed class WindowsNativeResourceSource : IDisposable
{
    private nint _lowMemory;

    private WindowsNativeResourceSource(nint lowMemory) => _lowMemory = lowMemory;

    /// <summary>
    /// Type 0 asks Windows for the low-memory notification; on other systems the handle is 0 and
    /// never used.
    /// </summary>
    public static WindowsNativeResourceSource Create() =>
        new(OperatingSystem.IsWindows() ? CreateMemoryResourceNotification(0) : 0);

    public WindowsMemoryFacts Read()
    {
        long? physical = null, available = null;
        var low = false;
        if (OperatingSystem.IsWindows())
        {
            // GlobalMemoryStatusEx requires Length to hold the struct's size before the call.
            var status = new MemoryStatusEx { Length = (uint)Marshal.SizeOf<MemoryStatusEx>() };
            if (GlobalMemoryStatusEx(ref status))
            {
                physical = (long)status.TotalPhys;
                available = (long)status.AvailPhys;
            }
            var handle = _lowMemory;
            // The flag is true only when the handle is open, the query succeeds and Windows
            // reports memory as low.
            low = handle != 0 && QueryMemoryResourceNotification(handle, out var state) && state;
        }
        else if (File.Exists("/proc/meminfo"))
        {
            foreach (var line in File.ReadLines("/proc/meminfo"))
            {
                // Values in /proc/meminfo are in kB; a line such as "MemTotal: 16384 kB" becomes
                // 16,777,216 bytes through Kib.
                if (line.StartsWith("MemTotal:", StringComparison.Ordinal)) physical = Kib(line);
                else if (line.StartsWith("MemAvailable:", StringComparison.Ordinal)) available = Kib(line);
            }
        }
        var gcLimit = GC.GetGCMemoryInfo().TotalAvailableMemoryBytes;
        // The runtime's figure counts as a limit only when it is below physical memory, as in a 2
        // GiB container on a 16 GiB machine; otherwise the limit is null.
        long? limit = gcLimit > 0 && (physical is null || gcLimit < physical) ? gcLimit : null;
        return new WindowsMemoryFacts(physical, available, limit, low);
    }

    private static long? Kib(string line)
    {
        var parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // NumberStyles.None rejects signs and separators, so a malformed line yields null, not an
        // exception.
        return parts.Length >= 2 && long.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out var kib)
            ? kib * 1024
            : null;
    }

    public void Dispose()
    {
        // Exchange clears the field first, so a second Dispose finds 0 and never closes the handle
        // twice.
        var handle = Interlocked.Exchange(ref _lowMemory, 0);
        if (handle != 0 && OperatingSystem.IsWindows()) CloseHandle(handle);
    }

    /// <summary>
    /// The field order and sizes must match the native MEMORYSTATUSEX, or the values read back land
    /// in the wrong fields.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct MemoryStatusEx
    {
        public uint Length;
        public uint MemoryLoad;
        public ulong TotalPhys;
        public ulong AvailPhys;
        public ulong TotalPageFile;
        public ulong AvailPageFile;
        public ulong TotalVirtual;
        public ulong AvailVirtual;
        public ulong AvailExtendedVirtual;
    }

    [DllImport("kernel32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool GlobalMemoryStatusEx(ref MemoryStatusEx status);

    [DllImport("kernel32.dll")]
    private static extern nint CreateMemoryResourceNotification(int type);

    [DllImport("kernel32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool QueryMemoryResourceNotification(nint handle, [MarshalAs(UnmanagedType.Bool)] out bool state);

    [DllImport("kernel32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool CloseHandle(nint handle);
}
