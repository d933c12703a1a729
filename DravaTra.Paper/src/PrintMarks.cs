namespace DravaTra.Paper;

/// <summary>
/// Line-start glyphs of the thermal-print vocabulary.
/// </summary>
public static class PrintMarks
{
    /// <summary>menu-combo — a combo component.</summary>
    public const string Combo = "▸ ";
    /// <summary>add-on — a priced extra.</summary>
    public const string Addon = "+ ";
    /// <summary>input — what the customer entered freely.</summary>
    public const string Input = "✎ ";
    /// <summary>weigh-capture — the counted weight.</summary>
    public const string Weight = "⚖ ";
    /// <summary>note — a line's own note.</summary>
    public const string Note = "! ";
}
