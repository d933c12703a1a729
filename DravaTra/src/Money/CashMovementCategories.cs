namespace DravaTra.Money;

/// <summary>The categories a cash movement may take, per movement type, and what each one asks for.</summary>
public static class CashMovementCategories
{
    public const string SupplierPayment = "supplier_payment";
    public const string BankDeposit = "bank_deposit";
    public const string Other = "other";

    /// <summary>The category keys offered for a movement type, in display order.</summary>
    public static IReadOnlyList<string> ForType(CashMovementType type) => type switch
    {
        CashMovementType.PayIn => ["owner_contribution", "change", Other],
        CashMovementType.PayOut => [SupplierPayment, "owner_draw", "guest_refund", "receipt_refund", Other],
        _ => [BankDeposit, "owner_draw", Other],
    };

    /// <summary>Only a supplier payment names a counterparty.</summary>
    public static bool HasCounterparty(CashMovementType type, string? category) =>
        type == CashMovementType.PayOut && category == SupplierPayment;

    /// <summary>The document number the category asks for; null when none.</summary>
    public static MovementDocKind? DocKind(CashMovementType type, string? category) => (type, category) switch
    {
        (CashMovementType.PayOut, SupplierPayment) => MovementDocKind.Supplier,
        (CashMovementType.Drop or CashMovementType.PayOut, BankDeposit) => MovementDocKind.Deposit,
        _ => null,
    };

    /// <summary>"Other" must say what it was.</summary>
    public static bool NeedsComment(string? category) => category == Other;
}
