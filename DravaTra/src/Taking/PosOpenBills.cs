using System.Globalization;
using System.Text.Json.Nodes;
using DravaTra.Icons;
using Garvora.Core.Models;
using Garvora.Orders.Logic;

namespace DravaTra.Taking;

/// <summary>
/// The open-bills list: each bill's kind (dine-in, takeout, delivery, online), the kind chips with their counts, the
/// search, and the table clock (open for how long, idle past the site's limit).
/// </summary>
public static class PosOpenBills
{
    /// <summary>The search row shows once the list is longer than this, or while text is typed.</summary>
    public const int SearchFrom = 8;

    private static readonly HashSet<string> OnlineSources = new(StringComparer.OrdinalIgnoreCase)
        { "online", "web", "app", "qr", "aggregator", "kiosk-web", "website" };

    /// <summary>The bill's kind: online by its source, then delivery or takeout by its order type, else dine-in.</summary>
    public static OpenBillKind KindOf(OrderSummary o)
    {
        if (OnlineSources.Contains(o.Source ?? "")) return OpenBillKind.Online;
        return (o.OrderType ?? "").Trim().ToLowerInvariant().Replace('_', '-') switch
        {
            "delivery" => OpenBillKind.Delivery,
            "pickup" or "takeout" or "takeaway" or "take-away" or "to-go" => OpenBillKind.Takeout,
            _ => OpenBillKind.DineIn,
        };
    }

    /// <summary>The kinds present with their counts, in the kinds' order.</summary>
    public static IReadOnlyList<(OpenBillKind, int)> Kinds(IReadOnlyList<OrderSummary> all) =>
        [.. all.GroupBy(KindOf).OrderBy(g => g.Key).Select(g => (g.Key, g.Count()))];

    /// <summary>The chosen kind while bills of it remain; otherwise no filter.</summary>
    public static OpenBillKind? EffectiveKind(IReadOnlyList<OrderSummary> all, OpenBillKind? kind) =>
        kind is { } k && all.Any(o => KindOf(o) == k) ? k : null;

    /// <summary>The bills of the kind (all without one).</summary>
    public static IReadOnlyList<OrderSummary> Rows(IReadOnlyList<OrderSummary> all, OpenBillKind? kind) =>
        kind is { } k ? [.. all.Where(o => KindOf(o) == k)] : all;

    /// <summary>Whether the search row shows: a long list, or text already typed.</summary>
    public static bool ShowSearch(IReadOnlyList<OrderSummary> all, string? search) => all.Count > SearchFrom || !string.IsNullOrEmpty(search);

    /// <summary>The bills whose number, table, tab or customer contains the text (case ignored); a leading '#' is dropped.</summary>
    public static IReadOnlyList<OrderSummary> Search(IReadOnlyList<OrderSummary> rows, string? text)
    {
        var q = (text ?? "").Trim().TrimStart('#');
        if (q.Length == 0) return rows;
        bool Has(string? s) => s is not null && s.Contains(q, StringComparison.CurrentCultureIgnoreCase);
        return [.. rows.Where(o => Has(o.OrderNumber.ToString(CultureInfo.InvariantCulture)) || Has(o.QrCodeName) || Has(o.QrCode)
            || Has(o.TabName) || Has(o.CustomerName))];
    }

    /// <summary>The site's idle limit for table bills in minutes (<c>tableIdleMinutes</c> in the appearance); null when off.</summary>
    public static int? TableIdleOf(string? appearanceJson)
    {
        if (string.IsNullOrWhiteSpace(appearanceJson)) return null;
        try
        {
            return JsonNode.Parse(appearanceJson)?["tableIdleMinutes"] is JsonValue v && v.TryGetValue<double>(out var m) && m > 0
                ? (int)m : null;
        }
        catch (System.Text.Json.JsonException) { return null; }
    }

    private static long? Ms(string? iso) =>
        DateTimeOffset.TryParse(iso, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var t) ? t.ToUnixTimeMilliseconds() : null;

    /// <summary>
    /// The bill's clock at <paramref name="nowMs"/>: minutes since the table session (or the bill) started, minutes since
    /// the last change, and idle once those reach the limit. Null without a start time.
    /// </summary>
    public static PosBillTimer? Timer(OrderSummary order, long nowMs, int? idleMinutes)
    {
        if ((Ms(order.SessionStart) ?? Ms(order.CreatedAt)) is not { } start) return null;
        var last = Ms(order.UpdatedAt) is { } u && u > start ? u : start;
        var minutes = (int)Math.Max(0, (nowMs - start) / 60_000);
        var quiet = (int)Math.Max(0, (nowMs - last) / 60_000);
        return new PosBillTimer(minutes, quiet, idleMinutes is > 0 && quiet >= idleMinutes);
    }

    /// <summary>The clock of a bill at a table; none for bills without one.</summary>
    public static PosBillTimer? TimerAtTable(OrderSummary order, long nowMs, int? idleMinutes) =>
        string.IsNullOrWhiteSpace(order.QrCode) ? null : Timer(order, nowMs, idleMinutes);

    /// <summary>The short badge: "1:05" (hours:minutes) or "45′".</summary>
    public static string Badge(PosOpenBillsTexts t, PosBillTimer timer) =>
        (timer.Minutes >= 60 ? $"{timer.Minutes / 60}:{timer.Minutes % 60:00}" : $"{timer.Minutes}′") + (timer.Idle ? " ⏸" : "");

    /// <summary>The spoken form: "Open 45 min", with "no change for 20 min" when idle.</summary>
    public static string Describe(PosOpenBillsTexts t, PosBillTimer timer)
    {
        var open = t.OpenFor.Replace("{n}", timer.Minutes.ToString(CultureInfo.InvariantCulture), StringComparison.Ordinal);
        return timer.Idle ? open + " · " + t.IdleFor.Replace("{n}", timer.IdleMinutes.ToString(CultureInfo.InvariantCulture), StringComparison.Ordinal) : open;
    }
}
