namespace DravaTra.Taking;

/// <summary>The sticky size: its label, toggling choices, a typed size, and switching to another size of the scale.</summary>
public static class PosStickyVariant
{
    /// <summary>The longest typed size.</summary>
    public const int MaxLength = 40;

    /// <summary>"M + Large" for the armed choices.</summary>
    public static string Label(IReadOnlyList<PosStickyChoice> choices) => string.Join(" + ", choices.Select(c => c.Name));

    /// <summary>The choices with <paramref name="choice"/> added, or removed when already there (matched by key).</summary>
    public static IReadOnlyList<PosStickyChoice> Toggle(IReadOnlyList<PosStickyChoice> picked, PosStickyChoice choice) =>
        picked.Any(c => c.Key == choice.Key) ? [.. picked.Where(c => c.Key != choice.Key)] : [.. picked, choice];

    /// <summary>A typed size: trimmed, spaces collapsed, at most <see cref="MaxLength"/> characters; null when empty.</summary>
    public static PosStickyChoice? Custom(string? text)
    {
        var t = string.Join(' ', (text ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));
        if (t.Length == 0) return null;
        if (t.Length > MaxLength) t = t[..MaxLength].TrimEnd();
        return new PosStickyChoice(t, t);
    }

    /// <summary>The armed choices with the named size taking the place of the others of its scale: it alone stays armed.</summary>
    public static IReadOnlyList<PosStickyChoice> ScaleSwitch(IReadOnlyList<PosStickyChoice> picked, string name) =>
        [picked.FirstOrDefault(c => c.Name == name || c.Key == name) ?? new PosStickyChoice(name, name)];
}
