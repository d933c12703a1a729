namespace DravaTra.Design.Keyboard;

public static class PosDesignKeyboard
{
}
