using System.Windows;
using System.Windows.Controls;

namespace DravaTra.App.Design.Fit;

/// <summary>
/// The named parts of the design bar.
/// </summary>
public sealed record PosDesignBarParts(
    Button Cancel,
    FrameworkElement Title,
    FrameworkElement Sample,
    Button ViewScreen,
    Button ViewList,
    Button Undo,
    Button Redo,
    Button Help,
    Button Defer,
    Button Save);
