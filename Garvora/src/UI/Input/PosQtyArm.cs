using Garvora.Orders.Taking;

namespace Garvora.UI.Input;

/// <summary>
/// An armed quantity: a multiplier picked before the item. It remembers the ticket as it was when
/// armed; the next line that appears (or the line whose count goes up by one) gets the quantity, and
/// the arm is spent.
/// </summary>
public sealed class PosQtyArm
{
    private Dictionary<string, double> _before = [];

    /// <summary>The armed quantity, or null.</summary>
    public int? Pending { get; private set; }

    /// <summary>Arms <paramref name="quantity"/> against the ticket lines as they are now.</summary>
    public void Arm(int quantity, IReadOnlyList<TicketLine> lines)
    {
        Pending = quantity;
        _before = lines.GroupBy(l => l.LineId).ToDictionary(g => g.Key, g => g.First().Quantity);
    }

    public void Disarm()
    {
        Pending = null;
        _before = [];
    }

    /// <summary>
    /// The line the armed quantity now applies to and the change its count needs (what
    /// <c>ChangeLineQty</c> takes): a new line ends at the armed count; a stacked line that grew by
    /// one ends at its old count plus the armed one. Null while nothing was added; a hit disarms.
    /// </summary>
    public (string LineId, double Quantity)? OnLines(IReadOnlyList<TicketLine> lines)
    {
        if (Pending is not { } qty) return null;
        foreach (var line in lines)
        {
            if (line.IsCompanion) continue;
            (string, double)? hit = !_before.TryGetValue(line.LineId, out var was) ? (line.LineId, qty - line.Quantity)
                : line.Quantity > was ? (line.LineId, was + qty - line.Quantity)
                : null;
            if (hit is null) continue;
            Disarm();
            return hit;
        }
        return null;
    }
}
