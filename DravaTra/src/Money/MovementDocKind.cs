namespace DravaTra.Money;

/// <summary>The document a cash movement refers to: the supplier's invoice or the bank deposit slip.</summary>
public enum MovementDocKind
{
    Supplier,
    Deposit,
}
