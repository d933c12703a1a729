namespace Garvora.Core.Support;

/// <summary>
/// Готовые данные бланка начисления на номер: гостиница, номер, гость, номер заказа, строки, сумма,
/// валюта, язык бланка, момент печати (ISO 8601) и часовой пояс точки, в котором он печатается.
/// </summary>
public sealed record RoomChargeSlipData(
    string? HotelName, string Room, string? Guest, string? OrderNumber, IReadOnlyList<RoomChargeSlipItem> Items,
    double Amount, string? Currency, string Lang, string PrintedAt, string? TimeZone);
