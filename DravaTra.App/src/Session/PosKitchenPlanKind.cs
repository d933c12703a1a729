/*
 * Three kitchen plan kinds; the zero default is Stations, not None.
 */
namespace DravaTra.App.Session;

public enum PosKitchenPlanKind
{
    Stations = 0,
    Receipt = 1,
    None = 2,
}
