namespace Garvora.UI.Theme;

/// <summary>
/// One colour theme of the till: its id, the base it builds on ("light" or "dark") and its colour
/// tokens as 0xAARRGGBB values, plus the small corner radius.
/// </summary>
public sealed record DravaTraTheme(
    string Id,
    string NameEn,
    string Base,
    uint Accent,
    uint AccentText,
    uint BgApp,
    uint BgPanel,
    uint BgSurface,
    uint Border,
    uint BorderStrong,
    uint TextPrimary,
    uint TextSecondary,
    uint TextMuted,
    uint SuccessText,
    double RadiusSm)
{
    /// <summary>True for themes built on the dark base.</summary>
    public bool IsDark => Base == "dark";
}
