/*
 * Kitchen signal kinds; None is zero, so the default means none.
 */
namespace DravaTra.App.Session;

public enum PosKitchenSignalKind
{
    None = 0,
    Change = 1,
    Reprint = 2,
}
