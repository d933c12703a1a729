namespace Garvora.Sync.Autonomy;

/// <summary>How a journal row's actor relates to the person signed in on this register.</summary>
public static class ActorAccess
{
    public enum Relation { Own, Peer }

    public static Relation Of(string? rowActor, string? currentActor) =>
        rowActor is null || currentActor is null || string.Equals(rowActor, currentActor, StringComparison.Ordinal)
            ? Relation.Own : Relation.Peer;
}
