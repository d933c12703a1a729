using System.Text.Json;
using Garvora.Platform;

namespace DravaTra.Autonomy;

/// <summary>A person of the station's bundle: who, the shown name, added on this register only, an administrator, and the PIN's PBKDF2-SHA256 hash (null while no PIN is set).</summary>
public sealed record StationPerson(string Kind, string Id, string Name, bool Local = false, bool Admin = false,
    string? PinSalt = null, string? PinHash = null, int PinIterations = 0, bool Revoked = false)
{
    public Person Person => new(Kind, Id);
}

/// <summary>The data bundle the cloud issued to the station: version, issue time, expiry, the time it must sync by (Unix seconds), the offline days allowed and the roster.</summary>
public sealed record StationBundle(long Version, long IssuedAt, long Exp, long SyncUntil, int AutonomyDays, IReadOnlyList<StationPerson> People);

/// <summary>Wrong PINs of one person in a row, the last one's time, and the lock's end (Unix seconds).</summary>
public sealed record PinFailures(int Count, long LastSec, long UntilSec);

/// <summary>All the station keeps between runs: its registration, bundle, delegations, PIN failures and the last trusted time.</summary>
public sealed record StationRecord
{
    public string? StationId { get; init; }
    public string? LocationId { get; init; }
    public string? Label { get; init; }
    public bool Revoked { get; init; }
    public StationBundle? Bundle { get; init; }
    public IReadOnlyList<string> Delegations { get; init; } = [];
    public IReadOnlyDictionary<string, PinFailures> Failures { get; init; } = new Dictionary<string, PinFailures>();
    /// <summary>The latest time the station saw from the cloud or confirmed by hand (Unix seconds).</summary>
    public long TrustedAtSec { get; init; }
    public string? TimeConfirmedBy { get; init; }
}

/// <summary>Keeps the station's record as JSON in the OS secret store under one name.</summary>
public sealed class SecretPosStationStore(ISecretStore secrets, string name)
{
    /// <summary>The stored record; null when none is stored or it cannot be read.</summary>
    public StationRecord? Read()
    {
        var json = secrets.Read(name);
        if (string.IsNullOrEmpty(json)) return null;
        try { return JsonSerializer.Deserialize<StationRecord>(json); }
        catch (JsonException) { return null; }
    }

    public void Write(StationRecord? record) => secrets.Write(name, record is null ? null : JsonSerializer.Serialize(record));
}
