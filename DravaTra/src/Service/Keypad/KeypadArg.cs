namespace DravaTra.Service.Keypad;

/// <summary>What argument a keypad action takes: none, a dish, a category or a percent share.</summary>
public enum KeypadArg
{
    None,
    Item,
    Category,
    Share,
}
