namespace DravaTra.Print;

/// <summary>A catalog caption in English and Russian; other languages read the English.</summary>
public sealed record PrintDocText(string En, string Ru)
{
    public string For(string? language) => language?.StartsWith("ru", StringComparison.OrdinalIgnoreCase) == true ? Ru : En;
}
