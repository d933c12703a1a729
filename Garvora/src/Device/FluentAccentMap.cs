namespace Garvora.Device;

/// <summary>
/// The Fluent theme's accent resource keys filled from an <see cref="AccentRamp"/>, following the
/// Windows mapping: in light mode fills use Dark1 and accent text Dark2/Dark3; in dark mode fills
/// use Light2 and accent text Light3. Secondary and tertiary fills are the same colour at 90% and
/// 80% opacity.
/// </summary>
public static class FluentAccentMap
{
    public static IReadOnlyList<(string Key, uint Value, double Opacity)> For(AccentRamp ramp, bool dark)
    {
        var fill = dark ? ramp.Light2 : ramp.Dark1;
        return
        [
            ("AccentFillColorDefaultBrush", fill, 1.0),
            ("AccentFillColorSecondaryBrush", fill, 0.9),
            ("AccentFillColorTertiaryBrush", fill, 0.8),
            ("AccentFillColorSelectedTextBackgroundBrush", ramp.Accent, 1.0),
            ("AccentTextFillColorPrimaryBrush", dark ? ramp.Light3 : ramp.Dark2, 1.0),
            ("AccentTextFillColorSecondaryBrush", dark ? ramp.Light3 : ramp.Dark3, 1.0),
            ("AccentTextFillColorTertiaryBrush", dark ? ramp.Light2 : ramp.Dark1, 1.0),
            ("SystemFillColorAttentionBrush", fill, 1.0),
            ("AccentControlElevationBorderBrush", dark ? ramp.Light3 : ramp.Dark2, 0.2),
        ];
    }
}
