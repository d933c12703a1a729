using Garvora.Core.Models;
using DravaTra.Taking;

namespace DravaTra.App.Session;

/// <summary>Окно оплаты части гостя: доля и её сумма считаются в ядре, окно держит
/// занятость и ошибку последней попытки.</summary>
public sealed record GuestPayUi(
    int GuestNo,
    OrderSummary Order,
    GuestPartQuote.Ready Quote,
    string Currency,
    string ShiftId,
    string? CashierSub,
    bool CanCard,
    bool Busy = false,
    string? Error = null)
{
    /// <summary>Сумма части гостя по плану оплаты.</summary>
    public double Amount => Quote.Plan.Total;
}
