namespace Garvora.Sync;

/// <summary>The head of a journal row: every field but the bodies, cheap to page through.</summary>
public sealed record JournalRow(
    long Seq, string OperationId, string Type, string Route, string? Entity, bool Financial,
    string? Actor, CommandState State, string? Code, long? NextAttemptAtMs, long CreatedAtMs, string? Quarantine)
{
    public bool IsQuarantined => Quarantine is not null;

    public static JournalRow Of(CommandRecord r) => new(r.Seq, r.OperationId, r.Type, r.Route, r.Entity,
        r.Financial, r.Actor, r.State, r.Code, r.NextAttemptAtMs, r.CreatedAtMs, r.Quarantine);
}
