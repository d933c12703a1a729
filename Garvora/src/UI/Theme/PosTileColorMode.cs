namespace Garvora.UI.Theme;

/// <summary>How menu tiles are coloured.</summary>
public enum PosTileColorMode
{
    /// <summary>Each tile keeps its own colour.</summary>
    Own,
    /// <summary>Tiles take their category's colour.</summary>
    ByCategory,
}
