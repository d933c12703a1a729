namespace DravaTra.Print;

/// <summary>Kitchen ticket options; null values are not set and leave the choice to the station.</summary>
public sealed record PrintDocKitchen(
    string? Sort = null, string? Split = null, string? Changes = null, string? Modifiers = null,
    bool? MergeSame = null, bool? CutByCourse = null, bool? Count = null);
