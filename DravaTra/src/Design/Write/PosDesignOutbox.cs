using System.Text.Json;
using System.Text.Json.Nodes;
using DravaTra.Catalog;
using DravaTra.Data.Transfer;
using DravaTra.Design.Model;
using DravaTra.Design.Sample;
using DravaTra.Design.Session;

namespace DravaTra.Design.Write;

/// <summary>
/// Design drafts on their way to the cloud: a draft is kept on the register before it is written (so a crash or a
/// lost connection loses nothing), dropped once the cloud has it, and kept with "needs a person" when the cloud
/// refused it. Kept drafts are sent again when the register is online; a saved one is laid over the screen meanwhile.
/// </summary>
public sealed class PosDesignOutbox(PosDesignWriter writer, PosDesignDraftStore store)
{
    /// <summary>The kept drafts, one per location, each of one account and device.</summary>
    public sealed class Drafts(PosDesignDraftStore store)
    {
        public IReadOnlyList<PosDesignPending> List(string account) =>
            [.. store.Locations().Select(store.Read).OfType<JsonObject>().Where(o => PosDesignJson.Str(o["account"]) == account)
                .Select(Read).OfType<PosDesignPending>()];

        public PosDesignPending? Get(string account, string locationId, string? deviceId) =>
            store.Read(locationId) is { } o && PosDesignJson.Str(o["account"]) == account && PosDesignJson.Str(o["draft"]?["deviceId"]) == deviceId
                ? Read(o) : null;

        public void Put(string account, PosDesignPending pending) =>
            store.Write(pending.Draft.LocationId ?? throw new ArgumentException("A draft without a location cannot be kept."), Write(account, pending));

        /// <summary>Drops the draft of this account and device; false when there was none.</summary>
        public bool Remove(string account, string locationId, string? deviceId)
        {
            if (Get(account, locationId, deviceId) is null) return false;
            store.Remove(locationId);
            return true;
        }

        private static JsonObject Write(string account, PosDesignPending p) => new()
        {
            ["account"] = account,
            ["saved"] = p.Saved,
            ["resolution"] = p.Resolution,
            ["resolvedRev"] = p.ResolvedRev,
            ["needsPerson"] = p.NeedsPerson,
            ["actor"] = p.Actor is { } a ? new JsonObject { ["sub"] = a.Sub, ["name"] = a.Name, ["role"] = a.Role } : null,
            ["draft"] = new JsonObject
            {
                ["locationId"] = p.Draft.LocationId, ["workspace"] = p.Draft.Workspace, ["part"] = p.Draft.Part,
                ["ops"] = new JsonArray([.. p.Draft.Ops.Select(o => o.DeepClone())]), ["startedAt"] = p.Draft.StartedAt,
                ["deviceId"] = p.Draft.DeviceId, ["baseRev"] = p.Draft.BaseRev, ["savedTarget"] = p.Draft.SavedTarget,
            },
        };

        private static PosDesignPending? Read(JsonObject o)
        {
            if (o["draft"] is not JsonObject d || PosDesignJson.Str(d["workspace"]) is not { } ws) return null;
            var draft = new PosDesignDraft(PosDesignJson.Str(d["locationId"]), ws, PosDesignJson.Str(d["part"]) ?? "base",
                [.. (d["ops"] as JsonArray ?? []).OfType<JsonObject>().Select(op => (JsonObject)op.DeepClone())],
                PosDesignJson.Str(d["startedAt"]) ?? "", PosDesignJson.Str(d["deviceId"]), PosDesignJson.Int(d["baseRev"]))
            { SavedTarget = PosDesignJson.Str(d["savedTarget"]) };
            var actor = o["actor"] is JsonObject a
                ? new PosDesignActor(PosDesignJson.Str(a["sub"]), PosDesignJson.Str(a["name"]), PosDesignJson.Str(a["role"]) ?? "unknown") : null;
            return new PosDesignPending(draft, PosDesignJson.IsTrue(o["saved"]), PosDesignJson.Str(o["resolution"]),
                PosDesignJson.Int(o["resolvedRev"]), PosDesignJson.IsTrue(o["needsPerson"]), actor);
        }
    }

    public Drafts Store { get; } = new(store);

    /// <summary>Raised when a kept draft is added, changed, dropped or written.</summary>
    public event Action<PosDesignPendingChange>? Changed;

    public PosDesignPending? Get(string account, string locationId, string? deviceId) => Store.Get(account, locationId, deviceId);

    /// <summary>Keeps the draft without writing it (the person left design mode keeping the edits).</summary>
    public void Defer(string account, PosDesignDraft draft)
    {
        Store.Put(account, new PosDesignPending(draft, false));
        Raise(account, draft, false);
    }

    public void Discard(string account, string locationId, string? deviceId)
    {
        if (Store.Remove(account, locationId, deviceId)) Changed?.Invoke(new PosDesignPendingChange(account, locationId, deviceId, false));
    }

    /// <summary>
    /// Keeps the draft as saved, then writes it. Written (or the cloud's version taken): dropped. Not reached: kept for
    /// later (<see cref="PosDesignSaveKind.SavedLocal"/>). Refused by the cloud: kept until a person decides. While the
    /// write gate is frozen nothing goes out (<see cref="PosDesignSaveKind.Guarded"/>).
    /// </summary>
    public async Task<PosDesignWrite> SaveAsync(string account, string key, PosDesignDraft draft, PosDesignContext ctx, PosDesignActor actor,
        string? resolution = null, int? requestRev = null, CancellationToken ct = default)
    {
        var pending = new PosDesignPending(draft, true, resolution, requestRev, false, actor);
        Store.Put(account, pending);
        Raise(account, draft, false);
        if (PosWriteGate.Current.Frozen) return new PosDesignWrite(PosDesignSaveKind.Guarded, Ops: draft.Ops.Count);
        var write = await writer.SaveAsync(key, draft, ctx, actor, resolution, requestRev, ct).ConfigureAwait(false);
        return Settle(account, pending, write);
    }

    /// <summary>
    /// Sends every saved draft of <paramref name="account"/> that needs no person, for the drafts <paramref name="ctxOf"/>
    /// gives a context to (this device's); each with its location's key from <paramref name="pathOf"/>.
    /// </summary>
    public async Task<IReadOnlyList<(PosDesignPending Pending, PosDesignWrite Write)>> FlushAsync(string account, Func<string, string> pathOf,
        Func<PosDesignDraft, PosDesignContext?> ctxOf, CancellationToken ct)
    {
        var results = new List<(PosDesignPending, PosDesignWrite)>();
        if (PosWriteGate.Current.Frozen) return results;
        foreach (var pending in Store.List(account))
        {
            if (!pending.Saved || pending.NeedsPerson || pending.Draft.LocationId is not { } loc || ctxOf(pending.Draft) is not { } ctx) continue;
            var write = await writer.SaveAsync(pathOf(loc), pending.Draft, ctx, pending.Actor ?? new PosDesignActor(null, null, "unknown"),
                pending.Resolution, pending.ResolvedRev, ct).ConfigureAwait(false);
            results.Add((pending, Settle(account, pending, write)));
        }
        return results;
    }

    /// <summary>
    /// The view settings with this device's saved draft laid over the location's file (<paramref name="fileText"/>);
    /// <paramref name="raw"/> as it is without such a draft, a file or a context, or when the draft no longer applies.
    /// </summary>
    public PosViewSettings OverlayView(string account, string locationId, string? deviceId, PosViewSettings raw, string? fileText,
        Func<PosDesignDraft, PosDesignContext?> ctxOf)
    {
        if (Get(account, locationId, deviceId) is not { Saved: true } pending || fileText is null || ctxOf(pending.Draft) is not { } ctx) return raw;
        JsonObject? file;
        try { file = JsonNode.Parse(fileText) as JsonObject; }
        catch (JsonException) { return raw; }
        if (file?["workspaces"]?[pending.Draft.Workspace] is not JsonObject workspace) return raw;
        var result = PosDesignOps.Apply(workspace, pending.Draft.Part, pending.Draft.Ops, file["appearance"] as JsonObject, ctx);
        if (result.Error is not null) return raw;
        file["workspaces"]![pending.Draft.Workspace] = result.Workspace;
        return PosDesignSession.Preview(raw, file, pending.Draft.Workspace, pending.Draft.Part, ctx);
    }

    private PosDesignWrite Settle(string account, PosDesignPending pending, PosDesignWrite write)
    {
        var loc = pending.Draft.LocationId!;
        switch (write.Kind)
        {
            case PosDesignSaveKind.Saved or PosDesignSaveKind.Discarded:
                Store.Remove(account, loc, pending.Draft.DeviceId);
                Changed?.Invoke(new PosDesignPendingChange(account, loc, pending.Draft.DeviceId, true));
                return write;
            case PosDesignSaveKind.SaveFailed:
                return write with { Kind = PosDesignSaveKind.SavedLocal };
            case PosDesignSaveKind.Failed:
                return write;
            default:
                Store.Put(account, pending with { NeedsPerson = true });
                Raise(account, pending.Draft, false);
                return write;
        }
    }

    private void Raise(string account, PosDesignDraft draft, bool written) =>
        Changed?.Invoke(new PosDesignPendingChange(account, draft.LocationId, draft.DeviceId, written));
}
