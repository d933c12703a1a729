using System.Net.Http;
using System.Runtime.InteropServices;
using Garvora.Core.Support;
using Garvora.Core.Update;
using Windows.Foundation;
using Windows.Services.Store;

namespace Garvora.Platform.Update;

/// <summary>
/// Updates a Microsoft Store install through the Store (<see cref="StoreContext"/>): it lists the package updates, downloads
/// them (silently when the Store allows it, else with the Store's own prompt over the window) and hands them to the Store
/// to install, which restarts the app. The Store's failures come out as the channel's errors: no connection or a refused
/// download as <see cref="HttpRequestException"/>, anything else the Store reports as <see cref="InvalidOperationException"/>.
/// </summary>
public sealed class StoreUpdateChannel(Func<nint> windowHandle, ICoreLog log) : IUpdateChannel
{
    private StoreContext? _context;
    private (string Version, IReadOnlyList<StorePackageUpdate> Updates)? _found;

    public bool CanUpdate => true;

    public async Task<UpdateOffer?> CheckAsync(string currentVersion, CancellationToken ct)
    {
        var updates = await Run(ct, c => c.GetAppAndOptionalStorePackageUpdatesAsync()).ConfigureAwait(false);
        if (updates.Count == 0)
        {
            _found = null;
            return null;
        }
        var version = updates.Select(u => u.Package.Id.Version).Select(v => new Version(v.Major, v.Minor, v.Build, v.Revision)).Max()!.ToString();
        _found = (version, updates);
        log.Info("update", $"Store: {updates.Count} update(s), {version}{(updates.Any(u => u.Mandatory) ? " (mandatory)" : "")}");
        return new UpdateOffer(version, 0);
    }

    public async Task DownloadAsync(UpdateOffer offer, IProgress<double> progress, CancellationToken ct)
    {
        var updates = UpdatesFor(offer);
        var result = await Run(ct, c => Progressed(c.CanSilentlyDownloadStorePackageUpdates
            ? c.TrySilentDownloadStorePackageUpdatesAsync(updates)
            : c.RequestDownloadStorePackageUpdatesAsync(updates), progress)).ConfigureAwait(false);
        Check(result, "download");
        progress.Report(1);
    }

    public async Task<UpdateApplied> ApplyAsync(UpdateOffer offer, CancellationToken ct)
    {
        var updates = UpdatesFor(offer);
        var result = await Run(ct, c => c.CanSilentlyDownloadStorePackageUpdates
            ? c.TrySilentDownloadAndInstallStorePackageUpdatesAsync(updates)
            : c.RequestDownloadAndInstallStorePackageUpdatesAsync(updates)).ConfigureAwait(false);
        Check(result, "install");
        return new UpdateApplied(UpdateStage.Commanded);
    }

    private IReadOnlyList<StorePackageUpdate> UpdatesFor(UpdateOffer offer) =>
        _found is { } f && f.Version == offer.Version ? f.Updates : throw new InvalidOperationException($"no checked Store update {offer.Version}");

    private static IAsyncOperationWithProgress<StorePackageUpdateResult, StorePackageUpdateStatus> Progressed(
        IAsyncOperationWithProgress<StorePackageUpdateResult, StorePackageUpdateStatus> op, IProgress<double> progress)
    {
        op.Progress = (_, status) => progress.Report(Math.Clamp(status.TotalDownloadProgress, 0, 1));
        return op;
    }

    private void Check(StorePackageUpdateResult result, string step)
    {
        log.Info("update", $"Store {step}: {result.OverallState}");
        switch (result.OverallState)
        {
            case StorePackageUpdateState.Completed:
                return;
            case StorePackageUpdateState.ErrorWiFiRequired or StorePackageUpdateState.ErrorWiFiRecommended or StorePackageUpdateState.OtherError:
                throw new HttpRequestException($"Store {step}: {result.OverallState}");
            default:
                throw new InvalidOperationException($"Store {step}: {result.OverallState}");
        }
    }

    /// <summary>Runs a Store call on the context bound to the window (the Store's prompts need an owner); COM failures become the channel's errors.</summary>
    private async Task<T> Run<T>(CancellationToken ct, Func<StoreContext, IAsyncOperation<T>> call)
    {
        try { return await call(Context()).AsTask(ct).ConfigureAwait(false); }
        catch (COMException e) { throw new InvalidOperationException("Store: " + e.Message, e); }
    }

    private async Task<T> Run<T, TProgress>(CancellationToken ct, Func<StoreContext, IAsyncOperationWithProgress<T, TProgress>> call)
    {
        try { return await call(Context()).AsTask(ct).ConfigureAwait(false); }
        catch (COMException e) { throw new InvalidOperationException("Store: " + e.Message, e); }
    }

    private StoreContext Context()
    {
        if (_context is not null) return _context;
        var context = StoreContext.GetDefault();
        var hwnd = windowHandle();
        if (hwnd != 0) WinRT.Interop.InitializeWithWindow.Initialize(context, hwnd);
        return _context = context;
    }
}
