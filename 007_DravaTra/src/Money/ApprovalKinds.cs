namespace DravaTra.Money;

public static class ApprovalKinds { }
