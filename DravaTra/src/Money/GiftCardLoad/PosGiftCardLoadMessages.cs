using System.Globalization;

namespace DravaTra.Money.GiftCardLoad;

/// <summary>The state lines of the gift card window: the card's balance, the check's error and the confirm line.</summary>
public static class PosGiftCardLoadMessages
{
    /// <summary>The card's state: its balance when it is live, new or blocked otherwise; null before a check.</summary>
    public static string? BalanceText(PosGiftCardLoadTexts t, GiftCardLoadMode? mode, string? last4, string currency, long? balanceMinor) => mode switch
    {
        GiftCardLoadMode.Load l => PosGiftCardLoadTexts.Fill(PosGiftCardLoadTexts.Fill(t.StateLoad, "last4", last4 ?? l.Last4),
            "balance", Money(balanceMinor ?? l.BalanceMinor, currency)),
        GiftCardLoadMode.Activate a => a.InPool ? t.StateNewPool : t.StateNew,
        GiftCardLoadMode.Blocked b => PosGiftCardLoad.BlockedText(t, b.Reason),
        _ => null,
    };

    /// <summary>The check's failure as a line; the general failure when the server gave no text.</summary>
    public static string CheckText(PosGiftCardLoadTexts t, string? error) => string.IsNullOrWhiteSpace(error) ? t.ErrFailed : error;

    /// <summary>What confirming does: load or activate the amount (on the card ending in the last four, when given); null for a card that takes neither.</summary>
    public static string? ConfirmText(PosGiftCardLoadTexts t, GiftCardLoadMode? mode, string? last4, string amount)
    {
        var text = mode?.Kind switch
        {
            "load" => PosGiftCardLoadTexts.Fill(t.ConfirmLoad, "amount", amount),
            "activate" => PosGiftCardLoadTexts.Fill(t.ConfirmActivate, "amount", amount),
            _ => null,
        };
        return text is null || string.IsNullOrEmpty(last4) ? text : text + " · ••" + last4;
    }

    private static string Money(long minor, string currency) =>
        (minor / 100m).ToString("0.00", CultureInfo.InvariantCulture) + (string.IsNullOrEmpty(currency) ? "" : " " + currency);
}
