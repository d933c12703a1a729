/*
 * Start kinds visible only inside this assembly; Fresh is the zero default.
 */
namespace DravaTra.App.Ui;

internal enum PosStartKind
{
    Fresh = 0,
    Cold = 1,
    Warm = 2,
}
