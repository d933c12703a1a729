namespace DravaTra.Design.Keyboard;

public enum PosDesignFieldKind
{
}
