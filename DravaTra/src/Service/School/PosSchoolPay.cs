using System.Globalization;

namespace DravaTra.Service.School;

/// <summary>
/// The rules of school payments at the register: amounts in minor units, how a tender splits, the op ids (which carry
/// whether the payment was for lessons or an advance, so a retry or a refund names the receipt line the same way), and
/// which locations and receipts are the school's.
/// </summary>
public static class PosSchoolPay
{
    private const string Prefix = "school-";

    /// <summary>Business types of a location that takes school payments.</summary>
    public static bool IsSchool(string? businessType) =>
        (businessType ?? "").Trim().ToLowerInvariant() is "school" or "education" or "kindergarten" or "tutoring" or "courses";

    /// <summary>A receipt booked by a school payment or refund: only the school may refund it.</summary>
    public static bool IsSchoolReceipt(string? orderId) => orderId?.StartsWith(Prefix, StringComparison.Ordinal) == true;

    public static double Major(long minor) => minor / 100d;

    /// <summary>An amount as a field shows it: <c>12.50</c>, invariant.</summary>
    public static string MajorText(long minor) => Major(minor).ToString("0.00", CultureInfo.InvariantCulture);

    /// <summary>A typed amount (point or comma, at most two decimals) in minor units; null when it is not one.</summary>
    public static long? ToMinor(string? text)
    {
        var s = (text ?? "").Trim().Replace(" ", "").Replace(',', '.');
        if (!decimal.TryParse(s, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var v)) return null;
        var minor = v * 100;
        return minor == decimal.Truncate(minor) && minor <= long.MaxValue ? (long)minor : null;
    }

    /// <summary>
    /// The cash and card parts of an amount: all cash, all card, or a split whose cash part lies strictly between zero
    /// and the amount. Null when the amount or the split does not add up.
    /// </summary>
    public static SchoolPosSplit? Split(SchoolPosTender tender, long amountMinor) =>
        amountMinor <= 0 ? null : tender.Kind switch
        {
            "cash" => new SchoolPosSplit(amountMinor, 0),
            "card" => new SchoolPosSplit(0, amountMinor),
            "split" when tender.CashMinor > 0 && tender.CashMinor < amountMinor => new SchoolPosSplit(tender.CashMinor, amountMinor - tender.CashMinor),
            _ => null,
        };

    /// <summary>What the payment is, for the receipt line: <c>lessons</c> when it goes to a tuition invoice, else <c>advance</c>.</summary>
    public static string Sign(SchoolPosInvoiceRef? invoice, long amountMinor) =>
        invoice is not null && invoice.Kind != "topup" && amountMinor > 0 ? "lessons" : "advance";

    /// <summary>A payment's op id, carrying its sign: <c>school-{sign}-{32 hex}</c>.</summary>
    public static string NewOpId(string sign) => Prefix + sign + "-" + Guid.NewGuid().ToString("N");

    public static string NewRefundOpId() => Prefix + "refund-" + Guid.NewGuid().ToString("N");

    /// <summary>The sign a payment op id carries; null for any other id.</summary>
    public static string? SignOfOpId(string? opId) =>
        opId is not null && opId.StartsWith(Prefix, StringComparison.Ordinal) && opId[Prefix.Length..].Split('-')[0] is var sign
            && sign is "lessons" or "advance" ? sign : null;

    /// <summary>The receipt line: the lessons text with <c>{number}</c> the invoice (without a number, the text before its
    /// first comma), or the advance text.</summary>
    public static string LineName(string lessons, string advance, string sign, string? invoiceNumber = null) =>
        sign != "lessons" ? advance
        : invoiceNumber is { Length: > 0 } n ? lessons.Replace("{number}", n, StringComparison.Ordinal)
        : lessons.Split(',')[0].Replace("{number}", "", StringComparison.Ordinal).Trim();

    /// <summary>What makes two taps the same payment: family, invoice, amount and tender.</summary>
    public static string Fingerprint(SchoolPosDraft d) =>
        string.Join('|', d.AccountId, d.Invoice?.Id ?? "-", d.AmountMinor.ToString(CultureInfo.InvariantCulture), d.Tender.Kind,
            d.Tender.CashMinor.ToString(CultureInfo.InvariantCulture));
}

/// <summary>The cash and card parts of a school payment, minor units.</summary>
public sealed record SchoolPosSplit(long CashMinor, long CardMinor);
