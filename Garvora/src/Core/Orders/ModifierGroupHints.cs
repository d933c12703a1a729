using System.Globalization;

namespace Garvora.Core.Orders;

/// <summary>The hint under a modifier group's name: how many to pick, and how many are free.</summary>
public static class ModifierGroupHints
{
    /// <summary>E.g. "Choose 2", "Choose 1–3", "At least 1", "Up to 3" or "Optional", then " · 2 free".</summary>
    public static string Hint(ModifierBounds b, string locale, int free)
    {
        string N(int n) => n.ToString(CultureInfo.InvariantCulture);
        var text = (b.Min, b.Max) switch
        {
            (> 0, { } max) when max == b.Min => OrderWords.Pick(locale, "Choose ", "Выберите ", "აირჩიეთ ") + N(max),
            (> 0, { } max) => OrderWords.Pick(locale, "Choose ", "Выберите ", "აირჩიეთ ") + N(b.Min) + "–" + N(max),
            (> 0, null) => OrderWords.Pick(locale, "At least ", "Не меньше ", "მინიმუმ ") + N(b.Min),
            (_, { } max) => OrderWords.Pick(locale, "Up to ", "До ", "მაქსიმუმ ") + N(max),
            _ => OrderWords.Pick(locale, "Optional", "По желанию", "სურვილისამებრ"),
        };
        return free > 0 ? text + " · " + N(free) + OrderWords.Pick(locale, " free", " бесплатно", " უფასოდ") : text;
    }
}
