namespace DravaTra.Design.Keyboard;

public enum PosKbAction
{
}
