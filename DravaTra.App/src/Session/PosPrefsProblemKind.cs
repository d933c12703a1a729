/*
 * Preference problem kinds; an unset value reads as RestoredFromBackup, numbered zero.
 */
namespace DravaTra.App.Session;

public enum PosPrefsProblemKind
{
    RestoredFromBackup = 0,
    Lost = 1,
    Unreadable = 2,
    Unwritable = 3,
    OperationalNotSaved = 4,
}
