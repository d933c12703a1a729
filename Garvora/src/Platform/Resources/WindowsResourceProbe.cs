using Garvora.Core.Resources;

namespace Garvora.Platform.Resources;

/// <summary>One reading of the machine: memory (with the pressure worked out from it) and the free disk under the cache folder.</summary>
public sealed record WindowsResourceSnapshot(
    long? PhysicalBytes,
    long? AvailableBytes,
    long? EffectiveLimitBytes,
    long? DiskFreeBytes,
    MemoryPressure Pressure);

/// <summary>Takes <see cref="WindowsResourceSnapshot"/> readings from the native source and the disk of <c>cacheDirectory</c>.</summary>
public sealed class WindowsResourceProbe(WindowsNativeResourceSource source, string cacheDirectory)
{
    public WindowsResourceSnapshot Read()
    {
        var memory = source.Read();
        long? diskFree = null;
        try
        {
            var root = Path.GetPathRoot(Path.GetFullPath(cacheDirectory));
            if (!string.IsNullOrEmpty(root)) diskFree = new DriveInfo(root).AvailableFreeSpace;
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or ArgumentException) { }
        var effective = memory.EffectiveLimitBytes ?? memory.PhysicalBytes;
        return new WindowsResourceSnapshot(memory.PhysicalBytes, memory.AvailableBytes, memory.EffectiveLimitBytes, diskFree,
            WindowsResourceRules.PressureOf(effective, memory.AvailableBytes, memory.LowMemorySignal));
    }
}
