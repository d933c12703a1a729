using System.Globalization;
using Garvora.Orders.Hall;

namespace DravaTra.Design.Sample;

/// <summary>Builds the sample ticket of design mode from the location's own menu, so the preview looks like the place.</summary>
public static class PosDesignSample
{
    /// <summary>How many lines the sample ticket has.</summary>
    public const int Lines = 3;

    /// <summary>
    /// Up to <see cref="Lines"/> lines: the first priced, active items of different categories (then of any category),
    /// quantities 1, 2, 1. Without a menu, unnamed lines at round prices of the kind of business and currency.
    /// </summary>
    public static PosDesignSampleData Build(string? businessType, CdnMenu? menu, string? currency)
    {
        var items = menu?.Categories
            .Select(c => c.Items.Where(Usable).FirstOrDefault())
            .OfType<CdnMenuItem>()
            .Concat(menu.Categories.SelectMany(c => c.Items).Where(Usable))
            .DistinctBy(i => i.Id)
            .Take(Lines)
            .ToList() ?? [];
        double[] quantities = [1, 2, 1];
        if (items.Count > 0)
            return new PosDesignSampleData([.. items.Select((i, n) => new PosDesignSampleData.Line(i.Id, i.Name, quantities[n], i.Price))]);
        var scale = Scale(currency);
        double[] prices = (businessType ?? "").ToLower(CultureInfo.InvariantCulture) switch
        {
            "cafe" or "coffee" or "coffeeshop" or "bakery" => [3.5, 2.5, 4],
            "retail" or "shop" or "store" => [12, 5, 20],
            _ => [9, 4.5, 12],
        };
        return new PosDesignSampleData([.. prices.Select((p, n) => new PosDesignSampleData.Line("", "", quantities[n], p * scale))]);
    }

    private static bool Usable(CdnMenuItem i) => i.Price > 0 && !i.Stoplist && i.Status is null or "active";

    /// <summary>Currencies whose everyday prices run a hundred times higher than a euro's.</summary>
    private static double Scale(string? currency) => currency?.ToUpperInvariant() switch
    {
        "RUB" or "KZT" or "AMD" or "UAH" or "INR" or "JPY" or "KGS" or "UZS" => 100,
        _ => 1,
    };
}
