namespace DravaTra.Money.Layaway;

/// <summary>
/// A layaway on an order: the goods are held for the customer until <see cref="Until"/> (a local day,
/// <c>yyyy-MM-dd</c>) while they pay it off. <see cref="Hold"/> is the server's stock state
/// (<c>held</c>, <c>partial</c>, <c>none</c>); null before the server answered.
/// </summary>
public sealed record PosLayaway(string Until, string CustomerName, string? CustomerPhone, string? Note,
    string? CreatedBy, string CreatedAt, string? Hold = null);
