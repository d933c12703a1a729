using System.Text.Json;
using System.Text.Json.Nodes;
using DravaTra.Sync;
using Garvora.Auth.Session;
using Garvora.Core.Json;
using Garvora.Core.Staff;
using Garvora.Core.Storage;
using Garvora.Sync;

namespace DravaTra.Hall.Waitlist;

/// <summary>
/// A location's walk-in queue: read from <c>users/{owner}/locations/{loc}/waitlist.json</c> (the
/// cloud, else the local copy); entries are saved online only, through <c>POST {ApiBase}/waitlist</c>.
/// </summary>
public sealed class WaitlistRepository(IS3Storing storage, SessionManager sessions, HttpClient? http = null)
{
    private static readonly HttpClient Shared = new() { Timeout = TimeSpan.FromSeconds(20) };
    private readonly StaffApi _api = new(http ?? Shared, ct => Task.FromResult(sessions.Brand.ApiBase), sessions.CurrentIdTokenAsync);

    public static string FileOf(string locationId) => "locations/" + locationId + "/waitlist.json";

    public Task<CopyRead<WaitlistFile>> ReadAsync(string locationId, CancellationToken ct = default) =>
        PosCanonRead.ReadOwnerFileAsync(storage, sessions, FileOf(locationId), new WaitlistFile(),
            t => JsonSerializer.Deserialize<WaitlistFile>(t, GarvoraJson.Options) ?? new WaitlistFile(), null, ct);

    /// <summary>Saves the entry as a whole; the server's copy comes back (the sent one when it answers without it).</summary>
    public async Task<WaitlistEntry> SaveAsync(string locationId, WaitlistEntry entry, CancellationToken ct = default)
    {
        var body = new JsonObject { ["locationId"] = locationId, ["entry"] = JsonSerializer.SerializeToNode(entry, GarvoraJson.Options) };
        var reply = await _api.PostAsync("/waitlist", body, ct).ConfigureAwait(false);
        return reply?["entry"]?.Deserialize<WaitlistEntry>(GarvoraJson.Options) ?? entry;
    }
}
