namespace DravaTra.Taking;

/// <summary>A size or option armed to apply to every next item: its key, the label shown, and the offer text when it is at its limit.</summary>
public sealed record PosStickyChoice(string Key, string? Label = null, string? Offer = null)
{
    /// <summary>The name the chip shows (the label, else the key).</summary>
    public string Name => Label is { Length: > 0 } l ? l : Key;

    /// <summary>The choice is at its limit: the chip speaks its offer instead of its name.</summary>
    public bool AtLimit => Offer is { Length: > 0 };
}
