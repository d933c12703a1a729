namespace Garvora.UI.Buttons;

/// <summary>Layout tokens of the brand's dialogs when the theme sets none.</summary>
public static class PosBrandTokens
{
    /// <summary>Narrowest and widest small dialog.</summary>
    public const double DialogMin = 400, DialogMax = 560;

    /// <summary>A small dialog's width: wide enough for its title on one line (about 10 px a character plus the close button), within the small-dialog range.</summary>
    public static double DialogWidth(string title) => Math.Clamp(title.Length * 10.0 + 120, DialogMin, DialogMax);
}
