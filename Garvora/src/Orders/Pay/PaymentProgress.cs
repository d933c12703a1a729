namespace Garvora.Orders.Pay;

/// <summary>Where a payment stands on the pay sheet: being sent, done, or failed.</summary>
public abstract record PaymentProgress
{
    private PaymentProgress() { }

    public sealed record Sending : PaymentProgress;

    /// <summary>
    /// Paid: the total, method and tip; whether the receipt was recorded (null: not known yet); the fiscal line
    /// (<paramref name="FiscalOk"/> null when the register was skipped); and the cloud's confirmation (null: pending).
    /// </summary>
    public sealed record Done(double Total, string Method, double Tip, bool? ReceiptRecorded = null,
        string? FiscalText = null, bool? FiscalOk = null, Garvora.Auth.Canon.CanonOutcome? Canon = null) : PaymentProgress;

    /// <summary>Not paid; <paramref name="Error"/> is shown to the cashier, who may retry.</summary>
    public sealed record Failed(string Error) : PaymentProgress;
}
