namespace DravaTra.Design.Keyboard;

/// <summary>The keyboard's state: the layouts it cycles through, the one shown, and whether Shift is on.</summary>
public sealed record PosKbState(IReadOnlyList<PosKbLayout> Layouts, int Index, bool Shift)
{
    public PosKbLayout Current => Layouts[Math.Clamp(Index, 0, Layouts.Count - 1)];

    /// <summary>The state a field of <paramref name="locale"/> opens with: the locale's letters first, Shift on for a capital start.</summary>
    public static PosKbState For(string? locale, bool capital) => new(PosDesignKeyboardLayouts.For(locale), 0, capital);
}
