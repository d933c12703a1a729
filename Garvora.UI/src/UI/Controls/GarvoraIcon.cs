using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Garvora.UI.Controls;

/// <summary>A symbol-font glyph (Segoe Fluent Icons, else Segoe MDL2 Assets).</summary>
public sealed class GarvoraIcon : TextBlock
{
    private static readonly FontFamily Symbols = new("Segoe Fluent Icons, Segoe MDL2 Assets");

    public GarvoraIcon()
    {
        FontFamily = Symbols;
        TextAlignment = TextAlignment.Center;
        VerticalAlignment = VerticalAlignment.Center;
    }

    /// <summary>The glyph character(s).</summary>
    public string Glyph
    {
        get => Text;
        set => Text = value;
    }
}
