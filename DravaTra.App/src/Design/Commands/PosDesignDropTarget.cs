using DravaTra.App.Design.Shell;

namespace DravaTra.App.Design.Commands;

/// <summary>
/// One pure rule for "which block element is the pointer over". A box is chosen only when it is
/// in the target zone and overlaps the target box widened by a small margin.
/// <para>
/// When several boxes qualify, the first of them in appearance order is kept — unless the
/// dragged source sits in the same zone before the target in that order, in which case the
/// last one is kept. Returns -1 when no box qualifies.
/// </para>
/// </summary>
public static class PosDesignDropTarget
{
    public static int Pick(
        IReadOnlyList<(string Zone, PosDesignBox Box)> slots,
        string targetZone, PosDesignBox target,
        string? sourceZone, PosDesignBox? source)
    {
        // Appearance order is measured by the sum of the centre coordinates.
        static double Key(PosDesignBox b) => b.CenterX + b.CenterY;
        var pointer = target.Inflate(12);
        // A source with no zone, or one in another zone, never counts as onward.
        bool onward = sourceZone == targetZone && source is { } s && Key(s) < Key(target);
        int hit = -1;
        for (int i = 0; i < slots.Count; i++)
        {
            var box = slots[i].Box;
            if (slots[i].Zone != targetZone) continue;
            // A box that only touches the widened pointer does not qualify.
            if (box.Right <= pointer.X || box.X >= pointer.Right) continue;
            if (box.Bottom <= pointer.Y || box.Y >= pointer.Bottom) continue;
            // On equal keys, the earliest slot wins in both modes.
            if (hit >= 0 && (onward ? Key(box) <= Key(slots[hit].Box) : Key(box) >= Key(slots[hit].Box))) continue;
            hit = i;
        }
        return hit;
    }
}
