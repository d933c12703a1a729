using DravaTra.Catalog;
using DravaTra.Money.GiftCardLoad;

namespace DravaTra.Service.FeatureCommands;

/// <summary>The "Functions" commands of the order screen (gift card balance, discounts, promo code, fiscal, receipt language).</summary>
public static class PosFeatureCommands
{
    /// <summary>What a gift card balance check shows: the balance, or why there is none.</summary>
    public abstract record BalanceOutcome
    {
        private BalanceOutcome() { }

        public sealed record Ok(string Last4, long BalanceMinor) : BalanceOutcome;

        public sealed record No(string Text) : BalanceOutcome;
    }

    /// <summary>The command's caption; null for a command of another module.</summary>
    public static string? Label(string id, PosFeatureCommandsTexts t, bool lineHasDiscount) => id switch
    {
        "giftCardBalance" => "🎁 " + t.GiftCardBalance,
        "lineDiscount" => "％ " + (lineHasDiscount ? t.LineDiscountRemove : t.LineDiscount),
        "promoCode" => "🏷 " + t.PromoCode,
        "tipsDeclare" => "💰 " + t.TipsDeclare,
        "fiscalOps" => "🧾 " + t.FiscalOps,
        "fiscalDebts" => "⚠ " + t.FiscalDebts,
        "precheckLang" => "🌐 " + t.PrecheckLang,
        _ => null,
    };

    /// <summary>Why the command cannot help now, from the facts the screen gave; null when nothing stands in its way.</summary>
    public static string? Hint(string id, PosCommandContext c, PosFeatureCommandsTexts t) => id switch
    {
        "lineDiscount" when !c.Flag("feature.lineDiscount.add") && !c.Flag("feature.lineDiscount.remove") => t.PickLine,
        "fiscalDebts" when c.Number("feature.fiscalDebts") <= 0 => t.FiscalDebtsNone,
        "fiscalOps" or "fiscalDebts" when !c.Flag("feature.ru") => t.RuOnly,
        "precheckLang" when !c.Flag("feature.guestLangs") => t.NoGuestLangs,
        "promoCode" or "giftCardBalance" when !c.Online => t.NeedsNetwork,
        _ => null,
    };

    /// <summary>
    /// The balance a card lookup gives: a live card's, zero for a card not activated yet, and the reason for a blocked
    /// code (in the gift card texts).
    /// </summary>
    public static BalanceOutcome Balance(GiftCardLoadMode mode, string code, PosGiftCardLoadTexts tl) => mode switch
    {
        GiftCardLoadMode.Load l => new BalanceOutcome.Ok(l.Last4, l.BalanceMinor),
        GiftCardLoadMode.Activate => new BalanceOutcome.Ok(code.Length <= 4 ? code : code[^4..], 0),
        GiftCardLoadMode.Blocked b => new BalanceOutcome.No(PosGiftCardLoad.BlockedText(tl, b.Reason)),
        _ => new BalanceOutcome.No(tl.BlockedOther),
    };
}
