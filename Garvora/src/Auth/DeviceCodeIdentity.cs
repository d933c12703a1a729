using System.Text.Json.Nodes;

namespace Garvora.Auth;

/// <summary>The workspace and location a device code was approved for (null parts were not chosen).</summary>
public sealed record DeviceCodeIdentity(string? WorkspaceId, string? LocationId)
{
    public static DeviceCodeIdentity? From(JsonObject? device) => device is null ? null
        : new DeviceCodeIdentity(device["workspaceId"]?.GetValue<string>(), device["locationId"]?.GetValue<string>());
}
