namespace Garvora.Orders.KitchenPaper;

/// <summary>A line of the order cooked at another station, printed small under "also in order".</summary>
public sealed record KitchenAlsoLine(string Name, double Qty);
