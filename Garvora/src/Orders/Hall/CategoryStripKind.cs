namespace Garvora.Orders.Hall;

/// <summary>Which category strip the taking menu shows above the tiles.</summary>
public enum CategoryStripKind
{
    /// <summary>No strip.</summary>
    None,
    /// <summary>One flat row of all categories.</summary>
    Flat,
    /// <summary>The current level of the category tree with its trail.</summary>
    Level,
}
