namespace DravaTra.App.Companions;

/// <summary>
/// A handoff's decision: what was asked for and how it ended.
/// </summary>
/// <param name="Action">What was asked for.</param>
/// <param name="Outcome">How it ended.</param>
/// <param name="Reason">Why, where there is a reason.</param>
public sealed record HandoffDecision(HandoffAction Action, string Outcome, string? Reason = null);
