namespace DravaTra.Taking;

/// <summary>
/// How a menu item goes on or off the stop list. <see cref="Resume"/> puts it back on sale (<see cref="Unstop"/> and
/// <see cref="Restore"/> are the same); <see cref="StopToday"/> (also <see cref="UntilEndOfDay"/>) stops it until the
/// end of the location's day; <see cref="OneOrder"/> stops it until the next order; <see cref="Indefinite"/> until it is
/// resumed by hand.
/// </summary>
public enum PosStopMode
{
    Resume,
    Indefinite,
    StopToday,
    OneOrder,
    Unstop = Resume,
    Restore = Resume,
    UntilEndOfDay = StopToday,
}
