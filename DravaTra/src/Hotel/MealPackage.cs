using System.Globalization;
using System.Text.Json.Nodes;
using DravaTra.Service.Parcels;
using Garvora.Orders.Taking;

namespace DravaTra.Hotel;

/// <summary>
/// Hotel meal packages at the register: which ticket lines a package covers, which meal fits the hour, how many
/// covers are left today, and the guests' packages as the PMS lookup (<c>POST /pms/guests/lookup</c>) returns them.
/// </summary>
public static class MealPackage
{
    /// <summary>The lookup's body: the location's guests with their meal packages.</summary>
    public static JsonNode RequestBody(string locationId) => new JsonObject { ["locationId"] = locationId, ["include"] = new JsonArray("meals") };

    /// <summary>Reads <c>{"day", "guests": [{"folioId", "meals": [{"meal", "limit", "used"}]}]}</c>; null when the reply has no day.</summary>
    public static MealPackages? Parse(JsonNode? reply)
    {
        if (reply is not JsonObject o || Str(o["day"]) is not { } day) return null;
        var byFolio = new Dictionary<string, MealPackageInfo>(StringComparer.Ordinal);
        foreach (var g in (o["guests"] as JsonArray)?.OfType<JsonObject>() ?? [])
        {
            if (Str(g["folioId"]) is not { } folio) continue;
            var meals = (g["meals"] as JsonArray)?.OfType<JsonObject>()
                .Where(m => Str(m["meal"]) is not null)
                .Select(m => new MealSlot(Str(m["meal"])!, Int(m["limit"]), Int(m["used"]))).ToList() ?? [];
            if (meals.Count > 0) byFolio[folio] = new MealPackageInfo(meals);
        }
        return new MealPackages(day, byFolio);
    }

    /// <summary>The ticket's lines for the package: a line is eligible when it has a price and passes the meal price floor.</summary>
    public static IReadOnlyList<MealLine> LinesOf(IReadOnlyList<TicketLine> lines, Func<TicketLine, bool> floor) =>
        lines.Where(l => l.Quantity > 0)
            .Select(l => new MealLine(l.LineId, l.Name, l.Quantity, l.LineTotal, l.LineTotal > 0 && floor(l))).ToList();

    public static IReadOnlyList<MealLine> EligibleLines(IReadOnlyList<MealLine> lines) => lines.Where(l => l.Eligible).ToList();

    /// <summary>What is left for the room once the package covers the chosen eligible lines; never below zero.</summary>
    public static double Rest(double amount, IReadOnlyList<MealLine> lines, IReadOnlySet<string> chosen) =>
        Math.Max(0, Math.Round(amount - lines.Where(l => l.Eligible && chosen.Contains(l.LineId)).Sum(l => l.Gross), 2, MidpointRounding.AwayFromZero));

    /// <summary>Covers left of a meal today, counting what this register charged and the package may not show yet; null when the meal has no limit.</summary>
    public static int? SlotLeft(MealSlot slot, MealStamp? own)
    {
        if (slot.Limit <= 0) return null;
        var mine = own is not null && own.Day == DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
                   && own.Used.TryGetValue(slot.Meal, out var n) ? n : 0;
        return Math.Max(0, slot.Limit - slot.Used - mine);
    }

    /// <summary>Whether any meal of the package still has covers.</summary>
    public static bool Open(MealPackageInfo? pkg, MealStamp? own) => pkg is not null && pkg.Meals.Any(s => SlotLeft(s, own) != 0);

    /// <summary>The meal that fits the hour (breakfast until 11, lunch until 16, dinner after), else the first with covers left.</summary>
    public static MealSlot? DefaultSlot(MealPackageInfo pkg, int hour, MealStamp? own)
    {
        var byHour = hour < 11 ? "breakfast" : hour < 16 ? "lunch" : "dinner";
        var open = pkg.Meals.Where(s => SlotLeft(s, own) != 0).ToList();
        return open.FirstOrDefault(s => string.Equals(s.Meal, byHour, StringComparison.OrdinalIgnoreCase)) ?? open.FirstOrDefault();
    }

    /// <summary>Covers to start with: the ticket's guests (at least one), no more than are left.</summary>
    public static int DefaultCovers(int? left, double guests)
    {
        var covers = Math.Max(1, (int)Math.Round(guests, MidpointRounding.AwayFromZero));
        return left is { } n ? Math.Max(1, Math.Min(covers, n)) : covers;
    }

    /// <summary>A meal's name in the texts' language.</summary>
    public static string Label(PosPaymentCommandsTexts t, string meal)
    {
        var ru = t == PosPaymentCommandsTexts.ForLocale("ru");
        return meal.ToLowerInvariant() switch
        {
            "breakfast" => ru ? "Завтрак" : "Breakfast",
            "lunch" => ru ? "Обед" : "Lunch",
            "dinner" => ru ? "Ужин" : "Dinner",
            "snack" => ru ? "Перекус" : "Snack",
            _ => meal.Length > 0 ? char.ToUpperInvariant(meal[0]) + meal[1..] : meal,
        };
    }

    /// <summary>The package under a folio row: its meals with the covers left of each limit.</summary>
    public static string RowNote(PosPaymentCommandsTexts t, MealPackageInfo pkg) =>
        "🍽 " + string.Join(" · ", pkg.Meals.Select(s => Label(t, s.Meal)
            + (s.Limit > 0 ? $" {Math.Max(0, s.Limit - s.Used)}/{s.Limit}" : "")));

    private static string? Str(JsonNode? n) => n is JsonValue v && v.TryGetValue<string>(out var s) && s.Length > 0 ? s : null;

    private static int Int(JsonNode? n) => n is JsonValue v && v.TryGetValue<int>(out var i) ? i : 0;
}
