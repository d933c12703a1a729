using System.Globalization;
using Garvora.Core.Models;

namespace DravaTra.Controller;

/// <summary>The first lines of an order on its open-bill card, with the count the card hides until expanded.</summary>
public sealed class PosOrderPreview
{
    /// <summary>Lines a collapsed card shows.</summary>
    public const int Collapsed = 3;

    /// <summary>One preview line: the name (null when the menu no longer knows the item), the quantity, and whether it was voided.</summary>
    public sealed record Line(string? Name, double Quantity, bool Void);

    private PosOrderPreview(IReadOnlyList<Line> lines) => Lines = lines;

    public IReadOnlyList<Line> Lines { get; }

    /// <summary>Lines hidden while collapsed.</summary>
    public int More => Math.Max(0, Lines.Count - Collapsed);

    /// <summary>The lines shown: all when expanded, else the first <see cref="Collapsed"/>.</summary>
    public IReadOnlyList<Line> Shown(bool expanded) => expanded ? Lines : [.. Lines.Take(Collapsed)];

    /// <summary>
    /// The preview of an order's items: the order's own name, else the menu's (<paramref name="nameOf"/>); a quantity of
    /// zero or less is a voided line; same items stay separate lines as the order has them.
    /// </summary>
    public static PosOrderPreview Of(IReadOnlyList<OrderItemRef> items, Func<string, string?> nameOf) =>
        new([.. items.Select(i => new Line(
            string.IsNullOrWhiteSpace(i.Name) ? nameOf(i.Id) : i.Name, i.Quantity, i.Quantity <= 0))]);

    /// <summary>"2 × Soup"; a quantity of one gives only the name; a voided line shows its name alone.</summary>
    public static string Text(Line line, string unknown)
    {
        var name = string.IsNullOrWhiteSpace(line.Name) ? unknown : line.Name!;
        var q = Math.Abs(line.Quantity);
        return line.Void || q == 1 ? name : q.ToString("0.###", CultureInfo.InvariantCulture) + " × " + name;
    }
}
