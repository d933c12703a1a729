using Garvora.Orders.Taking;

namespace DravaTra.Money;

/// <summary>The running bill of one guest at the table.</summary>
public static class GuestBill
{
    /// <summary>
    /// The active guest's lines: those already sent, then the draft lines not sent yet (a line id
    /// shows once); the guest number is 0 when no guest is active.
    /// </summary>
    public static GuestBillView Of(IReadOnlyList<TicketLine> lines, IReadOnlyList<TicketLine> sent, int? activeGuestNo)
    {
        if (activeGuestNo is not > 0) return new GuestBillView(0, [], 0);
        var seen = new HashSet<string>(StringComparer.Ordinal);
        var mine = sent.Concat(lines).Where(l => l.GuestNo == activeGuestNo && seen.Add(l.LineId)).ToList();
        return new GuestBillView(activeGuestNo.Value, mine,
            Math.Round(mine.Sum(l => l.LineTotal), 2, MidpointRounding.AwayFromZero));
    }
}

/// <summary>A guest's bill: the guest number, their lines and the total.</summary>
public sealed record GuestBillView(int GuestNo, IReadOnlyList<TicketLine> Lines, double Total);
