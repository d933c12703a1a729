namespace DravaTra.Money;

/// <summary>The words printed on a cash movement slip, with the names of the movement types and categories.</summary>
public sealed record MovementSlipLabels(
    string Title, string Type, string Category, string Counterparty, string DocNumber, string DepositDoc,
    string Amount, string Comment, string Cashier, string Date, string SignGave, string SignGot,
    IReadOnlyDictionary<CashMovementType, string> TypeNames, IReadOnlyDictionary<string, string> CategoryNames);
