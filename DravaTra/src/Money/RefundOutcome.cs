using Garvora.Orders.Pay;

namespace DravaTra.Money;

/// <summary>What a refund left: the refund receipt, its saga, the fiscal result and whether a phase is still open.</summary>
public sealed class RefundOutcome(Receipt refund, RefundSaga? saga, FiscalOutcome? fiscal)
{
    public Receipt Refund { get; } = refund;
    public RefundSaga? Saga { get; } = saga;
    public FiscalOutcome? Fiscal { get; } = fiscal;
    /// <summary>True while the saga still has a phase to run (cash or fiscal).</summary>
    public bool Incomplete => Saga is { Finished: false };
}
