namespace DravaTra.OrderLifecycle;

/// <summary>Order-sync signal actions the register writes through the journal.</summary>
public static class PosOrderSync
{
    /// <summary>An order the register took itself (a settlement's order and payment) handed to the cloud whole.</summary>
    public const string Take = "take";
}
