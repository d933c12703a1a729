namespace DravaTra.Design.Keyboard;

public enum PosFocusTrigger
{
}
