/*
 * Handles the packaged shell by sending the user to the Microsoft Store page instead of
 * installing. InstallAsync opens the Store, reports StoreOpened and completes at once with
 * StorePending, without using the request or cancellation token.
 */
using System.Diagnostics;
using DravaTra.Bridge;

namespace DravaTra.App.Session;

/// <summary>MSIX shell: install via Microsoft Store</summary>
internal sealed class StoreBridgeInstaller : IBridgeInstaller
{
    public bool CanInstallInApp => false;

    public bool PreferExternal { get; set; }

    public Task<BridgeInstallerResult> InstallAsync(
        BridgeInstallRequest req, Action<BridgeInstallState> report, CancellationToken ct)
    {
        OpenStore();
        report(new BridgeInstallState(BridgeInstallStep.StoreOpened, null));
        return Task.FromResult(BridgeInstallerResult.StorePending);
    }

    /// <summary>Open Microsoft Store page of the app, ignoring errors</summary>
    public static void OpenStore()
    {
        try
        {
            // UseShellExecute=true hands the ms-windows-store: URI to its registered protocol
            // handler rather than running it as a file.
            using var p = Process.Start(new ProcessStartInfo(
                "ms-windows-store://pdp/?productid=STORE_PRODUCT_ID")
            { UseShellExecute = true });
        }
        catch (Exception ex) when (ex is System.ComponentModel.Win32Exception or InvalidOperationException)
        { /* Store not installed/disabled — silent */ }
    }
}
