namespace Garvora.UI.Input;

/// <summary>How an edit of a ticket line ended.</summary>
public enum LineEditOutcome
{
    Ok,
    /// <summary>The server refused the change.</summary>
    Rejected,
    /// <summary>The till's own check refused it before sending.</summary>
    SelfCheckRejected,
    /// <summary>The change needs the network and the till is offline.</summary>
    NeedsNetwork,
    /// <summary>The comp (free item) the line relied on is gone.</summary>
    CompGone,
    Failed,
}

/// <summary>The result of a line edit: the outcome, the server's detail, and the id of the remainder line a split left (or null).</summary>
public sealed record LineEditResult(LineEditOutcome Outcome, string? Detail = null, string? RestLineId = null)
{
    public bool Ok => Outcome == LineEditOutcome.Ok;
}
