namespace DravaTra.Money.Paper;

public static class PosStopListPaper { }
