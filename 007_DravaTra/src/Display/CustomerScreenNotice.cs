namespace DravaTra.Display;

public enum CustomerScreenNotice
{
}
