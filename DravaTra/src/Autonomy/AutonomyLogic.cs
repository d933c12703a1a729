/*
 * Maps station outcomes to cashier-facing wording from AutonomyTexts. ErrorText sorts an exception
 * by its arms in order: a cloud 401 becomes the sign-in text before any other cloud error is sent
 * on to Refusal. Station codes also go through Refusal, network and timeout failures get the
 * network text, and anything else gets the generic text with its message. Refusal turns unknown
 * codes into the generic text, with "?" for null. Names supplies the no-PIN list that
 * ReadinessLines puts on the readiness card. UnlockError words PIN-pad results and returns null on
 * success.
 */
using Garvora.Core.Support;
using Garvora.Sync.Autonomy;

namespace DravaTra.Autonomy;

/// <summary>The offline station's rules for words: errors, refusals, the readiness card and PIN answers.</summary>
public static class AutonomyLogic
{
    /// <summary>The cashier's text for a failed station operation.</summary>
    public static string ErrorText(Exception ex, AutonomyTexts t) => ex switch
    {
        StationCloudException { Status: 401 } => t.ErrNotSignedIn,
        StationCloudException c => Refusal(c.Message, t),
        PosStationException { Code: { } code } => Refusal(code, t),
        PosStationException p => p.Message,
        HttpRequestException or TimeoutException or TaskCanceledException => t.ErrNetwork,
        _ => t.ErrGeneric(ex.Message),
    };

    /// <summary>The text of a station or cloud refusal code.</summary>
    public static string Refusal(string? code, AutonomyTexts t) => code switch
    {
        "autonomy_disabled" => t.ErrAutonomyDisabled,
        "provision_required" => t.ErrProvisionRequired,
        "not_provisioned" => t.ErrNotProvisioned,
        "delegation_right" or "forbidden" => t.ErrDelegationRight,
        "delegation_not_granted" => t.ErrDelegationNotGranted,
        "challenge_failed" or "bad_signature" => t.ErrChallenge,
        "key_in_use" => t.ErrKeyInUse,
        "retired" => t.ErrRetired,
        "not_signed_in" => t.ErrNotSignedIn,
        "key_lost" => t.KeyLost,
        "revoked" or "device_revoked" => t.DeviceRevoked,
        _ => t.ErrGeneric(code ?? "?"),
    };

    /// <summary>Names of the roster's people who have no PIN yet (the id when the name is blank).</summary>
    public static IReadOnlyList<string> Names(IReadOnlyList<PosOperator> roster) =>
        roster.Where(o => !o.PinReady).Select(o => o.Name.Length == 0 ? o.Person.Id : o.Name).ToList();

    /// <summary>The readiness card's lines, worst first within each topic.</summary>
    public static IEnumerable<AutonomyLine> ReadinessLines(StationReadiness r, IReadOnlyList<string> noPin, string? clock,
        long nowSec, AutonomyTexts t, Func<long, string> date)
    {
        // An unprovisioned station yields one Bad line and nothing more; no other topic is
        // reported.
        if (!r.Provisioned) { yield return new(t.ProvisionedNo, AutonomyTone.Bad); yield break; }
        yield return new(t.ProvisionedYes, AutonomyTone.Success);
        if (r.DeviceRevoked) yield return new(t.DeviceRevoked, AutonomyTone.Error);
        if (r.KeyLost) yield return new(t.KeyLost, AutonomyTone.Error);
        // Both the version and the expiry must be present; if either is missing, it reads as no
        // offline data. Data expiring exactly at nowSec counts as expired.
        if (r.BundleVersion is not { } version || r.BundleExp is not { } exp) yield return new(t.BundleNone, AutonomyTone.Warning);
        else if (exp <= nowSec) yield return new(t.BundleExpired(date(exp)), AutonomyTone.Error);
        else yield return new(t.BundleUntil(version, date(exp)), AutonomyTone.Success);
        if (r.AutonomyDays is { } days) yield return new(t.AutonomyDays(days), AutonomyTone.Success);
        // The remaining-time line appears only while the sync deadline is still ahead.
        if (r.BundleSyncUntil is { } until && until > nowSec)
        {
            // Whole days by integer division. For example, 129,600 s left gives 1 (Success), while
            // 43,200 s gives 0 (Warning).
            var left = (until - nowSec) / 86_400;
            yield return new(t.AutonomyLeft(left), left < 1 ? AutonomyTone.Warning : AutonomyTone.Success);
        }
        // An empty roster warns, and the PIN line after it is then skipped, since there is nobody
        // to check.
        yield return new(t.PeopleCount(r.People), r.People == 0 ? AutonomyTone.Warning : AutonomyTone.Success);
        if (r.People > 0)
            yield return noPin.Count > 0 ? new(t.NeedsPin(string.Join(", ", noPin)), AutonomyTone.Warning) : new(t.AllPinsReady, AutonomyTone.Success);
        // Direct admins and delegated ones are merged; Distinct keeps a name found in both lists
        // only once.
        var admins = r.Admins.Concat(r.Delegated).Distinct().ToList();
        // An empty argument leaves the {names} placeholder blank in the missing-delegation text.
        yield return admins.Count > 0 ? new(t.CanDelegate(string.Join(", ", admins)), AutonomyTone.Success) : new(t.DelegationMissing(""), AutonomyTone.Warning);
        // A non-empty clock value is the distrust reason; it comes last and as an Error.
        if (!string.IsNullOrEmpty(clock)) yield return new(t.ClockDistrust(clock), AutonomyTone.Error);
    }

    /// <summary>The PIN pad's error for an unlock result; null on success.</summary>
    public static string? UnlockError(PosUnlockResult result, long nowSec, AutonomyTexts t, Func<long, string> time) => result switch
    {
        PosUnlockResult.Ok => null,
        PosUnlockResult.WrongPin => t.WrongPin,
        PosUnlockResult.Wait w => t.WaitSeconds(Math.Max(1, w.UntilSec - nowSec)),
        PosUnlockResult.LockedOut l => t.LockedUntil(time(l.UntilSec)),
        PosUnlockResult.Refused { Reason: "pin_not_set" } => t.RefusedPinNotSet,
        PosUnlockResult.Refused { Reason: "revoked" } => t.RefusedRevoked,
        PosUnlockResult.Refused { Reason: "expired" } => t.RefusedExpired,
        PosUnlockResult.Refused { Reason: "not_yet" } => t.RefusedNotYet,
        PosUnlockResult.Refused { Reason: "pin_format" } => t.RefusedPinFormat,
        PosUnlockResult.Refused { Reason: "not_provisioned" } => t.ErrNotProvisioned,
        _ => t.RefusedOther,
    };
}
