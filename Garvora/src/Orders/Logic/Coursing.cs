using System.Text.Json.Nodes;
using Garvora.Core.Signal;

namespace Garvora.Orders.Logic;

/// <summary>Course rules shared by the register and the kitchen signals.</summary>
public static class Coursing
{
    /// <summary>
    /// A kitchen reprint request from an order payload's <c>kitchenReprint</c>: <c>{"n": 3}</c> or a bare 3,
    /// a whole number from 1 up. Null for anything else.
    /// </summary>
    public static KitchenReprint? KitchenReprintOf(JsonNode? node)
    {
        var n = node is JsonObject o ? o["n"] : node;
        if (OrdersJson.Num(n) is not { } d || d < 1 || d > int.MaxValue || d != Math.Floor(d)) return null;
        return new KitchenReprint((int)d);
    }
}
