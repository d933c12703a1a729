using System.Text.Json;
using System.Text.Json.Nodes;
using Garvora.Auth.Session;
using Garvora.Core.Json;
using Garvora.Core.Staff;
using Garvora.Core.Storage;
using Garvora.Sync;

namespace DravaTra.Data;

/// <summary>
/// The location's registers list: read from <c>users/{owner}/locations/{loc}/registers.json</c>;
/// the register's own report and its changes go to <c>POST {ApiBase}/pos/registers/{action}</c>.
/// </summary>
public sealed class PosRegistersRepository(IS3Storing storage, SessionManager sessions, HttpClient? http = null)
{
    private static readonly HttpClient Shared = new() { Timeout = TimeSpan.FromSeconds(20) };
    private readonly StaffApi _api = new(http ?? Shared, ct => Task.FromResult(sessions.Brand.ApiBase), sessions.CurrentIdTokenAsync);

    public static string FileOf(string locationId) => "locations/" + locationId + "/registers.json";

    /// <summary>The document's text from the cloud; null when the cloud has none or cannot be reached.</summary>
    public async Task<string?> ReadAsync(string locationId, CancellationToken ct = default)
    {
        var owner = await sessions.CurrentOwnerIdAsync(ct).ConfigureAwait(false);
        var read = await CanonRead.ReadAsync(storage, sessions.Brand.DataBucket, "users/" + owner + "/" + FileOf(locationId), null, ct).ConfigureAwait(false);
        return read.State == CopyState.Ok ? read.Text : null;
    }

    /// <summary>Sends <paramref name="action"/> (<c>report</c>, <c>screen-diag</c>, <c>return</c>, <c>ack-lock</c>) for this register.</summary>
    public Task<JsonNode?> WriteAsync(string locationId, string deviceId, string action, JsonObject body, CancellationToken ct = default)
    {
        body["locationId"] = locationId;
        body["deviceId"] = deviceId;
        return _api.PostAsync("/pos/registers/" + action, body, ct);
    }

    /// <summary>The register's self report as the list stores it.</summary>
    public static JsonObject ReportOf(PosRegisterSelf self) => new()
    {
        ["name"] = self.Title, ["autonomy"] = self.Autonomy, ["holder"] = self.Holder, ["device"] = self.Report?.DeepClone(),
        ["workspaces"] = self.Kept is null ? null : JsonSerializer.SerializeToNode(self.Kept, GarvoraJson.Options),
        ["settings"] = self.Settings, ["update"] = self.Update?.DeepClone(),
    };
}
