namespace Garvora.Core.Update;

/// <summary>Чем занята касса: обновление ставится только на свободной кассе.</summary>
public sealed record UpdateActivity(bool SheetOpen, bool Paying, int Lines, bool Submitting, bool HasOrder, bool Ordering)
{
    /// <summary>Ни открытой панели, ни оплаты, ни строк, ни отправки, ни заказа.</summary>
    public bool Free => !SheetOpen && !Paying && Lines == 0 && !Submitting && !HasOrder && !Ordering;
}
