namespace DravaTra.Service.LastCaller;

/// <summary>
/// One incoming call of the location's call journal: the caller's number, when it started and ended (null: still
/// ringing or talking), the line it came in on, who took it, and the order made from it.
/// </summary>
public sealed record CallerCall(string Id, string Phone, DateTimeOffset StartedAt, DateTimeOffset? EndedAt,
    string? Line, string? ClaimedByName, string? OrderId);
