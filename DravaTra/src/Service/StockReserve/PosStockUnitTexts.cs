using DravaTra.Money;

namespace DravaTra.Service.StockReserve;

/// <summary>Short names of stock units (pcs, kg, g, l, ml, m). English by default; Russian built in.</summary>
public sealed record PosStockUnitTexts
{
    public string Pieces { get; init; } = "pcs";
    public string Kilograms { get; init; } = "kg";
    public string Grams { get; init; } = "g";
    public string Litres { get; init; } = "l";
    public string Millilitres { get; init; } = "ml";
    public string Metres { get; init; } = "m";

    public static PosStockUnitTexts En { get; } = new();

    public static PosStockUnitTexts Ru { get; } = new()
    {
        Pieces = "шт", Kilograms = "кг", Grams = "г", Litres = "л", Millilitres = "мл", Metres = "м",
    };

    public static PosStockUnitTexts ForLocale(string? locale) => MoneyTexts.IsRu(locale) ? Ru : En;

    /// <summary>The short name of a unit code; pieces when none is given, an unknown code as it is.</summary>
    public string Unit(string? code) => (code ?? "").Trim().ToLowerInvariant() switch
    {
        "" or "pcs" or "pc" or "piece" or "unit" or "шт" => Pieces,
        "kg" => Kilograms,
        "g" => Grams,
        "l" => Litres,
        "ml" => Millilitres,
        "m" => Metres,
        _ => code!.Trim(),
    };
}
