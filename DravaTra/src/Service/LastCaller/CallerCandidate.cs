namespace DravaTra.Service.LastCaller;

/// <summary>A caller the cashier may start a ticket for: the latest call of one number.</summary>
public sealed record CallerCandidate(string CallId, string Phone, DateTimeOffset StartedAt, bool Active, string? Line,
    string? ClaimedByName, bool Ordered);
