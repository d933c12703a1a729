using System.Net.Mail;

namespace DravaTra.Money.StoreCredit;

/// <summary>
/// Refund to store credit: the refund is issued as a credit code (a gift card) instead of money. It is
/// offered for a valid sale paid in money, online, when the location allows it, and not for exchanges.
/// </summary>
public static class PosStoreCredit
{
    /// <summary>What blocks a credit refund of the receipt; null when it may go.</summary>
    public static StoreCreditBlock? Block(bool enabled, bool online, bool exchange, Receipt target) =>
        !enabled ? StoreCreditBlock.Off
        : target.Type != "sale" || target.Void is not null ? StoreCreditBlock.NotSale
        : target.PayModes().Contains("giftcard") ? StoreCreditBlock.Origin
        : exchange ? StoreCreditBlock.Exchange
        : !online ? StoreCreditBlock.Offline
        : null;

    public static string BlockText(PosStoreCreditTexts t, StoreCreditBlock block) => block switch
    {
        StoreCreditBlock.Off => t.CommandOff,
        StoreCreditBlock.Offline => t.BlockOffline,
        StoreCreditBlock.Exchange => t.BlockExchange,
        StoreCreditBlock.Origin => t.BlockOrigin,
        _ => t.BlockNotSale,
    };

    /// <summary>An e-mail is optional; a given one must be an address.</summary>
    public static bool EmailOk(string? email)
    {
        var e = (email ?? "").Trim();
        if (e.Length == 0) return true;
        if (e.Length > 254 || e.Contains(' ') || e.IndexOf('@') is <= 0 || e.LastIndexOf('.') < e.IndexOf('@')) return false;
        return MailAddress.TryCreate(e, out var a) && a.Address == e;
    }

    /// <summary>How the sale was paid, as the credit records it: one mode, or <c>mixed</c>.</summary>
    public static string PayMode(Receipt target)
    {
        var modes = target.PayModes().ToList();
        return modes.Count switch { 0 => "other", 1 => modes[0], _ => "mixed" };
    }

    public static string Fill(string template, params (string Key, string Value)[] values) => MoneyTexts.Fill(template, values);

    /// <summary>Fills the values and <c>{who}</c>: a guest where guests are served, a customer in a shop, a client elsewhere.</summary>
    public static string FillWho(string template, string? locale, string? businessType, IEnumerable<(string Key, string Value)> values)
    {
        var t = PosStoreCreditTexts.ForLocale(locale);
        var who = businessType switch
        {
            "restaurant" or "cafe" or "bar" or "hotel" or null or "" => t.WhoGuest,
            "retail" or "shop" or "grocery" => t.WhoCustomer,
            _ => t.WhoClient,
        };
        return MoneyTexts.Fill(template, [.. values, ("who", who)]);
    }
}
