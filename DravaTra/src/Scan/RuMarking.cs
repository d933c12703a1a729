namespace DravaTra.Scan;

/// <summary>Russia's product marking (Chestny Znak): marked goods carry a DataMatrix code the sale must record.</summary>
public static class RuMarking
{
    /// <summary>True for a location in Russia (country <c>RU</c>, any case).</summary>
    public static bool IsRuMarkingCountry(string? country) => string.Equals(country?.Trim(), "RU", StringComparison.OrdinalIgnoreCase);
}
