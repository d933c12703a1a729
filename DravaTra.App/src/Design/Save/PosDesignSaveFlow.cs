using System;
using System.Threading;
using System.Threading.Tasks;
using DravaTra.Design.Model;
using DravaTra.Design.Session;
using DravaTra.Design.Write;

namespace DravaTra.App.Design.Save;

/// <summary>
/// De opslaan-flow van het ontwerp: opslaan, conflict oplossen, opnieuw proberen, omzetten
/// en profielacties — dun rond de <see cref="PosDesignOutbox"/> en de <see cref="PosDesignWriter"/>.
/// </summary>
public sealed class PosDesignSaveFlow (PosDesignOutbox outbox, PosDesignWriter writer, string account, string key, string locationId)
{
    private readonly PosDesignOutbox _outbox = outbox;
    private readonly PosDesignWriter _writer = writer;
    private readonly string _account = account;
    private readonly string _key = key;
    private readonly string _locationId = locationId;

    public string LocationId => _locationId;

    public PosDesignPending? Pending(string deviceId) => _outbox.Get(_account, _locationId, deviceId);

    public Task<PosDesignWrite> SaveAsync(PosDesignDraft draft, PosDesignContext ctx, PosDesignActor actor, CancellationToken ct = default)
        => _outbox.SaveAsync(_account, _key, draft, ctx, actor, null, null, ct);

    /// <summary>
    /// Lost een conflict op met <c>mine</c>, <c>copy</c> of <c>theirs</c>; alleen bij
    /// <c>mine</c> gaat de cloudrevisie mee.
    /// </summary>
    public async Task<PosDesignWrite> ResolveAsync(string deviceId, string resolution, int? cloudRev, PosDesignContext ctx, PosDesignActor actor, CancellationToken ct = default)
    {
        // Invalid input throws before the outbox is read.
        if (resolution is not ("mine" or "copy" or "theirs"))
            throw new ArgumentException("mine | copy | theirs", nameof(resolution));
        var pending = Pending(deviceId);
        // A missing or unsaved pending draft yields Absent without writing.
        if (pending is null || !pending.Saved)
            return new PosDesignWrite(PosDesignSaveKind.Absent);
        // Copy and theirs always send no revision, whatever cloudRev holds.
        var request = resolution == "mine" ? cloudRev : null;
        return await _outbox.SaveAsync(_account, _key, pending.Draft, ctx, actor, resolution, request, ct).ConfigureAwait(false);
    }

    /// <summary>Slaat het openstaande concept opnieuw op met de eerder gekozen oplossing en revisie.</summary>
    public async Task<PosDesignWrite> RetryAsync(string deviceId, PosDesignContext ctx, PosDesignActor actor, CancellationToken ct = default)
    {
        var pending = Pending(deviceId);
        if (pending is null || !pending.Saved)
            return new PosDesignWrite(PosDesignSaveKind.Absent);
        // The stored resolution and revision are reused as they are, so a retried "mine" sends the
        // same revision.
        return await _outbox.SaveAsync(_account, _key, pending.Draft, ctx, actor, pending.Resolution, pending.ResolvedRev, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Zet het doel van het openstaande concept om (<c>device</c> of <c>workspace</c>) en
    /// slaat het opnieuw op.
    /// </summary>
    public async Task<PosDesignWrite> RetargetAsync(string deviceId, string target, PosDesignContext ctx, PosDesignActor actor, CancellationToken ct = default)
    {
        if (target is not ("device" or "workspace"))
            throw new ArgumentException("device | workspace", nameof(target));
        var pending = Pending(deviceId);
        // Unlike resolve and retry, this does not require the pending draft to be saved.
        if (pending is null)
            return new PosDesignWrite(PosDesignSaveKind.Absent);
        // The copy carries the new target, and the previous resolution and revision are not sent.
        return await _outbox.SaveAsync(_account, _key, pending.Draft with { SavedTarget = target }, ctx, actor, null, null, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Voert een profielactie uit; bij succes wordt desgewenst het concept van dit toestel
    /// verworpen.
    /// </summary>
    public async Task<PosDesignWrite> ProfileAsync(string kind, string? arg, PosDesignContext ctx, PosDesignActor actor, bool dropDraft, CancellationToken ct = default)
    {
        var write = await _writer.ProfileActionAsync(_key, _locationId, kind, arg, ctx, actor, ct).ConfigureAwait(false);
        // The draft is dropped only after a Saved result, and only for the device in ctx, not for
        // any device passed in.
        if (write.Kind == PosDesignSaveKind.Saved && dropDraft && ctx.DeviceId is { } device)
            _outbox.Discard(_account, _locationId, device);
        return write;
    }

    /// <summary>
    /// Draagt een los profiel over, zet het profiel terug en probeert daarna het concept
    /// opnieuw op te slaan; stopt bij de eerste stap die niet slaagt.
    /// </summary>
    public async Task<PosDesignWrite> RetireAndSaveAsync(string deviceId, string orphan, PosDesignContext ctx, PosDesignActor actor, CancellationToken ct = default)
    {
        // The order is fixed: transfer, then revert, then retry; the first result that is not
        // Saved is returned as is.
        var write = await _writer.ProfileActionAsync(_key, _locationId, "transferProfile", orphan, ctx, actor, ct).ConfigureAwait(false);
        if (write.Kind != PosDesignSaveKind.Saved) return write;
        write = await _writer.ProfileActionAsync(_key, _locationId, "revertProfile", null, ctx, actor, ct).ConfigureAwait(false);
        if (write.Kind != PosDesignSaveKind.Saved) return write;
        // The retry can still return Absent when no saved draft is pending.
        return await RetryAsync(deviceId, ctx, actor, ct).ConfigureAwait(false);
    }
}
