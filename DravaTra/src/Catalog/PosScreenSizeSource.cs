namespace DravaTra.Catalog;

/// <summary>Where the screen size class came from.</summary>
public enum PosScreenSizeSource
{
    /// <summary>A class the register picked in its settings.</summary>
    Manual,

    /// <summary>From the diagonal the monitor reports in its passport.</summary>
    FromPassportDiag,

    /// <summary>The class of a diagonal typed in by hand; the density follows from that diagonal.</summary>
    PickedClass,

    /// <summary>The density measured by the monitor itself (its physical size).</summary>
    Measured,

    /// <summary>Estimated from the pixel size alone, bounded by what a touch desktop can be.</summary>
    Bound,

    /// <summary>Nothing known: the default class.</summary>
    Fallback,
}
