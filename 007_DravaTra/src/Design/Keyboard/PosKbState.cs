namespace DravaTra.Design.Keyboard;

public sealed record PosKbState
{
}
