using System.Text.Json.Nodes;
using DravaTra.Catalog;
using DravaTra.Controller;
using Garvora.Orders.Hall;
using Garvora.Orders.Taking;

namespace Garvora.Core.Models;

/// <summary>
/// Combos and their slots as the menu stores them (<c>comboSlots: [{id, name, required, choices: [{itemId, delta}]}]</c>),
/// and the combo the ticket's plain lines could become: every required slot filled by a line of one of its choices,
/// cheaper together than apart.
/// </summary>
public static class PosComboSuggest
{
    /// <summary>A choice of a slot and what it adds to the combo's price (negative: takes off).</summary>
    public sealed record Choice(string ItemId, double Delta);

    /// <summary>A slot of a combo; <see cref="Required"/> as stored (null: required).</summary>
    public sealed record Slot(string Id, string? Name, bool? Required, IReadOnlyList<Choice> Choices);

    /// <summary>
    /// A combo the ticket could become: the combo, the picks (slot id → item id), the lines giving one unit each, and what
    /// the guest saves. <see cref="Signature"/> names this very offer (combo and lines).
    /// </summary>
    public sealed record Suggestion(string Signature, CdnMenuItem Combo, IReadOnlyDictionary<string, string> Selections,
        IReadOnlyList<string> LineIds, double Savings)
    {
        public string Name => Combo.Name;
    }

    /// <summary>The slots of a combo; slots without an id are left out.</summary>
    public static IReadOnlyList<Slot> SlotsOf(JsonArray? slots) =>
        [.. (slots ?? []).OfType<JsonObject>()
            .Select(s => new Slot(ViewJson.Str(s["id"]) ?? "", ViewJson.Str(s["name"]), ViewJson.Bool(s["required"]),
                [.. (s["choices"] as JsonArray ?? []).OfType<JsonObject>()
                    .Select(c => new Choice(ViewJson.Str(c["itemId"]) ?? "", ViewJson.Num(c["delta"]) ?? ViewJson.Num(c["surcharge"]) ?? 0))]))
            .Where(s => s.Id.Length > 0)];

    /// <summary>Whether the slot must be filled; a slot that does not say is required.</summary>
    public static bool SlotRequired(Slot slot) => slot.Required ?? true;

    /// <summary>What picking <paramref name="itemId"/> in the slot adds to the combo's price; 0 for an item not among its choices.</summary>
    public static double ChoiceDelta(Slot slot, string itemId) =>
        slot.Choices.FirstOrDefault(c => c.ItemId == itemId)?.Delta ?? 0;

    /// <summary>
    /// The best combo the ticket's new plain lines (no options, discount, weight or kitchen lock) could become: the one
    /// that saves most, not dismissed; null when none saves anything.
    /// </summary>
    public static Suggestion? ForTicket(TakingUi ui)
    {
        if (!ui.Active) return null;
        var plain = ui.Lines.Where(l => !l.IsCompanion && !l.KitchenLocked && !l.SoldByWeight && l.LineDiscount is null
            && l.Quantity >= 1 && l.OptionNames is not { Count: > 0 } && l.ComboSelections is not { Count: > 0 }
            && l.WorkflowStatus is not ("cancelled" or "rejected")).ToList();
        if (plain.Count == 0) return null;
        Suggestion? best = null;
        var combos = ui.Categories.SelectMany(c => c.Items)
            .Where(i => i.ComboSlots is { Count: > 0 } && !i.Stoplist && !ui.OffSchedule(i)).DistinctBy(i => i.Id);
        foreach (var combo in combos)
            if (Fit(combo, plain) is { } s && s.Savings > 0.005 && !ui.DismissedComboSuggestions.Contains(s.Signature)
                && (best is null || s.Savings > best.Savings + 0.005))
                best = s;
        return best;
    }

    /// <summary>The names of the lines the combo takes, joined with " + ".</summary>
    public static string ItemsLabel(Suggestion s, IReadOnlyList<TicketLine> lines) =>
        string.Join(" + ", s.LineIds.Select(id => lines.FirstOrDefault(l => l.LineId == id)?.Name).OfType<string>());

    /// <summary>Fills the combo's slots from the lines, a unit each; null when a required slot stays empty.</summary>
    private static Suggestion? Fit(CdnMenuItem combo, IReadOnlyList<TicketLine> lines)
    {
        var left = lines.ToDictionary(l => l.LineId, l => Math.Floor(l.Quantity), StringComparer.Ordinal);
        var picks = new Dictionary<string, string>(StringComparer.Ordinal);
        var used = new List<string>();
        var parts = new List<string>();
        double apart = 0, together = combo.Price;
        foreach (var slot in SlotsOf(combo.ComboSlots))
        {
            var line = lines.FirstOrDefault(l => left[l.LineId] >= 1 && slot.Choices.Any(c => c.ItemId == l.ItemId));
            if (line is null)
            {
                if (SlotRequired(slot)) return null;
                continue;
            }
            left[line.LineId]--;
            picks[slot.Id] = line.ItemId;
            used.Add(line.LineId);
            parts.Add(slot.Id + "=" + line.LineId);
            apart += line.ItemPrice;
            together += ChoiceDelta(slot, line.ItemId);
        }
        if (used.Count == 0) return null;
        var signature = combo.Id + ":" + string.Join(",", parts);
        return new Suggestion(signature, combo, picks, used, Math.Round(apart - together, 2, MidpointRounding.AwayFromZero));
    }
}
