namespace DravaTra.Design.Keyboard;

public enum PosKbKeyKind
{
}
