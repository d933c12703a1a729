namespace DravaTra.Design.Draft;

public static class S
{
}
