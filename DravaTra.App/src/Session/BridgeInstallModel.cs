using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Garvora.Core.Config;
using Garvora.Core.Models;
using Garvora.Core.Support;
using Garvora.Device;
using Garvora.Orders.Data;
using DravaTra.Bridge;

namespace DravaTra.App.Session;

/// <summary>
/// Offers to install the bridge on this machine at the moment it would have been needed. Subscribes to the bridge's
/// route-missing event.
///
/// One model per session, registered through a ConditionalWeakTable keyed on the bridge object, so every terminal that
/// shares the bridge finds the same model.
/// </summary>
public sealed class BridgeInstallModel
{
    /// <summary>Keyed weakly: when a session ends its bridge does, and the model becomes collectable with it.</summary>
    private static readonly ConditionalWeakTable<PosBridge, BridgeInstallModel> Registry = new();

    private readonly PosSession _session;
    private readonly BridgeOfferSnooze _snooze;
    private readonly IBridgeInstaller _installer;

    /// <summary>The running install's cancellation; cancelled when the next install starts.</summary>
    private CancellationTokenSource? _run;

    /// <summary>One offer per run of the app.</summary>
    private bool _shownThisRun;

    /// <summary>The baked bundle is tried once; after it, the offer is the fallback.</summary>
    private bool _bundleTried;

    /// <summary>The account's bridges, remembered for ten minutes.</summary>
    private IReadOnlyList<BridgeAccountEntry>? _account;
    private DateTimeOffset? _accountAt;

    public StateCell<BridgeOfferReason> Offer { get; } = new(BridgeOfferReason.None);

    public StateCell<BridgeInstallState> State { get; } = new(BridgeInstallState.Idle);

    public BridgeInstallModel(PosSession session)
    {
        _session = session;
        _snooze = new BridgeOfferSnooze(Path.Combine(session.DataRoot, "bridge-offer.json"));
        Channel = DetectChannel();
        _installer = Channel switch
        {
            BridgeInstallChannel.WindowsStore => new StoreBridgeInstaller(),
            BridgeInstallChannel.Linux => new LinuxBridgeInstaller(),
            _ => new CdnBridgeInstaller(),
        };
        session.Bridge.RouteMissing += OnRouteMissing;
        // A later model for the same bridge replaces the earlier one in the registry.
        Registry.AddOrUpdate(session.Bridge, this);
    }

    /// <summary>
    /// Fire and forget: EvaluateAsync catches every exception itself, so the discarded task never
    /// faults.
    /// </summary>
    private void OnRouteMissing(PosBridge.Route route) =>
        _ = EvaluateAsync(route == PosBridge.Route.Fiscal ? BridgeNeedTrigger.FiscalMissing : BridgeNeedTrigger.PrintMissing);

    /// <summary>Detach from the bridge. Keeps the registry entry, so the model can be resumed.</summary>
    public void Suspend() => _session.Bridge.RouteMissing -= OnRouteMissing;

    /// <summary>Re-attach to a kept model.</summary>
    public void Resume()
    {
        // Removing first keeps a Resume on an attached model from subscribing the handler twice.
        _session.Bridge.RouteMissing -= OnRouteMissing;
        _session.Bridge.RouteMissing += OnRouteMissing;
    }

    /// <summary>The model for a bridge — <c>null</c> when none has been created for it.</summary>
    public static BridgeInstallModel? For(PosBridge bridge) => Registry.TryGetValue(bridge, out var model) ? model : null;

    public BridgeInstallChannel Channel { get; }

    // ── What the two decline-state windows read ──

    public static string LinuxCommand => "sudo apt install garvora-bridge";

    /// <summary>True where the installer can install from within the app.</summary>
    public bool CanInstallInApp => _installer.CanInstallInApp;

    /// <summary>The brand's download page.</summary>
    public string DownloadPage => $"https://{_session.Auth.Sessions.Brand.Domain}/apps/bridge";

    private static string DeviceName => "DravaTra · " + Environment.MachineName;

    // ── The offer ──

    /// <summary>Evaluate whether to offer.</summary>
    public async Task EvaluateAsync(BridgeNeedTrigger trigger)
    {
        try
        {
            // && binds tighter than ||, so a busy install always returns here, while an offer
            // already open returns unless this is a pair visit.
            if (State.Value.Busy || Offer.Value != BridgeOfferReason.None && trigger != BridgeNeedTrigger.PairVisit) return;

            // The probe yields the local bridge's port, or null when nothing answers on this
            // machine.
            var local = await _session.Bridge.ProbeLocalAsync(_session.Life).ConfigureAwait(false) != null;

            // At startup, with no local bridge and the bundle requested, the bundled code is tried once before any offer.
            var loc = _session.CurrentLocation;
            if (!local && trigger == BridgeNeedTrigger.Startup && !_bundleTried && BundleRequested())
            {
                // Set before the install so a later startup or route-missing event neither tries
                // the bundle again nor counts as a first offer.
                _bundleTried = true;
                _shownThisRun = true;
                Offer.Value = BridgeOfferReason.Adopting;
                await InstallAsync().ConfigureAwait(false);
                return;
            }

            // The account's other bridges — only looked up when nothing answers locally and this isn't a pair visit.
            var account = local || trigger == BridgeNeedTrigger.PairVisit ? null : await AccountBridgesAsync().ConfigureAwait(false);

            var reason = BridgeNeed.Decide(new BridgeNeedInput(
                trigger,
                Local: local,
                Paired: _session.Bridge.Pair.Value != null,
                LocationId: loc?.Id,
                Country: loc?.Country,
                AccountBridges: account,
                DeviceName: Environment.MachineName,
                Snoozed: _snooze.IsSnoozed(loc?.Id, DateTimeOffset.UtcNow),
                ShownThisRun: _shownThisRun));

            if (reason == BridgeOfferReason.None) return;
            _shownThisRun = true;
            // A finished or failed earlier run is reset so the new offer opens from Idle; busy
            // states never get here.
            if (State.Value.Step is BridgeInstallStep.Done or BridgeInstallStep.Finish or BridgeInstallStep.Failed) State.Value = BridgeInstallState.Idle;
            Offer.Value = reason;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _session.Log.Warn("bridge-install", "evaluate: " + ex.Message);
        }
        catch (OperationCanceledException) { }
    }

    /// <summary>The account's bridges — cached for ten minutes, with an eight-second ceiling on the request.</summary>
    private async Task<IReadOnlyList<BridgeAccountEntry>?> AccountBridgesAsync()
    {
        // Only a successful lookup stamps _accountAt, so a failed one is retried on the next
        // evaluation. A list fetched at minute 0 is reused until minute 10.
        if (_accountAt is { } at && DateTimeOffset.UtcNow - at < TimeSpan.FromMinutes(10)) return _account;
        // Offline skips the request and leaves the cache untouched.
        if (!_session.CloudReachable()) return null;
        try
        {
            // Linked to the session's lifetime, so ending the session also cancels the request;
            // either way it returns null.
            using var cts = CancellationTokenSource.CreateLinkedTokenSource(_session.Life);
            cts.CancelAfter(TimeSpan.FromSeconds(8));
            var entries = BridgeSetup.AccountBridges(await _session.StaffApi.GetAsync("/bridge/account", cts.Token).ConfigureAwait(false));
            _account = entries;
            _accountAt = DateTimeOffset.UtcNow;
            return entries;
        }
        catch (Exception ex) when (ex is StaffApiException or OperationCanceledException or HttpRequestException) { return null; }
    }

    // ── The install ──

    /// <summary>The install. Never re-entered — a busy guard, and the UI disables the buttons that would.</summary>
    public async Task InstallAsync()
    {
        if (State.Value.Busy) return;
        // Cancels any earlier run still holding a token, so only the newest run can report.
        _run?.Cancel();
        var run = _run = CancellationTokenSource.CreateLinkedTokenSource(_session.Life);
        var loc = _session.CurrentLocation;
        var brand = _session.Auth.Sessions.Brand;
        // A retry after a DirectoryFull failure asks the installer to download again; State still
        // holds the previous run's failure at this point.
        var ports = new Ports(_session, _installer, brand.CdnBase, brand.Domain, _session.Locale, forceDownload: State.Value.Failure == BridgeInstallFailure.DirectoryFull);
        try
        {
            // Each step the flow reports is written straight to State, so the UI follows the flow
            // live.
            await new BridgeInstallFlow(ports).RunAsync(loc?.Id, loc?.DisplayName, DeviceName, s => State.Value = s, run.Token)
                .ConfigureAwait(false);
            // Paired — the bridge is up. Forget the snooze: declining once shouldn't silence the next need.
            if (State.Value.Step is BridgeInstallStep.Done or BridgeInstallStep.Finish)
            {
                _snooze.Clear(loc?.Id, DateTimeOffset.UtcNow);
                ForgetBundle();
                // Probe again so the session sees the bridge that is now running.
                await _session.Bridge.ProbeLocalAsync(_session.Life).ConfigureAwait(false);
            }
        }
        catch (OperationCanceledException) { State.Value = BridgeInstallState.Idle; }
        catch (Exception ex)
        {
            _session.Log.Warn("bridge-install", ex.Message);
            // Any other error is shown as a Discovery failure.
            State.Value = new BridgeInstallState(BridgeInstallStep.Failed, null, BridgeInstallFailure.Discovery, null);
        }
    }

    /// <summary>The same install flow, with the installer set to prefer an external install.</summary>
    public Task WaitExternalAsync()
    {
        if (State.Value.Busy) return Task.CompletedTask;
        // The flag stays set on the installer, so later installs from this model also prefer an
        // external install.
        _installer.PreferExternal = true;
        return InstallAsync();
    }

    // ── Snooze and close ──

    public void Snooze()
    {
        _snooze.Snooze(_session.CurrentLocation?.Id, DateTimeOffset.UtcNow);
        Close();
    }

    /// <summary>
    /// Hides the offer without snoozing it; only one offer is made per run either way.
    /// </summary>
    public void Close() => Offer.Value = BridgeOfferReason.None;

    /// <summary>The baked bundle's code is tried only when a marker file next to the app asks for it.</summary>
    private static bool BundleRequested()
    {
        // A marker that can't be checked counts as not requested.
        try { return File.Exists(Path.Combine(AppContext.BaseDirectory, "bundle-bridge.txt")); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { return false; }
    }

    /// <summary>A finished install removes the bundle marker, so a later start doesn't adopt again.</summary>
    private static void ForgetBundle()
    {
        try { File.Delete(Path.Combine(AppContext.BaseDirectory, "bundle-bridge.txt")); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
    }

    /// <summary>The install channel for this machine: Linux, a packaged Windows app, or a plain Windows install.</summary>
    private static BridgeInstallChannel DetectChannel()
    {
        if (OperatingSystem.IsLinux()) return BridgeInstallChannel.Linux;
        if (!WindowsPackage.IsPackaged()) return BridgeInstallChannel.WindowsCdn;
        return BridgeInstallChannel.WindowsStore;
    }

    // ── App-side install ports ──

    private sealed class Ports(
        PosSession session,
        IBridgeInstaller installer,
        string cdnBase,
        string brand,
        string locale,
        bool forceDownload) : IBridgeInstallPorts
    {
        public Task<int?> ProbeAsync(CancellationToken ct) => session.Bridge.ProbeLocalAsync(ct);

        public Task<BridgeInstallerResult> InstallAsync(Action<BridgeInstallState> report, CancellationToken ct) =>
            installer.InstallAsync(new BridgeInstallRequest(cdnBase, brand, locale, forceDownload), report, ct);

        public Task<string?> LinksAsync(int port, CancellationToken ct) => BridgeLoopback.GetAsync(port, "/links", ct);

        public Task<(int Status, string? Body)> RedeemAsync(int port, string code, string name, CancellationToken ct) =>
            BridgeLoopback.PostAsync(port, "/links/redeem", new JsonObject { ["code"] = code, ["name"] = name }, ct);

        public async Task<(PairCodeResult Status, string? Code)> MintCodeAsync(string? locationId, string name, CancellationToken ct)
        {
            try
            {
                var code = BridgeSetup.PairCode(await session.StaffApi.PostAsync("/bridge/pair-code",
                    BridgeInstallFlow.MintBody(locationId, name), ct).ConfigureAwait(false));
                // A reply with no code counts as Unexpected; only StaffApiException is mapped, and
                // other errors propagate to the flow.
                return code != null
                    ? (PairCodeResult.Minted, code)
                    : (PairCodeResult.Unexpected, null);
            }
            catch (StaffApiException ex) { return (BridgeInstallFlow.ClassifyMintError(ex.Status), null); }
        }

        public Task DelayAsync(TimeSpan delay, CancellationToken ct) => Task.Delay(delay, ct);
    }
}

/// <summary>One install's request — what an <see cref="IBridgeInstaller"/> needs to place the file and hand it the catalog.</summary>
public sealed record BridgeInstallRequest(string CdnBase, string BrandDomain, string Locale, bool ForceDownload);
