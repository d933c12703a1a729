using System.Windows;
using DravaTra;
using Garvora.UI.Theme;

namespace DravaTra.App.Ui.Resources;

/// <summary>Immutable decode budget for a product photo.</summary>
public readonly record struct PhotoDecodePlan(int Width, int Height, long Bytes, bool Known)
{
    /// <summary>Decoded pixel count; a zero height counts as one row.</summary>
    public long Pixels => (long)Width * Math.Max(Height, 1);
}
