using System.Security.Cryptography;
using System.Text;
using Garvora.Auth.Session;
using Garvora.Core.Support;
using Garvora.Sync;
using Garvora.Sync.Autonomy;

namespace DravaTra.Autonomy;

/// <summary>Who holds the offline till now, and since when (Unix seconds).</summary>
public sealed record StationSession(Person Person, string Name, long SinceSec);

/// <summary>
/// The station's readiness for offline work: registered, device revoked, key lost, the bundle's
/// version, expiry and sync deadline (Unix seconds), the offline days allowed, why the clock is
/// doubted (empty when it is not), the roster size, its administrators and the delegated people.
/// </summary>
public sealed record StationReadiness(bool Provisioned, bool DeviceRevoked, bool KeyLost, long? BundleVersion,
    long? BundleExp, long? BundleSyncUntil, int? AutonomyDays, string ClockUncertain, int People,
    IReadOnlyList<string> Admins, IReadOnlyList<string> Delegated);

/// <summary>
/// This register as an offline station: its registration and data bundle (kept in the secret
/// store), its device key, and the till's PIN unlock with a pause after three wrong PINs and a
/// lock after five. Commands made while it is active are signed with the device key.
/// </summary>
public sealed class PosStation(SecretPosStationStore store, PosKeyring keyring, Func<long>? clock = null) : ILanStation
{
    public const int PinLength = 4, TriesBeforeWait = 3, TriesBeforeLock = 5;
    public const long WaitSec = 30, LockSec = 15 * 60, ClockSlackSec = 5 * 60;

    private readonly object _gate = new();
    private StationRecord _record = store.Read() ?? new StationRecord();
    private long Now => clock?.Invoke() ?? DateTimeOffset.UtcNow.ToUnixTimeSeconds();

    /// <summary>Raised after every unlock, lock and change of the stored record.</summary>
    public event Action? Changed;

    /// <summary>The person the till is unlocked for; null while locked.</summary>
    public StationSession? Session { get; private set; }

    public bool Provisioned => _record.StationId is not null;
    public string? StationId => _record.StationId;
    public long? BundleVersion => _record.Bundle?.Version;

    /// <summary>The device key; null while the station is not registered or the key is gone.</summary>
    public IStationKey? DeviceKey() => Provisioned ? keyring.Device() : null;

    public StationReadiness Readiness()
    {
        var r = _record;
        var b = r.Bundle;
        var people = b?.People.Where(p => !p.Revoked).ToList() ?? [];
        return new StationReadiness(Provisioned, r.Revoked, Provisioned && keyring.Device() is null, b?.Version, b?.Exp,
            b?.SyncUntil, b?.AutonomyDays, ClockStatus(), people.Count,
            people.Where(p => p.Admin).Select(p => p.Name).ToList(),
            people.Where(p => r.Delegations.Contains(p.Person.Key)).Select(p => p.Name).ToList());
    }

    /// <summary>The roster the till can be unlocked for, by name.</summary>
    public IReadOnlyList<PosOperator> Operators() =>
        (_record.Bundle?.People ?? []).Where(p => !p.Revoked)
            .Select(p => new PosOperator(p.Person, p.Name, p.Local, p.PinHash is not null))
            .OrderBy(o => o.Name, StringComparer.CurrentCultureIgnoreCase).ToList();

    /// <summary>Empty while the clock is believable; <c>behind</c> when it reads earlier than a time the station already trusted.</summary>
    public string ClockStatus() => _record.TrustedAtSec > 0 && Now < _record.TrustedAtSec - ClockSlackSec ? "behind" : "";

    /// <summary>
    /// An administrator (or a delegated person) on the till vouches for the device clock. Throws
    /// <see cref="PosStationException"/> with code <c>locked</c> or <c>delegation_not_granted</c>.
    /// </summary>
    public void ConfirmTime(string reason)
    {
        var s = Session ?? throw new PosStationException("the till is locked") { Code = "locked" };
        var person = _record.Bundle?.People.FirstOrDefault(p => p.Person == s.Person);
        if (person is not { Admin: true } && !_record.Delegations.Contains(s.Person.Key))
            throw new PosStationException("no delegation for " + s.Person.Key) { Code = "delegation_not_granted" };
        Save(r => r with { TrustedAtSec = Now, TimeConfirmedBy = s.Person.Key + ":" + reason });
    }

    /// <summary>Tries <paramref name="pin"/> for <paramref name="person"/>; on success the till is theirs.</summary>
    public PosUnlockResult Unlock(Person person, string pin)
    {
        var now = Now;
        PosUnlockResult result;
        lock (_gate)
        {
            var r = _record;
            var b = r.Bundle;
            var who = b?.People.FirstOrDefault(p => p.Person == person);
            r.Failures.TryGetValue(person.Key, out var failed);
            if (!Provisioned) return new PosUnlockResult.Refused("not_provisioned");
            if (r.Revoked || who is null || who.Revoked) return new PosUnlockResult.Refused("revoked");
            if (pin.Length != PinLength || !pin.All(char.IsAsciiDigit)) return new PosUnlockResult.Refused("pin_format");
            if (ClockStatus().Length > 0 || (b is not null && now < b.IssuedAt - ClockSlackSec)) return new PosUnlockResult.Refused("not_yet");
            if (b is null || now > b.Exp) return new PosUnlockResult.Refused("expired");
            if (who.PinHash is null || who.PinSalt is null) return new PosUnlockResult.Refused("pin_not_set");
            if (failed is not null && failed.UntilSec > now)
                return failed.Count >= TriesBeforeLock ? new PosUnlockResult.LockedOut(failed.UntilSec) : new PosUnlockResult.Wait(failed.UntilSec);
            var failures = new Dictionary<string, PinFailures>(r.Failures);
            if (PinMatches(who, pin))
            {
                failures.Remove(person.Key);
                Session = new StationSession(person, who.Name, now);
                _record = r with { Failures = failures, TrustedAtSec = Math.Max(r.TrustedAtSec, now) };
                result = new PosUnlockResult.Ok(person);
            }
            else
            {
                var count = (failed?.Count ?? 0) + 1;
                var until = count >= TriesBeforeLock ? now + LockSec : count >= TriesBeforeWait ? now + WaitSec : 0;
                failures[person.Key] = new PinFailures(count, now, until);
                _record = r with { Failures = failures };
                result = count >= TriesBeforeLock ? new PosUnlockResult.LockedOut(until)
                    : count >= TriesBeforeWait ? new PosUnlockResult.Wait(until)
                    : new PosUnlockResult.WrongPin(TriesBeforeWait - count);
            }
            store.Write(_record);
        }
        Changed?.Invoke();
        return result;
    }

    /// <summary>Locks the till: the next person unlocks with their PIN.</summary>
    public void Lock()
    {
        if (Session is null) return;
        Session = null;
        Changed?.Invoke();
    }

    /// <summary>A PBKDF2-SHA256 hash of a PIN, as bundles carry it (base64).</summary>
    public static string HashPin(string pin, byte[] salt, int iterations) =>
        Convert.ToBase64String(Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(pin), salt, iterations, HashAlgorithmName.SHA256, 32));

    private static bool PinMatches(StationPerson p, string pin)
    {
        try
        {
            var want = Convert.FromBase64String(p.PinHash!);
            var got = Convert.FromBase64String(HashPin(pin, Convert.FromBase64String(p.PinSalt!), Math.Max(1, p.PinIterations)));
            return CryptographicOperations.FixedTimeEquals(want, got);
        }
        catch (FormatException) { return false; }
    }

    /// <summary>A new device key for a registration; the old one is replaced.</summary>
    public IStationKey NewDeviceKey() => keyring.Renew();

    /// <summary>The cloud registered this station for <paramref name="locationId"/>; an earlier bundle and delegations go.</summary>
    public void Registered(string stationId, string locationId, string label, long serverNowSec)
    {
        Session = null;
        Save(r => new StationRecord { StationId = stationId, LocationId = locationId, Label = label, TrustedAtSec = Math.Max(r.TrustedAtSec, serverNowSec) });
    }

    /// <summary>
    /// Installs a bundle from the cloud. A bundle older than the installed one is a rollback and is
    /// refused (answer <c>rollback</c>); the same version is <c>unchanged</c>; null when installed.
    /// </summary>
    public string? Install(StationBundle bundle, long serverNowSec)
    {
        if (_record.Bundle is { } old && bundle.Version < old.Version) return "rollback";
        if (_record.Bundle is { } same && bundle.Version == same.Version) return "unchanged";
        Save(r => r with { Bundle = bundle, TrustedAtSec = Math.Max(r.TrustedAtSec, serverNowSec) });
        if (Session is { } s && bundle.People.FirstOrDefault(p => p.Person == s.Person) is null or { Revoked: true }) Lock();
        return null;
    }

    /// <summary>The cloud says this device was revoked: the till locks and stays locked.</summary>
    public void MarkRevoked()
    {
        Session = null;
        Save(r => r with { Revoked = true });
    }

    public void AddDelegation(string personKey) =>
        Save(r => r.Delegations.Contains(personKey) ? r : r with { Delegations = [.. r.Delegations, personKey] });

    /// <summary>
    /// The command's signed version-2 envelope (JCS bytes signed ES256 with the device key, the
    /// signature in <c>sig</c>); null when the station cannot sign.
    /// </summary>
    public string? Sign(CommandRecord command)
    {
        if (_record.Revoked || DeviceKey() is not { } key) return null;
        var envelope = new Dictionary<string, object?>(StringComparer.Ordinal)
        {
            ["v"] = 2L, ["op"] = command.OperationId, ["type"] = command.Type, ["route"] = command.Route,
            ["entity"] = command.Entity, ["payload"] = StrictJson.Parse(command.PayloadJson),
            ["actor"] = Session?.Person.Key ?? command.Actor, ["station"] = _record.StationId, ["at"] = command.CreatedAtMs,
        };
        envelope["sig"] = B64u.Encode(key.SignEs256(Jcs.Canonical(envelope)));
        return Jcs.CanonicalString(envelope);
    }

    private void Save(Func<StationRecord, StationRecord> change)
    {
        lock (_gate)
        {
            _record = change(_record);
            store.Write(_record);
        }
        Changed?.Invoke();
    }
}
