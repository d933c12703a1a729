using DravaTra.App.Session;

namespace DravaTra.App.Companions;

/// <summary>What a handoff left behind: the station's reply, the reported outcome and reason, whether it was recorded, and the admin code if one was shown.</summary>
public sealed record HandoffDone(StationReply Reply, string? Outcome, string? Reason, bool Recorded, string? AdminCode)
{
    public bool Ok => Reply.Ok;
    /// <summary>
    /// Only the two approved outcomes count. Skipped, failed or null outcomes mean not signed in.
    /// </summary>
    public bool SignedIn => Outcome is PhoneHandoffRules.ApprovedDevice or PhoneHandoffRules.ApprovedSelf;

    /// <summary>
    /// The admin code itself is never printed, only whether one was shown.
    /// </summary>
    public override string ToString()
        => $"HandoffDone(ok={Ok}, outcome={Outcome ?? "—"}, reason={Reason ?? "—"}, recorded={Recorded}, admin={(AdminCode == null ? "no" : "yes")})";
}

/// <summary>A handoff decision together with the session and card it was made from.</summary>
public sealed record HandoffPlan(HandoffDecision Decision, HandoffSession Session, HandoffCard? Card);
