using System.Globalization;
using Garvora.Core.Models;
using Garvora.Core.Support;

namespace DravaTra.Hotel;

/// <summary>Charging a bill to a hotel room: which folios, how a row reads, and the hotel's answer.</summary>
public static class RoomCharge
{
    private static readonly HashSet<string> Hotels = new(StringComparer.OrdinalIgnoreCase) { "hotel", "hostel", "resort", "guesthouse", "motel" };

    /// <summary>After a charge the folio is read again after this, twice that and three times that.</summary>
    public static readonly TimeSpan RecheckAfter = TimeSpan.FromSeconds(5);

    public static bool IsHotel(string? businessType) => businessType is not null && Hotels.Contains(businessType.Trim());

    /// <summary>The moment of a charge attempt as the folio's rejection stamps are written (ISO-8601 UTC, milliseconds).</summary>
    public static string AttemptAt(DateTimeOffset at) => at.UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture);

    /// <summary>The hotel's reason for rejecting a charge made at <paramref name="attemptAt"/> or later; null when none.</summary>
    public static string? ChargeRejection(PosFolio? folio, string attemptAt) =>
        folio?.Rejections.Where(r => string.CompareOrdinal(r.At, attemptAt) >= 0).OrderBy(r => r.At, StringComparer.Ordinal)
            .Select(r => string.IsNullOrWhiteSpace(r.Reason) ? "—" : r.Reason).FirstOrDefault();

    public static string RejectionText(RoomChargeTexts t, string reason) => t.ChargeRejected.Replace("{reason}", reason, StringComparison.Ordinal);

    /// <summary>The folios whose room name or label holds <paramref name="search"/> (any case), in room order (numbers by value).</summary>
    public static IReadOnlyList<PosFolio> Folios(IReadOnlyList<PosFolio> folios, Func<string, string> roomName, string? search)
    {
        var q = search?.Trim() ?? "";
        return folios
            .Select(f => (Folio: f, Room: string.IsNullOrEmpty(f.RoomId) ? "" : roomName(f.RoomId)))
            .Where(x => q.Length == 0 || x.Room.Contains(q, StringComparison.OrdinalIgnoreCase)
                        || (x.Folio.Label?.Contains(q, StringComparison.OrdinalIgnoreCase) ?? false))
            .OrderBy(x => x.Room, RoomOrder.Instance).ThenBy(x => x.Folio.Label, StringComparer.CurrentCultureIgnoreCase)
            .Select(x => x.Folio).ToList();
    }

    public static RoomChargeRow Row(PosFolio f, double amount, Func<string, string> roomName)
    {
        var balance = FolioMoney.Balance(f);
        var left = f.ChargeLimit is { } limit ? Math.Max(0, Math.Round(limit - balance, 2, MidpointRounding.AwayFromZero)) : (double?)null;
        return new RoomChargeRow(f, string.IsNullOrEmpty(f.RoomId) ? f.Label ?? f.Id : roomName(f.RoomId), balance, f.ChargeBlock(amount), left);
    }

    public static string RoomName(IReadOnlyDictionary<string, string> names, string roomId) =>
        names.TryGetValue(roomId, out var n) && !string.IsNullOrWhiteSpace(n) ? n : roomId;

    /// <summary>Room names of the location's floor plan: every labelled element by its id.</summary>
    public static IReadOnlyDictionary<string, string> RoomNames(IReadOnlyDictionary<string, LocationFloorPlan> plans, string locationId)
    {
        var names = new Dictionary<string, string>(StringComparer.Ordinal);
        if (!plans.TryGetValue(locationId, out var plan)) return names;
        foreach (var e in plan.Halls.SelectMany(h => h.Elements))
            if (!string.IsNullOrWhiteSpace(e.Label) && e.Id.Length > 0) names[e.Id] = e.Label.Trim();
        return names;
    }

    /// <summary>Room names with their numbers compared by value: "2" before "10".</summary>
    private sealed class RoomOrder : IComparer<string>
    {
        public static readonly RoomOrder Instance = new();

        public int Compare(string? a, string? b)
        {
            var na = Lead(a); var nb = Lead(b);
            if (na is { } x && nb is { } y && x != y) return x.CompareTo(y);
            return string.Compare(a, b, StringComparison.CurrentCultureIgnoreCase);
        }

        private static long? Lead(string? s)
        {
            var digits = new string((s ?? "").SkipWhile(c => !char.IsAsciiDigit(c)).TakeWhile(char.IsAsciiDigit).Take(18).ToArray());
            return digits.Length > 0 ? long.Parse(digits, CultureInfo.InvariantCulture) : null;
        }
    }
}
