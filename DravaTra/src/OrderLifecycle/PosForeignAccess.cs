namespace DravaTra.OrderLifecycle;

/// <summary>What the person may do with another waiter's order: everything, only after a PIN approval, or only look.</summary>
public enum PosForeignAccess
{
    Full,
    Ask,
    ViewOnly,
}
