using System.Globalization;
using System.Text.Json;
using Garvora.Core.Models;
using Garvora.Core.Orders;

namespace Garvora.Orders.Bill;

/// <summary>How an order line's choices read on paper.</summary>
public static class BillBuilder
{
    /// <summary>
    /// The line's choices as printed rows, in order: the variant options, the modifier options (with their
    /// prefix word, "No onion"), then the add-ons; a choice taken several times reads "name ×2".
    /// <paramref name="optionName"/> turns an option id into its menu name.
    /// </summary>
    public static List<string> OptionParts(OrderItem item, Func<string, string> optionName, string locale)
    {
        var parts = new List<string>();
        foreach (var id in item.Variants?.Values ?? Enumerable.Empty<string>())
            if (!string.IsNullOrEmpty(id)) parts.Add(optionName(id));
        var extra = item.UnknownFields;
        if (extra is not null && extra.TryGetValue("modifiers", out var mods) && mods.ValueKind == JsonValueKind.Object)
        {
            extra.TryGetValue("modifierPrefixes", out var prefixes);
            foreach (var group in mods.EnumerateObject())
            {
                var ids = group.Value.ValueKind == JsonValueKind.Array
                    ? group.Value.EnumerateArray().Where(v => v.ValueKind == JsonValueKind.String).Select(v => v.GetString()!)
                    : group.Value.ValueKind == JsonValueKind.String ? [group.Value.GetString()!] : [];
                parts.AddRange(Counted(ids, id =>
                {
                    var prefix = prefixes.ValueKind == JsonValueKind.Object && prefixes.TryGetProperty(group.Name + ":" + id, out var p)
                        && p.ValueKind == JsonValueKind.String ? p.GetString() : null;
                    return ModifierPrefixWords.Label(optionName(id), prefix, locale);
                }));
            }
        }
        parts.AddRange(Counted(item.Addons ?? [], optionName));
        return parts;
    }

    private static IEnumerable<string> Counted(IEnumerable<string> ids, Func<string, string> name) =>
        ids.Where(id => !string.IsNullOrEmpty(id)).GroupBy(id => id, StringComparer.Ordinal)
            .Select(g => g.Count() > 1 ? name(g.Key) + " ×" + g.Count().ToString(CultureInfo.InvariantCulture) : name(g.Key));
}
