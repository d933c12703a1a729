namespace Garvora.Orders.Taking;

/// <summary>
/// What the "more" tray of a ticket line is decided from: the line's state (cancelled, held, saved, discounted), whether
/// the ticket adds to an order, and what the screen and the operator allow (notes, discounts, hall admin).
/// </summary>
public sealed record PosLineMoreFacts(
    bool Cancelled, bool Committed, bool CanHallAdmin, bool NotesAllowed, bool DiscountAllowed,
    bool DiscountAvailable, bool Held, bool Saved, bool HasDiscount);
