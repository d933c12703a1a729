/*
 * Seven workstation actions with explicit fixed values, zero through six.
 */
namespace DravaTra.App.Session;

public enum PosWorkstationAction
{
    Enable = 0,
    Disable = 1,
    Maintenance = 2,
    Relock = 3,
    Exit = 4,
    AutostartOn = 5,
    AutostartOff = 6,
}
