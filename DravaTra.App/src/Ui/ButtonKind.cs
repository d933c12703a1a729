namespace DravaTra.App.Ui;

/// <summary>
/// Seven button kinds; Normal is zero and therefore the default.
/// </summary>
public enum ButtonKind
{
    Normal = 0,
    Primary = 1,
    Danger = 2,
    Tonal = 3,
    Quiet = 4,
    DangerSolid = 5,
    Critical = 6,
}
