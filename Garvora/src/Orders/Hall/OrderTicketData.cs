namespace Garvora.Orders.Hall;

/// <summary>The guest's order ticket: order number, order channel, time, paper language, place name and table (QR) name.</summary>
public sealed record OrderTicketData(string Number, string? Channel, string Time, string Lang, string? Name, string? Qr);
