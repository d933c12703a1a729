namespace DravaTra.Money;

/// <summary>
/// What the refund form does: return goods (<see cref="Refund"/>), exchange them for a new sale,
/// or return a whole order (<see cref="Full"/>). <see cref="ALL"/> and <see cref="RETURN"/> are the
/// network-return search's names for the first two.
/// </summary>
public enum RefundMode
{
    Refund,
    Exchange,
    Full,
    ALL = Refund,
    RETURN = Exchange,
}
