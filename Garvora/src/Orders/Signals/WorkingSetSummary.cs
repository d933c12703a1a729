namespace Garvora.Orders.Signals;

/// <summary>A working set of the local copy: its scope, the generation being written, and the last intact one.</summary>
public sealed record WorkingSetInfo(string Scope, long Generation, long IntactGeneration);

/// <summary>
/// The local copy's working set of this register's person: the generation in use and whether the newest one is
/// damaged, so the register works from the previous intact generation.
/// </summary>
public sealed record WorkingSetSummary(string Scope, long Generation, bool Damaged)
{
    /// <summary>The summary of the set under <paramref name="key"/>; null when there is no key or no such set.</summary>
    public static WorkingSetSummary? Of(IReadOnlyList<WorkingSetInfo>? sets, string? key) =>
        key is null || sets?.FirstOrDefault(s => s.Scope == key) is not { } set
            ? null
            : new WorkingSetSummary(set.Scope, set.IntactGeneration, set.IntactGeneration < set.Generation);
}
