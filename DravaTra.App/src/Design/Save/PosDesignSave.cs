using System.Text.Json.Nodes;
using DravaTra.Design.Model;

namespace DravaTra.App.Design.Save;

/// <summary>
/// Reads the workspaces of a location's view-settings file for design mode: the raw workspace map, the
/// device's own profile in it, and whether the board that profile was made from has moved on since.
/// </summary>
public static class PosDesignSave
{
    /// <summary>The <c>workspaces</c> object of the file (id → workspace); null for an older file without one.</summary>
    public static JsonObject? WorkspacesRaw(JsonObject file) => file["workspaces"] as JsonObject;

    /// <summary>The id of the workspace that is <paramref name="deviceId"/>'s own profile (<c>deviceProfile.deviceId</c>); null when it has none.</summary>
    public static string? DeviceProfileId(JsonObject? file, string? deviceId)
    {
        if (file is null || deviceId is null || WorkspacesRaw(file) is not { } raw) return null;
        foreach (var (id, node) in raw)
            if (node is JsonObject ws && PosDesignJson.Str(ws["deviceProfile"]?["deviceId"]) == deviceId) return id;
        return null;
    }

    /// <summary>
    /// The device's profile, the board it was made from (<c>basedOn.workspaceId</c>, when that board still exists),
    /// and whether that board changed after the profile was made: its <c>rev</c> is past the <c>basedOn.rev</c>
    /// the profile recorded, or, without revisions, its <c>updatedAt</c> is later than <c>basedOn.at</c>.
    /// </summary>
    public static PosDesignSaveStatus Status(JsonObject? file, PosDesignContext ctx)
    {
        var profileId = DeviceProfileId(file, ctx.DeviceId);
        if (profileId is null || WorkspacesRaw(file!) is not { } raw || raw[profileId] is not JsonObject profile)
            return new PosDesignSaveStatus(null, null, false);
        var based = profile["basedOn"] as JsonObject;
        var sourceId = PosDesignJson.Str(based?["workspaceId"]);
        if (sourceId is null || raw[sourceId] is not JsonObject source) return new PosDesignSaveStatus(profileId, null, false);
        bool ahead = PosDesignJson.Int(based?["rev"]) is { } seen && PosDesignJson.Int(source["rev"]) is { } now
            ? now > seen
            : PosDesignJson.ParseTime(PosDesignJson.Str(source["updatedAt"])) is { } changed
              && PosDesignJson.ParseTime(PosDesignJson.Str(based?["at"])) is { } made && changed > made;
        return new PosDesignSaveStatus(profileId, sourceId, ahead);
    }
}

/// <summary>The device's own profile (null without one), the board it came from, and whether that board is ahead of it.</summary>
public sealed record PosDesignSaveStatus(string? ProfileId, string? SourceId, bool SourceAhead);
