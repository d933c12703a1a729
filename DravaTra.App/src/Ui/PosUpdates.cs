using Garvora.Auth;
using Garvora.Core.Config;
using Garvora.Core.Platform;
using Garvora.Core.Support;
using Garvora.Core.Update;
using Garvora.Platform;
using Garvora.Platform.Update;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace DravaTra.App.Ui;

/// <summary>
/// Wires the update channel for this install: the Store channel on Store packages, nothing on
/// other packages, the CDN installer on unpackaged installs that carry Uninstall.exe, and
/// nothing on any other unpackaged install.
/// </summary>
internal static class PosUpdates
{
    // A stalled transfer must fail, not hang the background check forever.
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromMinutes(15) };
    /// <summary>
    /// The country lookup has its own client with a 5-second timeout, kept apart from the 15-minute
    /// transfer client.
    /// </summary>
    private static readonly HttpClient GeoHttp = new() { Timeout = TimeSpan.FromSeconds(5) };

    public static UpdateController Create(Window window, AuthServices auth, AppDataLayout layout, ICoreLog log)
    {
        // The handle is read on each call rather than once. It is zero until the window has one.
        Func<nint> windowHandle = () => new WindowInteropHelper(window).Handle;

        // The package family name decides the channel. An unpackaged install falls through to the
        // last two arms.
        IUpdateChannel channel = InstallChannels.Classify(WindowsAppPaths.Package().FamilyName) switch
        {
            // Packaged Store build: the Store is the sole installer-channel authority.
            InstallChannel.Store
                => new StoreUpdateChannel(windowHandle, log),
            // Packaged build off the Store feed (sideload): no updater to drive.
            InstallChannel.Other
                => new NoUpdateChannel("sideload"),
            // Unpackaged install: an install that carries Uninstall.exe updates from the CDN;
            // any other unpackaged install does not update itself.
            _ when File.Exists(Path.Combine(AppContext.BaseDirectory, "Uninstall.exe"))
                => new CdnInstallerChannel(
                    Http,
                    Ladder(auth, log),
                    "pos",
                    CdnReleases.Arch(CdnPlatform.Windows, RuntimeInformation.OSArchitecture),
                    Path.GetTempPath(),
                    AppContext.BaseDirectory,
                    RunInstaller,
                    log),
            _ => new NoUpdateChannel("unpackaged"),
        };

        return new UpdateController(
            channel,
            Program.Version,
            new UpdateAttemptNote(Path.Combine(layout.Root, "update-attempt.json")),
            log,
            // Gates only the CDN channel: it installs while nobody is signed in.
            extraIdle: channel is CdnInstallerChannel ? () => auth.Sessions.Tokens.Current is null : null);
    }

    /// <summary>
    /// The sources the CDN channel resolves its release host from: the signed-in brand, the
    /// last remembered brand domain, the current brand domain and the country.
    /// </summary>
    internal static UpdateSourceLadder Ladder(AuthServices auth, ICoreLog log) =>
        new UpdateSourceLadder(
            () => auth.Sessions.Tokens.Current is null ? null : auth.Sessions.Brand,
            () => auth.Contour.LastBrandDomain ?? auth.Contour.Sticky?.BrandDomain,
            () => auth.Contour.BrandDomain,
            ct => UpdateGeo.CountryAsync(GeoHttp, ct, log),
            auth.Contour.SaveLastBrandDomain,
            log);

    /// <summary>
    /// Starts the downloaded installer with the given arguments, without a window; false when
    /// it could not be started.
    /// </summary>
    private static bool RunInstaller(string path, IReadOnlyList<string> args)
    {
        try
        {
            // CreateNoWindow only takes effect with UseShellExecute off. ArgumentList passes each
            // argument as a separate item.
            var psi = new ProcessStartInfo(path)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
            };
            foreach (var a in args) psi.ArgumentList.Add(a);
            // Disposing releases only this process's handle, and the installer keeps running.
            using var started = Process.Start(psi);
            return started is not null;
        }
        catch (Exception e) when (e is Win32Exception or InvalidOperationException or IOException)
        {
            return false;
        }
    }
} // class PosUpdates
