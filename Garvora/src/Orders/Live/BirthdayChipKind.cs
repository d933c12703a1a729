namespace Garvora.Orders.Live;

/// <summary>The state of the guest's birthday gift chip on the ticket.</summary>
public enum BirthdayChipKind
{
    /// <summary>No birthday gift for this guest.</summary>
    Unavailable,
    /// <summary>The gift may be applied.</summary>
    Available,
    /// <summary>The gift is on the ticket.</summary>
    Applied,
    /// <summary>The gift was already used this year.</summary>
    Used,
    /// <summary>The check failed; tapping tries again.</summary>
    Retry,
}
