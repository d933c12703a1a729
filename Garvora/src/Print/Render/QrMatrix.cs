namespace Garvora.Print.Render;

/// <summary>A QR symbol as a square of modules (no quiet zone): <c>this[x, y]</c> is true for a dark module.</summary>
public sealed class QrMatrix
{
    private readonly bool[,] _dark;

    public QrMatrix(bool[,] dark)
    {
        if (dark.GetLength(0) != dark.GetLength(1)) throw new ArgumentException("a QR matrix is square", nameof(dark));
        _dark = dark;
    }

    /// <summary>Modules per side (21 for version 1, four more per version).</summary>
    public int Size => _dark.GetLength(0);

    public bool this[int x, int y] => _dark[x, y];
}
