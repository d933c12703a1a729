namespace DravaTra.Display;

public static class CustomerScreenPictures
{
}
