namespace DravaTra.ManagerAssist;

/// <summary>How calling a manager ended.</summary>
public enum AssistOutcomeKind
{
    /// <summary>Managers on shift were notified.</summary>
    Sent,
    /// <summary>No manager is on shift to notify.</summary>
    Nobody,
    /// <summary>A call was just made; the next one waits for the cooldown.</summary>
    Cooldown,
    /// <summary>A call is already on its way.</summary>
    Busy,
    Offline,
    Failed,
}

/// <summary>The outcome of a call: its kind, how many people were notified, and the error code of a failure.</summary>
public sealed record AssistOutcome(AssistOutcomeKind Kind, int Called = 0, string? Code = null);
