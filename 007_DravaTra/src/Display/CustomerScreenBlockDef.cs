namespace DravaTra.Display;

public sealed class CustomerScreenBlockDef
{
}
