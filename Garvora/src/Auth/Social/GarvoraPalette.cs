using Garvora.UI.Theme;

namespace Garvora.Auth.Social;

/// <summary>Ids of the palettes an app installs its theme with.</summary>
public static class GarvoraPalette
{
    /// <summary>The dark palette (the register's own look on its dark base).</summary>
    public static string Dark => DravaTraThemes.Dark.Id;

    public static string Light => DravaTraThemes.Light.Id;
}
