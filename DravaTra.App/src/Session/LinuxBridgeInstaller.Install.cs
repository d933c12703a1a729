using System.ComponentModel;
using System.Diagnostics;
using DravaTra.Bridge;

namespace DravaTra.App.Session;

internal sealed partial class LinuxBridgeInstaller
{
    /// <summary>The bridge's package (<see cref="BridgeInstallModel.LinuxCommand"/> installs the same) and the agent it puts on the path.</summary>
    private const string Package = "garvora-bridge";
    private const string Agent = "/usr/bin/garvora-bridge";

    /// <summary>
    /// Installs the package through pkexec (the system asks for an administrator's password), then starts the agent.
    /// ForceDownload reinstalls a package already there. A refused or dismissed password, or a failed install, is
    /// Failed; the install gets at most ten minutes, the password prompt included.
    /// </summary>
    public async Task<BridgeInstallerResult> InstallAsync(BridgeInstallRequest req, Action<BridgeInstallState>? report,
        CancellationToken ct)
    {
        if (Pkexec is not { } pkexec) return BridgeInstallerResult.Failed;
        if (!req.ForceDownload && File.Exists(Agent) && Start())
        {
            report?.Invoke(new BridgeInstallState(BridgeInstallStep.Starting, null));
            return BridgeInstallerResult.Installed;
        }
        report?.Invoke(new BridgeInstallState(BridgeInstallStep.Installing, null));
        var psi = new ProcessStartInfo(pkexec) { UseShellExecute = false, CreateNoWindow = true };
        foreach (var a in new[] { "/usr/bin/apt-get", "install", "-y", req.ForceDownload ? "--reinstall" : null, Package })
            if (a is not null) psi.ArgumentList.Add(a);
        try
        {
            using var proc = Process.Start(psi);
            if (proc is null) return BridgeInstallerResult.Failed;
            using var limit = CancellationTokenSource.CreateLinkedTokenSource(ct);
            limit.CancelAfter(TimeSpan.FromMinutes(10));
            try { await proc.WaitForExitAsync(limit.Token).ConfigureAwait(false); }
            catch (OperationCanceledException) when (!ct.IsCancellationRequested) { return BridgeInstallerResult.Failed; }
            // pkexec answers 126 when the password prompt is dismissed and 127 when it is refused; apt-get any other
            // non-zero code for a failed install.
            if (proc.ExitCode != 0) return BridgeInstallerResult.Failed;
        }
        catch (Exception ex) when (ex is Win32Exception or InvalidOperationException) { return BridgeInstallerResult.Failed; }
        report?.Invoke(new BridgeInstallState(BridgeInstallStep.Starting, null));
        return File.Exists(Agent) && Start() ? BridgeInstallerResult.Installed : BridgeInstallerResult.Failed;
    }

    /// <summary>Starts the agent minimized; true only means a process was created.</summary>
    private static bool Start()
    {
        try
        {
            using var p = Process.Start(new ProcessStartInfo(Agent, "--minimized") { UseShellExecute = false, CreateNoWindow = true });
            return p is not null;
        }
        catch (Exception ex) when (ex is Win32Exception or InvalidOperationException) { return false; }
    }
}
