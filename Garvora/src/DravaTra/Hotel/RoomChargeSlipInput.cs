using Garvora.Core.Support;

namespace DravaTra.Hotel;

/// <summary>
/// Что печатается на бланке начисления на номер: счёт гостя, название номера, начисленная сумма,
/// валюта (код или символ) и строки заказа.
/// </summary>
public sealed record RoomChargeSlipInput(
    PosFolio Folio, string Room, double Amount, string? Currency, IReadOnlyList<RoomChargeSlipItem> Items)
{
    /// <summary>Название гостиницы (точки).</summary>
    public string? HotelName { get; init; }
    /// <summary>Номер заказа, как его печатать ("#12"); null — без номера.</summary>
    public string? OrderNumber { get; init; }
}
