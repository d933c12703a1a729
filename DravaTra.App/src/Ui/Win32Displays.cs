using System.Runtime.InteropServices;

namespace DravaTra.App.Ui;

/// <summary>Clone detection through the display-configuration API: more active paths than
/// distinct sources (adapter + source id) means some paths share one source, which only
/// mirroring produces.</summary>
internal static class Win32Displays {
    /// <summary>QDC_ONLY_ACTIVE_PATHS.</summary>
    private const uint QdcOnlyActivePaths = 0x00000002u;
    /// <summary>Size of DISPLAYCONFIG_PATH_INFO in bytes.</summary>
    private const int PathInfoSize = 72;
    /// <summary>Size of DISPLAYCONFIG_MODE_INFO in bytes.</summary>
    private const int ModeInfoSize = 64;
    /// <summary>ERROR_INSUFFICIENT_BUFFER: the configuration changed between the two calls.</summary>
    private const int ErrorInsufficientBuffer = 122;

    /// <summary>
    /// Both display-configuration calls return a Win32 error code directly, with 0 meaning success,
    /// so SetLastError is not needed.
    /// </summary>
    [DllImport("user32.dll")]
    private static extern int GetDisplayConfigBufferSizes(uint flags, out uint numPaths, out uint numModes);

    [DllImport("user32.dll")]
    private static extern int QueryDisplayConfig(uint flags, ref uint numPaths, [Out] byte[] paths,
        ref uint numModes, [Out] byte[] modes, nint topology);

    /// <summary>True when two or more active paths share one source. Insufficient-buffer races
    /// are retried a bounded number of times; every other failure, and a single path, resolve to
    /// "not cloned".</summary>
    public static bool IsCloned() {
        try {
            for (var attempt = 0; attempt < 3; attempt++) {
                if (GetDisplayConfigBufferSizes(QdcOnlyActivePaths, out var pathCount, out var modeCount) != 0
                    || pathCount < 2) return false;
                var paths = new byte[(int)pathCount * PathInfoSize];
                var modes = new byte[(int)modeCount * ModeInfoSize];
                // pathCount and modeCount come back as the counts actually written, and the loop
                // below reads only that many paths.
                var result = QueryDisplayConfig(QdcOnlyActivePaths, ref pathCount, paths, ref modeCount, modes, nint.Zero);
                // The configuration changed after sizing, so the next attempt sizes again. Three
                // such races in a row end in false.
                if (result == ErrorInsufficientBuffer) continue;
                if (result != 0) return false;
                var sources = new HashSet<(long Adapter, uint Source)>();
                for (var i = 0; i < pathCount; i++) {
                    var offset = i * PathInfoSize;
                    // sourceInfo.adapterId (LUID: LowPart, HighPart), then sourceInfo.id.
                    var adapter = BitConverter.ToUInt32(paths, offset) | (long)BitConverter.ToInt32(paths, offset + 4) << 32;
                    sources.Add((adapter, BitConverter.ToUInt32(paths, offset + 8)));
                }
                // For example, three paths over two distinct sources means cloned.
                return sources.Count < pathCount;
            }
        } catch (Exception ex) when (ex is EntryPointNotFoundException or DllNotFoundException) {
            // The display-configuration API is missing - treat as not cloned.
        }
        return false;
    }
}
