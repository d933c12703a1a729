namespace Garvora.UI.Input;

/// <summary>The short label of the guest-language chip.</summary>
public static class PosGuestLang
{
    /// <summary>«RU» for the location language alone, «RU+EN» when a guest language is picked besides it.</summary>
    public static string ShortLabel(string primary, string picked)
    {
        var p = primary.Trim().ToUpperInvariant();
        var g = picked.Trim().ToUpperInvariant();
        return g.Length == 0 || g == p ? p : p.Length == 0 ? g : p + "+" + g;
    }
}
