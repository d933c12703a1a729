namespace Garvora.Sync;

/// <summary>How one send of a journaled command ended.</summary>
public enum CommandSendOutcome
{
    /// <summary>The server applied it; the row leaves the journal.</summary>
    Delivered,
    /// <summary>The server refused it (4xx); resending will not help.</summary>
    Rejected,
    /// <summary>It never reached the server; safe to send again later.</summary>
    NotSent,
    /// <summary>It left but no answer came; the server may have applied it.</summary>
    Broken,
}

/// <summary>The result of one send: outcome, the server's error code, the server's answer.</summary>
public sealed record CommandSendResult(CommandSendOutcome Outcome, string? Code = null, string? ReplyJson = null);

/// <summary>Sends journaled commands of one route family ("rpc:", "signal:") to the cloud.</summary>
public interface ICommandTransport
{
    Task<CommandSendResult> SendAsync(CommandRecord command, CancellationToken ct);
}

/// <summary>Signs a command's envelope with the station key before it is journaled.</summary>
public interface ICommandSigner
{
    /// <summary>The signed envelope JSON of the command, or null when the station cannot sign now.</summary>
    string? SignEnvelope(CommandRecord command);
}

/// <summary>Who is signed in, as the sync journal needs it.</summary>
public interface ISyncIdentity
{
    Task<bool> IsSignedInAsync(CancellationToken ct);
}
