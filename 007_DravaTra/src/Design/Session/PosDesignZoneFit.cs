namespace DravaTra.Design.Session;

public sealed class PosDesignZoneFit
{
}
