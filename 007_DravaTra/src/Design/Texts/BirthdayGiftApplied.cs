namespace DravaTra.Design.Texts;

public sealed class BirthdayGiftApplied
{
}
