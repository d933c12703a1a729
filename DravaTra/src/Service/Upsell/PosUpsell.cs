using DravaTra.Controller;
using DravaTra.Host;
using Garvora.Orders.Hall;
using Garvora.Orders.Taking;

namespace DravaTra.Service.Upsell;

/// <summary>
/// The upsell rules: which item was just added to the ticket, which items to offer for it (those most often bought
/// with it that the menu sells now and the ticket does not hold yet), and how the offer follows later ticket changes.
/// </summary>
public static class PosUpsell
{
    /// <summary>At most this many suggestions are offered at once.</summary>
    public const int MaxSuggestions = 3;

    /// <summary>Quantity per item id on the ticket, for the next <see cref="JustAdded"/>.</summary>
    public static IReadOnlyDictionary<string, double> Snapshot(IReadOnlyList<TicketLine> lines) =>
        lines.Where(l => l.ItemId.Length > 0).GroupBy(l => l.ItemId, StringComparer.Ordinal)
            .ToDictionary(g => g.Key, g => g.Sum(l => l.Quantity), StringComparer.Ordinal);

    /// <summary>
    /// The item whose quantity grew since <paramref name="seen"/> (the latest line's, when several grew); null when
    /// nothing grew or there is no baseline yet (an order opened with lines already on it).
    /// </summary>
    public static string? JustAdded(IReadOnlyDictionary<string, double>? seen, IReadOnlyList<TicketLine> lines)
    {
        if (seen is null) return null;
        var now = Snapshot(lines);
        return lines.Select(l => l.ItemId).Reverse().FirstOrDefault(id => id.Length > 0 && now[id] > seen.GetValueOrDefault(id) + 1e-9);
    }

    /// <summary>Suggestions for the added item from the co-purchase table, most bought-together first.</summary>
    public static IReadOnlyList<UpsellSuggestion> ForAdded(TakingUi ui, string itemId,
        IReadOnlyDictionary<string, IReadOnlyList<CopurchaseEntry>>? table, int? max)
    {
        if (table?.GetValueOrDefault(itemId) is not { Count: > 0 } entries) return [];
        var onTicket = ui.Lines.Select(l => l.ItemId).ToHashSet(StringComparer.Ordinal);
        return [.. entries.Where(e => e.ItemId != itemId && !onTicket.Contains(e.ItemId))
            .OrderByDescending(e => e.Orders).ThenBy(e => e.ItemId, StringComparer.Ordinal)
            .Select(e => Item(ui, e.ItemId)).OfType<CdnMenuItem>()
            .Where(i => !TakingScreen.IsDisabled(i, ui))
            .DistinctBy(i => i.Id)
            .Take(max ?? MaxSuggestions)
            .Select(i => new UpsellSuggestion(i.Id, i.Name, i.Price))];
    }

    /// <summary>
    /// The offer after a ticket change: an item that got onto the ticket leaves the offer; when the anchor item left
    /// the ticket the whole offer goes.
    /// </summary>
    public static (IReadOnlyList<UpsellSuggestion> Suggestions, UpsellAnchor? Anchor) Reconcile(
        IReadOnlyList<UpsellSuggestion> suggestions, UpsellAnchor? anchor, IReadOnlyList<TicketLine> lines)
    {
        if (anchor is null || !lines.Any(l => l.ItemId == anchor.ItemId && (anchor.LineId is null || l.LineId == anchor.LineId)))
            return ([], null);
        var onTicket = lines.Select(l => l.ItemId).ToHashSet(StringComparer.Ordinal);
        IReadOnlyList<UpsellSuggestion> left = [.. suggestions.Where(s => !onTicket.Contains(s.ItemId))];
        return left.Count == 0 ? ([], null) : (left, anchor);
    }

    /// <summary>The menu item by id; null when the menu no longer has it.</summary>
    public static CdnMenuItem? Item(TakingUi ui, string itemId) =>
        ui.Categories.SelectMany(c => c.Items).FirstOrDefault(i => i.Id == itemId);
}
