using DravaTra.Autonomy;
using Garvora.Auth.Session;
using Garvora.Core.Net;
using Garvora.Core.Session;
using Garvora.Platform;

namespace DravaTra.Offline;

/// <summary>What the register starts into: the sign-in screen, the cloud session, or the offline station under PIN.</summary>
public enum PosStart { SignIn, Cloud, Station }

/// <summary>The account a register works for: the brand (its domain), the owner account and the person (<c>sub</c>).</summary>
public sealed record PosStationAccount(string Brand, string OwnerId, string? Sub);

/// <summary>A short look at the station: registered, revoked, key lost, the bundle's expiry (Unix seconds) and why the clock is doubted (empty when it is not).</summary>
public sealed record PosStationProbe(bool Provisioned, bool Revoked, bool KeyLost, long? BundleExp, string ClockUncertain)
{
    /// <summary>True when the station may carry the till at <paramref name="nowSec"/>.</summary>
    public bool ValidAt(long nowSec) => Provisioned && !Revoked && !KeyLost && BundleExp > nowSec && ClockUncertain.Length == 0;
}

/// <summary>
/// Decides the start: signed in means the cloud; a dormant account (the cloud refused the session
/// but the identity was kept) with a valid station means station mode; anything else the sign-in
/// screen.
/// </summary>
public static class PosStationMode
{
    /// <summary>The secret-store name of the station's record.</summary>
    public const string StationSecret = "pos-station";

    /// <summary>Whether a registered, not revoked station is kept on this device (the identity then survives a revoked session).</summary>
    public static bool HasProvisionedStation(ISecretStore secrets) =>
        new SecretPosStationStore(secrets, StationSecret).Read() is { StationId: not null, Revoked: false };

    /// <summary>The signed-in account; null while signed out or when the cloud cannot say.</summary>
    public static async Task<PosStationAccount?> CurrentAccountAsync(SessionManager sessions)
    {
        if (!await sessions.IsSignedInAsync().ConfigureAwait(false)) return null;
        try
        {
            var owner = await sessions.CurrentOwnerIdAsync().ConfigureAwait(false);
            return new PosStationAccount(sessions.Brand.Domain, owner, Jwt.Claim(sessions.LastKnownIdToken, "sub"));
        }
        catch (Exception ex) when (ex is not OperationCanceledException) { return null; }
    }

    /// <summary>The account kept after the cloud refused the session; null while signed in or when no identity was kept.</summary>
    public static async Task<PosStationAccount?> DormantAccountAsync(SessionManager sessions)
    {
        if (await sessions.IsSignedInAsync().ConfigureAwait(false) || sessions.LastKnownIdToken is not { Length: > 0 } token) return null;
        var sub = Jwt.Claim(token, "sub");
        var owner = SessionClaims.OwnerId(token) ?? sub;
        return owner is null ? null : new PosStationAccount(sessions.Brand.Domain, owner, sub);
    }

    /// <summary>The station's state for the start decision; null without a station or when it cannot be read.</summary>
    public static PosStationProbe? Probe(PosStation? station)
    {
        if (station is null) return null;
        try
        {
            var r = station.Readiness();
            return new PosStationProbe(r.Provisioned, r.DeviceRevoked, r.KeyLost, r.BundleExp, r.ClockUncertain);
        }
        catch (Exception ex) when (ex is not OperationCanceledException) { return null; }
    }

    public static PosStart Decide(bool signedIn, PosStationAccount? dormant, PosStationProbe? probe, long nowSec) =>
        signedIn ? PosStart.Cloud
        : dormant is not null && probe is not null && probe.ValidAt(nowSec) ? PosStart.Station
        : PosStart.SignIn;
}
