namespace Garvora.Print.Render;

/// <summary>A linear barcode as its modules left to right (true = bar), without quiet zones.</summary>
public sealed class LinearCode(bool[] modules)
{
    public bool[] Modules { get; } = modules;

    /// <summary>The width in modules (95 for EAN-13 and UPC-A, 67 for EAN-8).</summary>
    public int Width => Modules.Length;
}
