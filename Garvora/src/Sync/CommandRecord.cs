namespace Garvora.Sync;

/// <summary>
/// One command of the sync journal with its body: what to send (<see cref="EnvelopeJson"/>,
/// <see cref="PayloadJson"/>) to which <see cref="Route"/> ("rpc:cash-shift", "signal:order", ...),
/// in journal order (<see cref="Seq"/>), and how far it got.
/// </summary>
public sealed record CommandRecord
{
    public required string OperationId { get; init; }
    public long Seq { get; init; }
    public required string Type { get; init; }
    public required string Route { get; init; }
    public string? Entity { get; init; }
    /// <summary>Moves money: a broken send leaves it <see cref="CommandState.Uncertain"/>, never resent blindly.</summary>
    public bool Financial { get; init; }
    public string EnvelopeJson { get; init; } = "";
    public string PayloadJson { get; init; } = "";
    public string? Actor { get; init; }
    public CommandState State { get; init; }
    /// <summary>The server's error code of the last refusal.</summary>
    public string? Code { get; init; }
    public long? NextAttemptAtMs { get; init; }
    public int Attempts { get; init; }
    public long CreatedAtMs { get; init; }
    public long UpdatedAtMs { get; init; }
    /// <summary>Why the command was set aside (null when it is not).</summary>
    public string? Quarantine { get; init; }
    /// <summary>The server's answer to a delivered command (receipts).</summary>
    public string? ReceiptJson { get; init; }
    public string? LastError { get; init; }
}
