using DravaTra.Money;

namespace Garvora.Sync;

/// <summary>Wire names of cash movement types in the shift journal.</summary>
public static class CashMovementTypes
{
    /// <summary><c>pay_in</c> (also a fiscal deposit), <c>pay_out</c> or <c>drop</c>.</summary>
    public static string Wire(CashMovementType type) => type switch
    {
        CashMovementType.PayOut => "pay_out",
        CashMovementType.Drop => "drop",
        _ => "pay_in",
    };
}
