using System.Windows;
using System.Windows.Media;

namespace Garvora.UI.Theme;

/// <summary>
/// The till's active colour theme. Setting it rebuilds the application's design tokens from the
/// theme and raises <see cref="Changed"/>; graphics effects follow the machine's render tier.
/// </summary>
public static class PosTheme
{
    /// <summary>Raised after <see cref="Current"/> changed and the tokens were replaced.</summary>
    public static event EventHandler? Changed;

    /// <summary>The active theme; Light until one is set.</summary>
    public static DravaTraTheme Current { get; private set; } = DravaTraThemes.Light;

    /// <summary>WPF render tier of this machine: 0 software, 1 partial, 2 full hardware acceleration.</summary>
    public static int RenderTier => RenderCapability.Tier >> 16;

    /// <summary>Shadows and hover effects only with full hardware rendering and no high-contrast mode.</summary>
    public static bool EffectsEnabled => RenderTier >= 2 && !SystemParameters.HighContrast;

    /// <summary>Makes <paramref name="theme"/> the active one (tokens are rebuilt with the installed density).</summary>
    public static void Set(DravaTraTheme theme)
    {
        Current = theme;
        GarvoraTheme.Rebuild();
        Changed?.Invoke(null, EventArgs.Empty);
    }

    internal static void Use(DravaTraTheme theme) => Current = theme;

    internal static void Raise() => Changed?.Invoke(null, EventArgs.Empty);
}
