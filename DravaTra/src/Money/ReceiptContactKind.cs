namespace DravaTra.Money;

/// <summary>Where an electronic receipt copy goes.</summary>
public enum ReceiptContactKind
{
    Email,
    Phone,
}
