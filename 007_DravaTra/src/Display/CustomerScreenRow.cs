namespace DravaTra.Display;

public sealed class CustomerScreenRow
{
}
