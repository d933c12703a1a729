/*
 * Decides whether the Linux bridge can be installed from within the app. That is possible only
 * outside a snap (SNAP unset or empty) and when pkexec exists at one of two fixed paths.
 */
using DravaTra.Bridge;

namespace DravaTra.App.Session;

/// <summary>Linux: install with elevation via pkexec(1); not available inside a snap</summary>
internal sealed partial class LinuxBridgeInstaller : IBridgeInstaller
{
    private static readonly string[] PkexecPaths = [
        "/usr/bin/pkexec",
        "/bin/pkexec",
    ];

    private static bool InSnap => !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("SNAP"));

    private static string? Pkexec => InSnap ? null : PkexecPaths.FirstOrDefault(File.Exists);

    public bool CanInstallInApp => Pkexec is not null;

    public bool PreferExternal { get; set; }
}
