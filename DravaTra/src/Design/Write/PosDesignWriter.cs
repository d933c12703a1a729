using System.Globalization;
using System.Net;
using System.Text.Json;
using System.Text.Json.Nodes;
using DravaTra.Design.Model;
using DravaTra.Design.Session;
using Garvora.Core.Storage;

namespace DravaTra.Design.Write;

/// <summary>
/// Writes screen designs into a location's settings file: the file is read from the data bucket, the change is worked
/// out against what it holds now (a workspace changed since the edit began is a conflict), and the change goes to the
/// cloud as a <c>pos.settings.patch</c> frame on the socket, <c>workspaces</c> merged by id (null removes one).
/// Also the device-profile actions: take another device's profile, drop this device's own, copy one, take its source.
/// </summary>
public sealed class PosDesignWriter(IS3Storing storage, Func<string> bucket, Func<string, CancellationToken, Task<bool>>? send,
    TimeProvider? time, Action<string, int>? applied, PosDesignHistoryWriter? history)
{
    /// <summary>How many workspaces a location may hold, device profiles included.</summary>
    public const int MaxWorkspaces = 20;

    private readonly TimeProvider _time = time ?? TimeProvider.System;

    /// <summary>
    /// Writes <paramref name="draft"/> to where it is bound (<c>device</c>: this device's own profile, made from the
    /// edited workspace when it has none; else the workspace itself). When the workspace moved on in the cloud, the
    /// <paramref name="resolution"/> decides: none is a conflict, <c>mine</c> writes over the revision
    /// <paramref name="requestRev"/> the person saw, <c>theirs</c> drops the draft, <c>copy</c> writes a new workspace.
    /// </summary>
    public async Task<PosDesignWrite> SaveAsync(string key, PosDesignDraft draft, PosDesignContext ctx, PosDesignActor actor,
        string? resolution, int? requestRev, CancellationToken ct)
    {
        var (file, failure) = await ReadAsync(key, ct).ConfigureAwait(false);
        if (file is null) return failure!;
        var patch = new JsonObject();
        var raw = Workspaces(file, patch);
        if (raw[draft.Workspace] is not JsonObject source) return new PosDesignWrite(PosDesignSaveKind.Conflict, Reason: "gone", Workspace: draft.Workspace);
        var cloudRev = PosDesignJson.Int(source["rev"]) ?? 0;
        var targetId = draft.Workspace;
        var target = source;
        if (draft.SavedTarget == "device" && ctx.DeviceId is { } device && ProfileOf(raw, device) != draft.Workspace)
        {
            targetId = ProfileOf(raw, device) ?? NewId(raw, "device-" + Slug(device));
            target = Profile(source, draft.Workspace, raw[targetId] as JsonObject, device, ctx);
        }
        if (draft.BaseRev is { } baseRev && baseRev != cloudRev)
        {
            switch (resolution)
            {
                case "theirs":
                    return new PosDesignWrite(PosDesignSaveKind.Discarded, CloudRev: cloudRev, Workspace: draft.Workspace);
                case "mine" when requestRev == cloudRev:
                    break;
                case "copy":
                    targetId = NewId(raw, Slug(draft.Workspace) + "-copy");
                    target = (JsonObject)source.DeepClone();
                    target.Remove("deviceProfile");
                    target["name"] = PosDesignJson.TakeCodePoints((PosDesignJson.Str(source["name"]) ?? draft.Workspace) + " (2)", 40);
                    target["basedOn"] = new JsonObject { ["workspaceId"] = draft.Workspace, ["rev"] = cloudRev };
                    break;
                default:
                    return new PosDesignWrite(PosDesignSaveKind.Conflict, Reason: "rev", CloudRev: cloudRev, Workspace: draft.Workspace);
            }
        }
        if (raw[targetId] is null && raw.Count >= MaxWorkspaces) return new PosDesignWrite(PosDesignSaveKind.Rejected, Code: "limit");
        var result = PosDesignOps.Apply(target, draft.Part, draft.Ops, file["appearance"] as JsonObject, ctx);
        if (result.Error is { } error) return new PosDesignWrite(PosDesignSaveKind.Rejected, Code: error.Code, Op: error.Op, Workspace: targetId);
        var written = Stamp(result.Workspace, targetId, PosDesignJson.Int(raw[targetId]?["rev"]) ?? 0, actor, ctx);
        Set(patch, "workspaces", targetId, written);
        return await WriteAsync(key, draft.LocationId, file, patch, targetId, draft.Ops.Count, "save", actor, ctx, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// A device-profile action on this device (<paramref name="ctx"/>): <c>transferProfile</c> takes profile
    /// <paramref name="arg"/> of another device as this one's, <c>revertProfile</c> drops this device's own profile,
    /// <c>takeSource</c> makes it the workspace it was made from again, <c>copyProfile</c> copies profile
    /// <paramref name="arg"/> into it.
    /// </summary>
    public async Task<PosDesignWrite> ProfileActionAsync(string key, string locationId, string kind, string? arg, PosDesignContext ctx,
        PosDesignActor actor, CancellationToken ct)
    {
        if (ctx.DeviceId is not { } device) return new PosDesignWrite(PosDesignSaveKind.Rejected, Code: "notSupported");
        var (file, failure) = await ReadAsync(key, ct).ConfigureAwait(false);
        if (file is null) return failure!;
        var patch = new JsonObject();
        var raw = Workspaces(file, patch);
        var own = ProfileOf(raw, device);
        string? touched;
        switch (kind)
        {
            case "revertProfile" when own is not null:
                Set(patch, "workspaces", own, null);
                Set(patch, "workspaceRouting", "byDevice", new JsonObject { [device] = null });
                touched = own;
                break;
            case "takeSource" when own is not null && PosDesignJson.Str(raw[own]?["basedOn"]?["workspaceId"]) is { } from
                                   && raw[from] is JsonObject source:
                Set(patch, "workspaces", own, Stamp(Profile(source, from, (JsonObject)raw[own]!, device, ctx), own,
                    PosDesignJson.Int(raw[own]?["rev"]) ?? 0, actor, ctx));
                touched = own;
                break;
            case "copyProfile" when arg is not null && raw[arg] is JsonObject other:
                if (own is null && raw.Count >= MaxWorkspaces) return new PosDesignWrite(PosDesignSaveKind.Limit);
                var id = own ?? NewId(raw, "device-" + Slug(device));
                var from2 = PosDesignJson.Str(other["basedOn"]?["workspaceId"]) ?? arg;
                Set(patch, "workspaces", id, Stamp(Profile(other, from2, raw[id] as JsonObject, device, ctx), id,
                    PosDesignJson.Int(raw[id]?["rev"]) ?? 0, actor, ctx));
                touched = id;
                break;
            case "transferProfile" when arg is not null && raw[arg] is JsonObject orphan && orphan["deviceProfile"] is JsonObject:
                if (own is not null && own != arg) Set(patch, "workspaces", own, null);
                var taken = (JsonObject)orphan.DeepClone();
                taken["deviceProfile"] = new JsonObject { ["deviceId"] = device, ["at"] = Now() };
                Set(patch, "workspaces", arg, Stamp(taken, arg, PosDesignJson.Int(orphan["rev"]) ?? 0, actor, ctx));
                touched = arg;
                break;
            default:
                return new PosDesignWrite(PosDesignSaveKind.Rejected, Code: "notSupported");
        }
        return await WriteAsync(key, locationId, file, patch, touched, 0, kind, actor, ctx, ct).ConfigureAwait(false);
    }

    private async Task<(JsonObject? File, PosDesignWrite? Failure)> ReadAsync(string key, CancellationToken ct)
    {
        try
        {
            return JsonNode.Parse(await storage.DownloadTextAsync(bucket(), key, ct).ConfigureAwait(false)) is JsonObject file
                ? (file, null) : (null, new PosDesignWrite(PosDesignSaveKind.Failed, Reason: "format"));
        }
        catch (FileNotFoundException) { return (null, new PosDesignWrite(PosDesignSaveKind.NoFile)); }
        catch (HttpRequestException e) when (e.StatusCode == HttpStatusCode.NotFound) { return (null, new PosDesignWrite(PosDesignSaveKind.NoFile)); }
        catch (HttpRequestException e) when (e.StatusCode is HttpStatusCode.Forbidden or HttpStatusCode.Unauthorized)
        {
            return (null, new PosDesignWrite(PosDesignSaveKind.Denied));
        }
        catch (HttpRequestException e) when (e.StatusCode is null) { return (null, new PosDesignWrite(PosDesignSaveKind.SaveFailed, Reason: "offline")); }
        catch (Exception e) when (e is HttpRequestException or IOException or JsonException)
        {
            return (null, new PosDesignWrite(PosDesignSaveKind.Failed, Reason: e.GetType().Name));
        }
    }

    /// <summary>Sends the patch, then reports the new revision and keeps the history; the file as written comes back.</summary>
    private async Task<PosDesignWrite> WriteAsync(string key, string? locationId, JsonObject file, JsonObject patch, string workspace,
        int ops, string what, PosDesignActor actor, PosDesignContext ctx, CancellationToken ct)
    {
        var rev = PosDesignJson.Int(file["rev"]) ?? 0;
        var frame = new JsonObject
        {
            ["type"] = "pos.settings.patch",
            ["data"] = new JsonObject
            {
                ["file"] = "pos-settings", ["key"] = key, ["locationId"] = locationId, ["baseRev"] = rev, ["patch"] = patch.DeepClone(),
            },
        };
        if (send is null || !await send(frame.ToJsonString(), ct).ConfigureAwait(false))
            return new PosDesignWrite(PosDesignSaveKind.SaveFailed, Reason: "offline", Workspace: workspace, Ops: ops);
        var written = (JsonObject)file.DeepClone();
        Merge(written, patch);
        written["rev"] = rev + 1;
        if (locationId is not null) applied?.Invoke(locationId, rev + 1);
        var wsRev = PosDesignJson.Int(written["workspaces"]?[workspace]?["rev"]);
        if (history is not null)
            await history.RecordAsync(key, new JsonObject
            {
                ["at"] = Now(), ["kind"] = what, ["workspace"] = workspace, ["rev"] = wsRev, ["ops"] = ops,
                ["by"] = Who(actor), ["device"] = new JsonObject { ["id"] = ctx.DeviceId, ["name"] = ctx.DeviceName, ["form"] = ctx.FormFactor },
            }, ct).ConfigureAwait(false);
        return new PosDesignWrite(PosDesignSaveKind.Saved, CloudRev: wsRev, Workspace: workspace, Text: written.ToJsonString(), Ops: ops);
    }

    /// <summary>The file's workspaces; an older file without any gets a <c>default</c> one made from its layout, into the patch too.</summary>
    private static JsonObject Workspaces(JsonObject file, JsonObject patch)
    {
        if (file["workspaces"] is JsonObject raw) return raw;
        var layout = Catalog.PosDesignLayout.SanitizeLayout(file["screenLayout"])
            ?? new JsonObject { ["v"] = 1, ["base"] = Catalog.PosDesignLayout.DerivePart(file["appearance"] as JsonObject, true) };
        var made = new JsonObject { ["default"] = new JsonObject { ["id"] = "default", ["name"] = "default", ["rev"] = 0, ["layout"] = layout } };
        patch["workspaces"] = made.DeepClone();
        patch["workspaceRouting"] = new JsonObject { ["defaultWorkspaceId"] = "default" };
        return made;
    }

    /// <summary>This device's own profile, if it has one.</summary>
    internal static string? ProfileOf(JsonObject workspaces, string deviceId) =>
        workspaces.FirstOrDefault(p => PosDesignJson.Str(p.Value?["deviceProfile"]?["deviceId"]) == deviceId).Key;

    /// <summary>A device profile with <paramref name="source"/>'s layout and design, keeping the profile's own name when it has one.</summary>
    private JsonObject Profile(JsonObject source, string sourceId, JsonObject? existing, string deviceId, PosDesignContext ctx)
    {
        var profile = (JsonObject)source.DeepClone();
        var sourceName = PosDesignJson.Str(source["name"]) ?? sourceId;
        var tail = ctx.DeviceName.Trim().Length > 0 ? " · " + ctx.DeviceName.Trim() : "";
        profile["name"] = PosDesignJson.Str(existing?["name"])
            ?? PosDesignJson.TakeCodePoints(sourceName, Math.Max(0, 40 - PosDesignJson.CodePoints(tail))) + tail;
        profile["deviceProfile"] = new JsonObject { ["deviceId"] = deviceId, ["at"] = PosDesignJson.Str(existing?["deviceProfile"]?["at"]) ?? Now() };
        profile["basedOn"] = new JsonObject { ["workspaceId"] = sourceId, ["rev"] = PosDesignJson.Int(source["rev"]) ?? 0 };
        if (ctx.FormFactor is { } form) profile["target"] = new JsonObject { ["form"] = form };
        return profile;
    }

    /// <summary>The workspace as written: its id, the next revision, when and by whom, the catalogue revision it knows.</summary>
    private JsonObject Stamp(JsonObject workspace, string id, int rev, PosDesignActor actor, PosDesignContext ctx)
    {
        workspace["id"] = id;
        workspace["rev"] = rev + 1;
        workspace["updatedAt"] = Now();
        workspace["updatedBy"] = Who(actor);
        PosDesignOps.Obj(workspace, "design")["catalogRev"] = PosDesignCatalog.Rev;
        if (ctx.DeviceId is { } device) workspace["updatedOn"] = device;
        return workspace;
    }

    private static JsonObject Who(PosDesignActor actor) => new() { ["sub"] = actor.Sub, ["name"] = actor.Name, ["role"] = actor.Role };

    private string Now() => PosDesignJson.IsoTime(_time.GetUtcNow().ToUnixTimeMilliseconds());

    private static void Set(JsonObject patch, string section, string key, JsonNode? value) => PosDesignOps.Obj(patch, section)[key] = value;

    /// <summary>Merge-patch: objects merge key by key, null removes, anything else replaces.</summary>
    private static void Merge(JsonObject target, JsonObject patch)
    {
        foreach (var (key, value) in patch)
        {
            if (value is null) target.Remove(key);
            else if (value is JsonObject o && target[key] is JsonObject t) Merge(t, o);
            else target[key] = value.DeepClone();
        }
    }

    private static string NewId(JsonObject workspaces, string stem)
    {
        if (workspaces[stem] is null) return stem;
        for (var n = 2; ; n++)
            if (workspaces[stem + "-" + n.ToString(CultureInfo.InvariantCulture)] is null) return stem + "-" + n.ToString(CultureInfo.InvariantCulture);
    }

    private static string Slug(string s)
    {
        var slug = new string([.. s.ToLowerInvariant().Select(c => c is >= 'a' and <= 'z' or >= '0' and <= '9' ? c : '-')]).Trim('-');
        return slug.Length == 0 ? "ws" : slug.Length > 24 ? slug[..24] : slug;
    }
}
