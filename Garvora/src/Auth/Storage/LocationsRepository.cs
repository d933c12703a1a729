using System.Text.Json.Nodes;
using Garvora.Auth.Session;
using Garvora.Core.Json;
using Garvora.Core.Models;
using Garvora.Core.Net;
using Garvora.Core.Storage;

namespace Garvora.Auth.Storage;

/// <summary>
/// The account's locations (<c>users/{owner}/locations.json</c>) as this person may see them. Each
/// fetch declares the person's access from the ID token (<c>custom:role</c>, <c>custom:locations</c>)
/// to <see cref="StaffScope"/> and leaves out the locations it does not permit.
/// </summary>
public sealed class LocationsRepository(IS3Storing storage, SessionManager sessions, StaffScope scope)
{
    public const string File = "locations.json";

    private volatile bool _lastFailed;

    public async Task<IReadOnlyList<LocationInfo>> FetchAsync(CancellationToken ct = default)
    {
        IReadOnlyList<LocationInfo> all;
        try { all = await OwnerFiles.ReadAsync(storage, sessions, File, Parse, [], ct).ConfigureAwait(false); }
        catch (Exception) when (!ct.IsCancellationRequested) { _lastFailed = true; throw; }
        _lastFailed = false;
        var token = sessions.LastKnownIdToken;
        scope.Observe(Jwt.Claim(token, "sub"), Jwt.Claim(token, "custom:role") ?? "owner", DeclaredLocations(Jwt.Claim(token, "custom:locations")));
        return all.Where(l => scope.Last?.Permits(l.Id) != false).ToList();
    }

    /// <summary>
    /// Why a list of <paramref name="count"/> locations is empty: not empty; the last fetch failed; or the person has
    /// no locations.
    /// </summary>
    public Garvora.Core.Staff.StaffLocationsEmpty EmptyReason(int count) =>
        count > 0 ? Garvora.Core.Staff.StaffLocationsEmpty.None
        : _lastFailed ? Garvora.Core.Staff.StaffLocationsEmpty.ListFailed
        : Garvora.Core.Staff.StaffLocationsEmpty.NoLocations;

    /// <summary>The file: an array of locations or <c>{"locations":[…]}</c>; entries without an id are dropped.</summary>
    public static IReadOnlyList<LocationInfo> Parse(string text)
    {
        var node = JsonNode.Parse(text);
        var list = node as JsonArray ?? (node as JsonObject)?["locations"] as JsonArray ?? [];
        return list.OfType<JsonObject>().Select(o => GarvoraJson.Deserialize<LocationInfo>(o.ToJsonString()))
            .OfType<LocationInfo>().Where(l => l.Id.Length > 0).ToList();
    }

    /// <summary>The claim as a JSON array or a comma list; null when not declared.</summary>
    private static IReadOnlyList<string>? DeclaredLocations(string? claim)
    {
        if (string.IsNullOrWhiteSpace(claim)) return null;
        try
        {
            if (JsonNode.Parse(claim) is JsonArray a) return a.Select(n => n?.ToString() ?? "").Where(s => s.Length > 0).ToList();
        }
        catch (System.Text.Json.JsonException) { }
        return claim.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
    }
}
