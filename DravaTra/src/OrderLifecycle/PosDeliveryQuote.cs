using System.Globalization;
using DravaTra.Controller;

namespace DravaTra.OrderLifecycle;

/// <summary>The delivery quote as one short badge next to the fee.</summary>
public static class PosDeliveryQuote
{
    /// <summary>
    /// "Zone: Centre · 3.2 km · ~25 min" from what the quote has; the unit words come from the texts. Empty when there
    /// is no quote or it has nothing to show.
    /// </summary>
    public static string Badge(TakingUi.DeliveryQuoteInfo? quote, string zoneLabel, string km, string minutes)
    {
        if (quote is null) return "";
        var parts = new List<string>(3);
        if (!string.IsNullOrWhiteSpace(quote.ZoneLabel)) parts.Add(zoneLabel + ": " + quote.ZoneLabel.Trim());
        if (quote.DistanceKm is { } d) parts.Add(d.ToString("0.#", CultureInfo.CurrentCulture) + " " + km);
        if (quote.EtaMinutes is { } m) parts.Add("~" + m.ToString(CultureInfo.CurrentCulture) + " " + minutes);
        return string.Join(" · ", parts);
    }
}
