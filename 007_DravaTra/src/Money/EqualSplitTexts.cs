namespace DravaTra.Money;

public sealed class EqualSplitTexts { }
