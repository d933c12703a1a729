using System.Runtime.InteropServices;
using Garvora.Core.Platform;

namespace Garvora.Platform;

/// <summary>The app's install identity: its package family name when installed as an MSIX package.</summary>
public sealed record AppPackage(string? FamilyName)
{
    public bool IsPackaged => FamilyName is not null;
}

/// <summary>
/// Where an app keeps its data: <c>%LOCALAPPDATA%\Garvora\&lt;app&gt;</c> (the user's local
/// application data folder on other systems), and whether it runs from a package.
/// </summary>
public static class WindowsAppPaths
{
    public static AppDataLayout For(string app) =>
        new(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData,
            Environment.SpecialFolderOption.Create), "Garvora", app));

    public static AppPackage Package()
    {
        if (!OperatingSystem.IsWindows()) return new AppPackage(null);
        try
        {
            var len = 0;
            // APPMODEL_ERROR_NO_PACKAGE (15700): not packaged; ERROR_INSUFFICIENT_BUFFER (122): len set.
            if (GetCurrentPackageFamilyName(ref len, null) != 122) return new AppPackage(null);
            var buf = new char[len];
            return GetCurrentPackageFamilyName(ref len, buf) == 0
                ? new AppPackage(new string(buf, 0, Math.Max(0, len - 1)))
                : new AppPackage(null);
        }
        catch (EntryPointNotFoundException) { return new AppPackage(null); }
    }

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
    private static extern int GetCurrentPackageFamilyName(ref int length, [Out] char[]? name);
}
