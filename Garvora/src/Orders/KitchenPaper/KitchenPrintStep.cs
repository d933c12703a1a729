namespace Garvora.Orders.KitchenPaper;

/// <summary>What a <see cref="KitchenPrintRun"/> asks its driver to do next.</summary>
public abstract record KitchenPrintStep
{
    private KitchenPrintStep() { }

    /// <summary>The run is over: <c>nothing</c>, <c>skipped</c> (another register has the batch), <c>printed</c>, <c>queued</c> or <c>failed</c>.</summary>
    public sealed record Done(string Outcome) : KitchenPrintStep;
    /// <summary>Write the claim on the batch to the order in the cloud.</summary>
    public sealed record Submit(KitchenPrintClaimOp Op) : KitchenPrintStep;
    /// <summary>Wait <see cref="DelayMs"/>, then read the order's <c>kitchenPrints</c> back.</summary>
    public sealed record Poll(int DelayMs) : KitchenPrintStep;
    /// <summary>Print the batch's ticket under its op id.</summary>
    public sealed record Print(KitchenDocument Doc, string OpId, KitchenPrintTarget Target, KitchenPendingBatch Batch) : KitchenPrintStep;
}
