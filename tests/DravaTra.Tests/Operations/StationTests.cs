/*
 * Covers the offline station: registering with the local cloud API server, installing bundles that
 * list the staff who can unlock it, PIN unlock with pauses and lockout, command signing, and the
 * bundle renewal schedule. Every station is rebuilt over the same secret store directory and the
 * same in-memory key store, so a second instance reads what the first one saved. Station time
 * comes from the mutable _now field in seconds, which the tests move forward or back.
 */
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using DravaTra.Autonomy;
using DravaTra.Offline;
using DravaTra.Stubs.CloudApi;
using Garvora.Core.Support;
using Garvora.Platform;
using Garvora.Sync;
using Garvora.Sync.Autonomy;

namespace DravaTra.Tests.Operations;

/// <summary>The offline station: registration and bundle, PIN unlock, signed commands, the start decision and the renewal rules.</summary>
public sealed class StationTests : IAsyncLifetime
{
    private readonly string _dir = Directory.CreateTempSubdirectory("station-").FullName;
    /// <summary>
    /// Station time in seconds, read through a delegate so tests can move it.
    /// </summary>
    private long _now = 1_800_000_000;
    private CloudApiServer _cloud = null!;

    public async Task InitializeAsync() => _cloud = await CloudApiServer.StartAsync();

    public async Task DisposeAsync() => await _cloud.DisposeAsync();

    /// <summary>Device keys in memory (the register keeps them in Windows CNG).</summary>
    private sealed class MemoryKeys : IStationKeyStore
    {
        /// <summary>
        /// Keys are kept by name, so every station sharing this store gets the same device key back
        /// from Open.
        /// </summary>
        public Dictionary<string, ECDsa> Keys { get; } = [];
        public IStationKey? Open(string name) => Keys.TryGetValue(name, out var k) ? new Key(k) : null;
        /// <summary>
        /// Create replaces any key already under that name with a new P-256 key.
        /// </summary>
        public IStationKey Create(string name) => new Key(Keys[name] = ECDsa.Create(ECCurve.NamedCurves.nistP256));

        private sealed class Key(ECDsa ec) : IStationKey
        {
            /// <summary>
            /// The public point's x and y, base64url-encoded, form the JWK.
            /// </summary>
            public EcJwk Jwk => new(B64u.Encode(ec.ExportParameters(false).Q.X), B64u.Encode(ec.ExportParameters(false).Q.Y));
            /// <summary>
            /// ES256 signatures use the fixed 64-byte r-then-s form rather than DER.
            /// </summary>
            public byte[] SignEs256(byte[] data) => ec.SignData(data, HashAlgorithmName.SHA256, DSASignatureFormat.IeeeP1363FixedFieldConcatenation);
        }
    }

    private readonly MemoryKeys _keys = new();
    /// <summary>
    /// Each read returns a new store object over the same directory, so it sees what earlier
    /// stations wrote.
    /// </summary>
    private ISecretStore Secrets => new DpapiSecretStore(Path.Combine(_dir, "secrets"), "test");

    /// <summary>
    /// Calling this twice gives two stations with the same persisted secrets and keys.
    /// </summary>
    private (PosStation, PosStationProvisioner) Open()
    {
        var station = new PosStation(new SecretPosStationStore(Secrets, PosStationMode.StationSecret), new PosKeyring(_keys, "inst-1"), () => _now);
        var cloud = new PosStationCloudClient(new HttpClient(), () => ValueTask.FromResult(_cloud.ApiBase), () => "brand.example",
            () => Task.FromResult<string?>("id-token"));
        return (station, new PosStationProvisioner(cloud, station));
    }

    private JsonObject Bundle(long version)
    {
        // Every bundle gets a fresh salt. Only s1 gets a PIN hash, at 1000 iterations, so s2 has
        // no PIN.
        var salt = RandomNumberGenerator.GetBytes(16);
        return new JsonObject
        {
            ["version"] = version, ["issuedAt"] = _now - 60, ["exp"] = _now + 5 * 86_400, ["syncUntil"] = _now + 3 * 86_400, ["autonomyDays"] = 5,
            ["people"] = new JsonArray(
                new JsonObject { ["kind"] = "staff", ["id"] = "s1", ["name"] = "Anna", ["admin"] = true, ["pinSalt"] = Convert.ToBase64String(salt),
                    ["pinHash"] = PosStation.HashPin("1234", salt, 1000), ["pinIterations"] = 1000 },
                new JsonObject { ["kind"] = "staff", ["id"] = "s2", ["name"] = "Boris" }),
        };
    }

    [Fact]
    public async Task Station_registers_installs_its_bundle_refuses_a_rollback_and_carries_a_dormant_account()
    {
        var (station, prov) = Open();
        await prov.RegisterAsync("garvora:aws", "brand.example", "L1", "inst-1", "Till 1");
        _cloud.Bundle = Bundle(7);
        // Version 7 installs; the later bundle with version 5 is refused as a rollback, and 7
        // stays installed.
        Assert.Equal(new BundleRefresh(true, 7, null), await prov.RefreshBundleAsync());
        _cloud.Bundle = Bundle(5);
        Assert.Equal(new BundleRefresh(false, 7, "rollback"), await prov.RefreshBundleAsync());
        await prov.RegisterDelegationAsync("staff:s2");
        Assert.Contains(_cloud.Calls, c => c.Call == "POST /autonomy/stations" && JsonNode.Parse(c.Body)!["sig"] is not null);

        // A fresh station over the same stored secrets and keys reads the installed bundle's
        // people back.
        var again = new PosStation(new SecretPosStationStore(Secrets, PosStationMode.StationSecret), new PosKeyring(_keys, "inst-1"), () => _now);
        Assert.Equal(["Anna", "Boris"], again.Operators().Select(o => o.Name));
        Assert.True(PosStationMode.HasProvisionedStation(Secrets));
        var probe = PosStationMode.Probe(again)!;
        var dormant = new PosStationAccount("brand.example", "own-1", "s1");
        // Offline with a dormant account and a probe, the station starts. Six days later, past the
        // 5-day expiry, it asks for sign-in. Online with nothing stored, it goes to the cloud.
        Assert.Equal(PosStart.Station, PosStationMode.Decide(false, dormant, probe, _now));
        Assert.Equal(PosStart.SignIn, PosStationMode.Decide(false, dormant, probe, _now + 6 * 86_400));
        Assert.Equal(PosStart.Cloud, PosStationMode.Decide(true, null, null, _now));

        var texts = new AutonomyTexts(PosText.En);
        // Readiness warns about the operator without a PIN and lists both operators as able to
        // delegate.
        var lines = AutonomyLogic.ReadinessLines(again.Readiness(), AutonomyLogic.Names(again.Operators()), again.ClockStatus(), _now, texts, s => s.ToString()).ToList();
        Assert.Contains(lines, l => l.Text == texts.NeedsPin("Boris") && l.Tone == AutonomyTone.Warning);
        Assert.Contains(lines, l => l.Text == texts.CanDelegate("Anna, Boris"));
    }

    [Fact]
    public async Task Pin_unlock_pauses_after_three_wrong_pins_and_locks_after_five()
    {
        var (station, prov) = Open();
        await prov.RegisterAsync("garvora:aws", "brand.example", "L1", "inst-1", "Till 1");
        _cloud.Bundle = Bundle(1);
        await prov.RefreshBundleAsync();
        var anna = new Person("staff", "s1");

        Assert.Equal(new PosUnlockResult.Refused("pin_format"), station.Unlock(anna, "12a4"));
        Assert.Equal(new PosUnlockResult.Refused("pin_not_set"), station.Unlock(new Person("staff", "s2"), "1234"));
        // Wrong PINs count down the remaining tries, 2 then 1, and the third wrong PIN starts a
        // 30-second wait.
        Assert.Equal(new PosUnlockResult.WrongPin(2), station.Unlock(anna, "0000"));
        Assert.Equal(new PosUnlockResult.WrongPin(1), station.Unlock(anna, "0000"));
        Assert.Equal(new PosUnlockResult.Wait(_now + 30), station.Unlock(anna, "0000"));
        Assert.IsType<PosUnlockResult.Wait>(station.Unlock(anna, "1234")); // the right PIN waits too
        // After the first wait, a fourth wrong PIN starts another wait.
        _now += 31;
        Assert.IsType<PosUnlockResult.Wait>(station.Unlock(anna, "0000"));
        // The fifth wrong PIN locks the station for LockSec from now.
        _now += 31;
        var locked = Assert.IsType<PosUnlockResult.LockedOut>(station.Unlock(anna, "0000"));
        Assert.Equal(_now + PosStation.LockSec, locked.UntilSec);
        Assert.Equal("Too many attempts: locked until T", AutonomyLogic.UnlockError(locked, _now, new AutonomyTexts(PosText.En), _ => "T"));

        // Just after the lock ends, the right PIN unlocks and opens a session.
        _now = locked.UntilSec + 1;
        Assert.IsType<PosUnlockResult.Ok>(station.Unlock(anna, "1234"));
        Assert.Equal("Anna", station.Session!.Name);
        // Confirming the time records a trusted clock point; the status stays empty while the
        // clock is not behind it.
        station.ConfirmTime("admin_check");
        Assert.Equal("", station.ClockStatus());
        _now -= 3600; // the clock went back an hour behind a time the station trusted
        Assert.Equal("behind", station.ClockStatus());
        // With the clock behind, unlock is refused as not_yet, even with the right PIN.
        Assert.Equal(new PosUnlockResult.Refused("not_yet"), station.Unlock(anna, "1234"));
    }

    [Fact]
    public async Task Commands_made_on_the_station_carry_a_signature_of_its_device_key()
    {
        var (station, prov) = Open();
        // The signer reaches the station through a delegate, so it sees a registration that
        // happens later.
        var signer = new PosStationCommandSigner(() => station);
        var command = new CommandRecord { OperationId = "op1", Type = "order.pay", Route = "signal:order", PayloadJson = """{"amount":5}""", CreatedAtMs = 1 };
        Assert.Null(signer.SignEnvelope(command)); // not registered yet

        await prov.RegisterAsync("garvora:aws", "brand.example", "L1", "inst-1", "Till 1");
        var envelope = signer.SignEnvelope(command)!;
        Assert.True(V2Wire.LooksLike(envelope));
        // To verify, the sig member is removed and the rest is canonicalised; the signature must
        // check against the device key's public JWK.
        var map = (Dictionary<string, object?>)StrictJson.Parse(envelope)!;
        var sig = System.Buffers.Text.Base64Url.DecodeFromChars((string)map["sig"]!);
        map.Remove("sig");
        var key = ECDsa.Create(EcKeys.PublicKey(station.DeviceKey()!.Jwk));
        Assert.True(key.VerifyData(Jcs.Canonical(map), sig, HashAlgorithmName.SHA256, DSASignatureFormat.IeeeP1363FixedFieldConcatenation));
    }

    [Fact]
    public void Renewal_is_due_near_the_sync_deadline_backs_off_and_holds_after_a_rollback()
    {
        // Renewer times are in milliseconds while bundle deadlines are in seconds, hence now /
        // 1000.
        const long day = BundleRenewer.Day;
        var now = 100 * day;
        // Expiry is 5 days out and the sync deadline 3 days out; the last renewal was half a day
        // ago, so nothing is due yet.
        var facts = new BundleFacts(true, false, false, 3, now / 1000 + 5 * 86_400, now / 1000 + 3 * 86_400, 4);
        var fresh = new RenewerState(RenewOutcome.Renewed, LastRenewedMs: now - day / 2);
        Assert.False(BundleRenewer.Due(facts, fresh, now));
        Assert.True(BundleRenewer.Due(facts with { BundleSyncUntil = now / 1000 + 86_400 }, fresh, now)); // within half the offline days
        // A revoked device is not due, even with an empty renewer state.
        Assert.False(BundleRenewer.Due(facts with { DeviceRevoked = true }, new RenewerState(), now));

        // Failures back off: the next try is 5 minutes out after one failure and 10 minutes out
        // after two.
        var failed = BundleRenewer.Next(new RenewerState(), RenewOutcome.Other, "boom", now);
        var twice = BundleRenewer.Next(failed, RenewOutcome.Other, "boom", now);
        Assert.Equal((now + 5 * BundleRenewer.Minute, now + 10 * BundleRenewer.Minute), (failed.NextAtMs, twice.NextAtMs));
        // A rollback holds renewal for RollbackHoldMs: one millisecond short of the hold it is not
        // due, and at exactly the hold it is.
        var rollback = BundleRenewer.Next(twice, RenewOutcome.Rollback, null, now);
        Assert.False(BundleRenewer.Due(facts, rollback, now + BundleRenewer.RollbackHoldMs - 1));
        Assert.True(BundleRenewer.Due(facts, rollback, now + BundleRenewer.RollbackHoldMs));
    }
}
