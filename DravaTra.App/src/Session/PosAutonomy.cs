using System;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Garvora.Auth;
using Garvora.Core.Config;
using Garvora.Core.Support;
using Garvora.Device;
using DravaTra.Autonomy;
using DravaTra.App.Strings;
using DravaTra.Offline;
using Garvora.Sync.Autonomy;

namespace DravaTra.App.Session;

/// <summary>Picked operator and PIN so far (Stage 8.0).</summary>
public sealed record PosAutonomyUi
{
    public bool Busy { get; init; }
    public string? Message { get; init; }
    public string? Error { get; init; }
    public PosOperator? Picked { get; init; }
    public string Pin { get; init; } = "";
    public string? PinError { get; init; }
}

/// <summary>
/// Self-sufficiency of the desk (Stage 8.0): the station, its pairing renewal,
/// unlock/lock of the offline till.
/// </summary>
public sealed class PosAutonomy : IAsyncDisposable
{
    // The one words table, shared with the station card and the no-network wall.
    private static readonly AutonomyTexts Texts =
        new(new PosText(k => PosAppStrings.Table[k]));

    // The offline outlook's words come from the app's table too.
    private static readonly PosText AppText = new(k => PosAppStrings.Table[k]);

    private readonly AuthServices _auth;
    private readonly ICoreLog _log;
    private readonly string _installationId;
    private readonly HttpClient _http = new() { Timeout = TimeSpan.FromSeconds(30) };
    // Whether this install holds a live signed-in identity.
    private bool _sessionLive;

    public StateCell<PosAutonomyUi> Ui { get; } = new(new PosAutonomyUi());

    /// <summary>The active station — provisioned, keyed and not revoked.</summary>
    public PosStation? Active
    {
        get
        {
            var st = Station;
            // Provisioned alone is not enough: a station with no device key or a revoked device
            // counts as absent, so Signer yields null.
            return st is not null && st.Provisioned && st.DeviceKey() is not null && !st.Readiness().DeviceRevoked ? st : null;
        }
    }

    /// <summary>The pairing's one signer, riding the active station.</summary>
    public PosStationCommandSigner Signer() => new(() => Active);

    private PosAutonomy(AuthServices auth, PosStation? station, string installationId, ICoreLog log)
    {
        _auth = auth;
        _installationId = installationId;
        _log = log;
        Station = station;
        // Only a station present at construction is hooked. Station never changes afterwards, so
        // this one subscription covers its lifetime.
        if (station is not null) station.Changed += () => Changed?.Invoke();   // every unlock/lock repaints
        // The pairing's own renewal: born here, stopped with the session.
        Renewer = new BundleRenewer(
            facts: Facts,
            renew: RenewInBackgroundAsync,
            online: () => Online?.Invoke() ?? false,
            liveSession: SessionLiveAsync);
        // Renewer state changes repaint through the same Changed event as unlock and lock.
        Renewer.Changed += () => Changed?.Invoke();
    }

    /// <summary>The pairing's automatic renewal.</summary>
    public BundleRenewer Renewer { get; }

    /// <summary>Whether the pad has a line right now — the shell's answer, wired once.</summary>
    public Func<bool>? Online { get; set; }

    /// <summary>The drive's time left, supplied by the shell.</summary>
    public Func<StorageOutlook>? Storage { get; set; }

    /// <summary>The queue's state, supplied by the shell.</summary>
    public Func<DrainView>? Drain { get; set; }

    /// <summary>Switches the pairing renewal on (a no-op without a station).</summary>
    public void StartAutoRenew()
    {
        // Without a station there is nothing to renew, so the renewer is never started.
        if (Station is null) return;
        Renewer.Start();
    }

    /// <summary>Wakes the renewal, e.g. after a sign-in.</summary>
    public void KickRenew() => Renewer.Kick();

    private BundleFacts? Facts()
    {
        var st = Station;
        if (st is null) return null;
        try
        {
            var r = st.Readiness();
            return new BundleFacts(r.Provisioned, r.DeviceRevoked, r.KeyLost,
                r.BundleVersion, r.BundleExp, r.BundleSyncUntil, r.AutonomyDays);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // A failing readiness read yields null facts, which the renewer and the outlook get in
            // place of a crash.
            _log.Warn("autonomy", "готовность для продления: " + ex.Message);
            return null;
        }
    }

    // Whether this install holds a live signed-in identity; a failed check counts as not signed in.
    private async ValueTask<bool> SessionLiveAsync()
    {
        // Cached so that Readiness can show the last known sign-in state without awaiting. A
        // failed check is stored as false.
        try { _sessionLive = await _auth.Sessions.IsSignedInAsync().ConfigureAwait(false); }
        catch (Exception ex) when (ex is not OperationCanceledException)
        { _sessionLive = false; }
        return _sessionLive;
    }

    /// <summary>One background renewal of the bundle; without a sign-in token nothing is asked.</summary>
    private async Task<(RenewOutcome, string?)> RenewInBackgroundAsync(CancellationToken ct)
    {
        var st = Station;
        if (st is null) return (RenewOutcome.Other, "no station");
        string? token;
        try { token = await _auth.Sessions.CurrentIdTokenAsync().ConfigureAwait(false); }
        catch (Exception) { token = null; }

        // Ask only with proof in hand.
        if (string.IsNullOrEmpty(token)) return (RenewOutcome.NoSession, null);
        try
        {
            var res = await Provisioner(st).RefreshBundleAsync(ct).ConfigureAwait(false);
            if (res.Installed)
            {
                _log.Info("autonomy", "пачка продлена сама: версия " + res.BundleVersion);
                return (RenewOutcome.Renewed, null);
            }
            // A rollback is kept apart from other codes so the renewer can apply its own rule to
            // it.
            if (res.Code == "rollback") return (RenewOutcome.Rollback, null);
            return (RenewOutcome.Other, res.Code);
        }
        catch (StationCloudException o) when (o.Status == 401) { return (RenewOutcome.NoSession, null); }   // the sign-in has lapsed
        catch (Exception ex) when (ex is not OperationCanceledException)
        { _log.Warn("autonomy", "фоновое продление пачки: " + ex.Message); return (RenewOutcome.Other, AutonomyLogic.ErrorText(ex, Texts)); }
    }

    public PosStation? Station { get; }

    public event Action? Changed;

    /// <summary>Test seam. On Windows the production station key store is the CNG-backed one.</summary>
    public static Func<IStationKeyStore?>? KeyStore { get; set; }

    public static PosAutonomy Create(AuthServices auth, string installationId, ICoreLog log)
    {
        PosStation? station = null;
        try
        {
            // On Windows the station key is the CNG-backed store. A shell that cannot reach a store gets none.
            var keys = KeyStore?.Invoke() ?? (OperatingSystem.IsWindows() ? new CngStationKeys() : null);
            if (keys is not null)
                station = new PosStation(new SecretPosStationStore(auth.Secrets, "pos-station"), new PosKeyring(keys, installationId));
        }
        catch (Exception ex) { log.Warn("autonomy", "станция кассы недоступна: " + ex.Message); }
        return new PosAutonomy(auth, station, installationId, log);
    }

    /// <summary>
    /// A new provisioner and client are built per call over the shared HttpClient. Brand, API base
    /// and token are read lazily on each request.
    /// </summary>
    private PosStationProvisioner Provisioner(PosStation st)
        => new(new PosStationCloudClient(_http,
            () => ValueTask.FromResult(_auth.Sessions.Brand.ApiBase),
            () => _auth.Sessions.Brand.Domain,
            async () =>
            {
                try { return await _auth.Sessions.CurrentIdTokenAsync().ConfigureAwait(false); }
                catch (Exception) { return null; }
            }), st);

    /// <summary>
    /// First-run provisioning: register this station for the location, then fetch the bundle once.
    /// </summary>
    public Task RegisterAsync(string locationId, string label) => RunAsync(async st =>
    {
        if (string.IsNullOrEmpty(locationId)) return PosAppStrings.AutonomyNoLocation;
        var brand = _auth.Sessions.Brand;
        // Any circuit other than Yc maps to the aws value.
        var circuit = brand.Circuit == BrandCircuit.Yc ? "garvora:yc" : "garvora:aws";
        var p = Provisioner(st);
        await p.RegisterAsync(circuit, brand.Domain, locationId, _installationId, label).ConfigureAwait(false);
        // Registration already succeeded here, so a bundle that is not installed only shortens the
        // message.
        var res = await p.RefreshBundleAsync().ConfigureAwait(false);  // a missing bundle is not fatal here
        if (res.Installed) Renewer.NoteManual(RenewOutcome.Renewed);
        return res.Installed ? PosAppStrings.AutonomyRegistered + " · " + PosAppStrings.AutonomyBundleDone(res.BundleVersion) : PosAppStrings.AutonomyRegistered;
    });

    /// <summary>
    /// Delegate this device for the signed-in staff member.
    /// </summary>
    public Task DelegationAsync(string sub) => RunAsync(async st =>
    {
        if (string.IsNullOrEmpty(sub)) return PosAppStrings.AutonomyErrNotSignedIn;
        var person = new Person("staff", sub);
        await Provisioner(st).RegisterDelegationAsync(person.Key).ConfigureAwait(false);
        return PosAppStrings.AutonomyDelegationDone;
    });

    /// <summary>Renew the pairing now.</summary>
    public Task RefreshAsync() => RunAsync(async st =>
    {
        var res = await Provisioner(st).RefreshBundleAsync().ConfigureAwait(false);
        if (res.Installed) Renewer.NoteManual(RenewOutcome.Renewed);
        if (res.Installed) return PosAppStrings.AutonomyBundleDone(res.BundleVersion);
        // A rollback answer from a manual refresh is reported to the renewer just as a background
        // one would be. The UI shows "unchanged" instead of an error.
        if (res.Code == "rollback") Renewer.NoteManual(RenewOutcome.Rollback);        // a manual attempt arms the rule too
        if (res.Code == "rollback") return PosAppStrings.AutonomyBundleUnchanged;
        // Any other refusal code becomes an error, which RunAsync turns into the Error text.
        throw new PosStationException(PosAppStrings.AutonomyErrBundle(res.Code));
    });

    private async Task RunAsync(Func<PosStation, Task<string>> work)
    {
        var st = Station;
        if (st is null)
        { Ui.Value = Ui.Value with { Error = PosAppStrings.AutonomyErrUnavailable, Message = null }; return; }
        // The Busy check is not atomic with the gate wait below, so two calls made at once from
        // different threads could both pass it. The gate is what keeps a manual run and a
        // background renewal from overlapping.
        if (Ui.Value.Busy) return;                    // one operation at a time
        Ui.Value = Ui.Value with { Busy = true, Error = null, Message = null };
        // The renewer's gate is shared with the background renewal.
        await Renewer.Gate.WaitAsync().ConfigureAwait(false);
        try
        {
            // The work runs on the thread pool, so the UI thread is never blocked by the
            // provisioner's network calls. Ui.Value is therefore written from a pool thread.
            var msg = await Task.Run(() => work(st)).ConfigureAwait(false);
            Ui.Value = Ui.Value with { Busy = false, Message = msg };
        }
        catch (Exception ex)
        { _log.Warn("autonomy", "подготовка кассы: " + ex.Message);
            Ui.Value = Ui.Value with { Busy = false, Error = AutonomyLogic.ErrorText(ex, Texts) }; }
        finally { Renewer.Gate.Release(); }
        // Raised after every run that reaches the gate, success or failure, so the card repaints
        // with the new readiness.
        Changed?.Invoke();
    }

    public void Pick(PosOperator op) => Ui.Value = Ui.Value with { Picked = op, Pin = "", PinError = null, Message = null, Error = null };

    public void Digit(char d)
    {
        var s = Ui.Value;
        // The PIN is capped at four ASCII digits, and typing is ignored until an operator is
        // picked.
        if (s.Picked is null || s.Pin.Length >= 4 || !char.IsAsciiDigit(d)) return;
        Ui.Value = s with { Pin = s.Pin + d, PinError = null };
    }

    public void Backspace()
    {
        var s = Ui.Value;
        if (s.Pin.Length > 0) Ui.Value = s with { Pin = s.Pin[..^1], PinError = null };
    }

    /// <summary>Try the picked operator with the typed code; on success the till is theirs.</summary>
    public void Submit()
    {
        var s = Ui.Value;
        // Only an exactly four-digit PIN is submitted. Shorter input is silently ignored.
        if (Station is not { } st || s.Picked is not { } op || s.Pin.Length != 4) return;
        var res = st.Unlock(op.Person, s.Pin);
        // On success the picker resets for the next person. On failure the picked operator stays,
        // and only the PIN is cleared and the reason shown.
        Ui.Value = res is PosUnlockResult.Ok
            ? s with { Picked = null, Pin = "", PinError = null, Message = null }
            : s with { Pin = "",
                PinError = AutonomyLogic.UnlockError(res, DateTimeOffset.UtcNow.ToUnixTimeSeconds(), Texts, Time) };
    }

    // The local clock reading, as the words table's time parameter wants it.
    private static string Time(long sec) => DateTimeOffset.FromUnixTimeSeconds(sec).ToLocalTime().ToString("HH:mm", System.Globalization.CultureInfo.InvariantCulture);

    private static string Date(long sec) => DateTimeOffset.FromUnixTimeSeconds(sec).ToLocalTime().ToString("d", System.Globalization.CultureInfo.CurrentCulture);

    public void Lock() => Station?.Lock();

    /// <summary>Confirm the device clock as an admin check.</summary>
    public void ConfirmTime()
    {
        if (Station is not { } st) return;
        try
        {
            st.ConfirmTime("admin_check");
            Ui.Value = Ui.Value with { Message = PosAppStrings.AutonomyClockConfirmed, Error = null };
        }
        catch (PosStationException ex)
        {
            // These two codes both mean an admin must act, so they share one message. Any other
            // code goes through the general refusal text.
            Ui.Value = Ui.Value with { Error = ex.Code is "delegation_not_granted" or "locked"
                ? PosAppStrings.AutonomyClockNeedAdmin : AutonomyLogic.Refusal(ex.Code, Texts) };
        }
    }

    /// <summary>Readiness lines for the card, followed by the offline outlook.</summary>
    public System.Collections.Generic.IReadOnlyList<AutonomyLine> Readiness()
    {
        if (Station is not { } st) return new[] { new AutonomyLine(Texts.ErrUnavailable, AutonomyTone.Bad) };
        var r = st.Readiness();
        var names = AutonomyLogic.Names(st.Operators());
        var lines = AutonomyLogic.ReadinessLines(r, names, st.ClockStatus(),
            DateTimeOffset.UtcNow.ToUnixTimeSeconds(), Texts, Date).ToList();
        // The drive and queue inputs are gathered before the outlook lines are built.
        StorageOutlook? drive = null;
        DrainView? queue = null;
        // The shell callbacks are guarded so that a failing drive or queue probe only drops its
        // part of the outlook, not the whole card.
        try { drive = Storage?.Invoke(); }
        catch (Exception ex) when (ex is not OperationCanceledException) { _log.Warn("autonomy", "прогноз места: " + ex.Message); }
        try { queue = Drain?.Invoke(); }
        catch (Exception ex) when (ex is not OperationCanceledException) { _log.Warn("autonomy", "ход досылки: " + ex.Message); }
        // The outlook works in milliseconds while the formatters take seconds. For example,
        // 1700000000123 ms is formatted as 1700000000 s.
        lines.AddRange(OfflineOutlook.Lines(Facts(), Renewer.State, _sessionLive, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), drive, queue,
            AppText,
            ms => Date(ms / 1000),
            ms => Stamp(ms / 1000)));
        return lines;
    }

    // The stored moment's own spelling: date and short time.
    private static string Stamp(long sec) => DateTimeOffset.FromUnixTimeSeconds(sec).ToLocalTime().ToString("g", System.Globalization.CultureInfo.CurrentCulture);

    public async ValueTask DisposeAsync()
    {
        // The renewer is stopped before the HttpClient is disposed, so that no background renewal
        // is left using a disposed client.
        await Renewer.DisposeAsync().ConfigureAwait(false);
        _http.Dispose();
    }
}
