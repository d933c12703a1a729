namespace DravaTra.Money.GiftCardLoad;

/// <summary>The money step's error line of the gift card window.</summary>
public static class GiftCardLoadMessages
{
    /// <summary>The error of the last load attempt as the cashier reads it; null when there was none.</summary>
    public static string? MoneyError(PosGiftCardLoadTexts t, string? error) =>
        string.IsNullOrWhiteSpace(error) ? null : error == "amount" ? t.ErrorAmount : error;
}
