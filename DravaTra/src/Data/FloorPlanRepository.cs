using System.Text.Json;
using System.Text.Json.Nodes;
using DravaTra.Sync;
using Garvora.Auth.Session;
using Garvora.Core.Json;
using Garvora.Core.Models;
using Garvora.Core.Storage;
using Garvora.Core.Support;

namespace DravaTra.Data;

/// <summary>The account's floor plans by location id (<c>users/{owner}/floorplan.json</c>: location id → <c>{"halls":[…]}</c>).</summary>
public sealed class FloorPlanRepository(IS3Storing storage, SessionManager sessions, ICoreLog? log = null)
{
    public const string File = "floorplan.json";

    /// <summary>Every location's plan; empty when the account has none. Throws when neither the cloud nor a copy is there.</summary>
    public async Task<IReadOnlyDictionary<string, LocationFloorPlan>> FetchFloorPlanAsync(CancellationToken ct = default)
    {
        var read = await PosCanonRead.ReadOwnerFileAsync<IReadOnlyDictionary<string, LocationFloorPlan>>(
            storage, sessions, File, new Dictionary<string, LocationFloorPlan>(), Parse, null, ct).ConfigureAwait(false);
        log?.Info("hall", $"floor plans: {read.State} {read.Value?.Count}");
        return read.Value ?? throw read.Error ?? new IOException(File + " unavailable");
    }

    public static IReadOnlyDictionary<string, LocationFloorPlan> Parse(string text)
    {
        var map = new Dictionary<string, LocationFloorPlan>(StringComparer.Ordinal);
        if (JsonNode.Parse(text) is not JsonObject o) return map;
        foreach (var (loc, plan) in o)
            if (plan is JsonObject p && p.Deserialize<LocationFloorPlan>(GarvoraJson.Options) is { } parsed) map[loc] = parsed;
        return map;
    }
}
