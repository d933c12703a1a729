namespace Garvora.Orders.Bill;

/// <summary>What became of a write-off sent to the cloud.</summary>
public abstract record PosWriteoffOutcome
{
    private PosWriteoffOutcome() { }

    /// <summary>Accepted into the write-off queue (sent now, or kept in the outbox while offline).</summary>
    public sealed record Queued : PosWriteoffOutcome;
    /// <summary>The person may not write off stock.</summary>
    public sealed record Forbidden : PosWriteoffOutcome;
    /// <summary>Not written off; <paramref name="Error"/> is the server's text, null when unknown.</summary>
    public sealed record Failed(string? Error) : PosWriteoffOutcome;
}
