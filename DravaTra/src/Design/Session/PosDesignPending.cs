namespace DravaTra.Design.Session;

/// <summary>
/// A draft waiting in the outbox: the draft, whether the person saved it (else it is only kept), the resolution and
/// revision a conflict was answered with, whether it needs a person before it can go, and who saved it.
/// </summary>
public sealed record PosDesignPending(PosDesignDraft Draft, bool Saved, string? Resolution = null, int? ResolvedRev = null,
    bool NeedsPerson = false, PosDesignActor? Actor = null);
