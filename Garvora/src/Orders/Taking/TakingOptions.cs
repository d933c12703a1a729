namespace Garvora.Orders.Taking;

/// <summary>Stepping through a list of preset choices (cancel reasons and the like) by keyboard.</summary>
public static class TakingOptions
{
    /// <summary>The position of <paramref name="value"/> in the list (exact match); -1 when it is not there.</summary>
    public static int Index(IReadOnlyList<string> options, string? value)
    {
        for (var i = 0; i < options.Count; i++)
            if (options[i] == value) return i;
        return -1;
    }

    /// <summary>
    /// The position <paramref name="delta"/> steps away, wrapping round the ends; from no position (-1) a forward step
    /// lands on the first entry and a backward one on the last. -1 for an empty list.
    /// </summary>
    public static int Offset(IReadOnlyList<string> options, int index, int delta)
    {
        if (options.Count == 0) return -1;
        if (index < 0) return delta >= 0 ? 0 : options.Count - 1;
        return ((index + delta) % options.Count + options.Count) % options.Count;
    }
}
