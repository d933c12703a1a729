namespace DravaTra.OrderLifecycle;

/// <summary>Whose order the ticket shows on a shared terminal: the person's own (<see cref="None"/>), another waiter's, or another waiter's locked table.</summary>
public enum PosForeignVerdict
{
    None,
    Foreign,
    Locked,
}
