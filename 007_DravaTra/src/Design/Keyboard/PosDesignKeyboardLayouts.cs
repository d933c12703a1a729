namespace DravaTra.Design.Keyboard;

public static class PosDesignKeyboardLayouts
{
}
