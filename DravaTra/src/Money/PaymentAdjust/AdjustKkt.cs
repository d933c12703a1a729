namespace DravaTra.Money.PaymentAdjust;

/// <summary>The fiscal register as the adjust needs it: its shift state ("open", "closed", null unknown), whether it answered, and whether it prints correction documents.</summary>
public sealed record AdjustKkt(string? ShiftState, bool Reachable, bool CanCorrect);
