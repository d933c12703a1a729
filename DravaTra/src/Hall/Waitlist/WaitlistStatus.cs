namespace DravaTra.Hall.Waitlist;

/// <summary>The queue statuses.</summary>
public static class WaitlistStatus
{
    /// <summary>Still waiting: queued or invited.</summary>
    public static bool IsActive(string? status) => status is "queued" or "invited";
}
