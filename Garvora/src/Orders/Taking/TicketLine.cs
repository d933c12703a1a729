using System.Text.Json.Nodes;
using Garvora.Orders.Hall;

namespace Garvora.Orders.Taking;

/// <summary>A line of the ticket being taken: the item, quantity and price, options, discount, guest/course and kitchen state.</summary>
public sealed record TicketLine
{
    public string LineId { get; init; } = "";
    /// <summary>The id the saved order gives the line; null while the line has not been sent.</summary>
    public string? Id { get; init; }
    public string ItemId { get; init; } = "";
    public string Name { get; init; } = "";
    /// <summary>The name printed on the bill when it differs from the menu name (free-text lines).</summary>
    public string? LineName { get; init; }
    public double Quantity { get; init; }
    /// <summary>Unit price of the item, options included.</summary>
    public double ItemPrice { get; init; }
    public CdnMenuItem? Item { get; init; }
    /// <summary>The SKU variant sold on this line; null for an item without variants.</summary>
    public string? VariantId { get; init; }
    /// <summary>The unit price the cashier set by hand; null when the line keeps its menu price.</summary>
    public double? PriceOverride { get; init; }
    /// <summary>The unit price before any override, in minor units: the menu price, else the line's own.</summary>
    public long BasePriceMinor => (long)Math.Round((Item?.Price ?? ItemPrice) * 100, MidpointRounding.AwayFromZero);
    /// <summary>The name shown for the line: the bill name when it has one, else the menu name.</summary>
    public string Title => LineName ?? Name;
    public TicketLineKind Kind { get; init; }
    public bool SoldByWeight { get; init; }
    /// <summary>A line added with another (free sauce, cutlery) that follows its owner.</summary>
    public bool IsCompanion { get; init; }
    public IReadOnlyList<string>? OptionNames { get; init; }
    public IReadOnlyList<string>? ComboSelections { get; init; }
    public string? Note { get; init; }
    /// <summary>The serial number or IMEI captured for the piece sold on this line.</summary>
    public string? SerialNumber { get; init; }
    public int? GuestNo { get; init; }
    public int? Course { get; init; }
    /// <summary>The course as the coursing settings number it (1 = first).</summary>
    public int CourseNo => Course ?? 0;
    /// <summary>The course's own name, when the coursing settings give one.</summary>
    public string? CourseName { get; init; }
    public bool Held { get; init; }
    public string? WorkflowStatus { get; init; }
    /// <summary>Sent to the kitchen and cooking: quantity and removal are locked.</summary>
    public bool KitchenLocked { get; init; }
    /// <summary>The staff member who provides the service on this line (services, masters).</summary>
    public string? ProviderSub { get; init; }
    /// <summary>The line discount as the order stores it (<c>type</c>, <c>value</c>, <c>reason</c>, <c>loyaltyGift</c>).</summary>
    public JsonObject? LineDiscount { get; init; }

    /// <summary>Price × quantity before the line discount, rounded to cents.</summary>
    public double GrossTotal => Math.Round(ItemPrice * Quantity, 2, MidpointRounding.AwayFromZero);

    /// <summary>
    /// The line discount in money: a <c>percent</c> of the gross or a fixed <c>amount</c>, never more than the gross.
    /// </summary>
    public double LineDiscountAmount
    {
        get
        {
            if (LineDiscount is null || GrossTotal <= 0) return 0;
            var value = OrdersJson.Num(LineDiscount["value"]) ?? 0;
            var type = LineDiscount["type"] is JsonValue t && t.TryGetValue(out string? s) ? s : "amount";
            var amount = type is "percent" or "percentage" ? GrossTotal * value / 100 : value;
            return Math.Round(Math.Clamp(amount, 0, GrossTotal), 2, MidpointRounding.AwayFromZero);
        }
    }

    /// <summary>What the line costs: the gross less the line discount.</summary>
    public double LineTotal => Math.Round(GrossTotal - LineDiscountAmount, 2, MidpointRounding.AwayFromZero);

    /// <summary>Options and combo picks as one caption ("large, no onion"); empty when there are none.</summary>
    public string OptionsText() => string.Join(", ", (OptionNames ?? []).Concat(ComboSelections ?? []).Where(s => !string.IsNullOrWhiteSpace(s)));
}
