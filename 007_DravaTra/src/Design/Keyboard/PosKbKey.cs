namespace DravaTra.Design.Keyboard;

public sealed class PosKbKey
{
}
