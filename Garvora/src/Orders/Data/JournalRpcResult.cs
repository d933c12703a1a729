namespace Garvora.Orders.Data;

/// <summary>What became of a command sent through the journal to a cloud RPC.</summary>
public abstract record JournalRpcResult(string OpId)
{
    /// <summary>The cloud applied it; <see cref="ReplyJson"/> is its answer (null when it was not kept).</summary>
    public sealed record Delivered(string OpId, string? ReplyJson) : JournalRpcResult(OpId);
    /// <summary>Kept in the journal and sent when the cloud is back; the journal holds it through restarts.</summary>
    public sealed record Queued(string OpId) : JournalRpcResult(OpId);
    /// <summary>The cloud refused it with <see cref="Code"/>; it waits in the journal for the cashier.</summary>
    public sealed record Refused(string OpId, string? Code, string? ReplyJson) : JournalRpcResult(OpId);
    /// <summary>A money command whose send broke after leaving: the cloud may have applied it.</summary>
    public sealed record Uncertain(string OpId) : JournalRpcResult(OpId);
    /// <summary>The device has no journal (not signed in yet).</summary>
    public sealed record NoJournal() : JournalRpcResult("");
}
