using DravaTra.Controller;
using DravaTra.OrderKitchen;
using Garvora.Core.Models;
using Garvora.Orders.Hall;
using Garvora.Orders.Taking;
using Slot = Garvora.Core.Models.PosComboSuggest.Slot;

namespace DravaTra.Taking;

/// <summary>
/// The rules of configuring a combo on the ticket: which line is configured, whether it may still change, the picks the
/// sheet opens with, the required slots still unpicked, and what the picks add to the price.
/// </summary>
public static class PosComboConfigure
{
    /// <summary>
    /// The combo line to configure: the selected line when it is a combo, else the last new combo line; null when the
    /// ticket has none.
    /// </summary>
    public static TicketLine? TargetLine(TakingUi ui, string? selectedLineId, Func<string, CdnMenuItem?> menuItem)
    {
        bool IsCombo(TicketLine l) => !l.IsCompanion && (l.Item ?? menuItem(l.ItemId))?.ComboSlots is { Count: > 0 };
        return ui.AllLines.FirstOrDefault(l => l.LineId == selectedLineId) is { } selected && IsCombo(selected)
            ? selected
            : ui.Lines.LastOrDefault(IsCombo);
    }

    /// <summary>A combo line may change while it is a new line, not locked by the kitchen, and the ticket is not being sent.</summary>
    public static bool Editable(TakingUi ui, TicketLine line) =>
        !ui.Submitting && !line.KitchenLocked && ui.Lines.Any(l => l.LineId == line.LineId);

    /// <summary>
    /// The picks the sheet opens with: the previous pick of a slot while it is still a choice and not blocked; else, for a
    /// required slot, its first choice that is not blocked. An optional slot without a previous pick stays empty.
    /// </summary>
    public static IReadOnlyDictionary<string, string> Defaults(IReadOnlyList<Slot> slots, IReadOnlyList<OrderComboSelection>? previous,
        Func<string, PosComboBlock?> blocked)
    {
        var picks = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var slot in slots)
        {
            bool Open(string itemId) => itemId.Length > 0 && slot.Choices.Any(c => c.ItemId == itemId) && blocked(itemId) is null;
            if (previous?.LastOrDefault(p => p.SlotId == slot.Id)?.ItemId is { } before && Open(before)) picks[slot.Id] = before;
            else if (PosComboSuggest.SlotRequired(slot) && slot.Choices.FirstOrDefault(c => Open(c.ItemId)) is { } first)
                picks[slot.Id] = first.ItemId;
        }
        return picks;
    }

    /// <summary>The required slots without a usable pick: none, one that is not among the slot's choices, or a blocked one.</summary>
    public static IReadOnlyList<Slot> Missing(IReadOnlyList<Slot> slots, IReadOnlyDictionary<string, string> draft, Func<string, PosComboBlock?> blocked) =>
        [.. slots.Where(s => PosComboSuggest.SlotRequired(s)
            && !(draft.TryGetValue(s.Id, out var pick) && s.Choices.Any(c => c.ItemId == pick) && blocked(pick) is null))];

    /// <summary>What the picks add to the combo's price.</summary>
    public static double DraftSurcharge(IReadOnlyList<Slot> slots, IReadOnlyDictionary<string, string> draft) =>
        Math.Round(slots.Sum(s => draft.TryGetValue(s.Id, out var pick) ? PosComboSuggest.ChoiceDelta(s, pick) : 0), 2, MidpointRounding.AwayFromZero);
}
