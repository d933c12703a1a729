namespace DravaTra.Design.Model;

/// <summary>How the function pad is laid when a layout is resolved: as saved, or compacted so no cell is left empty.</summary>
public enum PosPadMode
{
    AsSaved,
    Compact,
}
