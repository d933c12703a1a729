using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json.Nodes;
using Garvora.Core.Storage;
using DravaTra.Catalog;
using DravaTra.Print;

namespace DravaTra.App.Session;

/// <summary>
/// The view's print-document settings opened for editing — the read
/// side the editor sheet leans on. Reads <c>settings/view.json</c> of
/// the open location through <see cref="PosViewSettingsFiles"/> (the
/// same one envelope the views patch and the print-rules store lean
/// on), lets the cashier's unsaved picks lay over the saved file, and
/// resolves levels through the pure <see cref="PosPrintDocResolver"/>
/// — so the sheet previews what <c>Resolve</c> will print, before any
/// of it is saved.
///
/// Comes with the write side: <see cref="SaveAsync"/> keeps the
/// cashier's edit on the device (<see cref="PosPrintDocsPending"/>) the
/// instant the sheet closes, then a flush merges it into the file under
/// the optimistic lock, parks the answer there (<c>Last(locationId)</c>)
/// and re-adopts whatever the cloud kept. Reads stay cache + overlay,
/// anything can serve it the moment the window has one, and two devices
/// on one cloud merge their edits by dotted path instead of overwriting.
/// </summary>
/// <remarks>
/// The sync half — writer, pending store, flush, discard — lives in
/// <see cref="PosPrintDocsSync"/> (DravaTra); what is left here is what
/// genuinely needs this app: the window's open location, <see cref="PosViewSettings"/>
/// (Catalog, so it cannot live in the package that writes), and raising the
/// changed events the open sheet listens to. The verdict is the same type —
/// <see cref="PrintDocsSave"/> names no app type — so the sheet tells a
/// cashier that waited for the network from one that asked alone exactly
/// as before. <see cref="Writer"/> and <see cref="Pending"/> stay exposed so
/// the outbox flusher and journal compaction keep the same handle they had.
/// </remarks>
public sealed class PosPrintDocsStore
{
    private readonly Func<System.Threading.CancellationToken, System.Threading.Tasks.Task<string>> _ownerId;
    private readonly Func<string?> _currentLocation;
    private readonly Action<string> _log;
    private readonly PosPrintDocsSync _sync;

    private readonly object _gate = new();
    /// <summary>
    /// Location ids are matched exactly and case-sensitively.
    /// </summary>
    private readonly Dictionary<string, Snapshot> _views =
        new(System.StringComparer.Ordinal);

    /// <param name="ownerId">Resolves the signed-in owner's id.</param>
    /// <param name="storage">The shared storage client.</param>
    /// <param name="bucket">The staff's bucket.</param>
    /// <param name="dataRoot">Where the outbox and its mirrors live.</param>
    /// <param name="deviceId">Installation id: its own override in a per-device view level.</param>
    /// <param name="sendFrame">Delivers a write to the bridge before the reply — null when there is none.</param>
    /// <param name="currentLocation">The open location; null before one opens.</param>
    public PosPrintDocsStore(
        IS3Storing storage,
        Func<string> bucket,
        Func<System.Threading.CancellationToken, System.Threading.Tasks.Task<string>> ownerId,
        string dataRoot,
        string? deviceId,
        Func<string, System.Threading.CancellationToken, System.Threading.Tasks.Task<bool>>? sendFrame,
        Func<string?> currentLocation,
        Action<string>? log = null,
        Func<DateTimeOffset>? now = null)
    {
        _ownerId = ownerId;
        _currentLocation = currentLocation;
        _log = log ?? (_ => { });
        // An empty device id becomes null, so the resolver sees a single "no device" value.
        DeviceId = string.IsNullOrEmpty(deviceId) ? null : deviceId;
        // Unsaved edits live in this file under dataRoot, apart from the cached view files.
        Pending = new PosPrintDocsPending(Path.Combine(dataRoot, "print-docs-pending.json"));
        Writer = new PosPrintDocsWriter(storage, bucket, sendFrame, null, now);
        _sync = new PosPrintDocsSync(Writer, Pending);
    }

    /// <summary>The installation's id — null when none was given.</summary>
    public string? DeviceId { get; }

    /// <summary>Raised (on the UI thread) when a location's printDocs settings change.</summary>
    public event Action<string>? Changed;

    /// <summary>Raised (on the UI thread) when a location's save state moves.</summary>
    public event Action<string, PrintDocsCloudStatus>? StatusChanged;

    public PosPrintDocsPending Pending { get; }
    public PosPrintDocsWriter Writer { get; }

    /// <summary>
    /// A null or empty id falls back to the open location, which can itself be null.
    /// </summary>
    private string? Loc(string? locationId) =>
        !string.IsNullOrEmpty(locationId) ? locationId : _currentLocation();

    /// <summary>A view's print-document settings arrived from Viewing.</summary>
    public void OnViewSettings(string locationId, PosViewSettings view)
    {
        // A view with no location id is dropped without being cached.
        if (string.IsNullOrEmpty(locationId)) return;
        var fresh = new Snapshot(
            PosPrintDocResolver.FileOf(view),
            view.Workspace.Workspace?.Id);
        bool changed;
        lock (_gate)
        {
            // It counts as changed only for a new location, a different workspace or different
            // file content. Re-receiving an identical view raises nothing and does not reload the
            // sheet.
            changed = !_views.TryGetValue(locationId, out var old)
                || old.WorkspaceId != fresh.WorkspaceId
                || !System.Text.Json.Nodes.JsonNode.DeepEquals(old.File, fresh.File);
            _views[locationId] = fresh;
        }
        // This is raised after the lock is released, so subscribers' work never runs while the
        // gate is held.
        if (changed) Raise(locationId);

        // A view refreshed on another route of the tree means the cloud
        // was reachable; if the last flush never made it, free now.
        if (Pending.Get(locationId).Count == 0) return;
        // A Conflict waits for the staff's decision, so it is not retried here. The flush is not
        // awaited; FlushQuietAsync logs its failures instead of throwing.
        if (Pending.Last(locationId) != PrintDocsSaveKind.Conflict) FlushQuietAsync(locationId);
    }

    /// <summary>The open location's workspace, for level resolution.</summary>
    public string? WorkspaceId(string? locationId = null)
    {
        var loc = Loc(locationId);
        if (loc is null) return null;
        lock (_gate) return _views.TryGetValue(loc, out var v) ? v.WorkspaceId : null;
    }

    /// <summary>
    /// The view file the editor reads — the saved settings, already
    /// resolved, then the cashier's unsaved picks over them. The returned
    /// file carries everything (<c>business</c>, <c>printRules</c> …) so
    /// the same object is what a save writes back whole.
    /// </summary>
    public JsonObject File(string? locationId = null)
    {
        var loc = Loc(locationId);
        JsonObject saved;
        // The clone lets the caller change the returned object without touching the cache. With no
        // cached view the start is an empty object.
        lock (_gate) saved = loc is not null && _views.TryGetValue(loc, out var v)
            ? (JsonObject)v.File.DeepClone()
            : new JsonObject();
        // With no location there are no pending edits to lay over.
        return loc is null ? saved : Pending.Overlay(loc, saved);
    }

    /// <summary>A document resolved over its levels, one-time settings on top — the pure resolver over <see cref="File"/>.</summary>
    public PrintDocResolved Resolve(string kind, JsonObject? oneTime = null, string? locationId = null) =>
        PosPrintDocResolver.Resolve(
            kind, File(locationId),
            new PrintDocResolveContext(WorkspaceId(locationId), DeviceId, oneTime, null));

    public PrintDocImage Image(string reference, string? locationId = null) =>
        PosPrintDocResolver.Image(reference, File(locationId), null);

    public IReadOnlyList<PrintDocLevel> Overrides(string kind, string? locationId = null) =>
        PosPrintDocResolver.Overrides(kind, File(locationId), WorkspaceId(locationId), DeviceId);

    /// <summary>Whether this location's unsaved edits have reached the hub.</summary>
    public PrintDocsCloudStatus Status(string? locationId = null)
    {
        var loc = Loc(locationId);
        return loc is null ? PrintDocsCloudStatus.Clean : Pending.Status(loc);
    }

    /// <summary>
    /// Keeps the edit safely on this device the instant the sheet closes,
    /// then makes one attempt to carry it into the location's view file.
    /// A failure names what happened — the sheet says so.
    /// </summary>
    public async System.Threading.Tasks.Task<PrintDocsSave> SaveAsync(
        PrintDocsEdit edit, string? locationId = null,
        System.Threading.CancellationToken ct = default)
    {
        var loc = Loc(locationId);
        // An invalid edit gets the same NoSession answer as a missing location, and nothing is
        // stored.
        if (loc is null || !edit.IsValid())
            return new PrintDocsSave(PrintDocsSaveKind.NoSession, null, null);

        // The edit is stored before the flush, so it survives a flush that fails or is cancelled.
        // Raise lets the sheet show the overlay right away.
        Pending.Add(loc, edit);
        Raise(loc);
        return await FlushAsync(loc, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// One merge attempt for the location's pending edits over its view
    /// file; the answer is parked where the sheet reads it, the file the
    /// wire affirmed re-enters the cache, and StatusChanged follows.
    /// </summary>
    public async System.Threading.Tasks.Task<PrintDocsSave> FlushAsync(
        string? locationId = null, System.Threading.CancellationToken ct = default)
    {
        var loc = Loc(locationId);
        // With no location there is nothing to flush, and that counts as Saved.
        if (loc is null) return new PrintDocsSave(PrintDocsSaveKind.Saved, null, null);

        string path;
        PrintDocsSave answer;
        string? written;
        try
        {
            var owner = await _ownerId(ct);
            path = PosViewSettingsRepository.LocationPath(owner, loc);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // No owner until sign-in — the save did NOT happen now and waits
            // for the next attempt. It is path construction, not a cloud miss.
            var gone = new PrintDocsSave(PrintDocsSaveKind.NoOwner, null, null);
            // The NoOwner answer is recorded only while edits are pending, so an empty location
            // does not keep a stale answer.
            if (Pending.Get(loc).Count > 0) Pending.SetLast(loc, gone.Kind);
            StatusChanged?.Invoke(loc, Pending.Status(loc));
            return gone;
        }

        answer = await _sync.FlushAsync(path, loc, ct);
        // Every answer is logged except a Saved one that carries no text.
        if (answer.Kind != PrintDocsSaveKind.Saved || answer.Text is not null)
            _log($"printDocs {loc}: {answer.Kind}");
        written = answer.Text;

        // The edit is already on disk — the cache and the
        // subscribers only need the object that was written, and a
        // bridge without a view file passes none.
        if (written is not null) AdoptWritten(loc, written);
        StatusChanged?.Invoke(loc, Pending.Status(loc));
        return answer;
    }

    /// <summary>
    /// Puts the view's printing back to the saved file, optimistic: our
    /// pending edits leave first and the write carries what is on disk
    /// now, not what we last saw — another device's edit since then
    /// survives. A transport failure keeps the pending (autosave will
    /// carry it back); the sheet learns about it with the next Flush.
    /// </summary>
    public async System.Threading.Tasks.Task DiscardAsync(
        string? locationId = null, System.Threading.CancellationToken ct = default)
    {
        var loc = Loc(locationId);
        if (loc is null) return;

        // The count is read before the discard, which takes the pending edits away.
        var had = Pending.Get(loc).Count;
        await _sync.DiscardAsync(loc, ct);
        if (had > 0) _log($"printDocs {loc}: сняты правки кассы ({had})");
        Raise(loc);
        StatusChanged?.Invoke(loc, Pending.Status(loc));
    }

    /// <summary>
    /// Retries every unconfirmed location at once — a route came back. On exit
    /// an edit holds exactly one of two answers: in the view file, or a
    /// decision told once. Raising is the caller's problem: the app's flush
    /// loops raise what a SAVE moved, and as an AS-OWNER retry is a save,
    /// an event here would reload and run this loop again.
    /// </summary>
    public async System.Threading.Tasks.Task FlushAllAsync(
        System.Threading.CancellationToken ct = default)
    {
        // Locations are flushed one at a time. A failure in one is logged and the loop goes on;
        // cancellation stops it.
        foreach (var loc in Pending.Locations())
        {
            // A decided edit — its save waits for the staff's own
            // answer about the token — has nothing to retry; re-reading
            // Conflict every heartbeat is noise.
            if (Pending.Last(loc) == PrintDocsSaveKind.Conflict) continue;
            await FlushQuietAsync(loc, ct);
        }
    }

    private async System.Threading.Tasks.Task FlushQuietAsync(
        string loc, System.Threading.CancellationToken ct = default)
    {
        // Everything except cancellation is swallowed and logged by type name only, so a
        // background retry never throws into its caller.
        try { await FlushAsync(loc, ct).ConfigureAwait(false); }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _log($"printDocs {loc}: досылка — {ex.GetType().Name}");
        }
    }

    private void AdoptWritten(string loc, string text)
    {
        JsonNode? id;
        try
        {
            // Only printDocs is taken from the written text. The clone gives a node with no
            // parent, since a JsonNode that already has a parent cannot be added to another
            // object.
            id = (JsonNode.Parse(text) as JsonObject)?["printDocs"]?.DeepClone();
        }
        catch (System.Text.Json.JsonException) { return; }

        lock (_gate)
        {
            var snap = _views.TryGetValue(loc, out var v)
                ? v : new Snapshot(new JsonObject(), null);
            var file = (JsonObject)snap.File.DeepClone();
            // A written file without printDocs removes the key from the cache, so a cleared
            // setting is not left behind.
            if (id is null) file.Remove("printDocs");
            else file["printDocs"] = id;
            // The snapshot is replaced, not changed in place; `with` keeps the cached WorkspaceId.
            _views[loc] = snap with { File = file };
        }
        Raise(loc);
    }

    private void Raise(string loc)
    {
        // A throwing subscriber is logged and swallowed, so it cannot break a save, flush or
        // discard.
        try { Changed?.Invoke(loc); }
        catch (Exception ex)
        {
            _log($"printDocs {loc}: подписчик — {ex.GetType().Name}");
        }
    }

    private sealed record Snapshot(JsonObject File, string? WorkspaceId);
}
