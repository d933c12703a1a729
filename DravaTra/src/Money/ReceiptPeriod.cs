namespace DravaTra.Money;

/// <summary>The period chips of the receipts filter; <see cref="Custom"/> uses the From/To dates.</summary>
public enum ReceiptPeriod
{
    All,
    Today,
    Yesterday,
    Week,
    Month,
    Custom,
}
