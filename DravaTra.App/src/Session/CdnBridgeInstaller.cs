/*
 * Installs and launches the bridge agent on Windows. If the agent exe already exists and starts,
 * InstallAsync stops there unless a download is forced. Otherwise it fetches and parses the
 * release manifest, downloads the installer and checks it against the release, and writes it to a
 * per-run temp folder. It then runs the installer silently with a time limit, removes the folder
 * and starts the agent. DownloadAsync streams the file and reports percent progress, and Start
 * launches the agent minimized. Failures map to Unreachable for network problems, Invalid for a
 * bad manifest or hash, and Failed for local errors.
 */
using System.Diagnostics;
using System.Net.Http;
using DravaTra.Bridge;

namespace DravaTra.App.Session;

/// <summary>Windows: download installer in app → verify hash → install silently → start agent</summary>
internal sealed class CdnBridgeInstaller : IBridgeInstaller
{
    /// <summary>
    /// One client is shared by the manifest request and every installer download.
    /// </summary>
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromMinutes(5) };

    public bool CanInstallInApp => true;

    public bool PreferExternal { get; set; }

    public async Task<BridgeInstallerResult> InstallAsync(
        BridgeInstallRequest req, Action<BridgeInstallState> report, CancellationToken ct)
    {
        if (!OperatingSystem.IsWindows())
            return BridgeInstallerResult.Failed;
        var dir = BridgeSetup.DefaultInstallDir(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
        var exe = Path.Combine(dir, "garvora-bridge.exe");
        // This is the fast path that skips the network. If the exe exists but fails to start,
        // control falls through to a full download and reinstall.
        if (!req.ForceDownload && File.Exists(exe) && Start(exe))
        {
            report(new BridgeInstallState(BridgeInstallStep.Starting, null));
            return BridgeInstallerResult.Installed;
        }

        BridgeRelease? release;
        // A caller's cancellation is rethrown by ThrowIfCancellationRequested. Other
        // cancellations, such as a client timeout, and I/O errors become Unreachable.
        try
        {
            // The Unix-seconds query value makes each manifest URL distinct, so caches along the
            // way cannot serve an older copy.
            var json = await Http.GetStringAsync(
                BridgeSetup.ManifestUrl(req.CdnBase) + "?t=" + DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                ct).ConfigureAwait(false);
            release = BridgeSetup.ParseRelease(json, req.CdnBase);
        }
        catch (Exception ex) when (ex is HttpRequestException or IOException or TaskCanceledException)
        { ct.ThrowIfCancellationRequested(); return BridgeInstallerResult.Unreachable; }
        // ParseRelease returning null means the manifest could not be used.
        if (release is null)
            return BridgeInstallerResult.Invalid;

        byte[]? bytes = null;
        // The release URL is tried first, then the cache-busted one. A failed download returns
        // Unreachable at once, while a failed verification moves on to the next URL. If both fail
        // verification, bytes stays null and the result is Invalid.
        foreach (var url in new[] { release.InstallerUrl, BridgeSetup.CacheBustUrl(release) })
        {
            var bin = await DownloadAsync(url, report, ct).ConfigureAwait(false);
            if (bin is null)
                return BridgeInstallerResult.Unreachable;
            if (BridgeSetup.Verify(bin, release) == BridgeVerify.Ok) { bytes = bin; break; }
        }
        if (bytes is null)
            return BridgeInstallerResult.Invalid;

        report(new BridgeInstallState(BridgeInstallStep.Installing, null));
        // The 32-hex-digit GUID gives each run its own folder, so runs cannot overwrite each
        // other's setup file.
        var tmp = Path.Combine(Path.GetTempPath(), "GarvoraBridgeSetup-" + Guid.NewGuid().ToString("N"));
        try
        {
            Directory.CreateDirectory(tmp);
            var setup = Path.Combine(tmp, "GarvoraBridgeSetup.exe");
            await File.WriteAllBytesAsync(setup, bytes, ct).ConfigureAwait(false);
            // UseShellExecute=false is what lets ArgumentList pass each argument quoted
            // separately. CreateNoWindow keeps the installer's console hidden.
            var psi = new ProcessStartInfo(setup) { UseShellExecute = false, CreateNoWindow = true };
            foreach (var a in BridgeSetup.InstallerArgs(req.BrandDomain, req.Locale, dir))
                psi.ArgumentList.Add(a);
            using var proc = Process.Start(psi);
            if (proc is null)
                return BridgeInstallerResult.Failed;
            // This wait ends on either the caller's token or a three-minute limit. The filter
            // below turns only the limit's timeout into Failed, and a caller's cancellation
            // propagates.
            using var limit = CancellationTokenSource.CreateLinkedTokenSource(ct);
            limit.CancelAfter(TimeSpan.FromMinutes(3));
            try { await proc.WaitForExitAsync(limit.Token).ConfigureAwait(false); }
            catch (OperationCanceledException) when (!ct.IsCancellationRequested)
            { return BridgeInstallerResult.Failed; }
            if (proc.ExitCode != 0)
                return BridgeInstallerResult.Failed;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or System.ComponentModel.Win32Exception)
        { return BridgeInstallerResult.Failed; }
        finally
        {
            // This runs on every exit path, including the early returns. Errors during deletion,
            // such as a file still locked, are ignored.
            try { Directory.Delete(tmp, true); }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
        }
        report(new BridgeInstallState(BridgeInstallStep.Starting, null));
        // The install only counts as successful if the agent exe now exists in the install
        // directory and actually starts.
        return File.Exists(exe) && Start(exe) ? BridgeInstallerResult.Installed : BridgeInstallerResult.Failed;
    }

    /// <summary>
    /// Returns null on a non-success status or a network or I/O error. A caller's cancellation is
    /// rethrown instead.
    /// </summary>
    private static async Task<byte[]?> DownloadAsync(string url, Action<BridgeInstallState> report, CancellationToken ct)
    {
        try
        {
            // ResponseHeadersRead lets the body be read in chunks as it arrives, so progress can
            // be reported during the download.
            using var resp = await Http.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, ct).ConfigureAwait(false);
            if (!resp.IsSuccessStatusCode)
                return null;
            var total = resp.Content.Headers.ContentLength;
            await using var src = await resp.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
            using var buf = new MemoryStream();
            var chunk = new byte[81920];
            var lastPct = -1;
            int n;
            while ((n = await src.ReadAsync(chunk, ct).ConfigureAwait(false)) > 0)
            {
                buf.Write(chunk, 0, n);
                // Progress is reported only when Content-Length is known and positive. For
                // example, 409,600 of 1,000,000 bytes gives 40, and the value is clamped at 100.
                // Each percent is reported only once, because lastPct starts at -1.
                if (total is > 0)
                {
                    var pct = (int)Math.Min(100, buf.Length * 100 / total.Value);
                    if (pct != lastPct)
                    {
                        lastPct = pct;
                        report(new BridgeInstallState(BridgeInstallStep.Downloading, pct));
                    }
                }
            }
            return buf.ToArray();
        }
        catch (Exception ex) when (ex is HttpRequestException or IOException or TaskCanceledException)
        { ct.ThrowIfCancellationRequested(); return null; }
    }

    /// <summary>
    /// Returns false if the launch throws or yields no process. Disposing the Process handle
    /// releases it without stopping the agent.
    /// </summary>
    private static bool Start(string exe)
    {
        try
        {
            using var p = Process.Start(new ProcessStartInfo(exe, "--minimized")
            { UseShellExecute = false, CreateNoWindow = true, WorkingDirectory = Path.GetDirectoryName(exe) });
            return p is not null;
        }
        catch (Exception ex) when (ex is System.ComponentModel.Win32Exception or InvalidOperationException)
        { return false; }
    }
}
