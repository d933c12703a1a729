namespace DravaTra.App.Ui;

/// <summary>
/// An unset value of this type reads as Info, numeric zero.
/// </summary>
public enum BannerTone
{
    Info = 0,
    Warning = 1,
    Error = 2,
    Success = 3,
    /// <summary>A plain notice in the muted surface colours, neither good nor bad news.</summary>
    Neutral = 4,
}
