namespace DravaTra.Taking;

/// <summary>How a birthday gift request ended: done, the gift was applied, it was already given this period, or it failed.</summary>
public enum BirthdayGiftOutcome
{
    Ok,
    Applied,
    AlreadyGiven,
    Failed,
}
