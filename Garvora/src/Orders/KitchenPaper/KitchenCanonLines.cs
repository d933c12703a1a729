using System.Globalization;

namespace Garvora.Orders.KitchenPaper;

/// <summary>Turns decoded order lines into kitchen ticket lines.</summary>
public static class KitchenCanonLines
{
    /// <summary>
    /// One ticket line per item, in order. Cancelled/rejected items become voids; held items stay on the ticket
    /// but do not print; options, combo picks and typed values become rows under the name; a weighed item shows
    /// its grams. An item without a line id gets one made from its position and name (marked unstable).
    /// Zero and negative quantities read as 1.
    /// </summary>
    public static List<KitchenTicketLine> From(IReadOnlyList<KitchenCanonItem> items, string locale)
    {
        var grams = locale.StartsWith("ru", StringComparison.OrdinalIgnoreCase) ? "г" : "g";
        var result = new List<KitchenTicketLine>(items.Count);
        for (var i = 0; i < items.Count; i++)
        {
            var it = items[i];
            List<string> rows = [.. it.OptionNames ?? [], .. it.ComboSelections ?? [],
                .. (it.InputValues ?? []).Select(v => v.Label + ": " + v.Value)];
            var name = it.WeightGramsActual is > 0 and var g
                ? it.ItemName + " " + Math.Round(g).ToString(CultureInfo.InvariantCulture) + " " + grams
                : it.ItemName;
            var unstable = string.IsNullOrEmpty(it.LineId);
            result.Add(new KitchenTicketLine
            {
                LineId = unstable ? "~" + i.ToString(CultureInfo.InvariantCulture) + ":" + it.ItemName : it.LineId!,
                Name = name,
                Qty = it.Quantity > 0 ? KitchenJs.Round3(it.Quantity) : 1,
                Cancelled = it.WorkflowStatus is "cancelled" or "rejected",
                NoPrint = it.Held,
                UnstableId = unstable,
                CategoryId = it.CategoryId,
                ParentLineId = string.IsNullOrEmpty(it.ParentLineId) ? null : it.ParentLineId,
                Options = rows.Count > 0 ? rows : null,
                Note = string.IsNullOrWhiteSpace(it.Note) ? null : it.Note.Trim(),
                Course = it.Course,
                GuestNo = it.GuestNo,
                PrepAhead = it.PrepAhead,
                Allergens = it.AllergenCodes is { Count: > 0 } a ? a : null,
            });
        }
        return result;
    }
}
