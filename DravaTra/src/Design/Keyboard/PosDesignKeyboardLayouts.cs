namespace DravaTra.Design.Keyboard;

/// <summary>A keyboard layout: its id and its rows of keys.</summary>
public sealed record PosKbLayout(string Id, IReadOnlyList<IReadOnlyList<PosKbKey>> Rows);

/// <summary>The layouts of the design keyboard, placed on a grid of <see cref="GridColumns"/> columns.</summary>
public static class PosDesignKeyboardLayouts
{
    public const int GridColumns = 24;

    public static PosKbLayout Latin { get; } = Letters("latin", ["qwertyuiop", "asdfghjkl", "zxcvbnm"]);

    public static PosKbLayout Cyrillic { get; } = Letters("cyrillic", ["йцукенгшщзхъ", "фывапролджэ", "ячсмитьбю"]);

    public static PosKbLayout Symbols { get; } = new("symbols",
    [
        Chars("1234567890"), Chars("-/:;()₽$&@\""), [.. Chars(".,?!'#%*+="), Key(PosKbKeyKind.Backspace, 4)], Bottom(),
    ]);

    /// <summary>The layouts a locale cycles through: its own letters first (Cyrillic for Russian and its neighbours), then Latin, then symbols.</summary>
    public static IReadOnlyList<PosKbLayout> For(string? locale) =>
        (locale ?? "").ToLowerInvariant().Split('-', '_')[0] is "ru" or "uk" or "be" or "kk" or "ky" ? [Cyrillic, Latin, Symbols] : [Latin, Symbols];

    /// <summary>The start column of each key of a row, the row centred on the grid.</summary>
    public static int[] Columns(IReadOnlyList<PosKbKey> row)
    {
        var starts = new int[row.Count];
        var at = Math.Max(0, (GridColumns - row.Sum(k => k.Width)) / 2);
        for (var i = 0; i < row.Count; i++)
        {
            starts[i] = Math.Min(at, GridColumns - 1);
            at += row[i].Width;
        }
        return starts;
    }

    private static PosKbLayout Letters(string id, string[] rows)
    {
        var keys = rows.Select(Chars).ToList();
        keys[^1] = [Key(PosKbKeyKind.Shift, 3), .. keys[^1], Key(PosKbKeyKind.Backspace, 3)];
        return new PosKbLayout(id, [.. keys, Bottom()]);
    }

    private static IReadOnlyList<PosKbKey> Bottom() =>
        [Key(PosKbKeyKind.NextLayout, 3), Key(PosKbKeyKind.Space, 12), Key(PosKbKeyKind.Enter, 5), Key(PosKbKeyKind.Hide, 3)];

    private static List<PosKbKey> Chars(string chars) => [.. chars.Select(c => new PosKbKey("char-" + c, PosKbKeyKind.Char, c.ToString()))];

    private static PosKbKey Key(PosKbKeyKind kind, int width) => new(kind.ToString().ToLowerInvariant(), kind, Width: width);
}
