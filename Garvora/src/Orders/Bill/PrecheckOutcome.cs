namespace Garvora.Orders.Bill;

/// <summary>What became of a paper print: printed, printed on the fiscal register, queued for later, or failed.</summary>
public abstract record PrecheckOutcome
{
    private PrecheckOutcome() { }

    /// <summary>True when the paper came out (on a printer or on the register).</summary>
    public bool IsPrinted => this is Printed or Fiscal;

    /// <summary>Printed on a paper printer.</summary>
    public sealed record Printed : PrecheckOutcome;
    /// <summary>Printed as a non-fiscal document on the fiscal register.</summary>
    public sealed record Fiscal : PrecheckOutcome;
    /// <summary>The bridge took the job and prints it when the printer is back.</summary>
    public sealed record Queued : PrecheckOutcome;
    /// <summary>Not printed; <paramref name="Reason"/> is a reason code or text, <paramref name="Retryable"/> whether a retry may help.</summary>
    public sealed record Failed(string Reason, bool Retryable = false) : PrecheckOutcome;
}
