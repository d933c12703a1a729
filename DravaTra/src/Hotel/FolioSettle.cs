using System.Globalization;
using System.Text.Json.Nodes;

namespace DravaTra.Hotel;

/// <summary>The rules of settling a hotel folio at the register.</summary>
public static class FolioSettle
{
    private static readonly double[] Notes = [5, 10, 20, 50, 100, 200, 500, 1000, 2000, 5000];

    /// <summary>
    /// The guest's stay: a folio without a room is a tab; unknown when the rooms' state is not known; departed
    /// when the room is empty or a newer open folio holds it; otherwise the guest is still in.
    /// </summary>
    public static FolioStay StayGate(PosFolio folio, IReadOnlyList<PosFolio> open, IReadOnlySet<string>? occupants)
    {
        if (string.IsNullOrEmpty(folio.RoomId)) return FolioStay.ClosedFolio;
        if (occupants is null) return FolioStay.Unknown;
        if (!occupants.Contains(folio.RoomId)) return FolioStay.Departure;
        var newer = open.Any(f => f.Id != folio.Id && f.RoomId == folio.RoomId
                                  && string.CompareOrdinal(f.OpenedAt ?? "", folio.OpenedAt ?? "") > 0);
        return newer ? FolioStay.Departure : FolioStay.Active;
    }

    /// <summary>
    /// The occupied rooms of <paramref name="locationId"/> in <c>rooms-state.json</c>: <c>{"rooms": [{roomId, locationId,
    /// occupied | status}]}</c> or the same entries keyed by room id.
    /// </summary>
    public static IReadOnlySet<string> Occupants(JsonNode? state, string locationId)
    {
        var rooms = state?["rooms"] ?? state;
        var entries = rooms switch
        {
            JsonArray a => a.OfType<JsonObject>().Select(o => (Id: Str(o["roomId"]) ?? Str(o["id"]), Room: o)),
            JsonObject o => o.Where(p => p.Value is JsonObject).Select(p => (Id: (string?)p.Key, Room: (JsonObject)p.Value!)),
            _ => [],
        };
        return entries
            .Where(e => e.Id is not null && (Str(e.Room["locationId"]) ?? locationId) == locationId
                        && (e.Room["occupied"] is JsonValue v && v.TryGetValue<bool>(out var occ) ? occ : Str(e.Room["status"]) == "occupied"))
            .Select(e => e.Id!).ToHashSet(StringComparer.Ordinal);
    }

    public static bool Overpaid(PosFolio folio) => FolioMoney.Balance(folio) < -0.005;

    /// <summary>Quick cash amounts: the exact balance, then up to three notes that cover it.</summary>
    public static IReadOnlyList<double> QuickCash(double balance)
    {
        if (balance <= 0) return [];
        var exact = Math.Round(balance, 2, MidpointRounding.AwayFromZero);
        var list = new List<double> { exact };
        foreach (var note in Notes)
        {
            var covering = Math.Ceiling(exact / note) * note;
            if (covering > exact && !list.Contains(covering)) list.Add(covering);
            if (list.Count == 4) break;
        }
        return list;
    }

    /// <summary>A typed amount (comma or point); 0 when empty or not a number.</summary>
    public static double ParseAmount(string? text) =>
        double.TryParse(text?.Trim().Replace(',', '.'), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var v)
        && double.IsFinite(v) && v > 0 ? Math.Round(v, 2, MidpointRounding.AwayFromZero) : 0;

    /// <summary>
    /// Whether the settle button stays off: while busy; with nothing owed on a pay-only stay; cash that does not cover
    /// the balance; a split whose cash part is not strictly between zero and the balance.
    /// </summary>
    public static bool Blocked(bool busy, bool payOnly, double balance, string method, string? cashText, bool split, string? splitCashText)
    {
        if (busy) return true;
        if (balance <= 0.005) return payOnly;
        if (split)
        {
            var part = ParseAmount(splitCashText);
            return part <= 0 || part >= balance;
        }
        return method == "cash" && ParseAmount(cashText) + 0.000000001 < balance;
    }

    /// <summary>The plan for the sheet's choices; see <see cref="Blocked"/> for when a plan may be made.</summary>
    public static FolioSettlePlan Plan(PosFolio folio, FolioStay stay, string method, string? cashText, bool split, string? splitCashText)
    {
        var payOnly = stay != FolioStay.Departure;
        var balance = FolioMoney.Balance(folio);
        var minor = (long)Math.Round(balance * 100, MidpointRounding.AwayFromZero);
        List<FolioSettlePlan.Tender> tenders;
        var change = 0.0;
        if (minor > 0 && split)
        {
            var cash = (long)Math.Round(ParseAmount(splitCashText) * 100, MidpointRounding.AwayFromZero);
            tenders = [new("cash", cash), new("card", minor - cash)];
        }
        else
        {
            tenders = [new(method, minor)];
            if (minor > 0 && method == "cash") change = Math.Max(0, Math.Round(ParseAmount(cashText) - balance, 2, MidpointRounding.AwayFromZero));
        }
        return new FolioSettlePlan(payOnly ? "pay" : "settle", payOnly, minor, change, tenders);
    }

    private static string? Str(JsonNode? n) => n is JsonValue v && v.TryGetValue<string>(out var s) && s.Length > 0 ? s : null;
}
