namespace DravaTra.Design.Texts;

public static class PosChipTarget
{
}
