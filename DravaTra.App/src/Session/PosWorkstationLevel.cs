/*
 * Four workstation levels, numbered from Off at zero to Locked at three.
 */
namespace DravaTra.App.Session;

public enum PosWorkstationLevel
{
    Off = 0,
    Maintenance = 1,
    SignIn = 2,
    Locked = 3,
}
