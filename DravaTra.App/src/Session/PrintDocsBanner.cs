namespace DravaTra.App.Session;

/// <summary>
/// Ten banner states for print documents; the zero default is Saved.
/// </summary>
public enum PrintDocsBanner
{
    Saved = 0,
    Pending = 1,
    Denied = 2,
    Failed = 3,
    TestOk = 4,
    TestQueued = 5,
    TestFailed = 6,
    ImageFailed = 7,
    ImageLimit = 8,
    NoFile = 9,
}
