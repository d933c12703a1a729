using System.Globalization;

namespace Garvora.Orders.Taking;

/// <summary>Repeating the previous round of a table: which sent lines are copied again and which are skipped, and why.</summary>
public static class PosRepeatRound
{
    /// <summary>Whether there is a round to repeat.</summary>
    public enum StateKind { Ready, NothingSent, NothingToCopy }

    /// <summary>Why a sent line is not copied: weighed, carries a marking code, or its variant is no longer on the menu.</summary>
    public enum SkipReason { Weight, Mark, Variant }

    /// <summary>A line left out of the repeat and the reason.</summary>
    public sealed record Skipped(TicketLine Line, SkipReason Reason);

    /// <summary>The lines copied and the lines skipped.</summary>
    public sealed record Plan(IReadOnlyList<TicketLine> Copy, IReadOnlyList<Skipped> Skipped);

    /// <summary>The repeat state: a plan only when <see cref="Kind"/> is <see cref="StateKind.Ready"/>.</summary>
    public sealed record State(StateKind Kind, Plan? Plan);

    /// <summary>"2 × Latte (large, oat milk)".</summary>
    public static string Summary(TicketLine line)
    {
        var qty = line.Quantity.ToString("0.###", CultureInfo.InvariantCulture);
        var opts = line.OptionsText();
        return qty + " × " + line.Name + (opts.Length > 0 ? " (" + opts + ")" : "");
    }
}
