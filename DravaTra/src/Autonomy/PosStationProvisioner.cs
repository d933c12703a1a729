using System.Text.Json;
using System.Text.Json.Nodes;
using Garvora.Core.Support;
using Garvora.Sync.Autonomy;

namespace DravaTra.Autonomy;

/// <summary>How a bundle refresh ended: installed (with its version), or the cloud's or the station's refusal code (<c>rollback</c>, <c>unchanged</c>, <c>revoked</c>, …).</summary>
public sealed record BundleRefresh(bool Installed, long BundleVersion, string? Code);

/// <summary>
/// Registers the station with the cloud, fetches its data bundle and records delegations. Every
/// request after the registration is signed with the device key (ES256 over the JCS bytes, the
/// brand's domain as audience).
/// </summary>
public sealed class PosStationProvisioner(PosStationCloudClient cloud, PosStation station)
{
    private static readonly JsonSerializerOptions Web = new(JsonSerializerDefaults.Web);

    /// <summary>Registers this register for <paramref name="locationId"/> under a fresh device key.</summary>
    public async Task RegisterAsync(string circuit, string domain, string locationId, string installationId, string label, CancellationToken ct = default)
    {
        var key = station.NewDeviceKey();
        var body = new JsonObject
        {
            ["circuit"] = circuit, ["domain"] = domain, ["locationId"] = locationId, ["installationId"] = installationId,
            ["label"] = label, ["jwk"] = JsonSerializer.SerializeToNode(key.Jwk.ToMap()), ["at"] = Now(),
        };
        var reply = await cloud.PostAsync("/autonomy/stations", Signed(body, key), ct).ConfigureAwait(false);
        var id = (string?)reply["stationId"] ?? throw new StationCloudException(502, "no_station_id");
        station.Registered(id, locationId, label, (long?)reply["now"] ?? Now());
    }

    /// <summary>Asks the cloud for a newer bundle and installs it; an older one is refused as a rollback.</summary>
    public async Task<BundleRefresh> RefreshBundleAsync(CancellationToken ct = default)
    {
        var (id, key) = Ready();
        var reply = await cloud.PostAsync("/autonomy/bundle",
            Signed(new JsonObject { ["stationId"] = id, ["have"] = station.BundleVersion ?? 0, ["at"] = Now() }, key), ct).ConfigureAwait(false);
        var code = (string?)reply["code"];
        if (code is "revoked" or "device_revoked") station.MarkRevoked();
        if (code is not null || reply["bundle"] is not JsonObject b) return new BundleRefresh(false, station.BundleVersion ?? 0, code ?? "no_bundle");
        var bundle = b.Deserialize<StationBundle>(Web) ?? throw new StationCloudException(502, "bad_bundle");
        var refused = station.Install(bundle, (long?)reply["now"] ?? Now());
        return new BundleRefresh(refused is null, refused is null ? bundle.Version : station.BundleVersion ?? 0, refused);
    }

    /// <summary>Delegates this register to <paramref name="personKey"/> (<c>kind:id</c>) so they may act as its administrator offline.</summary>
    public async Task RegisterDelegationAsync(string personKey, CancellationToken ct = default)
    {
        var (id, key) = Ready();
        await cloud.PostAsync("/autonomy/delegations",
            Signed(new JsonObject { ["stationId"] = id, ["person"] = personKey, ["at"] = Now() }, key), ct).ConfigureAwait(false);
        station.AddDelegation(personKey);
    }

    private (string Id, IStationKey Key) Ready()
    {
        if (station.StationId is not { } id) throw new PosStationException("not provisioned") { Code = "not_provisioned" };
        return (id, station.DeviceKey() ?? throw new PosStationException("device key lost") { Code = "key_lost" });
    }

    private JsonObject Signed(JsonObject body, IStationKey key)
    {
        body["aud"] = cloud.Domain;
        body["sig"] = B64u.Encode(key.SignEs256(Jcs.Canonical(body)));
        return body;
    }

    private static long Now() => DateTimeOffset.UtcNow.ToUnixTimeSeconds();
}
