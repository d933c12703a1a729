namespace DravaTra.Money.PaymentAdjust;

/// <summary>The adjust form as typed: from and to methods, the amount (NaN when it does not parse), the reason code and text, the physical confirmation and the approver.</summary>
public sealed record AdjustInput(string From, string To, double Amount, string? ReasonCode, string ReasonText, bool Marked,
    AdjustApprover? Approver);
