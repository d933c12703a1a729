using System.Globalization;
using DravaTra.Controller;
using Garvora.Orders.Hall;

namespace DravaTra.Taking;

/// <summary>A reservation's pre-order on the ticket: when its banner shows, the time it names, and which bookings release it on arrival.</summary>
public static class ReservationPreorder
{
    private static readonly HashSet<string> Over = new(StringComparer.OrdinalIgnoreCase)
        { "cancelled", "canceled", "no_show", "noshow", "no-show", "completed", "closed" };

    /// <summary>The banner shows on an active ticket that carries a reservation's pre-order.</summary>
    public static bool BannerVisible(TakingUi ui) => ui.Active && ui.Preorder is not null;

    /// <summary>The booking's time: "19:30" today, "24.12 19:30" on another day; null when it does not read.</summary>
    public static string? BannerTime(string? iso, DateTimeOffset now, TimeZoneInfo zone)
    {
        if (!DateTimeOffset.TryParse(iso, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var at)) return null;
        var local = TimeZoneInfo.ConvertTime(at, zone);
        var today = TimeZoneInfo.ConvertTime(now, zone).Date;
        return local.ToString(local.Date == today ? "HH:mm" : "dd.MM HH:mm", CultureInfo.InvariantCulture);
    }

    /// <summary>A booking whose guests arrive releases its pre-order to the kitchen: a live booking with a time.</summary>
    public static bool Eligible(Reservation r) => !Over.Contains(r.Status ?? "") && !string.IsNullOrWhiteSpace(r.Start);
}
