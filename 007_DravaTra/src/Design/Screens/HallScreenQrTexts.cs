namespace DravaTra.Design.Screens;

public sealed class HallScreenQrTexts
{
}
