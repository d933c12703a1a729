using System.Globalization;

namespace DravaTra.Money.Paper;

/// <summary>Delivery slip helpers shared by the courier slip and the online-order paper.</summary>
public static class DeliverySlipPaper
{
    /// <summary>
    /// A maps route to the delivery point for the courier's QR: Yandex Maps where
    /// <paramref name="yandex"/> (Russia), otherwise Google Maps. Null unless both coordinates are
    /// finite, in range and not the 0,0 placeholder.
    /// </summary>
    public static string? RouteUrl(double? lat, double? lng, bool yandex)
    {
        if (lat is not { } la || lng is not { } ln || !double.IsFinite(la) || !double.IsFinite(ln)
            || Math.Abs(la) > 90 || Math.Abs(ln) > 180 || (la == 0 && ln == 0)) return null;
        var at = la.ToString("0.######", CultureInfo.InvariantCulture) + "," + ln.ToString("0.######", CultureInfo.InvariantCulture);
        return yandex
            ? "https://yandex.ru/maps/?rtext=~" + at + "&rtt=auto"
            : "https://www.google.com/maps/dir/?api=1&destination=" + at;
    }
}
