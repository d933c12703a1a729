using DravaTra.Catalog;
using DravaTra.Money;

namespace DravaTra.Taking;

/// <summary>
/// The taking screen's layout at a size: the room class, where the ticket sits and on which side, its width (or its
/// share of the height when under the menu), the menu's width, and whether the configured mode had to fall back.
/// </summary>
public sealed record PosTakingLayout(PosWebLayoutKind Kind, PosTicketPlacement Placement, PosTicketSide TicketSide,
    double TicketWidth, double MenuWidth, bool TicketCompact, bool TicketInline, double TicketHeightShare, bool Fallback);
