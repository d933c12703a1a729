namespace DravaTra.Money.PaymentAdjust;

/// <summary>The adjust as the cashier set it: from, to, amount, whether a reason text was written, the reason code, the physical mark and the approver.</summary>
public sealed record PosPaymentAdjustDraft(string From, string To, double Amount, bool HasReasonText, string? Code,
    bool Marked, AdjustApprover? Approver);
