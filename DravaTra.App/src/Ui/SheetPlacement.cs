/*
 * Three sheet placements; Right is zero and therefore the default.
 */
namespace DravaTra.App.Ui;

public enum SheetPlacement
{
    Right = 0,
    Left = 1,
    Center = 2,
}
