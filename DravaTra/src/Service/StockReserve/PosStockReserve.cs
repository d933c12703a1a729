using System.Globalization;
using DravaTra.Host;
using DravaTra.Money;
using DravaTra.Taking;

namespace DravaTra.Service.StockReserve;

/// <summary>
/// The rules of holding stock for a customer: the item's SKU, which location's stock to offer first, what is free to
/// reserve, what a reservation form needs, how the list splits for this location, and how dates and amounts read.
/// </summary>
public static class PosStockReserve
{
    /// <summary>A reservation is held at most this many days.</summary>
    public const int MaxDays = 30;

    /// <summary>The SKU of an item line: the item id, with <c>:variant</c> when a variant is picked.</summary>
    public static string LineSku(string itemId, string? variantId) =>
        string.IsNullOrEmpty(variantId) ? itemId : itemId + ":" + variantId;

    /// <summary>A fresh reservation id, <c>{prefix or rsv}_{32 hex}</c>; the same id sent twice reserves once.</summary>
    public static string NewReservationId(string? prefix) => (string.IsNullOrEmpty(prefix) ? "rsv" : prefix) + "_" + Guid.NewGuid().ToString("N");

    /// <summary>What can still be reserved at the location: its stock (never below zero) less what is already held.</summary>
    public static double AvailableQty(PosLocationQty l) => Math.Round(Math.Max(0, l.Qty) - Math.Max(0, l.Reserved), 3);

    /// <summary>This location first, then by free stock (most first), then by name.</summary>
    public static IReadOnlyList<PosLocationQty> SortLocations(IReadOnlyList<PosLocationQty> locations, string here) =>
        [.. locations.OrderByDescending(l => Same(l.LocationId, here)).ThenByDescending(AvailableQty)
            .ThenBy(l => l.LocationName, StringComparer.CurrentCultureIgnoreCase)];

    /// <summary>The place offered first: here when it has free stock, else the location with the most; null when none has any.</summary>
    public static string? DefaultPlace(IReadOnlyList<PosLocationQty> locations, string here) =>
        SortLocations(locations, here).FirstOrDefault(l => AvailableQty(l) > 0)?.LocationId;

    /// <summary>A typed quantity (comma or point); 0 when it is not a number.</summary>
    public static double ParseQty(string? text) =>
        double.TryParse((text ?? "").Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var q) && double.IsFinite(q)
            ? Math.Round(q, 3) : 0;

    /// <summary>The first thing wrong with the form; null when it can be sent.</summary>
    public static PosReserveProblem? Validate(PosReserveDraft d, string today, double? available)
    {
        if (string.IsNullOrWhiteSpace(d.AtLocationId)) return PosReserveProblem.Place;
        if (d.Quantity <= 0) return PosReserveProblem.Quantity;
        if (available is { } a && d.Quantity > a) return PosReserveProblem.MoreThanFree;
        if (d.CustomerName.Trim().Length == 0) return PosReserveProblem.Name;
        if (!Day(d.Until, out var until) || !Day(today, out var now) || until < now) return PosReserveProblem.Until;
        return until > now.AddDays(MaxDays) ? PosReserveProblem.TooLong : null;
    }

    public static string ErrorText(PosStockReserveTexts t, PosReserveProblem p) => p switch
    {
        PosReserveProblem.Place => t.ErrPlace,
        PosReserveProblem.Quantity => t.ErrQty,
        PosReserveProblem.MoreThanFree => t.ErrMoreThanFree,
        PosReserveProblem.Name => t.ErrName,
        PosReserveProblem.TooLong => Fill(t.ErrTooLong, ("n", MaxDays.ToString(CultureInfo.CurrentCulture))),
        _ => t.ErrUntil,
    };

    /// <summary>The iso day <paramref name="days"/> after <paramref name="isoDay"/>; the input back when it is no day.</summary>
    public static string AddDaysIso(string isoDay, int days) =>
        Day(isoDay, out var d) ? d.AddDays(days).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : isoDay;

    /// <summary>An iso day as the interface language writes a short date ("5 Mar"); the text back when it is no day.</summary>
    public static string FormatDay(string isoDay, string? locale) =>
        Day(isoDay, out var d) ? d.ToString("d MMM", Culture(locale)) : isoDay;

    /// <summary>A quantity with up to three decimals in the interface language, with its unit's short name.</summary>
    public static string FormatQty(double n, string? unit, string? locale, PosStockUnitTexts units) =>
        (n.ToString("0.###", Culture(locale)) + " " + units.Unit(unit)).TrimEnd();

    /// <summary>How near the hold's end is: overdue (danger), today or tomorrow (warning), else the days left (info).</summary>
    public static (string Text, string Tone) Due(PosStockReserveTexts t, string today, string until)
    {
        if (!Day(today, out var now) || !Day(until, out var end)) return ("", "info");
        var left = end.DayNumber - now.DayNumber;
        return left switch
        {
            < 0 => (t.DueOverdue, "danger"),
            0 => (t.DueToday, "warning"),
            1 => (t.DueTomorrow, "warning"),
            _ => (Fill(t.DueDays, ("n", left.ToString(CultureInfo.CurrentCulture))), "info"),
        };
    }

    /// <summary>
    /// The list as this location works it: picked up here; held here and still to be sent to the pickup place; and the
    /// rest (made here, picked up elsewhere). Each group soonest-ending first.
    /// </summary>
    public static (IReadOnlyList<PosReservation> Here, IReadOnlyList<PosReservation> ToSend, IReadOnlyList<PosReservation> Mine) Group(
        IReadOnlyList<PosReservation> list, string here)
    {
        var ordered = list.OrderBy(r => r.Until, StringComparer.Ordinal).ThenBy(r => r.ItemName, StringComparer.CurrentCulture).ToList();
        var at = ordered.Where(r => Same(r.AtLocationId, here)).ToList();
        var send = ordered.Where(r => !Same(r.AtLocationId, here) && Same(r.FromLocationId, here) && r.Transfer is { Sent: false }).ToList();
        return (at, send, [.. ordered.Except(at).Except(send)]);
    }

    public static string Fill(string template, params (string Key, string Value)[] values) => MoneyTexts.Fill(template, values);

    private static bool Same(string? a, string? b) => !string.IsNullOrEmpty(a) && string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

    private static bool Day(string? iso, out DateOnly day) =>
        DateOnly.TryParseExact((iso ?? "").Trim(), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out day);

    private static CultureInfo Culture(string? locale)
    {
        try { return string.IsNullOrWhiteSpace(locale) ? CultureInfo.InvariantCulture : CultureInfo.GetCultureInfo(locale.Replace('_', '-')); }
        catch (CultureNotFoundException) { return CultureInfo.InvariantCulture; }
    }
}

/// <summary>What keeps a reservation form from being sent.</summary>
public enum PosReserveProblem
{
    Place,
    Quantity,
    MoreThanFree,
    Name,
    Until,
    TooLong,
}
