using Garvora.Orders.Taking;

namespace DravaTra.Controller;

/// <summary>The split of a table's bill by guest.</summary>
public static class PosSplitBill
{
    /// <summary>One guest's share: the guest's number, lines and total.</summary>
    public sealed record GuestShare(int GuestNo, IReadOnlyList<TicketLine> Lines, double Total);

    /// <summary>The guests who have lines on the order (sent and new), in guest order; lines without a guest are shared and left out.</summary>
    public static IReadOnlyList<GuestShare> Guests(TakingUi ui) =>
        [.. ui.AllLines.Where(l => l.GuestNo is > 0).GroupBy(l => l.GuestNo!.Value).OrderBy(g => g.Key)
            .Select(g => new GuestShare(g.Key, [.. g], Math.Round(g.Sum(l => l.LineTotal), 2, MidpointRounding.AwayFromZero)))];
}
