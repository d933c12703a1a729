namespace DravaTra.Taking;

/// <summary>How an item tracks serial numbers: the number's kind (<c>serial</c> or <c>imei</c>), whether a sale needs one, and the warranty in months.</summary>
public sealed record PosSerialTracking(string Kind, bool Required, int? WarrantyMonths)
{
    public bool Imei => string.Equals(Kind, "imei", StringComparison.OrdinalIgnoreCase);
}
