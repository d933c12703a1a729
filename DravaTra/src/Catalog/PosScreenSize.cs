namespace DravaTra.Catalog;

/// <summary>The register's resolved screen class, the diagonal it rests on and where that came from.</summary>
public sealed record PosScreenSize(PosScreenSizeClass Class, PosScreenSizeSource Source, double? DiagonalIn, bool ManualDiagonal)
{
    /// <summary>The class id (<c>phone</c>, <c>tablet</c>, ...).</summary>
    public string Id => Class.Id;

    /// <summary>The source as the logs and the cloud name it.</summary>
    public string SourceId => Source switch
    {
        PosScreenSizeSource.Manual => "manual",
        PosScreenSizeSource.FromPassportDiag => "passport",
        PosScreenSizeSource.PickedClass => "picked",
        PosScreenSizeSource.Measured => "measured",
        PosScreenSizeSource.Bound => "bound",
        _ => "fallback",
    };
}
