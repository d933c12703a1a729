namespace DravaTra.Hotel;

/// <summary>A folio as a row of the room-charge list: the room's name, balance, why it cannot take this charge (<c>no_post</c>, <c>charge_limit</c>) and how much more it can take under its limit.</summary>
public sealed record RoomChargeRow(PosFolio Folio, string RoomName, double Balance, string? Blocked, double? LimitLeft);
