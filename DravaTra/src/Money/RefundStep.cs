namespace DravaTra.Money;

/// <summary>The state of one phase (registry, cash, fiscal) of a refund saga.</summary>
public enum RefundStep
{
    Pending,
    InFlight,
    Done,
    Failed,
    /// <summary>The phase ran but its answer never came; it is checked again on resume.</summary>
    Uncertain,
    /// <summary>Nothing is known about the phase yet (the saga was read back after a restart).</summary>
    Unknown,
    Indeterminate,
    Skipped,
    NotApplicable,
    /// <summary>The cash phase of a refund that pays out no cash.</summary>
    NotForCash,
    Abandoned,
}
