using System.Globalization;

namespace DravaTra.Money.Membership;

/// <summary>
/// The membership sale rules: a positive price, a guest known by name or phone, a tender that covers the
/// price exactly, and the discount against the plan's list price.
/// </summary>
public static class PosMembershipSale
{
    /// <summary>The cash and card parts of a membership payment, in minor units.</summary>
    public sealed record Pay(long CashMinor, long CardMinor);

    public static double Major(long minor) => minor / 100.0;

    /// <summary>A typed price (comma or point) in minor units; null when it is not a number of zero or more.</summary>
    public static long? ParseMinor(string? text) =>
        decimal.TryParse((text ?? "").Trim().Replace(" ", "").Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out var v)
        && v >= 0 && v < 1_000_000_000m ? (long)Math.Round(v * 100, MidpointRounding.AwayFromZero) : null;

    /// <summary>How the price splits into cash and card; null when the tender cannot pay it (a split's cash must be above zero and below the price).</summary>
    public static Pay? Split(MembershipSaleTender tender, long priceMinor)
    {
        if (priceMinor <= 0) return null;
        return tender.Kind switch
        {
            "cash" => new Pay(priceMinor, 0),
            "card" => new Pay(0, priceMinor),
            "split" when tender.CashMinor > 0 && tender.CashMinor < priceMinor => new Pay(tender.CashMinor, priceMinor - tender.CashMinor),
            _ => null,
        };
    }

    /// <summary>The discount in percent of the list price (two decimals); 0 when the price is not below it.</summary>
    public static double DiscountPercent(long planPriceMinor, long priceMinor) =>
        planPriceMinor <= 0 || priceMinor >= planPriceMinor ? 0
        : Math.Round((planPriceMinor - priceMinor) * 100.0 / planPriceMinor, 2, MidpointRounding.AwayFromZero);

    /// <summary>A percent as shown: "12.5", "10".</summary>
    public static string PercentLabel(double percent) => percent.ToString("0.##", CultureInfo.InvariantCulture);

    /// <summary>The phone as E.164 (+ and 10 to 15 digits; a Russian 8… becomes +7…); null when it is not a phone.</summary>
    public static string? PhoneE164(string? text)
    {
        var raw = (text ?? "").Trim();
        var digits = new string(raw.Where(char.IsAsciiDigit).ToArray());
        if (!raw.StartsWith('+') && digits.Length == 11 && digits[0] == '8') digits = "7" + digits[1..];
        return digits.Length is >= 10 and <= 15 ? "+" + digits : null;
    }

    /// <summary>The membership is issued to someone: a name or a phone is given.</summary>
    public static bool GuestOk(string? name, string? phoneE164) => !string.IsNullOrWhiteSpace(name) || phoneE164 is not null;

    /// <summary>The receipt line of the sale: the template with the plan's name.</summary>
    public static string LineName(string template, string planName) => MoneyTexts.Fill(template, "plan", planName);

    /// <summary>What the plan gives: visits and days, in the plan chip's caption; empty for an unlimited plan.</summary>
    public static string PlanMeta(PosMembershipSaleTexts t, MembershipPlan plan, Func<double, string> money)
    {
        var parts = new List<string>();
        if (plan.Visits is > 0 and var v) parts.Add(MoneyTexts.Fill(t.PlanVisits, "n", v.ToString(CultureInfo.InvariantCulture)));
        if (plan.Days is > 0 and var d) parts.Add(MoneyTexts.Fill(t.PlanDays, "n", d.ToString(CultureInfo.InvariantCulture)));
        if (plan.Visits is > 0 and var visits && plan.PriceMinor > 0)
            parts.Add(MoneyTexts.Fill(t.PlanPerVisit, "amount", money(Math.Round(Major(plan.PriceMinor) / visits, 2, MidpointRounding.AwayFromZero))));
        return string.Join(" · ", parts);
    }

    /// <summary>What makes two sale attempts the same sale: plan, price, guest and tender.</summary>
    public static string Fingerprint(MembershipSaleDraft d) => string.Join('|', d.PlanId,
        d.PriceMinor.ToString(CultureInfo.InvariantCulture), (d.CustomerName ?? "").Trim().ToLowerInvariant(), d.Phone ?? "",
        d.Tender.Kind, d.Tender.CashMinor.ToString(CultureInfo.InvariantCulture));
}
