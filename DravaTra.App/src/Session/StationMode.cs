/*
 * Station modes; Unknown is zero, so an unset value reads as Unknown.
 */
namespace DravaTra.App.Session;

public enum StationMode
{
    Unknown = 0,
    NoBridge = 1,
    Off = 2,
    On = 3,
}
