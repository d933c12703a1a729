using Garvora.Orders.Logic;

namespace DravaTra.App.Services;

/// <summary>Order numbers as the taking screen writes them.</summary>
public static class OrderFormatting
{
    /// <summary>A quantity on a tile badge, as tickets write it: 2 → "2", 1.5 → "1.5" (<see cref="QtyFormat.FormatQty"/>).</summary>
    public static string Qty(double qty) => QtyFormat.FormatQty(qty);
}
