namespace DravaTra.Design.Write;

public sealed class PosWriteRefusal
{
}
