using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using Path = System.Windows.Shapes.Path;
using DravaTra.Icons;

namespace DravaTra.App.Screens;

/// <summary>
/// The vector glyphs of the two icon-bearing floor actions — lock and sync — drawn from
/// <see cref="PosIcons"/>. Outlines take their thickness from the <c>Pos.IconStroke</c> resource and
/// track the surrounding text colour through data-binding.
/// </summary>
internal static class PosActionIcon
{
    /// <summary>Glyph edge as a multiple of the label's own font size.</summary>
    public const double Em = 1.15;

    /// <summary>Glyphs parse once per process and share: each is frozen, so every action and
    /// every surface that draws an idle status can use one shape. Keyed on the enum itself —
    /// never on rendered text, which is locale-dependent.</summary>
    private static readonly Dictionary<PosIconName, Geometry> Geometries = new();

    /// <summary>The frozen geometry of one catalogued glyph, parsed from <see cref="PosIcons"/>.</summary>
    public static Geometry GeometryOf(PosIconName name)
    {
        // A repeat call returns the one shared instance. Only the first call per name parses the
        // path data.
        if (Geometries.TryGetValue(name, out var geometry)) return geometry;
        geometry = Geometry.Parse(PosIcons.PathData(name));
        // Freezing makes the geometry immutable, so one instance can back every Path that draws
        // this glyph.
        geometry.Freeze();
        Geometries[name] = geometry;
        return geometry;
    }

    /// <summary>
    /// The vector glyph as a standalone element, for surfaces that draw an icon-only status
    /// (the footer's sync indicator). It resolves its own <c>Pos.IconStroke</c> and colours
    /// from the label's <c>Foreground</c>.
    /// </summary>
    public static Viewbox Glyph(PosIconName name, TextBlock label)
    {
        var path = new Path { Data = GeometryOf(name), StrokeThickness = 2 };
        // A dynamic resource reference, so a changed Pos.IconStroke re-strokes every glyph already
        // on screen.
        path.SetResourceReference(Shape.StrokeThicknessProperty, "Pos.IconStroke");
        // Bound rather than copied, so the outline follows later Foreground changes on the label,
        // such as a disabled or hover colour.
        path.SetBinding(Shape.StrokeProperty, new Binding(nameof(TextBlock.Foreground)) { Source = label });
        path.StrokeStartLineCap = PenLineCap.Round;
        path.StrokeEndLineCap = PenLineCap.Round;
        path.StrokeLineJoin = PenLineJoin.Round;
        path.SnapsToDevicePixels = false;

        // The glyphs paint on a 24 x 24 canvas; the Viewbox scales it to the label's em size.
        var canvas = new Canvas { Width = 24, Height = 24, IsHitTestVisible = false };
        canvas.Children.Add(path);

        var box = new Viewbox
        {
            Child = canvas,
            Stretch = Stretch.Uniform,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 6, 0),
            IsHitTestVisible = false,
        };
        // One converter drives both sides so the box stays square. For example, FontSize 16 gives
        // 16 × 1.15 = 18.4, and the 24-unit canvas scales down to 18.4.
        var edge = new Binding(nameof(TextBlock.FontSize)) { Source = label, Converter = EmSize.Instance };
        box.SetBinding(FrameworkElement.WidthProperty, edge);
        box.SetBinding(FrameworkElement.HeightProperty, edge);
        return box;
    }

    /// <summary>A horizontal row of a glyph and its label. The caller keeps the label.</summary>
    public static StackPanel Row(PosIconName name, TextBlock label)
    {
        // Centred so the text lines up with the middle of the glyph box.
        label.VerticalAlignment = VerticalAlignment.Center;
        var row = new StackPanel { Orientation = Orientation.Horizontal };
        row.Children.Add(Glyph(name, label));
        row.Children.Add(label);
        return row;
    }

    /// <summary>Give a plain-text floor action its vector glyph — <paramref name="control"/>
    /// keeps its content when that content is not plain text. Returns it.</summary>
    public static T With<T>(T control, PosIconName name) where T : ContentControl
    {
        // Content that is already a row, or any non-text content, is left alone, so a second call
        // on the same control changes nothing.
        if (control.Content is not string label) return control;
        control.Content = Row(name, new TextBlock { Text = label });
        return control;
    }

    /// <summary>Recovers the visible label of an action this class gave a glyph: its
    /// <see cref="With{T}"/> row, or the untouched text.</summary>
    public static string? LabelOf(ContentControl control)
    {
        if (control.Content is string text) return text;
        // Matches only the shape Row builds: the glyph at index 0 and the label at index 1. Any
        // other content yields null.
        if (control.Content is not StackPanel
            {
                Children.Count: 2,
            } row
            || row.Children[1] is not TextBlock { } word)
            return null;
        return word.Text;
    }

    /// <summary>
    /// Converts the bound font size to the glyph edge: <see cref="Em"/> times em, returning
    /// <see cref="DependencyProperty.UnsetValue"/> while the label has no real size yet so
    /// the box keeps the sizes it was given instead of collapsing to zero.
    /// </summary>
    private sealed class EmSize : IValueConverter
    {
        public static readonly EmSize Instance = new();

        public object Convert(object value, System.Type targetType, object? parameter, CultureInfo culture)
            => value is double size && size > 0 ? size * Em : DependencyProperty.UnsetValue;

        /// <summary>
        /// Used only by one-way bindings, so converting back is never supported.
        /// </summary>
        public object ConvertBack(object value, System.Type targetType, object? parameter, CultureInfo culture)
            => throw new System.NotSupportedException();
    }
}
