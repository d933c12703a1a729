using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Garvora.Core.Orders;

/// <summary>What the order asks for at handoff: a cutlery count and curbside pickup.</summary>
/// <param name="Cutlery">sets of cutlery; 0 means none, null means not stated.</param>
/// <param name="Curbside">the curbside block, or null when the guest did not ask for curbside.</param>
public sealed record HandoffDetails(int? Cutlery, OrderCurbside? Curbside);

/// <summary>
/// Reads the handoff fields of an order (cutlery, curbside) and words them for paper and screen.
/// </summary>
public static class OrderHandoff
{
    /// <summary>
    /// Builds the handoff from raw order fields. The cutlery count is a whole number of 0 or more
    /// (a number or a numeric string); anything else leaves it unstated. The pickup block's
    /// curbside wins over the order-level one. <paramref name="arrivedAt"/> is a separate arrival
    /// stamp that fills the curbside's ArrivedAt when the block has none.
    /// </summary>
    public static HandoffDetails FromFields(JsonNode? cutlery, JsonNode? pickupCurbside,
        JsonNode? orderCurbside, JsonNode? arrivedAt)
    {
        var curb = Curbside(pickupCurbside as JsonObject) ?? Curbside(orderCurbside as JsonObject);
        if (curb is { ArrivedAt: null } && Text(arrivedAt) is { } at) curb = curb with { ArrivedAt = at };
        return new HandoffDetails(Count(cutlery), curb);
    }

    /// <summary>
    /// One line for the curbside block: colour and car, plate, then the spot after
    /// <paramref name="spotLabel"/>, joined with " · ". Empty when nothing is set.
    /// </summary>
    public static string Summary(OrderCurbside c, string spotLabel)
    {
        var car = string.Join(" ", new[] { c.Color, c.Car }.Where(x => !string.IsNullOrWhiteSpace(x)).Select(x => x!.Trim()));
        var spot = string.IsNullOrWhiteSpace(c.Spot) ? "" : (spotLabel + " " + c.Spot.Trim()).Trim();
        return string.Join(" · ", new[] { car, c.Plate?.Trim() ?? "", spot }.Where(x => x.Length > 0));
    }

    /// <summary>
    /// The handoff as lines for paper and screen: the cutlery ("Cutlery: 2", or "No cutlery" for 0), the curbside
    /// pickup with its <see cref="Summary"/>, and whether the guest has arrived. None when nothing is asked.
    /// </summary>
    public static IReadOnlyList<string> PrintLines(HandoffDetails? handoff, HandoffLabels labels)
    {
        var lines = new List<string>();
        if (handoff?.Cutlery is { } n) lines.Add(n == 0 ? labels.NoCutlery : labels.Cutlery + ": " + n.ToString(CultureInfo.InvariantCulture));
        if (handoff?.Curbside is { } c)
        {
            var summary = Summary(c, labels.Spot);
            lines.Add(summary.Length > 0 ? labels.Curbside + ": " + summary : labels.Curbside);
            if (c.ArrivedAt is not null) lines.Add(labels.Arrived);
        }
        return lines;
    }

    static OrderCurbside? Curbside(JsonObject? o) => o is null ? null

        : new OrderCurbside(Text(o["car"]), Text(o["color"]), Text(o["plate"]), Text(o["spot"]), Text(o["arrivedAt"]));

    static string? Text(JsonNode? v) =>
        v is JsonValue jv && jv.GetValueKind() == JsonValueKind.String
        && jv.GetValue<string>().Trim() is { Length: > 0 } s ? s : null;

    static int? Count(JsonNode? v)
    {
        if (v is not JsonValue jv) return null;
        var text = jv.GetValueKind() switch
        {
            JsonValueKind.Number => jv.ToJsonString(),
            JsonValueKind.String => jv.GetValue<string>(),
            _ => null,
        };
        if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var n)) return null;
        return double.IsFinite(n) && n >= 0 && n % 1 == 0 && n <= int.MaxValue ? (int)n : null;
    }
}
