using DravaTra.Catalog;

namespace Garvora.Orders.Pay;

/// <summary>
/// The pay options of the payment sheet: which option sections stand and in what order, the tender shortcuts, foreign
/// cash and the donation round-up, and what they do to the method, the payable and the payment's extras.
/// </summary>
public static class CheckoutPayOptions
{
    /// <summary>The sections in their default order (as the sheet builds them).</summary>
    public static readonly IReadOnlyList<string> All = ["tenderShortcuts", "currencyTender", "donationRoundUp", "quickCash", "receiptContact"];

    /// <summary>The optional sections (tender shortcuts, foreign cash, donation) the location's screen lays.</summary>
    public static IReadOnlySet<string> ShownOf(PosViewSettings? view) =>
        new HashSet<string>(All.Where(id => view?.Screen.Shows(id) == true), StringComparer.Ordinal);

    /// <summary>The sections as the screen's layout orders them, then those it does not place, in the default order.</summary>
    public static IReadOnlyList<string> Order(PosViewSettings? view)
    {
        var placed = view?.Screen.Resolved?.Zones.Values.SelectMany(ids => ids).Where(All.Contains).Distinct().ToList() ?? [];
        return [.. placed, .. All.Except(placed)];
    }

    /// <summary>
    /// The sections to build, in <paramref name="order"/>: the cash entry while plain cash is paid (no shortcut, no
    /// foreign currency), the receipt contact when the screen has it, the others when the screen shows them.
    /// </summary>
    public static IEnumerable<string> Sections(IReadOnlyList<string> order, PayOptionsContext c, PaySheetOptions o, bool receiptContact) =>
        order.Where(id => id switch
        {
            "quickCash" => PayMethod(c, o) == "cash" && o.TenderId is null && o.FxCode is null,
            "receiptContact" => receiptContact,
            _ => c.Shown.Contains(id),
        });

    public static IReadOnlyList<PayTender> Tenders(PayOptionsContext c) => c.Settings.Tenders;

    /// <summary>The foreign currencies taken here with a usable rate, the bill's own currency left out.</summary>
    public static IReadOnlyList<ForeignCashCurrency> Currencies(PayOptionsContext c, PaySheetOptions o) =>
        [.. c.Settings.Currencies.Where(x => x.Rate > 0 && !string.Equals(x.Code, c.Currency, StringComparison.OrdinalIgnoreCase))];

    /// <summary>The picked foreign currency; null when none is picked or it is no longer taken.</summary>
    public static ForeignCashCurrency? Fx(PayOptionsContext c, PaySheetOptions o) =>
        o.FxCode is { } code ? Currencies(c, o).FirstOrDefault(x => x.Code == code) : null;

    /// <summary>The method the payment books: the shortcut's method, cash for foreign cash, else the picked method.</summary>
    public static string PayMethod(PayOptionsContext c, PaySheetOptions o) =>
        Tender(c, o) is { } t ? t.Method : o.FxCode is not null ? "cash" : c.Method;

    /// <summary>The method the bill is priced for (a cash discount needs cash).</summary>
    public static string PriceMethod(PayOptionsContext c, PaySheetOptions o) => PayMethod(c, o);

    /// <summary>
    /// The round-up to the fund's step above <paramref name="due"/>: 0 without a fund, when the bill already sits on a
    /// step, or when part of it was paid by card.
    /// </summary>
    public static double DonationQuote(PayOptionsContext c, PaySheetOptions o, double due)
    {
        var fund = c.Settings.Donation;
        if (!fund.Enabled || fund.RoundTo <= 0 || due <= 0 || c.CardPaid) return 0;
        var up = Math.Ceiling(Math.Round(due / fund.RoundTo, 6)) * fund.RoundTo;
        return Math.Max(0, Math.Round(up - due, 2, MidpointRounding.AwayFromZero));
    }

    /// <summary>The payable with the donation when the cashier turned it on.</summary>
    public static double Payable(PayOptionsContext c, PaySheetOptions o, double payable) =>
        o.DonateOn ? Math.Round(payable + DonationQuote(c, o, payable), 2, MidpointRounding.AwayFromZero) : payable;

    /// <summary>Foreign cash typed in against the payable; null when no foreign currency is picked.</summary>
    public static ForeignCashQuote? FxQuote(PayOptionsContext c, PaySheetOptions o, double due, string? received) =>
        Fx(c, o) is { } fx ? ForeignCash.Quote(Payable(c, o, due), fx.Rate, CashTender.Parse(received) ?? 0) : null;

    /// <summary>Pay may go on: no foreign currency is picked, or the foreign cash received covers the bill.</summary>
    public static bool FxEnough(PayOptionsContext c, PaySheetOptions o, double due, string? received) =>
        o.FxCode is null || FxQuote(c, o, due, received) is { Received: > 0, ShortForeign: <= 0 };

    /// <summary>The extras stamped on the payment; null when no option is in play.</summary>
    public static PosPayExtras? Extras(PayOptionsContext c, PaySheetOptions o, double due, string? received)
    {
        var tender = Tender(c, o);
        var fx = Fx(c, o) is { } cur && FxQuote(c, o, due, received) is { Received: > 0, ShortForeign: <= 0 } q
            ? new PosPayFx(cur.Code, cur.Rate, q.Received, q.ReceivedLocal, q.Change) : null;
        var donation = o.DonateOn ? DonationQuote(c, o, due) : 0;
        return tender is null && fx is null && donation <= 0 ? null
            : new PosPayExtras(tender, fx, donation, donation > 0 ? c.Settings.Donation.FundName : null);
    }

    private static PayTender? Tender(PayOptionsContext c, PaySheetOptions o) =>
        o.TenderId is { } id ? c.Settings.Tenders.FirstOrDefault(t => t.Id == id) : null;
}
