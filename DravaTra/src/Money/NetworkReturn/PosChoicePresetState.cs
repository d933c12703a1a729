namespace DravaTra.Money.NetworkReturn;

/// <summary>The quantity preset: the armed quantity pending, the last one chosen, and the quantity to arm next (invariant strings).</summary>
public sealed record PosChoicePresetState(string? Pending, string? Last)
{
    public string? Armed { get; init; }
}
