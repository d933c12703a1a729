/*
 * Declares the attached properties that POS styles set and control templates read back through
 * bindings to the templated parent, so one shared template can show each role's own corner and
 * focus radii, hover and pressed brushes, effects, press transform, stripe and placeholder. Each
 * property is registered through Attach with PosVisual as owner. Only some have static accessors;
 * the rest are named in XAML setters and bindings.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace Garvora.UI.Theme;

/// <summary>
/// Attached visual states read by the POS control templates: corner and focus radii, hover and
/// pressed colours, effects, the selection stripe and a text box placeholder.
/// </summary>
public static class PosVisual
{
    /// <summary>
    /// Registers name as an attached property of type T owned by PosVisual. The fallback,
    /// default(T) unless given, becomes the default value, so an unset Brush, Effect or Transform
    /// reads as null and an unset CornerRadius has all four radii zero.
    /// </summary>
    private static DependencyProperty Attach<T>(string name, T? fallback = default) =>
        DependencyProperty.RegisterAttached(name, typeof(T), typeof(PosVisual), new FrameworkPropertyMetadata(fallback));

    public static readonly DependencyProperty CornerRadiusProperty = Attach<CornerRadius>("CornerRadius");
    /// <summary>
    /// The focus ring's radius; the template draws the ring 3 units outside the fill, and the
    /// button styles set this 2 above CornerRadius.
    /// </summary>
    public static readonly DependencyProperty FocusRadiusProperty = Attach<CornerRadius>("FocusRadius");
    public static readonly DependencyProperty HoverBackgroundProperty = Attach<Brush>("HoverBackground");
    public static readonly DependencyProperty HoverBorderBrushProperty = Attach<Brush>("HoverBorderBrush");
    public static readonly DependencyProperty HoverForegroundProperty = Attach<Brush>("HoverForeground");
    public static readonly DependencyProperty PressedBackgroundProperty = Attach<Brush>("PressedBackground");
    public static readonly DependencyProperty PressedBorderBrushProperty = Attach<Brush>("PressedBorderBrush");
    public static readonly DependencyProperty PressedForegroundProperty = Attach<Brush>("PressedForeground");
    public static readonly DependencyProperty EffectProperty = Attach<Effect>("Effect");
    public static readonly DependencyProperty HoverEffectProperty = Attach<Effect>("HoverEffect");
    public static readonly DependencyProperty PressTransformProperty = Attach<Transform>("PressTransform");
    public static readonly DependencyProperty StripeBrushProperty = Attach<Brush>("StripeBrush");
    /// <summary>
    /// Text the Pos.TextBox template shows in muted colour while the box's Text is empty.
    /// </summary>
    public static readonly DependencyProperty PlaceholderProperty = Attach<string>("Placeholder");

    public static void SetHoverBackground(DependencyObject d, Brush? value) => d.SetValue(HoverBackgroundProperty, value);
    public static void SetHoverBorderBrush(DependencyObject d, Brush? value) => d.SetValue(HoverBorderBrushProperty, value);
    public static string? GetPlaceholder(DependencyObject d) => (string?)d.GetValue(PlaceholderProperty);
    public static void SetPlaceholder(DependencyObject d, string? value) => d.SetValue(PlaceholderProperty, value);
}
