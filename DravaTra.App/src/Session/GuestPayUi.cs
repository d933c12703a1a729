using Garvora.Core.Models;
using DravaTra.Taking;

namespace DravaTra.App.Session;

// Состояние модального окна «Оплата гостя»: гость, заказ, расчет доли, валюта,
// смена, кассир, доступность оплаты картой, занятость и текст ошибки.
public sealed record GuestPayUi(
    int GuestNo,
    OrderSummary Order,
    GuestPartQuote.Ready Quote,
    string Currency,
    string? ShiftId,
    string? CashierSub,
    bool CanCard,
    bool Busy = false,
    string? Error = null)
{
    // Сумма к оплате — итог плана расчета.
    public double Amount => Quote.Plan.Total;
}
