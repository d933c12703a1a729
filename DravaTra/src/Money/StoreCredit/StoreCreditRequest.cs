namespace DravaTra.Money.StoreCredit;

/// <summary>
/// A refund to store credit: how the sale was paid (<see cref="PayMode"/>), the e-mail the code goes to
/// (null for none), the sale's receipt number and the guest's language.
/// </summary>
public sealed record StoreCreditRequest(string PayMode, string? Email, string ReceiptNumber, string Locale);
