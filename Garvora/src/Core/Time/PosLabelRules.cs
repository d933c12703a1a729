using System.Text.RegularExpressions;

namespace Garvora.Core.Time;

/// <summary>Правила подписи, набранной кассиром (например, своего размера порции).</summary>
public static partial class PosLabelRules
{
    /// <summary>Наибольшая длина подписи.</summary>
    public const int MaxLength = 40;

    /// <summary>Подпись без лишних пробелов; null — пустая, длиннее <see cref="MaxLength"/> или с управляющими знаками.</summary>
    public static string? Normalize(string? text)
    {
        if (text is null) return null;
        var s = Spaces().Replace(text.Trim(), " ");
        return s.Length is 0 or > MaxLength || s.Any(char.IsControl) ? null : s;
    }

    [GeneratedRegex(@"\s+")]
    private static partial Regex Spaces();
}
