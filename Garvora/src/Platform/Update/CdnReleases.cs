using System.Runtime.InteropServices;

namespace Garvora.Platform.Update;

/// <summary>Names of release builds on the CDN.</summary>
public static class CdnReleases
{
    /// <summary>
    /// The build folder for a platform and processor: <c>win-x64</c>, <c>win-arm64</c>,
    /// <c>win-x86</c>. A processor without its own build gets the one that runs on it under
    /// emulation (x64).
    /// </summary>
    public static string Arch(CdnPlatform platform, Architecture arch)
    {
        var os = platform switch
        {
            CdnPlatform.Windows => "win",
            _ => throw new ArgumentOutOfRangeException(nameof(platform)),
        };
        return os + "-" + arch switch
        {
            Architecture.Arm64 => "arm64",
            Architecture.X86 => "x86",
            _ => "x64",
        };
    }
}
