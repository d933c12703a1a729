using System.Windows;
using System.Windows.Controls;

namespace DravaTra.App.Ui;

public static partial class Ux
{
    /// <summary>Vertical stack of the present controls at the standard gap; absent (null) parts take no row.</summary>
    public static StackPanel Column(IEnumerable<UIElement?> children) => Column(Sp, [.. children.OfType<UIElement>()]);
}
