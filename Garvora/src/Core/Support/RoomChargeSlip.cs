using DravaTra.Hotel;

namespace Garvora.Core.Support;

/// <summary>Сборка данных бланка начисления на номер из того, что касса знает о начислении.</summary>
public static class RoomChargeSlip
{
    /// <summary>
    /// Данные бланка: пустые строки и строки с нулевым количеством не печатаются, сумма — до копеек,
    /// пустые подписи становятся null (строка на бланке не выводится).
    /// </summary>
    public static RoomChargeSlipData DataFor(RoomChargeSlipInput input, string lang, string printedAt, string? timeZone) =>
        new(Blank(input.HotelName), input.Room.Trim(), Blank(input.Folio.Label), Blank(input.OrderNumber),
            input.Items.Where(i => i.Quantity != 0 && !string.IsNullOrWhiteSpace(i.Name)).ToList(),
            Math.Round(input.Amount, 2, MidpointRounding.AwayFromZero), Blank(input.Currency), lang, printedAt,
            Blank(timeZone));

    private static string? Blank(string? s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();
}
