using DravaTra.Money;
using Garvora.Orders.Pay;

namespace DravaTra.Taking;

/// <summary>How paying a part of a bill ended: done (the plan paid and its fiscal receipt) or failed with the reason.</summary>
public abstract record GuestPartOutcome
{
    private GuestPartOutcome() { }

    public sealed record Done(EqualPartQuote.PartPlan Plan, FiscalOutcome Fiscal) : GuestPartOutcome;
    public sealed record Failed(string Error) : GuestPartOutcome;
}
