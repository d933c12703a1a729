using Garvora.Sync;

namespace DravaTra.Money;

/// <summary>
/// The supplier side of a pay-out: who was paid (free text, or a linked supplier id), the invoice
/// or deposit document number and the movement category.
/// </summary>
public sealed class SupplierPayout(string counterparty, string docNumber, string category, string? supplierId)
{
    public string Counterparty { get; } = counterparty.Trim();
    public string DocNumber { get; } = docNumber.Trim();
    public string Category { get; } = category;
    public string? SupplierId { get; } = string.IsNullOrWhiteSpace(supplierId) ? null : supplierId;

    /// <summary>
    /// The details that belong on a movement of <paramref name="type"/>: the counterparty only for
    /// a supplier payment, the document only where the category asks for one. Null when nothing
    /// applies.
    /// </summary>
    public SupplierPayout? ForType(CashMovementType type)
    {
        var party = CashMovementCategories.HasCounterparty(type, Category);
        var doc = CashMovementCategories.DocKind(type, Category) is not null && DocNumber.Length > 0;
        if (!party && !doc) return null;
        return new SupplierPayout(party ? Counterparty : "", doc ? DocNumber : "", Category, party ? SupplierId : null);
    }

    /// <summary>The movement carrying these details (empty ones left out).</summary>
    public CashMovement ApplyTo(CashMovement mv) => mv with
    {
        Category = Category,
        Counterparty = Counterparty.Length > 0 ? Counterparty : mv.Counterparty,
        SupplierId = SupplierId ?? mv.SupplierId,
        DocNumber = DocNumber.Length > 0 ? DocNumber : mv.DocNumber,
    };
}
