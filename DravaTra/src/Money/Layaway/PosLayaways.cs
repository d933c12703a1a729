using System.Globalization;
using Garvora.Core.Models;

namespace DravaTra.Money.Layaway;

/// <summary>
/// The layaway rules: the goods are held for at most 90 days from today, the first deposit is at least
/// 10 % of the total and less than all of it, later payments are up to what is left. Days are local
/// calendar days (<c>yyyy-MM-dd</c>); money is in minor units.
/// </summary>
public static class PosLayaways
{
    public const int MinDepositPercent = 10;
    public const int MaxDays = 90;
    private const string DayFormat = "yyyy-MM-dd";

    /// <summary>The open orders held as layaways (they carry a deadline), the nearest deadline first.</summary>
    public static IReadOnlyList<LayawayListRow> ActiveList(IEnumerable<OrderSummary> open) =>
        [.. open.Where(o => !string.IsNullOrEmpty(o.LayawayUntil)).Select(o => new LayawayListRow(o, o.LayawayUntil!))
            .OrderBy(r => r.Until, StringComparer.Ordinal).ThenBy(r => r.Order.OrderNumber)];

    /// <summary>The local day of <paramref name="now"/> in the zone (the machine's when null).</summary>
    public static string LocalDay(DateTimeOffset now, TimeZoneInfo? zone) =>
        TimeZoneInfo.ConvertTime(now, zone ?? TimeZoneInfo.Local).ToString(DayFormat, CultureInfo.InvariantCulture);

    /// <summary>The day <paramref name="days"/> after; the text unchanged when it is not a day.</summary>
    public static string AddDays(string day, int days) =>
        Day(day) is { } d ? d.AddDays(days).ToString(DayFormat, CultureInfo.InvariantCulture) : day;

    /// <summary>The day in the locale's short form; the text unchanged when it is not a day.</summary>
    public static string FormatDay(string day, string? locale)
    {
        if (Day(day) is not { } d) return day;
        CultureInfo culture;
        try { culture = CultureInfo.GetCultureInfo(string.IsNullOrWhiteSpace(locale) ? "en" : locale); }
        catch (CultureNotFoundException) { culture = CultureInfo.InvariantCulture; }
        return d.ToString("d", culture);
    }

    /// <summary>How far the deadline is ("due today", "in 3 days", "2 days overdue") and whether it has passed.</summary>
    public static (string Label, bool Overdue) DueText(PosLayawayTexts t, string until, string today)
    {
        if (Day(until) is not { } u || Day(today) is not { } d) return (until, false);
        var left = u.DayNumber - d.DayNumber;
        return left < 0 ? (PosLayawayTexts.Fill(t.Overdue, "n", (-left).ToString(CultureInfo.InvariantCulture)), true)
            : left == 0 ? (t.DueToday, false)
            : (PosLayawayTexts.Fill(t.DueIn, "n", left.ToString(CultureInfo.InvariantCulture)), false);
    }

    /// <summary>The stock note of a hold state; null for an unknown or missing one.</summary>
    public static string? HoldText(PosLayawayTexts t, string? hold) => hold switch
    {
        "held" => t.HoldHeld,
        "partial" => t.HoldPartial,
        "none" => t.HoldNone,
        _ => null,
    };

    public static string ErrorText(PosLayawayTexts t, LayawayError error) => error switch
    {
        LayawayError.NameMissing => t.ErrName,
        LayawayError.UntilInvalid => t.ErrUntil,
        LayawayError.UntilPast => t.ErrUntilPast,
        LayawayError.UntilTooFar => PosLayawayTexts.Fill(t.ErrUntilFar, "n", MaxDays.ToString(CultureInfo.InvariantCulture)),
        LayawayError.DepositTooLow => PosLayawayTexts.Fill(t.ErrDepositLow, "pct", MinDepositPercent.ToString(CultureInfo.InvariantCulture)),
        LayawayError.DepositTooHigh => t.ErrDepositHigh,
        LayawayError.AmountInvalid => t.ErrAmount,
        LayawayError.AmountTooHigh => t.ErrAmountHigh,
        _ => "",
    };

    public static double Major(long minor) => minor / 100.0;

    public static long ToMinor(double major) => (long)Math.Round(major * 100, MidpointRounding.AwayFromZero);

    /// <summary>A typed amount (comma or point) in minor units; 0 when it is not a positive number.</summary>
    public static long ParseMinor(string? text) =>
        decimal.TryParse((text ?? "").Trim().Replace(" ", "").Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out var v)
        && v > 0 && v < 1_000_000_000m ? (long)Math.Round(v * 100, MidpointRounding.AwayFromZero) : 0;

    /// <summary>A new layaway; blank phone and note are left out.</summary>
    public static PosLayaway New(string until, string name, string? phone, string? note, string? createdBy, string createdAt) =>
        new(until.Trim(), name.Trim(), Blank(phone), Blank(note), createdBy, createdAt);

    /// <summary>The operation id of a deposit; a retry of the same deposit keeps it so the server takes it once.</summary>
    public static string NewOpId(string orderId, long unixMs) =>
        "lay-" + orderId + "-" + unixMs.ToString(CultureInfo.InvariantCulture);

    /// <summary>The deadline is a real day after today and at most 90 days ahead.</summary>
    public static LayawayError ValidateUntil(string until, string today)
    {
        if (Day(until) is not { } u || Day(today) is not { } d) return LayawayError.UntilInvalid;
        return u.DayNumber <= d.DayNumber ? LayawayError.UntilPast
            : u.DayNumber - d.DayNumber > MaxDays ? LayawayError.UntilTooFar
            : LayawayError.None;
    }

    /// <summary>A new layaway: a customer name, a valid deadline and a deposit of 10 % or more but less than the total.</summary>
    public static LayawayError ValidateDraft(string? name, string until, long depositMinor, long totalMinor, string today)
    {
        if (string.IsNullOrWhiteSpace(name)) return LayawayError.NameMissing;
        if (ValidateUntil(until, today) is var e && e != LayawayError.None) return e;
        var min = (totalMinor * MinDepositPercent + 99) / 100;
        return depositMinor < Math.Max(1, min) ? LayawayError.DepositTooLow
            : depositMinor >= totalMinor ? LayawayError.DepositTooHigh
            : LayawayError.None;
    }

    /// <summary>A further payment is more than zero and at most what is left.</summary>
    public static LayawayError ValidatePayment(long amountMinor, long remainingMinor) =>
        amountMinor <= 0 ? LayawayError.AmountInvalid
        : amountMinor > remainingMinor ? LayawayError.AmountTooHigh
        : LayawayError.None;

    private static DateOnly? Day(string? text) =>
        DateOnly.TryParseExact((text ?? "").Trim(), DayFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : null;

    private static string? Blank(string? s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();
}
