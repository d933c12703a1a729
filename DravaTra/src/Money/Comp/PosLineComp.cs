using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using Garvora.Orders.Taking;

namespace DravaTra.Money.Comp;

/// <summary>
/// A comp on one ticket line: the whole line given away (a 100 % line discount marked <c>comp</c>) with a
/// reason. Past the role's discount cap it needs a manager.
/// </summary>
public static class PosLineComp
{
    private const int ReasonMax = 120;

    /// <summary>A line that can be comped: a priced line of its own, not cancelled or rejected.</summary>
    public static bool Eligible(TicketLine line) =>
        !line.IsCompanion && line.GrossTotal > 0 && line.WorkflowStatus is not ("cancelled" or "rejected");

    /// <summary>The line carries a comp: marked as one, or a 100 % discount.</summary>
    public static bool IsComped(TicketLine line) =>
        line.LineDiscount is { } d
        && (d["comp"] is JsonValue c && c.TryGetValue(out bool comp) && comp
            || d["type"]?.GetValue<string>() is "percent" or "percentage" && Num(d["value"]) >= 100);

    /// <summary>What the comp gives away: the line's gross.</summary>
    public static double Damage(TicketLine line) => line.GrossTotal;

    /// <summary>Why the reason is not accepted (<c>reason.empty</c>, <c>reason.long</c>); null when it is.</summary>
    public static string? Validate(string? reason)
    {
        var r = (reason ?? "").Trim();
        return r.Length == 0 ? "reason.empty" : r.Length > ReasonMax ? "reason.long" : null;
    }

    /// <summary>A comp is a full discount, so it needs approval unless the role may give 100 %.</summary>
    public static bool NeedsApproval(RolePermissions? permissions) => PosPermissions.DiscountNeedsApproval(permissions, 100);

    /// <summary>
    /// The line discount of the comp: 100 %, the reason as typed, and the reason's code when the text is one
    /// of the preset reasons.
    /// </summary>
    public static JsonObject Rule(string reason, IReadOnlyDictionary<string, string> reasonLabels)
    {
        var text = reason.Trim();
        var code = reasonLabels.FirstOrDefault(kv => string.Equals(kv.Value, text, StringComparison.CurrentCultureIgnoreCase)).Key;
        return new JsonObject
        {
            ["type"] = "percent",
            ["value"] = 100,
            ["reason"] = text,
            ["reasonCode"] = code,
            ["comp"] = true,
        };
    }

    /// <summary>The approval and risk line: the item and the reason.</summary>
    public static string Detail(string name, string? reason) =>
        string.IsNullOrWhiteSpace(reason) ? name : name + " · " + reason.Trim();

    /// <summary>
    /// The mark under a ticket line: "🆓 reason" for a comp, "−10%" or "−2.50" for another discount, "🎁"
    /// for a loyalty gift; null for a line without a discount.
    /// </summary>
    public static string? Mark(TicketLine line)
    {
        if (line.LineDiscount is not { } d) return null;
        if (IsComped(line))
            return d["reason"]?.GetValue<string>() is { Length: > 0 } why ? "🆓 " + why : "🆓";
        if (d["loyaltyGift"] is JsonValue g && g.TryGetValue(out bool gift) && gift) return "🎁";
        var value = Num(d["value"]);
        if (value <= 0) return null;
        return d["type"]?.GetValue<string>() is "percent" or "percentage"
            ? "−" + value.ToString("0.##", CultureInfo.InvariantCulture) + "%"
            : "−" + line.LineDiscountAmount.ToString("0.00", CultureInfo.InvariantCulture);
    }

    private static double Num(JsonNode? node) =>
        node is JsonValue v && double.TryParse(v.GetValueKind() == JsonValueKind.String ? v.GetValue<string>() : v.ToJsonString(),
            NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : 0;
}
