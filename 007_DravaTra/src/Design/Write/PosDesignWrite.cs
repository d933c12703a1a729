namespace DravaTra.Design.Write;

public sealed class PosDesignWrite
{
}
