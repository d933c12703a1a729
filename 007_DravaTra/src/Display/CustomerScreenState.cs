namespace DravaTra.Display;

public enum CustomerScreenState
{
}
