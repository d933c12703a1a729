namespace DravaTra.Display;

/// <summary>
/// Where the customer screen stands: off; shown on a monitor this till picked by itself; shown on the monitor chosen
/// for it; left to the separate display program; or nowhere, because there is one screen (or the screens mirror).
/// </summary>
public enum CustomerScreenState
{
    Off,
    ShowHere,
    Shown,
    Standalone,
    SingleScreen,
}
